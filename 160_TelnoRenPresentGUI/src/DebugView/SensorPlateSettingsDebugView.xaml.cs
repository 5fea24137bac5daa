/*
 * Code-behind for a WPF user control that loads its XAML layout in the constructor and declares a
 * routed-event handler that the markup can reference.
 */
using System.Windows;
using System.Windows.Controls;
using TelnoRen.Present.Common.DebugView;
using TelnoRen.Utilities.Enums;
using TelnoRen.Model.ProgramSettings.HardwareSettings;

namespace TelnoRen.Present.GUI.DebugView {
	/// <summary>
	/// Interaction logic for SensorPlateSettingsDebugView.xaml
	/// </summary>
	public partial class SensorPlateSettingsDebugView : UserControl {
		public SensorPlateSettingsDebugView() {
			// Builds the control tree from XAML and connects any event handlers the markup names.
			InitializeComponent();
		}

        private void LayoutSelector_Selected_1(object sender, RoutedEventArgs e)
        {

        }
	}
}
