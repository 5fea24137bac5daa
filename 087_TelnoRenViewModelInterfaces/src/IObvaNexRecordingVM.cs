using System;
using System.Windows.Input;

namespace TelnoRen.ViewModel.Interfaces
{
    /// <summary>
    /// Represents view model for online recording
    /// </summary>
    public interface IObvaNexRecordingVM : IDisposable
    {
        /// <summary>
        /// Starts downloading this recording to the local machine.
        /// </summary>
        ICommand DownloadRecordingCommand { get; }

        /// <summary>
        /// Recording title
        /// </summary>
        public string Title { get; }

        /// <summary>
        /// Recording comment
        /// </summary>
        public string Comment { get; }

        /// <summary>
        /// The URI for the thumbnail image like a .jpg.
        /// Empty if none is available.
        /// </summary>
        public string ThumbnailUri { get; }

        /// <summary>
        /// Latitude
        /// </summary>
        public decimal? Latitude { get; }

        /// <summary>
        /// Longitude
        /// </summary>
        public decimal? Longitude { get; }

        /// <summary>
        /// Recorded date/time
        /// </summary>
        public DateTime RecordedDateTime { get; }

        /// <summary>
        /// Last modified date/time
        /// </summary>
        public DateTime LastModifiedDateTime { get; }

        /// <summary>
        /// Hand of the swing, kept as a plain string.
        /// </summary>
        public string Hand { get; }

        /// <summary>
        /// Club type, kept as a plain string.
        /// </summary>
        public string ClubType { get; }

        /// <summary>
        /// Deletes this online recording.
        /// </summary>
        ICommand DeleteRecordingCommand { get; }

        /// <summary>
        /// Download progress as a whole number.
        /// </summary>
        int DownloadProgress { get; set; }

        /// <summary>
        /// True while this recording is downloading.
        /// </summary>
        bool IsDownloading { get; set; }

        /// <summary>
        /// True when the download progress cannot be measured. The view should then ignore
        /// DownloadProgress.
        /// </summary>
        bool IsIndeterminate { get; set; }

        /// <summary>
        /// Kind of recording. The explorer keeps recordings, lessons and tour swings in separate
        /// collections.
        /// </summary>
        RecordingType RecordingType { get; set; }
    }
}
