/*
 * Code-behind for a view whose constructor only builds its XAML-defined content.
 */
using System.Windows.Controls;
using System.Windows;

namespace TelnoRen.Present.GUI
{
    public partial class DataBoxBriteTixLaunchMonitorView : UserControl
    {
        public DataBoxBriteTixLaunchMonitorView()
        {
            InitializeComponent();
        }
    }
}
