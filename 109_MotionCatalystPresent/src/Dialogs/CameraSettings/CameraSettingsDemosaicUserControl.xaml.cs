/*
 * WPF user control; constructing it only loads its XAML layout through InitializeComponent,
 * nothing more.
 */
namespace MotionCatalyst.Present.Dialogs.CameraSettings
{
    public sealed partial class CameraSettingsDemosaicUserControl : System.Windows.Controls.UserControl
    {
        public CameraSettingsDemosaicUserControl()
        {
            InitializeComponent();
        }
    }
}
