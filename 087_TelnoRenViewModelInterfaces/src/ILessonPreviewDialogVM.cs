/*
 * Backs a preview of lesson media at MediaPath with save and discard commands. Each sharing
 * command (email, online upload, YouTube) is paired with an event that hands out the matching
 * dialog view-model. Login events cover the sharing targets that need an account.
 */
using System;
using System.Windows.Input;
using MelraLin.WpfFramework.VM;

namespace TelnoRen.ViewModel.Interfaces
{
    public interface ILessonPreviewDialogVM : IDisposable, IDialogVM
    {
        ICommand DiscardCommand { get; }
		bool IsUploadToYouTubeStarted { get; set; }
		string MediaPath { get; set; }
		ICommand SaveCommand { get; }
		ICommand ShowEmailDialogCommand { get; }
		ICommand ShowOnlineUploadCommand { get; }
		ICommand ShowYoutubeDialogCommand { get; }

        /// <summary>
        /// PausePlayback, StartPlayback and CloseMediaFile carry no arguments, so handlers act on
        /// the media they already show.
        /// </summary>
        event Action PausePlayback;
        event Action<IQuickEmailVM> ShowEmailDialog;
        event Action<IUploadToObvaNexDialogVM> ShowOnlineUploadDialog;
        event Action<IUploadToYouTubeDialogVM> ShowYoutubeDialog;
        event Action StartPlayback;
        event Action<IObvaNexLoginDialogVM> ShowOnlineLoginDialog;
		event Action CloseMediaFile;
		event Action<IGoogleSettingsVM> ShowYouTubeLoginDialog;
    }
}
