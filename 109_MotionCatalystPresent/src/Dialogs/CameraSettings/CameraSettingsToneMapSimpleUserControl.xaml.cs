/*
 * WPF user control whose constructor does nothing beyond loading its XAML markup via
 * InitializeComponent.
 */
namespace MotionCatalyst.Present.Dialogs.CameraSettings
{
    public sealed partial class CameraSettingsToneMapSimpleUserControl : System.Windows.Controls.UserControl
    {
        public CameraSettingsToneMapSimpleUserControl()
        {
            InitializeComponent();
        }
    }
}
