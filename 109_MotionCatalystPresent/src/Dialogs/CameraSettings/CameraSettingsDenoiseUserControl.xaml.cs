/*
 * WPF user control whose construction consists solely of loading its XAML markup via
 * InitializeComponent.
 */
namespace MotionCatalyst.Present.Dialogs.CameraSettings
{
    public sealed partial class CameraSettingsDenoiseUserControl : System.Windows.Controls.UserControl
    {
        public CameraSettingsDenoiseUserControl()
        {
            InitializeComponent();
        }
    }
}
