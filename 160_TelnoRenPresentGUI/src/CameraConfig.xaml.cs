/*
 * Code-behind for a WPF window whose constructor only loads its XAML-defined layout.
 */
using System.Windows;
using System.Windows.Controls;
using System.Windows.Ink;
using System.Windows.Media.Animation;

namespace TelnoRen.Present.GUI
{
	public partial class CameraConfig : Window
	{
		public CameraConfig()
		{
			InitializeComponent();
		}
	}
}
