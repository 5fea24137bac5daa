/*
 * Code-behind for the control that switches the current student; it only loads the markup.
 */
namespace MotionCatalyst.Present.UserControls.Users
{
    public partial class ChangeStudentViewPortControl
    {
        public ChangeStudentViewPortControl()
        {
            InitializeComponent();
        }
    }
}
