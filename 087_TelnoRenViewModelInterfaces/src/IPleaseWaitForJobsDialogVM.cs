using System;
using System.Collections.ObjectModel;
using System.Windows.Input;

namespace TelnoRen.ViewModel.Interfaces
{
    /// <summary>
    /// View model for waiting for jobs
    /// </summary>
    public interface IPleaseWaitForJobsDialogVM : IDisposable
    {
        /// <summary>
        /// Collection of please wait job VMs
        /// </summary>
        ReadOnlyObservableCollection<IPleaseWaitJobVM> ActiveJobs { get; }

        /// <summary>
        /// Can cancel all?
        /// </summary>
        bool CanCancelAll { get; }

        /// <summary>
        /// The text for the cancel all button.
        /// </summary>
        string CancelAllButtonText { get; }

        /// <summary>
        /// Has jobs?
        /// </summary>
        bool HasJobs { get; }

        /// <summary>
        /// Is the total progress indeterminate.
        /// </summary>
        bool IsTotalProgressIndeterminate { get; }

        /// <summary>
        /// The total time remaining
        /// </summary>
        string TotalTimeRemaining { get; }

        /// <summary>
        /// Total progress from 0 to 100
        /// </summary>
        double TotalProgress { get; }

        /// <summary>
        /// Show total progress
        /// </summary>
        bool ShowTotalProgress { get; }

        /// <summary>
        /// Get the cancel all command
        /// </summary>
        ICommand CancelAllCommand { get; }

        /// <summary>
        /// Visibility to control dialog visibility.
        /// </summary>
        bool IsVisible { get; }
    }
}
