/*
 * Code-behind that only loads this control's XAML-defined layout through InitializeComponent.
 */
namespace MotionCatalyst.Present.UserControls
{
    public sealed partial class CameraTabsContentControl
    {
        public CameraTabsContentControl()
        {
            InitializeComponent();
        }
    }
}
