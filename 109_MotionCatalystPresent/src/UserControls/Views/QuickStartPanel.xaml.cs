/*
 * Code-behind for the quick-start panel; it only loads the markup.
 */
namespace MotionCatalyst.Present.UserControls.Views
{
    public partial class QuickStartPanel
    {
        public QuickStartPanel()
        {
            InitializeComponent();
        }
    }
}
