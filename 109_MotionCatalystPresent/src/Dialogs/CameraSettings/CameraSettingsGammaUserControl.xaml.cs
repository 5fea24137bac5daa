/*
 * WPF user control whose constructor only loads its XAML markup through InitializeComponent.
 */
namespace MotionCatalyst.Present.Dialogs.CameraSettings
{
    public sealed partial class CameraSettingsGammaUserControl : System.Windows.Controls.UserControl
    {
        public CameraSettingsGammaUserControl()
        {
            InitializeComponent();
        }
    }
}
