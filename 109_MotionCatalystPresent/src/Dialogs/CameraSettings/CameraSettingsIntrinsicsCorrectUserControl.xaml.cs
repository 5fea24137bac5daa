/*
 * WPF user control; constructing it does nothing beyond loading its XAML layout through
 * InitializeComponent.
 */
namespace MotionCatalyst.Present.Dialogs.CameraSettings
{
    public sealed partial class CameraSettingsIntrinsicsCorrectUserControl : System.Windows.Controls.UserControl
    {
        public CameraSettingsIntrinsicsCorrectUserControl()
        {
            InitializeComponent();
        }
    }
}
