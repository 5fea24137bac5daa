/*
 * Code-behind for a WPF user control whose constructor only loads its XAML-defined content.
 */
using System.Windows;
using System.Windows.Controls;
using System.Windows.Ink;
using System.Windows.Media.Animation;

namespace TelnoRen.Present.GUI
{
	public partial class ArmPanelGridControl : UserControl
	{
		public ArmPanelGridControl()
		{
			// Required to initialize variables
			InitializeComponent();
		}
	}
}
