/*
 * Code-behind for a data box control whose constructor loads the control's XAML layout. Its
 * handlers match the SizeChanged and routed-event handler signatures, so the markup can attach
 * them by name.
 */
using System.Windows;
using System.Windows.Controls;
using System.Windows.Ink;
using System.Windows.Media.Animation;
using TelnoRen.Utilities;

namespace TelnoRen.Present.GUI.UserControls.DataBoxes.LaunchMonitor
{
	public partial class DataBoxLaunchMonitorControl 
	{
		public DataBoxLaunchMonitorControl()
		{
			InitializeComponent();
		}

		private void SetLaunchMonitorLogo()
		{
		}
        private void ShowEntireTrajectoryPaths()
        {
        }
        private void PathGridSizeChanged(object sender, SizeChangedEventArgs e)
        {
        }

	    private void GenerateReportClicked(object sender, RoutedEventArgs e)
	    {
	    }
	}
}
