/*
 * Code-behind for a WPF user control whose constructor only loads its XAML-defined layout.
 */
using System.Windows;
using System.Windows.Controls;

namespace TelnoRen.Present.GUI.Dialogs
{
    public partial class ForcePlateStackPanelControl : UserControl
    {
        public ForcePlateStackPanelControl()
        {
            InitializeComponent();
        }
    }
}
