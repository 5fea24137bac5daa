/*
 * Drives the background task progress dialog: read-only collections of active uploads, finished
 * uploads and all tasks, figures for progress and remaining time, attention flags, and commands
 * and events that ask the view to open the mail, YouTube or progress dialogs.
 */
using TelnoRen.Model.Interfaces;
using System;
using System.Collections.ObjectModel;
using System.Windows.Input;

namespace TelnoRen.ViewModel.Interfaces
{
    public interface ITasksProgressVM : IDialogVM, IDisposable
    {
        ReadOnlyObservableCollection<IUploadTaskVM> ActiveUploads { get; }

        ReadOnlyObservableCollection<IUploadTaskVM> FinishedTasks { get; }

        ReadOnlyObservableCollection<ITask> Tasks { get; }

        bool HasUnresolvedIssues { get; set; }

        string TimeRemaining { get; set; }

        int RemainingTasks { get; set; }

        string RemainingTasksTooltip { get; }

        int CurrentProgress { get; set; }

        bool RequestAttention { get; set; }

        bool UploadActive { get; set; }

        void RequestAttentionCompleted();

        ICommand OpenMailSettingsCommand { get; }

        ICommand OpenYouTubeSettingsCommand { get; }

        /// <summary>
        /// Each of these events passes the settings view model to show, so whoever subscribes opens
        /// the dialog.
        /// </summary>
        event Action<IMailSettingsVM> ShowMailSettingsDialog;

        event Action<IGoogleSettingsVM> ShowYouTubeSettingsDialog;

        ICommand ShowUploadProgressCommand { get; }

        void CancelAllTasks();

        event Action<ITasksProgressVM> ShowTasksProgressDialog;

        bool AnyRemainingTasks { get; }

        bool AnyTimeRemaining { get; }

        int SelectedTabIndex { get; set; }
    }
}
