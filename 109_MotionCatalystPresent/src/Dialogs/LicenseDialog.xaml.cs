/*
 * Code-behind for the license window, titled with the formatted product version. Bind hooks two
 * view model events: one asks the window for a license file path through an open-file dialog, and
 * the other opens the free-trial dialog modally. Unbind removes both.
 */
using System;
using MelraLin.WpfFramework.Dialogs;
using MelraLin.WpfFramework.Managers;
using TelnoRen.Installation.Info;
using MelraLin.WpfFramework.Controls;
using Ookii.Dialogs.Wpf;
using TelnoRen.ViewModel.Interfaces;

namespace MotionCatalyst.Present.Dialogs;

public sealed partial class LicenseDialog : CustomWindow, IBindWindow<ILicenseDialogVM>
{
	public LicenseDialog()
	{
		InitializeComponent();

		Title = ProductInformation.FormattedVersion;
	}

	public void Bind(ILicenseDialogVM vm)
	{
		vm.NewScreenVM.ShowSelectLicenseFilePicker += HandleShowLicenseFilePicked;
		vm.ShowFreeTrialDialogEvent += VMOnShowFreeTrialDialog;
	}

	public void Unbind(ILicenseDialogVM vm)
	{
		vm.NewScreenVM.ShowSelectLicenseFilePicker -= HandleShowLicenseFilePicked;
		vm.ShowFreeTrialDialogEvent -= VMOnShowFreeTrialDialog;
	}

	private void VMOnShowFreeTrialDialog(IFreeTrialDialogVM freeTrialDialogVM)
	{
		using var dialog = WindowManager.Instance.CreateChildWindow<FreeTrialDialog, IFreeTrialDialogVM>(this, freeTrialDialogVM);

		dialog.ShowDialog();
	}

	/// <summary>
	/// Answers the view model's request with the chosen path, or null if the user cancels; it
	/// allows one .lic file and starts on the Desktop.
	/// </summary>
	private string HandleShowLicenseFilePicked()
	{
		var dialog = new VistaOpenFileDialog {
			Filter = "License Files (*.lic)|*.lic",
			Multiselect = false,
			InitialDirectory = Environment.GetFolderPath(Environment.SpecialFolder.Desktop)
		};

		if(dialog.ShowDialog(this) == true)
		{
			return dialog.FileName;
		}

		return null;
	}
}
