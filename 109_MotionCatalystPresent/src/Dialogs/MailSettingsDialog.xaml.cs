/*
 * Code-behind for the mail settings window; Bind and Unbind are empty, so it subscribes to no view
 * model events.
 */
using MelraLin.WpfFramework.Controls;
using MelraLin.WpfFramework.Managers;
using TelnoRen.ViewModel.Interfaces;

// ReSharper disable AssignNullToNotNullAttribute

namespace MotionCatalyst.Present.Dialogs;

public sealed partial class MailSettingsDialog : CustomWindow, IBindWindow<IMailSettingsVM>
{
	public MailSettingsDialog()
	{
		InitializeComponent();
	}

	public void Bind(IMailSettingsVM newVM)
	{
	}

	public void Unbind(IMailSettingsVM oldVM)
	{
	}

}
