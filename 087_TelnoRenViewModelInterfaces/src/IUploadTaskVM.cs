using TelnoRen.Model.Interfaces;
using System;
using System.ComponentModel;
using System.Windows.Input;

namespace TelnoRen.ViewModel.Interfaces
{
    /// <summary>
    /// Represents upload task view model
    /// </summary>
    public interface IUploadTaskVM :
        INotifyPropertyChanged
    {
        /// <summary>
        /// Progress of the task from 0 to 100
        /// </summary>
        int Progress { get; set; }

        /// <summary>
        /// Remaining time
        /// </summary>
        string RemainingTime { get; set; }

        /// <summary>
        /// Upload speed in bytes per second.
        /// </summary>
        int UploadSpeed { get; set; }

        /// <summary>
        /// The task name
        /// </summary>
        string TaskName { get; }

        /// <summary>
        /// Recipient name
        /// </summary>
        string Recipient { get; }

        /// <summary>
        /// The last upload status
        /// </summary>
        string StatusMessage { get; set; }

        /// <summary>
        /// Get the cancel command
        /// </summary>
        ICommand CancelCommand { get; }

        /// <summary>
        /// Get the pause command
        /// </summary>
        ICommand PauseCommand { get; }

        /// <summary>
        /// Task has issue flag. This effects button appearance.
        /// </summary>
        bool HasIssue { get; set; }

        /// <summary>
        /// Task is indeterminate flag
        /// </summary>
        bool IsIndeterminate { get; }

        /// <summary>
        /// Flag indicates if task can cancel
        /// </summary>
        bool CanCancel { get; }

        /// <summary>
        /// Flag indicates if task can pause
        /// </summary>
        bool CanPause { get; }

        /// <summary>
        /// Paused flag
        /// </summary>
        bool IsPaused { get; }

        /// <summary>
        /// Task finished flag
        /// </summary>
        bool IsFinished { get; }

        /// <summary>
        /// Command to open settings for review
        /// </summary>
        ICommand OpenSettingsCommand { get; }

        /// <summary>
        /// Command to retry
        /// </summary>
        ICommand RetryCommand { get; }

        /// <summary>
        /// Command to remove this task from history.
        /// </summary>
        ICommand RemoveFromHistoryCommand { get; }

        /// <summary>
        /// Indicates that this task should be removed from the history.
        /// </summary>
        event Action<IUploadTaskVM> RemoveFromHistory;

        /// <summary>
        /// Request navigation command
        /// </summary>
        ICommand RequestNavigateCommand { get; }

        /// <summary>
        /// Status URI
        /// </summary>
        string StatusUri { get; set; }

        /// <summary>
        /// Full task data object for dismiss operation
        /// </summary>
        ITask Task { get; }

        /// <summary>
        /// Gets a value representing the transfer data formatted as, eg. '5.9/33 MB' or '256/256 bytes'
        /// </summary>
        string TransferText { get; }

        /// <summary>
        /// If transferring, the size of the transfer, or just the total size if not
        /// </summary>
        string TransferredSize { get; }

        /// <summary>
        /// The total size of the transfer
        /// </summary>
        string TotalSize { get; }

        /// <summary>
        /// True for an upload. When false, the transfer runs the other way, so TransferText and the
        /// sizes refer to a download.
        /// </summary>
        bool IsUpload { get; }
    }
}
