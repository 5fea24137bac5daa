/*
 * Hosts the swing preview markup as a WPF user control; its constructor only loads the
 * XAML-defined content.
 */
using System.Windows.Controls;
using TelnoRen.Model.StanceData;

namespace TelnoRen.Present.GUI
{
    /// <summary>
    /// Interaction logic for SwingPreviewControl.xaml
    /// </summary>
    public partial class SwingPreviewControl : UserControl
    {
        public SwingPreviewControl()
        {
            InitializeComponent();
        }
    }
}
