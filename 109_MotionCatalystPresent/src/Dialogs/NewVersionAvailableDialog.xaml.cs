/*
 * Code-behind for the new-version-available window; it loads its XAML, and its empty Bind and
 * Unbind meet IBindWindow without subscribing to view model events.
 */
using MelraLin.WpfFramework.Controls;
using MelraLin.WpfFramework.Managers;
using TelnoRen.ViewModel.Interfaces;

// ReSharper disable AssignNullToNotNullAttribute

namespace MotionCatalyst.Present.Dialogs;

public sealed partial class NewVersionAvailableDialog : CustomWindow, IBindWindow<INewVersionAvailableDialogVM>
{
	public NewVersionAvailableDialog()
	{
		InitializeComponent();
	}

	public void Bind(INewVersionAvailableDialogVM newVM)
	{ }

	public void Unbind(INewVersionAvailableDialogVM oldVM)
	{ }

}
