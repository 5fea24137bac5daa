using System.Windows.Input;

namespace TelnoRen.ViewModel.Interfaces
{
    /// <summary>
    /// Online video VM
    /// </summary>
    public interface IOnlineVideoVM
    {
        /// <summary>
        /// Video title
        /// </summary>
        string Title { get; set; }

        /// <summary>
        /// Video thumbnail source
        /// </summary>
        string ThumbnailSource { get; set; }

        /// <summary>
        /// Video source
        /// </summary>
        string VideoSource { get; set; }

        /// <summary>
        /// Command to download a video
        /// </summary>
        ICommand DownloadCommand { get; }

        /// <summary>
        /// Command to delete a video
        /// </summary>
        ICommand DeleteCommand { get; }

        /// <summary>
        /// Get or sets video download progress.
        /// </summary>
        double DownloadProgress { get; set; }

        /// <summary>
        /// Command to cancel video downloading process
        /// </summary>
        ICommand CancelDownloadCommand { get; }

        /// <summary>
        /// We should be able to download a video only if it isn't already downloaded and it isn't currently downloading.
        /// </summary>
        bool CanDownload { get; }

        /// <summary>
        /// Are we currently downloading state
        /// </summary>
        bool IsDownloading { get; }

        /// <summary>
        /// Is the video downloaded
        /// </summary>
        bool IsDownloaded { get; }
    }
}
