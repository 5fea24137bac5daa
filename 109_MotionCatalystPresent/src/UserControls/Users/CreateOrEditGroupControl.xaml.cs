/*
 * Code-behind for the group editing control; it only loads the markup, and its view model handles
 * everything else.
 */
namespace MotionCatalyst.Present.UserControls.Users
{
    public partial class CreateOrEditGroupControl
    {
        public CreateOrEditGroupControl()
        {
            InitializeComponent();
        }
    }
}
