/*
 * WPF user control whose constructor does nothing except load its XAML markup through
 * InitializeComponent.
 */
namespace MotionCatalyst.Present.Dialogs.CameraSettings
{
    public sealed partial class CameraSettingsColorCorrectionMatrixUserControl : System.Windows.Controls.UserControl
    {
        public CameraSettingsColorCorrectionMatrixUserControl()
        {
            InitializeComponent();
        }
    }
}
