/*
 * Backs a WPF user control whose constructor only loads its XAML-defined layout.
 */
using System.Windows.Controls;

namespace TelnoRen.Present.GUI
{
    public partial class CaptureProgressUserControl : UserControl
    {
        public CaptureProgressUserControl()
        {
            InitializeComponent();
        }
    }
}
