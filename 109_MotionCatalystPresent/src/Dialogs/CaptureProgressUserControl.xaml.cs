/*
 * Toggles SpeedPopup open and closed, keeping _isPopupOpen in step with the popup's own Opened and
 * Closed events.
 */
using System.Windows;
using System.Windows.Controls;
using System.Windows.Threading;
using TelnoRen.Utilities.Processes;
using TelnoRen.ViewModel.Interfaces;
using MelraLin.WpfFramework.Controls;
using MotionCatalyst.Present.Converters;

namespace MotionCatalyst.Present.Dialogs 
{ 
    public sealed partial class CaptureProgressUserControl : UserControl
    {
        private bool _isPopupOpen;

        public CaptureProgressUserControl()
        {
            InitializeComponent();
            // Without these handlers, a popup closed other than by the toggle would leave the flag
            // true, and the next toggle would close it instead of opening it.
            SpeedPopup.Closed += (_, _) => _isPopupOpen = false;
            SpeedPopup.Opened += (_, _) => _isPopupOpen = true;
        }

        private void ShowHideSpeedPopup(object sender, RoutedEventArgs e)
        {
            _isPopupOpen = !_isPopupOpen;
            SpeedPopup.IsOpen = _isPopupOpen;
        }
    }
}
