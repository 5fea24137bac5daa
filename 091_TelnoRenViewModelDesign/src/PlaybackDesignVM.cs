/*
 * Design-time playback view model. The constructor builds two slider view models, position (0 to
 * 5, at 2) and rate (0 to 1, at 0.75), then fills the frame counters and current time from a fixed
 * 3.5-second position. IsPlaying emits false once and completes. Dispose, Enable and Disable do
 * nothing. DragSliderDesignVM, defined alongside, is the slider type both sliders use.
 */
using System;
using System.Diagnostics.CodeAnalysis;
using System.Reactive;
using System.Reactive.Linq;
using System.Windows.Input;
using MelraLin.Utils;
using JetBrains.Annotations;
using ReactiveUI;
using TelnoRen.Utilities;
using TelnoRen.ViewModel.Interfaces;

namespace TelnoRen.ViewModel.Design
{
    /// <summary>
    /// Design ViewModel for Playback.
    /// </summary>
    /// <seealso cref="IPlaybackVM" />
    [SuppressMessage("ReSharper", "UnusedMember.Local")]
    [UsedImplicitly]
    public sealed class PlaybackDesignVM : IPlaybackVM
    {
        #region Properties
        /// <inheritdoc />
        public bool IsVideoPlaybackControlsEnabled { get; set; }
        /// <inheritdoc />
        public bool PlayButtonChecked { get; set; }
        /// <inheritdoc />
        public ICommand? StopCommand { get; private set; }

        /// <inheritdoc />
        public ICommand? StepBackwardCommand { get; private set; }

        /// <inheritdoc />
        public ICommand? TogglePlayCommand { get; private set; }

        /// <inheritdoc />
        public ICommand? StepForwardCommand { get; private set; }

        /// <inheritdoc />
        public long FramesCurrent { get; set; }

        /// <inheritdoc />
        public long FramesTotal { get; set; }

        /// <inheritdoc />
        public TimeSpan TimeCurrent { get; set; }

        public IDragSliderVM RateSliderVM { get; set; }

        public IDragSliderVM PositionSliderVM { get; set; }
        public bool LoopPlayback { get; set; } = false;

        /// <summary>
        /// Observable.Return emits a single false and then completes, and each read of the property
        /// creates a new such observable.
        /// </summary>
        public IObservable<bool> IsPlaying => Observable.Return(false);
        #endregion
        #region Constructors

        /// <summary>
        /// Constructs a new instance of the PlaybackDesignVM class.
        /// </summary>
        public PlaybackDesignVM()
        {
            // Minimum is not set, so it stays 0: the range is 0 to 5 with the thumb at 2, in steps
            // of 0.01.
            PositionSliderVM = new DragSliderDesignVM
            {
                Maximum = 5.0,
                Value = 2.0,
                TickFrequency = 0.01,
            };

            RateSliderVM = new DragSliderDesignVM
            {
                Maximum = 1.0,
                Value = 0.75,
                TickFrequency = 0.01,
            };

            // 3500 ms runs through VideoPlaybackUpdateGui below and sets the frame counters and
            // the time.
            VideoPlaybackUpdateGui(TimeSpan.FromMilliseconds(3500.0));
        }
        #endregion
        public void Dispose()
        {
        }
        #region Public Methods
        public void Disable()
        {

        }

        public void Enable()
        {
        }
        #endregion

        #region Private Methods
        /// <summary>
        /// Updates GUI when video playback time has changed.
        /// </summary>
        /// <param name="time"></param>
        private void VideoPlaybackUpdateGui(TimeSpan time)
        {
            // Fixed 16 ms frame time; TotalMilliseconds gives the double 16.0 used as the divisor
            // below.
            var frameTimeMilliseconds = TimeSpan.FromMilliseconds(16).TotalMilliseconds;
            // An int, but dividing it by the double frame time below is a floating-point division.
            var limit = 10;

            // The zero check prevents a division that yields infinity, which Convert.ToInt32
            // rejects with an OverflowException. Convert.ToInt32 rounds to the nearest integer:
            // 3500 / 16 = 218.75 becomes 219.
            var f = frameTimeMilliseconds == 0 ? 0 : Convert.ToInt32(time.TotalMilliseconds / frameTimeMilliseconds);
            // 10 / 16 = 0.625; Math.Ceiling raises it to 1, so n is 1.
            var n = frameTimeMilliseconds == 0 ? 0 : Convert.ToInt32(Math.Ceiling(limit / frameTimeMilliseconds));

            FramesTotal = n;
            FramesCurrent = f;
            // Keeps the exact input time (3.5 s here), not a time rebuilt from the rounded frame
            // count.
            TimeCurrent = time;
        }
        #endregion
    }
    /// <summary>
    /// Slider view model used by both playback sliders. It derives from ReactiveObject, but its
    /// members are plain auto-properties, so setting them raises no change notification.
    /// </summary>
    [UsedImplicitly]
    public sealed class DragSliderDesignVM : ReactiveObject, IDragSliderVM
    {
        #region Properties
        public double Maximum { get; set; }
        public double Minimum { get; set; }
        public ICommand? ThumbDragStopCommand { get; private set; }
        public ICommand? ThumbDragStartCommand { get; private set; }
        public double TickFrequency { get; set; }
        public double Value { get; set; }

        public void Dispose()
        {
        }

        public double ThumbDragValue { get; set; }

        #endregion
    }
}
