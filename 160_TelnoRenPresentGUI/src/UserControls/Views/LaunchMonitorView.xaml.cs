/*
 * Code-behind for the launch monitor user control; its constructor only loads the markup and adds
 * no logic of its own.
 */
using System.Windows;
using System.Windows.Controls;
using System.Windows.Ink;
using System.Windows.Media.Animation;
using TelnoRen.Model.Interfaces;
using TelnoRen.Present.MyControls;

namespace TelnoRen.Present.GUI.UserControls.Views
{
    public partial class LaunchMonitorView : UserControl
    {
        public LaunchMonitorView()
        {
            InitializeComponent();
        }
    }
}
