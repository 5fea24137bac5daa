/*
 * Code-behind for a layout menu control that only loads its XAML.
 */
using System.Windows.Controls;

namespace MotionCatalyst.Present.UserControls.Menu
{
    public partial class LayoutControl : UserControl
    {
        public LayoutControl()
        {
            InitializeComponent();
        }
    }
}
