/*
 * Code-behind for the test report view; it only loads the markup.
 */
namespace MotionCatalyst.Present.UserControls.Views
{
    public partial class TestReportModeView
    {
        public TestReportModeView()
        {
            InitializeComponent();
        }
    }
}
