/*
 * WPF user control with no logic of its own; all of its content is declared in XAML.
 */
using System.Windows;
using System.Windows.Controls;
using UserControl = System.Windows.Controls.UserControl;

namespace TelnoRen.Present.GUI.UserControls.DataBoxes.SwingDynamics
{
    /// <summary>
    /// Interaction logic for DataBoxSwingDynamicsControl.xaml
    /// </summary>
    public partial class DataBoxSwingDynamicsControl : UserControl
    {
        public DataBoxSwingDynamicsControl()
        {
            // Must run first in the constructor so the elements named in the markup exist before
            // any code uses them.
            InitializeComponent();
        }
    }
}
