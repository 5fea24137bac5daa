/*
 * Code-behind for a window that only loads its XAML-defined content and adds no logic.
 */
using System.Windows;
using System.Windows.Controls;
using System.Windows.Ink;
using System.Windows.Media.Animation;

namespace TelnoRen.Present.GUI.Dialogs
{
	/// <summary>
	/// Interaction logic for DeviceStatus.xaml
	/// </summary>
	public partial class DeviceStatus : Window
	{

		public DeviceStatus()
		{
			this.InitializeComponent();
		}
	}
}
