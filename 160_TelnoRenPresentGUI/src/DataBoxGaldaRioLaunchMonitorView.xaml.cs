/*
 * Code-behind for a WPF user control whose constructor only loads the layout defined in its XAML.
 */
using System.Windows.Controls;

namespace TelnoRen.Present.GUI
{
    /// <summary>
    /// Interaction logic for DataBoxGaldaRioLaunchMonitorView.xaml
    /// </summary>
    public partial class DataBoxGaldaRioLaunchMonitorView : UserControl
    {
        public DataBoxGaldaRioLaunchMonitorView()
        {
            InitializeComponent();
        }
    }
}
