using System;
using System.Windows.Input;

namespace TelnoRen.ViewModel.Interfaces
{
    /// <summary>
    /// Playback VM
    /// </summary>
    public interface IPlaybackVM : IDisposable
    {
        /// <summary>
        /// Get a value indicating whether the playback controls for video are enabled.
        /// </summary>
        bool IsVideoPlaybackControlsEnabled { get; }

        /// <summary>
        /// Get or set a value indicating whether play button is manually checked or not
        /// </summary>
        bool PlayButtonChecked { get; set; }

        /// <summary>
        /// Get the position slider VM
        /// </summary>
        IDragSliderVM PositionSliderVM { get; }

        /// <summary>
        /// Get the playback rate slider VM
        /// </summary>
        IDragSliderVM RateSliderVM { get; }
        
        /// <summary>
        /// Get the step backward command
        /// </summary>
        ICommand StepBackwardCommand { get; }

        /// <summary>
        /// Get the step forward command
        /// </summary>
        ICommand StepForwardCommand { get; }

        /// <summary>
        /// Stop command
        /// </summary>
        ICommand StopCommand { get; }

        /// <summary>
        /// Toggle play command
        /// </summary>
        ICommand TogglePlayCommand { get; }

        /// <summary>
        /// Current frame
        /// </summary>
        long FramesCurrent { get; }

        /// <summary>
        /// Total frames
        /// </summary>
        long FramesTotal { get; }

        /// <summary>
        /// Time current
        /// </summary>
        TimeSpan TimeCurrent { get; }
        
        /// <summary>
        /// Gets or Sets boolean indicating whether playback will loop
        /// </summary>
        bool LoopPlayback { get; set; }

        ///<summary>
        /// Observable indicating whether playback is playing
        ///</summary>
        System.IObservable<bool> IsPlaying { get; }

        /// <summary>
        /// Disable this VM
        /// </summary>
        void Disable();

        /// <summary>
        /// Enable this VM
        /// </summary>
        void Enable();
    }
}
