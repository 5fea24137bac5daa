/*
 * Code-behind with no logic beyond building its XAML-defined visual tree in the constructor.
 */
namespace MotionCatalyst.Present.UserControls
{
    public sealed partial class CaptureInfoControl
    {
        public CaptureInfoControl()
        {
            InitializeComponent();
        }
    }
}
