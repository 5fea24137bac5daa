/*
 * Code-behind that only loads the control's XAML-defined content.
 */
using System.Windows.Controls;

namespace TelnoRen.Present.GUI.StudentWindow
{
    public partial class StudentScreenControl
    {
        public StudentScreenControl()
        {
            InitializeComponent();
        }
    }
}
