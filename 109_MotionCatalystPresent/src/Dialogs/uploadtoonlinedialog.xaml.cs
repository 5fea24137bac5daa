/*
 * Code-behind for the online upload window. Its only behaviour is to answer the view model's
 * request to find a user profile to share with, by opening a modal search dialog owned by this
 * window.
 */
using System.Windows;
using System.Windows.Controls;
using Autofac;
using MelraLin.WpfFramework.Controls;
using MelraLin.WpfFramework.Managers;
using MotionCatalyst.Logging;
using TelnoRen.Model.Interfaces;
using TelnoRen.ViewModel.Interfaces;

namespace MotionCatalyst.Present.Dialogs;

public sealed partial class UploadToOnlineDialog : IBindWindow<IUploadToObvaNexDialogVM>
{
	public UploadToOnlineDialog() => InitializeComponent();

	public void Bind(IUploadToObvaNexDialogVM viewModel)
	{
		viewModel.ShowAddShareUserProfileDialog += ViewModelOnShowAddShareUserProfileDialog;
	}

	public void Unbind(IUploadToObvaNexDialogVM viewModel)
	{
		viewModel.ShowAddShareUserProfileDialog -= ViewModelOnShowAddShareUserProfileDialog;
	}

	void ViewModelOnShowAddShareUserProfileDialog(ISearchForOnlineUserProfileVM vm)
	{
		// The child window is disposed when the method returns, and that happens only after
		// ShowDialog ends with the dialog closed.
		using var window =
			WindowManager.Instance
				.CreateChildWindow<SearchForOnlineUserProfileDialog, ISearchForOnlineUserProfileVM>(this, vm);
		window.ShowDialog();
	}
}
