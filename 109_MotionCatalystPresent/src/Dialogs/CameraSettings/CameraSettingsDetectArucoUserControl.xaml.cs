/*
 * WPF user control; its constructor only calls InitializeComponent to load the XAML-defined
 * layout.
 */
namespace MotionCatalyst.Present.Dialogs.CameraSettings
{
    public sealed partial class CameraSettingsDetectArucoUserControl : System.Windows.Controls.UserControl
    {
        public CameraSettingsDetectArucoUserControl()
        {
            InitializeComponent();
        }
    }
}
