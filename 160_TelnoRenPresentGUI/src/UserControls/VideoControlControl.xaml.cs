/*
 * Code-behind for the playback control bar; its two methods switch the control and each of its
 * playback widgets on or off together.
 */
using System.Windows.Media.Animation;
using TelnoRen.Model.Analysis.Managers;
using TelnoRen.Model.Playback;
using TelnoRen.Model.State;
using TelnoRen.Present.GUI.CustomControls;
using TelnoRen.Video;
using TelnoRen.Video.GUI;

namespace TelnoRen.Present.GUI.UserControls {
    public partial class VideoControlControl {
        public void DisablePlaybackGUI() {
            // Besides the root's IsEnabled, each slider and button gets its own local value. A
            // newly added widget must be listed in both methods to stay in step.
            const bool v = false;
            IsEnabled = v;
            VideoSliderControl.VideoSlider.IsEnabled = v;
            VideoSliderControl.BookmarkCanvas.IsEnabled = v;
            LockToggleButton.IsEnabled = v;
            ToStartButton.IsEnabled = v;
            PlayButton.IsEnabled = v;
            StepBackwardButton.IsEnabled = v;
            StepForwardButton.IsEnabled = v;
            TempoSlider.IsEnabled = v;
        }

        public void EnablePlaybackGUI() {
            // Mirrors DisablePlaybackGUI over the same widget list.
            const bool v = true;
            IsEnabled = v;
            VideoSliderControl.VideoSlider.IsEnabled = v;
            VideoSliderControl.BookmarkCanvas.IsEnabled = v;
            LockToggleButton.IsEnabled = v;
            ToStartButton.IsEnabled = v;
            PlayButton.IsEnabled = v;
            StepBackwardButton.IsEnabled = v;
            StepForwardButton.IsEnabled = v;
            TempoSlider.IsEnabled = v;
        }

        public VideoControlControl() {
            InitializeComponent();
        }
    }
}
