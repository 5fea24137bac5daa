/*
 * Code-behind for a WPF control whose construction just builds its XAML-declared element tree.
 */
using System.Windows.Controls;

namespace TelnoRen.Present.GUI.UserControls.DataBoxes
{
    public partial class SwingFactorBorderControl : UserControl
    {
        public SwingFactorBorderControl()
        {
            this.InitializeComponent();
        }
    }
}
