/*
 * Code-behind for a playback control whose button toggles a speed popup. The popup's own Opened
 * and Closed events keep _isPopupOpen true to its state, so the toggle stays correct even after
 * the popup closes without the button.
 */
using System.Windows;
using System.Windows.Automation.Peers;
using System.Windows.Controls;
using MelraLin.WpfFramework.Automation;

namespace MotionCatalyst.Present.UserControls {
    public sealed partial class VideoPlaybackControl: UserControl {
        private bool _isPopupOpen;

        public VideoPlaybackControl() {
            InitializeComponent();

            SpeedPopup.Closed += (_, _) => { _isPopupOpen = false; };
            SpeedPopup.Opened += (_, _) => { _isPopupOpen = true; };
        }

        protected override AutomationPeer OnCreateAutomationPeer() {
            return new UserControlDisableAutomationPeer(this);
        }

        private void ShowHideSpeedPopup(object sender, RoutedEventArgs e) {
            _isPopupOpen = !_isPopupOpen;
            SpeedPopup.IsOpen = _isPopupOpen;
        }
    }
}
