/*
 * Code-behind for a WPF user control whose constructor only loads its XAML-defined content.
 */
using System.Windows;
using System.Windows.Controls;

namespace TelnoRen.Present.GUI.DebugView {
	/// <summary>
	/// Interaction logic for CustomHardwareSettingsDebugView.xaml
	/// </summary>
	public partial class CustomHardwareSettingsDebugView : UserControl {
		public CustomHardwareSettingsDebugView() {
			// Loads the compiled XAML so that the control's elements exist once construction
			// returns.
			InitializeComponent();
		}
	}
}
