/*
 * Code-behind whose constructor only loads the markup-defined content; all behaviour lives in
 * XAML.
 */
namespace MotionCatalyst.Present.UserControls
{
    public sealed partial class CaptureStateIndicatorControl
    {
        public CaptureStateIndicatorControl()
        {
            InitializeComponent();
        }
    }
}
