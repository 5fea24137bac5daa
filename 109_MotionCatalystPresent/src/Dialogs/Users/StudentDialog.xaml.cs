/*
 * Code-behind for a student create-or-edit window that loads its XAML. Bind and Unbind are empty,
 * so it keeps no view model state.
 */
using MelraLin.WpfFramework.Controls;
using MelraLin.WpfFramework.Managers;

using TelnoRen.ViewModel.Interfaces.Users;

namespace MotionCatalyst.Present.Dialogs.Users
{
	/// <summary>
	/// Interaction logic for StudentDialog.xaml
	/// </summary>
	public sealed partial class StudentDialog : CustomWindow, IBindWindow<ICreateOrEditStudentVM>
	{
		public StudentDialog()
		{
			InitializeComponent();
		}

		public void Bind(ICreateOrEditStudentVM viewModel)
		{
		}

		public void Unbind(ICreateOrEditStudentVM viewModel)
		{
		}
	}
}
