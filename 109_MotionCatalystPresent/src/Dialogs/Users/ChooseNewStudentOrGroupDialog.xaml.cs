/*
 * Code-behind for a dialog window that loads its XAML. Its Bind and Unbind methods keep no view
 * model and attach no handlers.
 */
using System.Windows;

using MelraLin.WpfFramework.Controls;
using MelraLin.WpfFramework.Managers;

using TelnoRen.ViewModel.Interfaces.Users;

namespace MotionCatalyst.Present.Dialogs.Users
{
	public sealed partial class ChooseNewStudentOrGroupDialog : CustomWindow, IBindWindow<IChooseNewStudentOrGroupVM>
	{
		public ChooseNewStudentOrGroupDialog()
		{
			this.InitializeComponent();
		}

		public void Bind(IChooseNewStudentOrGroupVM viewModel)
		{
		}

		public void Unbind(IChooseNewStudentOrGroupVM viewModel)
		{
		}
	}
}
