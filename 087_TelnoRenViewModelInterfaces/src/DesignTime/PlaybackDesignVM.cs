/*
 * Design-time playback model that shows a fixed moment in a five-second clip. The constructor sets
 * the slider maximum to 5000 milliseconds and then calls VideoPlaybackUpdateGui for 3500
 * milliseconds, which fills the slider value and both labels. Enable, Disable and Dispose do
 * nothing. Commands, Bookmarks and SelectedViewPort stay null.
 */
using System;
using System.Windows;
using System.Windows.Input;
using TelnoRen.Model.Interfaces;

namespace TelnoRen.ViewModel.Interfaces.DesignTime
{
	public class PlaybackDesignVM : IPlaybackVM
	{
		/// <summary>
		/// Declared for the interface but never raised here.
		/// </summary>
		public event Action<double> PositionSliderMaximumChanged;

		public PlaybackDesignVM()
		{
			// Must be set before the call below, because VideoPlaybackUpdateGui reads
			// PositionSliderMaximum to compute the end frame.
			PositionSliderMaximum = TimeSpan.FromSeconds(5).TotalMilliseconds;
			// Traced: 3500/16 = 218.75 rounds to frame 219, and ceiling(5000/16 = 312.5) = 313, so
			// the frame label reads "219/313" and the time label reads "00:03:500".
			VideoPlaybackUpdateGui(TimeSpan.FromMilliseconds(3500), true);
		}
        
        /// <summary>Simulates disabling this view model.</summary>
        public void Disable()
        {
            
        }
        
        /// <summary>Simulates enabling this view model.</summary>
		public void Enable()
        {
            
        }

        #region IDisposable Members

        public void Dispose()
        {
        }

        #endregion

        private void VideoPlaybackUpdateGui(TimeSpan time, bool updateSlider)
        {
            double frameTime = TimeSpan.FromMilliseconds(16).TotalMilliseconds; // 60 fps
            // Uses the Minutes, Seconds and Milliseconds components rather than totals, so any
            // hours part of the time never appears in the label.
            int seconds = time.Seconds;
            int milliseconds = time.Milliseconds;
            int minutes = time.Minutes;
            // Holds the slider maximum in milliseconds, which is then divided by frameTime to get
            // a frame count.
            int endInFrames = Convert.ToInt32(PositionSliderMaximum);
            // Guards against dividing by zero; Convert.ToInt32 rounds to the nearest whole number
            // instead of truncating.
            int frameNumber =  frameTime == 0 ? 0 : Convert.ToInt32(time.TotalMilliseconds / frameTime);
            int endNumber =  frameTime == 0 ? 0 : Convert.ToInt32(Math.Ceiling(endInFrames / frameTime));
            
            // Only when updateSlider is true is the slider moved; the labels are refreshed either
            // way.
            if (updateSlider) PositionSliderValue = time.TotalMilliseconds;
            VideoFrameLabelText = String.Format("{0}/{1}", frameNumber, endNumber);
            VideoTimeLabelText = String.Format("{0:00}:{1:00}:{2:000}", minutes, seconds, milliseconds);
        }

        public IBookmarksVM Bookmarks { get; private set; }

        #region Playback Buttons Data

        public bool IsVideoPlaybackControlsEnabled { get; set; }

        public ICommand StopCommand { get; private set; }

        public ICommand StepBackwardCommand { get; private set; }

        public bool PlayButtonChecked { get; set; }

        public ICommand TogglePlayCommand { get; private set; }

        public bool LinkedPlaybackAvailable { get; set; }

        public ICommand LinkedPlaybackCommand { get; private set; }

        public ICommand StepForwardCommand { get; private set; }

        #endregion

        #region Position Slider Data

        public double PositionSliderValue { get; set; }

        public double PositionSliderMaximum { get; set; }

        public ICommand PositionSliderThumbDragStartCommand { get; private set; }

        public ICommand PositionSliderThumbDragStopCommand { get; private set; }

        public ICommand PositionSliderThumbDragValueCommand { get; private set; }

        #endregion

        #region Rate Slider Data

        public double RateSliderValue { get; set; }

        public ICommand RateSliderThumbDragStartCommand { get; private set; }

        public ICommand RateSliderThumbDragStopCommand { get; private set; }

        public ICommand RateSliderThumbDragValueCommand { get; private set; }

        #endregion

        #region Video Text Labels

        public string VideoFrameLabelText { get; set; }

        public string VideoTimeLabelText { get; set; }

        public double PositionSliderTickFrequency { get; set; }

        public ViewPort? SelectedViewPort { get; set; }

        public bool LinkedPlaybackEnabled { get; set; }

        public event Action<bool> LinkedPlaybackEnabledChanged;

        #endregion
    }
}
