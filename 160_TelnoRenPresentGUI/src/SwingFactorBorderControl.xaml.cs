/*
 * Code-behind for a user control whose content comes entirely from its XAML; the constructor only
 * loads that layout.
 */
using System.Windows;
using System.Windows.Controls;
using System.Windows.Ink;
using System.Windows.Media.Animation;

namespace TelnoRen.Present.GUI
{
    /// <summary>
    /// Interaction logic for SwingFactorBorderControl.xaml
    /// </summary>
    public partial class SwingFactorBorderControl : UserControl
    {
        public SwingFactorBorderControl()
        {
            InitializeComponent();
        }
    }
}
