/*
 * Code-behind for a group create-or-edit window that only loads its XAML. Its Bind and Unbind
 * methods are empty, so it stores no view model reference.
 */
using System.Windows;

using MelraLin.WpfFramework.Controls;
using MelraLin.WpfFramework.Managers;

using TelnoRen.ViewModel.Interfaces.Users;

namespace MotionCatalyst.Present.Dialogs.Users
{
	/// <summary>
	/// Interaction logic for GroupDialog.xaml
	/// </summary>
	public sealed partial class GroupDialog : CustomWindow, IBindWindow<ICreateOrEditGroupVM>
	{
		public GroupDialog()
		{
			InitializeComponent();
		}

		public void Bind(ICreateOrEditGroupVM viewModel)
		{
		}

		public void Unbind(ICreateOrEditGroupVM viewModel)
		{
		}
	}
}
