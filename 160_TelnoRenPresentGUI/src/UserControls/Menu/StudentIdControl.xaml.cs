/*
 * Code-behind that only loads the control's markup-defined content.
 */
using System.Windows.Controls;

namespace TelnoRen.Present.GUI.UserControls.Menu
{
    public partial class StudentIdControl : UserControl
    {
        public StudentIdControl()
        {
            InitializeComponent();
        }
    }
}
