/*
 * Code-behind for the advanced camera settings window. It filters typing in the delay box, closes
 * the window on a button click and opens hyperlinks in an outside handler, while Bind and Unbind
 * attach nothing to the view model.
 */
using System;
using System.Reactive.Disposables;
using System.Windows;
using System.Windows.Input;
using MelraLin.Win32.Windowing;
using MelraLin.WpfFramework.Controls;
using MelraLin.WpfFramework.Managers;
using TelnoRen.Model.Interfaces;
using TelnoRen.ViewModel.Interfaces.Settings.Camera;
using System.Diagnostics;
using MelraLin.WpfFramework.Controls.ZoomAndPan;
using TelnoRen.Video;

namespace MotionCatalyst.Present.Dialogs;

public sealed partial class AdvancedCameraSettingsDialog : IBindWindow<IVideoDeviceConfigDialogVM>
{
	public AdvancedCameraSettingsDialog()
	{
		InitializeComponent();
		
		DelayValue.PreviewTextInput += TextBoxPreviewTextInput;
	}
	
	
	public void Bind(IVideoDeviceConfigDialogVM newVM) {}
	
	public void Unbind(IVideoDeviceConfigDialogVM oldVM){}
	
	/// <summary>
	/// Only digits and the minus sign can be typed (the delay runs from -400 to 400 ms).
	/// </summary>
	void TextBoxPreviewTextInput(object sender, TextCompositionEventArgs e)
	{
		// Each piece of typed text must be made up only of digits or '-'. Setting Handled drops
		// input such as 'a' before it reaches the box.
		if (!e.Text.All(c => char.IsDigit(c) || c == '-'))
			e.Handled = true;
	}
	
	void ButtonBase_OnClick(object sender, RoutedEventArgs e) => Close();

	void Hyperlink_RequestNavigate(object sender, System.Windows.Navigation.RequestNavigateEventArgs e)
	{
		// UseShellExecute lets the operating system open the address in its default handler, which
		// .NET Core does not do when the value is left at its default of false.
		Process.Start(new ProcessStartInfo(e.Uri.AbsoluteUri) {UseShellExecute = true});
	}
}
