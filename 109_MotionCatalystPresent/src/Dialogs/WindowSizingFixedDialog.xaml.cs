using MelraLin.WpfFramework.Controls;

namespace MotionCatalyst.Present.Dialogs;

/// <summary>
/// Interaction logic for WindowSizingFixedDialog.xaml
/// </summary>
public sealed partial class WindowSizingFixedDialog : CustomWindow
{
	/// <summary>
	/// Fixed-size window listed first in the test cycle for layout checks.
	/// </summary>
	public WindowSizingFixedDialog()
	{
		InitializeComponent();
	}
}
