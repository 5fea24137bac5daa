using ReactiveUI;
using System;
using System.Windows.Input;

namespace TelnoRen.ViewModel.Interfaces
{
    /// <summary>
    /// Please wait job VM interface
    /// </summary>
    public interface IPleaseWaitJobVM
        : IReactiveObject, IDisposable
    {
        /// <summary>
        /// Can we cancel the job?
        /// </summary>
        bool CanCancel { get; }

        /// <summary>
        /// The job cancel command
        /// </summary>
        ICommand CancelCommand { get; }

        /// <summary>
        /// Is the job indeterminate.
        /// </summary>
        bool IsIndeterminate { get; }

        /// <summary>
        /// Is the job running?
        /// </summary>
        bool IsRunning { get; }

        /// <summary>
        /// The progress as a percentage form [0-100]
        /// </summary>
        double ProgressPercent { get; }

        /// <summary>
        /// The remaining time to complete of the job.
        /// </summary>
        string RemainingTime { get; }

        /// <summary>
        /// A status message or empty string if none.
        /// </summary>
        string StatusMessage { get; }

        /// <summary>
        /// Name of the job.
        /// </summary>
        string JobName { get; }

        /// <summary>
        /// Remaining time of the job.
        /// </summary>
        TimeSpan RemainingTimeValue { get; }

        /// <summary>
        /// Cancel the job
        /// </summary>
        void Cancel();
    }
}
