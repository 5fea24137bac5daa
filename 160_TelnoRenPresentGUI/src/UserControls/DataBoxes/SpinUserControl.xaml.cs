/*
 * Code-behind whose constructor only loads this WPF control's XAML-defined content.
 */
using System.Windows.Controls;

namespace TelnoRen.Present.GUI.UserControls.DataBoxes
{
    public partial class SpinUserControl : UserControl
    {
        public SpinUserControl()
        {
            this.InitializeComponent();
        }
    }
}
