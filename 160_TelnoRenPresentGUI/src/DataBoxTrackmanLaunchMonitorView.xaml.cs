using System.Windows;
using System.Windows.Controls;
using TelnoRen.Utilities.Math;

namespace TelnoRen.Present.GUI
{
    public partial class DataBoxTrackmanLaunchMonitorView : UserControl
    {
        public DataBoxTrackmanLaunchMonitorView()
        {
            // Builds the five value tabs and the logo rectangle from markup.
            InitializeComponent();
        }
    }
}
