/*
 * Code-behind for a WPF user control that only loads its XAML markup through InitializeComponent
 * and adds no logic.
 */
using System.Windows.Controls;

namespace MotionCatalyst.Present.Dialogs.CameraSettings
{
	/// <summary>
	/// Interaction logic for CameraSettingsColorSaturationUserControl.xaml
	/// </summary>
	public partial class CameraSettingsColorSaturationUserControl : UserControl
	{
		public CameraSettingsColorSaturationUserControl()
		{
			InitializeComponent();
		}
	}
}
