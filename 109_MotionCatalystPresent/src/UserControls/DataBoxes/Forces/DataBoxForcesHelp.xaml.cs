/*
 * Code-behind for a forces help panel that only loads its XAML markup.
 */
using System.Windows.Controls;

namespace MotionCatalyst.Present.UserControls.DataBoxes.Forces
{
    public partial class DataBoxForcesHelp : UserControl
    {
        public DataBoxForcesHelp()
        {
            InitializeComponent();
        }
    }
}
