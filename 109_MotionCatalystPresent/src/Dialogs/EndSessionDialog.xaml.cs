using System.Windows;
using System.Windows.Controls;
using MelraLin.WpfFramework.Managers;
using TelnoRen.ViewModel.Interfaces;

namespace MotionCatalyst.Present.Dialogs;

public sealed partial class EndSessionDialog
	: IBindWindow<IEndSessionDialogVM>
{
	public EndSessionDialog()
		=> InitializeComponent();

	/// <summary>
	/// Binding is a no-op, so the dialog keeps no reference to the view model and Unbind has
	/// nothing to release.
	/// </summary>
	public void Bind(IEndSessionDialogVM newVM) { }
	public void Unbind(IEndSessionDialogVM oldVM) { }
}
