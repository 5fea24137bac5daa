/*
 * User control whose constructor only loads its XAML-declared content; all layout and behaviour
 * come from the markup.
 */
using System.Windows;
using System.Windows.Controls;
using TelnoRen.ViewModel.Interfaces;
using TelnoRen.Present.Common;


namespace TelnoRen.Present.GUI.UserControls.DataBoxes.LaunchMonitor
{
	public partial class DataBoxLaunchMonitorControlHelp : UserControl
	{
		public DataBoxLaunchMonitorControlHelp()
		{
			InitializeComponent();
		}
	}
}
