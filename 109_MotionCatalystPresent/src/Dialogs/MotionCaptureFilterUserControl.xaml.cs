/*
 * Code-behind for a user control that only loads its XAML layout.
 */
using System.Windows.Controls;
using TelnoRen.ViewModel.Interfaces;

namespace MotionCatalyst.Present.Dialogs;

public sealed partial class MotionCaptureFilterUserControl : UserControl
{
	public MotionCaptureFilterUserControl()
	{
		InitializeComponent();
	}
}
