/*
 * Code-behind for a WPF user control whose layout and behaviour come from its XAML markup, which
 * the constructor loads through InitializeComponent.
 */
using System.Windows.Controls;

namespace MotionCatalyst.Present.Dialogs.CameraSettings
{
	/// <summary>
	/// Interaction logic for CameraSettingsAdaptiveEdgeAwareSharpenUserControl.xaml
	/// </summary>
	public partial class CameraSettingsAdaptiveEdgeAwareSharpenUserControl : UserControl
	{
		public CameraSettingsAdaptiveEdgeAwareSharpenUserControl()
		{
			InitializeComponent();
		}
	}
}
