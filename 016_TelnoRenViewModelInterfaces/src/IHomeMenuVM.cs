/*
 * Exposes home-menu commands, and events through which settings, help and about view models are
 * handed to a listener that shows them.
 */
using System.Windows.Input;
using MelraLin.MotionCatalyst.DomainModel;
using ReactiveUI;
using Splat;
using TelnoRen.ViewModel.Interfaces.Settings;

namespace TelnoRen.ViewModel.Interfaces;

public interface IHomeMenuVM : IReactiveObject, IEnableLogger, IDisposable
{
    ICommand ShowSettingsWindowCommand { get; }

    ICommand ShowPrivacyCommand { get; }

    ICommand ShowHelpWindowCommand { get; }

    ICommand ExitCommand { get; }

    ICommand ShowAboutWindowCommand { get; }


    event Action<ISettingsVM> ShowSettings;

    event Action<IHelpVM> ShowHelp;

    event Action<IHelpVM> ShowAbout;

    /// <summary>
    /// The listener gets the dialog view model plus a callback for returning the chosen
    /// EndSessionResultEnum.
    /// </summary>
    event Action<IEndSessionDialogVM, Action<EndSessionResultEnum>> ShowEndSessionDialog;
}
