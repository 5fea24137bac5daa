/*
 * Window for a motion-capture performance benchmark that takes its view model as its DataContext.
 * If the view model is also an IDialogVM, its CloseDialog event closes the window.
 */
using MelraLin.WpfFramework.Controls;
using TelnoRen.ViewModel.Interfaces;
using TelnoRen.ViewModel.Interfaces.Dialogs;

namespace MotionCatalyst.Present.Dialogs;

public sealed partial class MocapPerformanceBenchmarkDialog : CustomWindow
{
	public MocapPerformanceBenchmarkDialog()
	{
		InitializeComponent();
	}

	/// <summary>
	/// Without this constructor the window has no DataContext and no close hook.
	/// </summary>
	public MocapPerformanceBenchmarkDialog(IMocapPerformanceBenchmarkDialogVM viewModel)
		: this()
	{
		DataContext = viewModel;

		if(viewModel is IDialogVM dialogVm)
		{
			dialogVm.CloseDialog += OnCloseDialog;
		}
	}

	private void OnCloseDialog()
	{
		if(DataContext is IDialogVM dialogVm)
		{
			// Unsubscribes before closing, so the handler runs only once.
			dialogVm.CloseDialog -= OnCloseDialog;
		}

		Close();
	}
}
