/*
 * WPF user control whose code-behind only calls InitializeComponent in the constructor to build
 * the content declared in its XAML.
 */
using Xceed.Wpf.Toolkit.PropertyGrid.Editors;

namespace MotionCatalyst.Present.Dialogs.CameraSettings
{
    public sealed partial class CameraSettingsDirectShowSettingsUserControl : System.Windows.Controls.UserControl
    {
        public CameraSettingsDirectShowSettingsUserControl()
        {
            InitializeComponent();
        }
    }
}
