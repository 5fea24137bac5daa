/*
 * Benchmark window whose view-model constructor sets the data context. When the view model is an
 * IDialogVM, the window also closes on its CloseDialog event, removing that handler before it
 * closes.
 */
using MelraLin.WpfFramework.Controls;

namespace MotionCatalyst.Present.Dialogs;

using TelnoRen.ViewModel.Interfaces;
using TelnoRen.ViewModel.Interfaces.Dialogs;

public sealed partial class VideoEncoderBenchmarkDialog : CustomWindow
{
	public VideoEncoderBenchmarkDialog() => InitializeComponent();

	public VideoEncoderBenchmarkDialog(IVideoEncoderBenchmarkDialogVM viewModel) : this()
	{
		DataContext = viewModel;

		if (viewModel is IDialogVM dialogVM)
			dialogVM.CloseDialog += OnCloseDialog;
	}

	private void OnCloseDialog()
	{
		if (DataContext is IDialogVM dialogVM)
			dialogVM.CloseDialog -= OnCloseDialog;

		Close();
	}
}
