/*
 * Plain WPF user control whose constructor calls InitializeComponent to build the XAML-declared
 * content, and nothing more.
 */
namespace MotionCatalyst.Present.Dialogs.CameraSettings
{
    public sealed partial class CameraSettingsDirectShowProcAmpUserControl : System.Windows.Controls.UserControl
    {
        public CameraSettingsDirectShowProcAmpUserControl()
        {
            InitializeComponent();
        }
    }
}
