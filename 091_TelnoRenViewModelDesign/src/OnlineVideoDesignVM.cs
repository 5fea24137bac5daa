/*
 * Design-time view model for one online video entry. Title, thumbnail and video source keep
 * backing fields and raise change notifications through ReactiveUI when they change. The commands,
 * progress and download flags are plain auto-properties that no constructor assigns, so they keep
 * their default values.
 */
using System.Windows.Input;
using JetBrains.Annotations;
using ReactiveUI;
using TelnoRen.ViewModel.Interfaces;

namespace TelnoRen.ViewModel.Design
{
    /// <summary>
    /// ViewModel for an online video.
    /// </summary>
    [UsedImplicitly]
    public sealed class OnlineVideoDesignVM : ReactiveObject, IOnlineVideoVM
    {
        private string? _title;
        private string? _thumbnailSource;
        private string? _videoSource;

        #region Properties

        /// <inheritdoc />
        public string? Title
        {
            get => _title;
            // RaiseAndSetIfChanged stores the value and notifies bindings only when it differs, so
            // setting the same title twice raises one notification.
            set => this.RaiseAndSetIfChanged(ref _title, value);
        }

        /// <inheritdoc />
        public string? ThumbnailSource

        {
            get => _thumbnailSource;
            set => this.RaiseAndSetIfChanged(ref _thumbnailSource, value);
        }

        /// <inheritdoc />
        public string? VideoSource
        {
            get => _videoSource;
            set => this.RaiseAndSetIfChanged(ref _videoSource, value);
        }

        /// <inheritdoc />
        public ICommand? DownloadCommand { get; set; }


        /// <inheritdoc />
        public ICommand? DeleteCommand { get; set; }

        /// <inheritdoc />
        public double DownloadProgress { get; set; }

        /// <inheritdoc />
        public ICommand? CancelDownloadCommand { get; private set; }

        /// <inheritdoc />
        public bool CanDownload { get; private set; }

        /// <inheritdoc />
        public bool IsDownloading { get; set; }

        /// <summary>
        /// Private setter and no constructor to assign it, so, like CanDownload, it stays false.
        /// </summary>
        public bool IsDownloaded { get; private set; }

        #endregion
    }
}
