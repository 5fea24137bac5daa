/*
 * Code-behind for a WPF user control that only loads its XAML-defined layout when constructed.
 */
using System.Windows;
using System.Windows.Controls;
using System.Windows.Media.Animation;

namespace TelnoRen.Present.GUI
{
    /// <summary>
    /// Interaction logic for QuickEmailUserControl.xaml
    /// </summary>
    public partial class QuickEmailUserControl : UserControl
    {
        public QuickEmailUserControl()
        {
            // This must run before any element named in the XAML is used.
            InitializeComponent();
        }
    }
}
