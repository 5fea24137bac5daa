/*
 * Code-behind for a WPF user control with no logic of its own; the constructor only loads the
 * layout declared in the matching XAML.
 */
using System.Windows.Controls;

namespace MotionCatalyst.Present.UserControls.DataBoxes.SwingDynamics
{
    public sealed partial class DataBoxSwingDynamicsControlHelp : UserControl
    {
        public DataBoxSwingDynamicsControlHelp()
        {
            InitializeComponent();
        }
    }
}
