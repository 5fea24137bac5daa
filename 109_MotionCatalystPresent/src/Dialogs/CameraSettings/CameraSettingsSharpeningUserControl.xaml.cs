/*
 * WPF user control; its constructor only loads the XAML markup through InitializeComponent.
 */
namespace MotionCatalyst.Present.Dialogs.CameraSettings
{
    public sealed partial class CameraSettingsSharpeningUserControl : System.Windows.Controls.UserControl
    {
        public CameraSettingsSharpeningUserControl()
        {
            InitializeComponent();
        }
    }
}
