/*
 * WPF user control whose constructor just loads its XAML markup, so its elements exist afterwards.
 */
namespace MotionCatalyst.Present.Dialogs.CameraSettings
{
    public sealed partial class CameraSettingsDirectShowCameraControlUserControl : System.Windows.Controls.UserControl
    {
        public CameraSettingsDirectShowCameraControlUserControl()
        {
            InitializeComponent();
        }
    }
}
