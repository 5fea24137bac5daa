/*
 * WPF user control; the constructor only runs InitializeComponent, loading the XAML markup that
 * defines it.
 */
namespace MotionCatalyst.Present.Dialogs.CameraSettings
{
    public sealed partial class CameraSettingsDirectShowVideoDecoderUserControl : System.Windows.Controls.UserControl
    {
        public CameraSettingsDirectShowVideoDecoderUserControl()
        {
            InitializeComponent();
        }
    }
}
