using MelraLin.DomainModel.Core;
using System;
using System.Collections.ObjectModel;
using System.Windows.Input;

namespace TelnoRen.ViewModel.Interfaces
{
    /// <summary>
    /// Take capture VM
    /// </summary>
    public interface ITakeCaptureVM : IDisposable
    {
        /// <summary>
        /// Gathering complete
        /// </summary>
        bool IsSavingComplete { get; }

        /// <summary>
        /// Progress value
        /// </summary>
        double SerializeProgress { get; }

        /// <summary>
        /// Collection of sources
        /// </summary>
        ReadOnlyObservableCollection<ITakeDataSourceCaptureVM> DataSources { get; }

        /// <summary>
        /// Is show video image
        /// </summary>
        bool ShowVideoImage { get; }

        /// <summary>
        /// Cancel button state
        /// </summary>
        bool CancelCaptureButtonIsEnabled { get; }

        /// <summary>
        /// User clicked cancel command
        /// </summary>
        ICommand CancelCommand { get; }

        /// <summary>
        /// Polaroid image source
        /// </summary>
        string PolaroidImageSource { get; }

        /// <summary>
        /// Command to open the just completed take
        /// </summary>
        ICommand OpenTakeCommand { get; }

        /// <summary>
        /// Command to finish the instant replay
        /// </summary>
        ICommand FinishInstantReplay { get; }

        /// <summary>
        /// Current state
        /// </summary>
        string State { get; }

        /// <summary>
        /// Playback VM
        /// </summary>
        IPlaybackVM PlaybackVM { get; }

        /// <summary>
        /// Playback can be started
        /// </summary>
        bool CanPlayback { get; }

        /// <summary>
        /// Is failed
        /// </summary>
        bool IsFailed { get; }

        /// <summary>
        /// Gets or sets the rating which will be applied to the saved take.
        /// </summary>
        RatingEnum Rating { get; set; }

        /// <summary>
        /// Delete take command
        /// </summary>
        ICommand DeleteTakeCommand { get; }

        /// <summary>
        /// Progress while gathering data
        /// </summary>
        double GatherBufferProgress { get; }

        /// <summary>
        /// Show playback VM
        /// </summary>
        bool ShowPlayback { get; }

        /// <summary>
        /// The list of messages that should be shown to the user.
        /// </summary>
        string InfoMessages { get; }

        /// <summary>
        /// Any info messages for the user?
        /// </summary>
        bool HasInfoMessages { get; }

        /// <summary>
        /// Deletes the take outright. DeleteTakeCommand gives the same action from the view.
        /// </summary>
        void DeleteTake();
    }
}
