/*
 * Code-behind for a selection window that loads its XAML in the constructor. The Bind and Unbind
 * methods required by IBindWindow hold no state and register no events.
 */
using System.Windows;

using MelraLin.WpfFramework.Controls;
using MelraLin.WpfFramework.Managers;

using TelnoRen.ViewModel.Interfaces.Dialogs.Users;

namespace MotionCatalyst.Present.Dialogs.Users
{
	/// <summary>
	/// Interaction logic for SelectStudentOrGroupDialog.xaml
	/// </summary>
	public sealed partial class SelectStudentOrGroupDialog : CustomWindow, IBindWindow<ISelectStudentOrGroupDialogVM>
	{
		public SelectStudentOrGroupDialog()
		{
			InitializeComponent();
		}

		public void Bind(ISelectStudentOrGroupDialogVM viewModel)
		{
		}

		public void Unbind(ISelectStudentOrGroupDialogVM viewModel)
		{
		}
	}
}
