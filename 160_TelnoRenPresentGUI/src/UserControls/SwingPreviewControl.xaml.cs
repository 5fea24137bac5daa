/*
 * Loads the control's markup; it adds no code of its own.
 */
using System.Windows.Controls;

namespace TelnoRen.Present.GUI.UserControls
{
    public partial class SwingPreviewControl : UserControl
    {
        public SwingPreviewControl()
        {
            InitializeComponent();
        }
    }
}
