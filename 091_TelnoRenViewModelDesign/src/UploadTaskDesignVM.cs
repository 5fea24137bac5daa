using System;
using System.ComponentModel;
using System.Runtime.CompilerServices;
using System.Windows.Input;
using TelnoRen.Model.Interfaces;
using TelnoRen.ViewModel.Interfaces;

namespace TelnoRen.ViewModel.Design
{
    /// <summary>
    /// Design-time upload row; the constructor arguments set the shown figures, and IsIndeterminate
    /// is chosen at random.
    /// </summary>
    public sealed class UploadTaskDesignVM: IUploadTaskVM
    {
        #region IPoperty implementations

        /// <summary>
        /// Gets the cancel command.
        /// </summary>
        /// <value>
        /// The cancel command.
        /// </value>
        public ICommand CancelCommand { get; private set; }

        /// <summary>
        /// Gets the pause command.
        /// </summary>
        /// <value>
        /// The pause command.
        /// </value>
        public ICommand PauseCommand { get; private set; }

        /// <summary>
        /// Backing field for HasIssue; its setter is the only one in this class that raises
        /// PropertyChanged.
        /// </summary>
        private bool _hasIssue;

        /// <summary>
        /// Gets or sets a value indicating whether HasIssue.
        /// </summary>
        /// <value>
        ///   <c>true</c> if HasIssue; otherwise, <c>false</c>.
        /// </value>
        public bool HasIssue
        {
            get { return _hasIssue; }

            set
            {
                _hasIssue = value;
                // Raised on every set, even when the value does not change.
                this.OnPropertyChanged(@"HasIssue");
            }
        }


        /// <summary>
        /// Gets a value indicating whether IsIndeterminate.
        /// </summary>
        /// <value>
        /// <c>true</c> if IsIndeterminate; otherwise, <c>false</c>.
        /// </value>
        public bool IsIndeterminate { get; }

        /// <summary>
        /// Gets a value indicating whether CanCancel.
        /// </summary>
        /// <value>
        /// <c>true</c> if CanCancel; otherwise, <c>false</c>.
        /// </value>
        public bool CanCancel { get; set; }

        /// <summary>
        /// Gets a value indicating whether CanPause.
        /// </summary>
        /// <value>
        /// <c>true</c> if CanPause; otherwise, <c>false</c>.
        /// </value>
        public bool CanPause { get; set; }

        /// <summary>
        /// Gets a value indicating whether IsPaused.
        /// </summary>
        /// <value>
        /// <c>true</c> if IsPaused; otherwise, <c>false</c>.
        /// </value>
        public bool IsPaused { get; set; }

        /// <summary>
        /// Gets the open settings command.
        /// </summary>
        /// <value>
        /// The open settings command.
        /// </value>
        public ICommand OpenSettingsCommand => null;

        /// <summary>
        /// Gets the retry command.
        /// </summary>
        /// <value>
        /// The retry command.
        /// </value>
        public ICommand RetryCommand => null;

        /// <summary>
        /// Removes from history command.
        /// </summary>
        /// <value>
        /// The remove from history command.
        /// </value>
        public ICommand RemoveFromHistoryCommand => null;

        /// <summary>
        /// Occurs when [remove from history].
        /// </summary>
        public event Action<IUploadTaskVM> RemoveFromHistory;

        /// <summary>
        /// Gets a value indicating whether this instance has status URI.
        /// </summary>
        /// <value>
        /// <c>true</c> if this instance has status URI; otherwise, <c>false</c>.
        /// </value>
        public bool HasStatusUri { get; }

        /// <summary>
        /// Gets or sets the status URI.
        /// </summary>
        /// <value>
        /// The status URI.
        /// </value>
        public string StatusUri { get; set; }

        /// <summary>
        /// Gets the request navigate command.
        /// </summary>
        /// <value>
        /// The request navigate command.
        /// </value>
        public ICommand RequestNavigateCommand => null;

        /// <summary>
        /// Gets a value indicating whether IsFinished.
        /// </summary>
        /// <value>
        /// <c>true</c> if IsFinished; otherwise, <c>false</c>.
        /// </value>
        public bool IsFinished { get; private set; }

        /// <summary>
        /// Gets or sets the task.
        /// </summary>
        /// <value>
        /// The task.
        /// </value>
        public ITask Task { get; set; }

        #endregion // IPoperty implementations

        // IUploadTaskVM

        /// <summary>
        /// Gets the transfer text.
        /// </summary>
        /// <value>The transfer text.</value>
        public string TransferText => IsUpload ? @"Uploaded" : @"Downloaded";

        /// <summary>
        /// Gets the size of the transfered.
        /// </summary>
        /// <value>The size of the transfered.</value>
        public string TransferredSize => @"1.45 MB";

        /// <summary>
        /// Gets the total size.
        /// </summary>
        /// <value>The total size.</value>
        public string TotalSize => @"5.67 MB";
        
        /// <summary>
        /// Gets a value indicating whether this instance is upload.
        /// </summary>
        /// <value>
        /// <c>true</c> if this instance is upload; otherwise, <c>false</c>.
        /// </value>
        public bool IsUpload => true;

        #region Constructors
        /// <summary>
        /// Initializes a new instance of the <see cref="UploadTaskDesignVM" /> class.
        /// </summary>
        public UploadTaskDesignVM(int progress, int uploadspeed, string taskname, string recipient, bool hasIssue, string statusMessage, TimeSpan remainingTime)
        {
            Progress = progress;
            UploadSpeed = uploadspeed;
            TaskName = taskname;
            Recipient = recipient;
            HasIssue = hasIssue;
            StatusMessage = statusMessage;
            // TimeSpan.ToString gives the invariant "c" format; 125 seconds reads "00:02:05".
            RemainingTime = remainingTime.ToString();
            // Always true, with a fixed status link, so the status link is always shown in design.
            HasStatusUri = true;
            StatusUri = @"http://www.youtube.com/";
            // Random per instance; an indeterminate bar hides the given progress value.
            IsIndeterminate = RandomBool();
            CanCancel = true;
            CanPause = true;
        }

        private static bool RandomBool()
        {
            // A new Random on each call; calls made close together may seed alike and return the
            // same result.
            return (new Random().NextDouble() > 0.5);
        }

        #endregion Constructors

        #region PropertyChanged

        /// <summary>
        /// Occurs when a property value changes.
        /// </summary>
        public event PropertyChangedEventHandler PropertyChanged;

        /// <summary>
        /// Fires the <see cref="E:PropertyChanged" /> event.
        /// </summary>
        /// <param name="name">The name.</param>
        private void OnPropertyChanged([CallerMemberName] string name = null)
        {
            // The event is copied once before the call, so a handler removed in between cannot
            // cause a null call.
            PropertyChanged?.Invoke(this, new PropertyChangedEventArgs(name));
        }

        #endregion

        /// <summary>
        /// Gets or sets the progress.
        /// </summary>
        /// <value>The progress.</value>
        public int Progress { get; set; }

        /// <summary>
        /// Gets or sets the remaining time.
        /// </summary>
        /// <value>The remaining time.</value>
        public string RemainingTime { get; set; }

        /// <summary>
        /// Gets or sets the upload speed.
        /// </summary>
        /// <value>The upload speed.</value>
        public int UploadSpeed { get; set; }

        /// <summary>
        /// Gets or sets the name of the task.
        /// </summary>
        /// <value>The name of the task.</value>
        public string TaskName { get; set; }

        /// <summary>
        /// Gets or sets the recipient.
        /// </summary>
        /// <value>The recipient.</value>
        public string Recipient { get; set; }

        /// <summary>
        /// Gets or sets the status message.
        /// </summary>
        /// <value>The status message.</value>
        public string StatusMessage { get; set; }
    }
}
