/*
 * Code-behind for the new-student-or-group choice control; it only loads the markup.
 */
namespace MotionCatalyst.Present.UserControls.Users
{
    public partial class ChooseNewStudentOrGroupControl
    {
        public ChooseNewStudentOrGroupControl()
        {
            InitializeComponent();
        }
    }
}
