/*
 * WPF user control with only a constructor, which loads the layout declared in XAML.
 */
namespace MotionCatalyst.Present.Dialogs.CameraSettings
{
    public sealed partial class CameraSettingsGenICamUserControl : System.Windows.Controls.UserControl
    {
        public CameraSettingsGenICamUserControl()
        {
            InitializeComponent();
        }
    }
}
