/*
 * Code-behind for a task progress window that turns two view-model requests, one for mail settings
 * and one for YouTube settings, into modal child dialogs owned by this window. Bind subscribes
 * both handlers and Unbind removes the same ones, so each Bind needs a matching Unbind; a second
 * Bind without an Unbind would open each dialog twice.
 */
using System;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Navigation;
using MelraLin.WpfFramework.Managers;
using TelnoRen.Utilities.Processes;
using TelnoRen.ViewModel.Interfaces;

namespace MotionCatalyst.Present.Dialogs;

public sealed partial class TasksProgressDialog : IBindWindow<ITasksProgressVM>
{
	public TasksProgressDialog() => InitializeComponent();
	
	public void Bind(ITasksProgressVM vm)
	{
		vm.ShowMailSettingsDialog += VMShowMailSettingsDialog;
		vm.ShowYouTubeSettingsDialog += VMShowYouTubeSettingsDialog;
	}
	
	public void Unbind(ITasksProgressVM vm)
	{
		vm.ShowMailSettingsDialog -= VMShowMailSettingsDialog;
		vm.ShowYouTubeSettingsDialog -= VMShowYouTubeSettingsDialog;
	}

	void VMShowMailSettingsDialog(IMailSettingsVM vm)
	{
		using var window =
			WindowManager.Instance.CreateChildWindow<MailSettingsDialog, IMailSettingsVM>(this, vm);
		window.ShowDialog();
	}

	void VMShowYouTubeSettingsDialog(IGoogleSettingsVM vm)
	{
		using var window =
			WindowManager.Instance.CreateChildWindow<YouTubeSettingsDialog, IGoogleSettingsVM>(this, vm);
		window.ShowDialog();
	}

	void Hyperlink_RequestNavigate(object sender, RequestNavigateEventArgs e)
	{
		// Passes the link's absolute address to the Start extension, then marks the event handled
		// so the navigation request goes no further.
		e.Uri.AbsoluteUri.Start();
		e.Handled = true;
	}
}
