/*
 * Code-behind for a WPF debug-view user control. It adds no logic beyond loading its XAML, so all
 * of its behaviour lives in the markup.
 */
using System.Windows;
using System.Windows.Controls;
using TelnoRen.Present.Common.DebugView;
using TelnoRen.Utilities;
using TelnoRen.ViewModel.Interfaces.DebugView;
using TelnoRen.Present.GUI.Utilities;

namespace TelnoRen.Present.GUI.DebugView {
	/// <summary>
	/// Interaction logic for FakeHardwareSettingsDebugView.xaml
	/// </summary>
	public partial class FakeHardwareSettingsDebugView : UserControl {
		public FakeHardwareSettingsDebugView() {
			// InitializeComponent must run before any code touches an element named in the XAML.
			InitializeComponent();
		}
	}
}
