using System;
using System.Windows.Input;

namespace TelnoRen.ViewModel.Interfaces
{
    /// <summary>
    /// Represents VM for incoming share request
    /// </summary>
    public interface IObvaNexInboxMessageVM
    {
        /// <summary>
        /// Command that defines what to do if incoming share request is accepted
        /// </summary>
        ICommand AcceptShareRequestCommand { get; }

        /// <summary>
        /// Sender's last name
        /// </summary>
        string SenderLastName { get; }

        /// <summary>
        /// Sender's picture Uri
        /// </summary>
        string SenderPictureUri { get; }

        /// <summary>
        /// Recipient's first name
        /// </summary>
        string RecipientFirstName { get; }

        /// <summary>
        /// Recipient's last name
        /// </summary>
        string RecipientLastName { get; }

        /// <summary>
        /// Recipient's picture Uri
        /// </summary>
        string RecipientPictureUri { get; }

        /// <summary>
        /// Recording title
        /// </summary>
        string RecordingTitle { get; }

        /// <summary>
        /// Recording picture Uri
        /// </summary>
        string RecordingPictureUri { get; }

        /// <summary>
        /// Sender's first name
        /// </summary>
        string SenderFirstName { get; }

        /// <summary>
        /// Request message
        /// </summary>
        string Message { get; }

        /// <summary>
        /// Share request date
        /// </summary>
        DateTime SentDate { get; }

        /// <summary>
        /// Recording's category
        /// </summary>
        string RecordingCategory { get; }

        /// <summary>
        /// Command that defines what to do if incoming share request is discarded
        /// </summary>
        ICommand DiscardCommand { get; }

        /// <summary>
        /// Command that defines what to do if incoming share request should be imported
        /// </summary>
        ICommand ImportCommand { get; }

        /// <summary>
        /// Download progress as a whole number.
        /// </summary>
        int DownloadProgress { get; set; }

        /// <summary>
        /// True while a download of the shared recording is running.
        /// </summary>
        bool IsDownloading { get; set; }

        /// <summary>
        /// True when the download progress cannot be measured. The view should then ignore
        /// DownloadProgress.
        /// </summary>
        bool IsIndeterminate { get; set; }

        /// <summary>
        /// Whether a download may be started now.
        /// </summary>
        bool CanDownload { get; set; }
    }
}
