using System.Windows;
using System.Windows.Controls;
using MelraLin.MotionCatalyst.DomainModel;
using MelraLin.WpfFramework.Managers;
using TelnoRen.ViewModel.Interfaces;

namespace MotionCatalyst.Present.Dialogs;

public sealed partial class EndSessionDialog
	: IBindWindow<IEndSessionDialogVM>
{
	public EndSessionDialog()
		=> InitializeComponent();

	/// <summary>
	/// Asks the end-session question for a home menu, whose Exit waits for the answer; the dialog
	/// is made on the owner's UI thread.
	/// </summary>
	public static void Ask(FrameworkElement owner, IEndSessionDialogVM vm, Action<EndSessionResultEnum> callback)
	{
		if (!owner.Dispatcher.CheckAccess())
		{
			_ = owner.Dispatcher.BeginInvoke(() => Ask(owner, vm, callback));
			return;
		}
		using var win = WindowManager.Instance.CreateChildWindow<EndSessionDialog, IEndSessionDialogVM>(owner, vm);
		win.ShowDialog();
		callback(vm.Result);
	}

	/// <summary>
	/// Binding is a no-op, so the dialog keeps no reference to the view model and Unbind has
	/// nothing to release.
	/// </summary>
	public void Bind(IEndSessionDialogVM newVM) { }
	public void Unbind(IEndSessionDialogVM oldVM) { }
}
