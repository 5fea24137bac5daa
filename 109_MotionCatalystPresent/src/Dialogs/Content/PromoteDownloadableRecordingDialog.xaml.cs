/*
 * Closes a promotion dialog once its view model reports a user interaction. Bind stores the view
 * model and subscribes to OnUserInteraction, and Unbind reverses both steps. Any close, whether
 * from that event or from the user, tells the view model to disable the next promotion.
 */
using System;
using System.ComponentModel;

using MelraLin.WpfFramework.Controls;
using MelraLin.WpfFramework.Managers;

using ReactiveUI;

using TelnoRen.ViewModel.Interfaces.Dialogs.Content;

namespace MotionCatalyst.Present.Dialogs.Content
{
	/// <summary>
	/// Interaction logic for PromoteDownloadableRecordingDialog.xaml
	/// </summary>
	public sealed partial class PromoteDownloadableRecordingDialog : CustomWindow, IBindWindow<IPromoteDownloadableRecordingVM>
	{
		private IPromoteDownloadableRecordingVM _viewModel;

		public PromoteDownloadableRecordingDialog()
		{
			InitializeComponent();
		}

		public void Bind(IPromoteDownloadableRecordingVM viewModel)
		{
			_viewModel = viewModel;
			viewModel.OnUserInteraction += OnAfterResponse;
		}

		public void Unbind(IPromoteDownloadableRecordingVM viewModel)
		{
			viewModel.OnUserInteraction -= OnAfterResponse;
			_viewModel = null;
		}

		private void OnAfterResponse(object _, EventArgs __)
		{
			Close();
		}

		/// <summary>
		/// After Unbind has cleared _viewModel, the null-conditional call turns this into a no-op.
		/// Closing the window in any way, not just through a response, disables the next promotion.
		/// </summary>
		private void OnClosing(object _, CancelEventArgs e)
		{
			_viewModel?.DisableNextPromotion();
		}
	}
}
