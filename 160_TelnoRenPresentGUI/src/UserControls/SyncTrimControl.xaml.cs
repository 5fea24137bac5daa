using System.Windows;
using System.Windows.Controls;
using System.Windows.Controls.Primitives;
using System.Windows.Input;
using TelnoRen.Common;

namespace TelnoRen.Present.GUI.UserControls
{
    /// <summary>
    /// To be used to enable a user to trim a media video based on a video Sync point
    /// </summary>
    public partial class SyncTrimControl : UserControl
    {
        /// <summary>
        /// Cleared on every release; capture is only taken while it is false.
        /// </summary>
        private bool _isDragging;
        private Thumb _videoSliderThumb;

        public SyncTrimControl()
        {
            InitializeComponent();
        }

        private void SyncSlider_ValueChanged(object sender, RoutedPropertyChangedEventArgs<double> e)
        {
        }

        private void OnSyncSliderOnThumbDragValueChange(double obj)
        {
        }

        private void PreviewMouseLeftButtonUp(object sender, MouseButtonEventArgs e)
        {
            // stop event handling for this mouse object
            Mouse.Capture(SyncPointButton, CaptureMode.None);
            // Reset so the next press can capture the button again.
            _isDragging = false;
        }

        private void PreviewMouseLeftButtonDown(object sender, MouseButtonEventArgs e)
        {
            // start event handling for this mouse object
            if (!_isDragging)
            {
                // While captured, mouse events go to the sync point button even when the pointer
                // leaves it, until release.
                Mouse.Capture(SyncPointButton);
            }
        }      
    }
}
