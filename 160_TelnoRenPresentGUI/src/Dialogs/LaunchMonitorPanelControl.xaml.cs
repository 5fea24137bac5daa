/*
 * Code-behind for a user control that only loads its markup; everything it shows comes from XAML.
 */
using System.Windows.Controls;

namespace TelnoRen.Present.GUI.Dialogs
{
    /// <summary>
    /// Interaction logic for LaunchMonitorPanelControl.xaml
    /// </summary>
    public partial class LaunchMonitorPanelControl : UserControl
    {
        public LaunchMonitorPanelControl()
        {
            InitializeComponent();
        }
    }
}
