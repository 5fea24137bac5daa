/*
 * Code-behind for a WPF user control that adds no logic; its constructor only loads the layout
 * declared in the matching XAML.
 */
using System.Windows.Controls;

namespace MotionCatalyst.Present.UserControls.DataBoxes.MultipleForces
{
    public sealed partial class DataBoxControlMultipleForces : UserControl
    {
        public DataBoxControlMultipleForces()
        {
            InitializeComponent();
        }
    }
}
