/*
 * Code-behind for a WPF user control; its constructor only loads the XAML markup.
 */
using System.Windows;
using System.Windows.Controls;
using System.Windows.Ink;
using TelnoRen.Model;
using TelnoRen.Present.GUI.UserControls;

namespace TelnoRen.Present.GUI
{
    public partial class DataBoxNormalSizedRotationalForceControl : UserControl
    {
        public DataBoxNormalSizedRotationalForceControl()
        {
            // Builds the element tree defined in the markup and connects its named elements to
            // generated fields.
            InitializeComponent();
        }
    }
}
