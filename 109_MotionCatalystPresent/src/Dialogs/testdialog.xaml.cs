/*
 * Test window that snaps to the top right of the primary monitor's work area at full height, and
 * lets the mouse wheel step its slider.
 */
using System.Windows.Input;
using MelraLin.Win32.Windowing;
using MelraLin.WpfFramework.Controls;

namespace MotionCatalyst.Present.Dialogs;
using System.Windows;

public sealed partial class TestDialog : CustomWindow
{
	public TestDialog()
	{
		InitializeComponent();
		
		Loaded += TestDialog_Loaded;
	}
	
	void TestDialog_Loaded(object sender, RoutedEventArgs e)
	{
		Top = 0;
		using var mm = new MonitorModel();
		Left = mm.PrimaryMonitor.WorkArea.Width - Width;
		Height = mm.PrimaryMonitor.WorkArea.Height;
	}

	void TestDialog_OnMouseWheel(object sender, MouseWheelEventArgs e)
	{
		// Only the sign of Delta counts, so a Delta of 120 or 240 adds one, and a Delta of zero
		// subtracts one.
		int value = e.Delta > 0 ? 1 : -1;

		Slider.Value += value;
	}
}
