/*
 * Code-behind for a sizing test window that only loads its XAML.
 */
using MelraLin.WpfFramework.Controls;
using MotionCatalyst.Present.Dialogs.Test;
using System.Windows;

namespace MotionCatalyst.Present.Dialogs;

public sealed partial class WindowSizingCanvas : CustomWindow
{
	public WindowSizingCanvas()
	{
		this.InitializeComponent();
	}
}
