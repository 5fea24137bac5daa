/*
 * WPF user control whose constructor only calls InitializeComponent, loading its XAML-defined
 * element tree.
 */
namespace MotionCatalyst.Present.Dialogs.CameraSettings
{
    public sealed partial class CameraSettingsMirrorRotateUserControl : System.Windows.Controls.UserControl
    {
        public CameraSettingsMirrorRotateUserControl()
        {
            InitializeComponent();
        }
    }
}
