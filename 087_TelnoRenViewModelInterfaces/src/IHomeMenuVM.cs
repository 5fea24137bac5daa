/*
 * Backs the home menu with commands plus events that hand out the view-models for settings, help,
 * about and the end-session dialog. Subscribers receive a ready view-model and can show it.
 */
using System;
using System.Windows.Input;
using MelraLin.MotionCatalyst.DomainModel;
using MelraLin.Utils;
using ReactiveUI;
using Splat;
using TelnoRen.ViewModel.Interfaces.Settings;

namespace TelnoRen.ViewModel.Interfaces
{
    public interface IHomeMenuVM : IReactiveObject, IEnableLogger, IDisposable
    {
        #region Commands

        ICommand ShowSettingsWindowCommand { get; }
        ICommand ShowPrivacyCommand { get; }
        ICommand ShowHelpWindowCommand { get; }
        ICommand ExitCommand { get; }
        ICommand ShowAboutWindowCommand { get; }

        #endregion

        #region Events

        event Action<ISettingsVM> ShowSettings;
        event Action<IHelpVM> ShowHelp;
        /// <summary>
        /// Uses the same IHelpVM type as ShowHelp, so one view-model serves both help and about.
        /// </summary>
        event Action<IHelpVM> ShowAbout;
        /// <summary>
        /// Sends the dialog view-model together with a callback, and the subscriber reports the
        /// EndSessionResultEnum outcome by invoking that callback.
        /// </summary>
        event Action<IEndSessionDialogVM, Action<EndSessionResultEnum>> ShowEndSessionDialog;

        #endregion
    }
}
