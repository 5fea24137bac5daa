using System;
using MelraLin.WpfFramework.Helpers;
using MelraLin.WpfFramework.Managers;
using MotionCatalyst.Present.Dialogs;
using TelnoRen.ViewModel.Interfaces;
using TelnoRen.ViewModel.Interfaces.Settings.Camera;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Input;
using MotionCatalyst.Logging;

namespace MotionCatalyst.Present.UserControls.Views
{
	/// <summary>
	/// The multi-view user control showing one or two view ports.
	/// </summary>
	public sealed partial class MultiView
	{
		public static readonly DependencyProperty ViewModeProperty = For<MultiView>.Register<MultiViewModeEnum>(
			v => v.ViewMode,
			MultiViewModeEnum.SingleSwing,
			new Action<MultiView, DependencyPropertyChangedEventArgs<MultiViewModeEnum>>((d, e) =>
			{
				if (d == null) return;
				d.SetVisualState(e.NewValue);
			}));

		public MultiView()
		{
			InitializeComponent();

			// DataContextChanged is hooked only after this call, so any DataContext present at
			// construction must be bound by hand here.
			Bind(DataContext);
			DataContextChanged += VideoViewDataContextChanged;
			Loaded += OnLoaded;
		}

		private void OnLoaded(object sender, RoutedEventArgs routedEventArgs)
		{
			// Reapplies the layout on load, because a state change raised before the template is
			// ready can fail, and a default value never raises the change callback.
			SetVisualState(ViewMode);
		}

		private void VideoViewDataContextChanged(object sender,
			DependencyPropertyChangedEventArgs e)
		{
			// Unsubscribing from the old VM first keeps a replaced VM and its capture windows from
			// still raising into this control or keeping it alive through their handlers.
			Unbind(e.OldValue);

			Bind(e.NewValue);
		}

		private IMultiViewVM? _vm;

		private void Bind(object dataContext)
		{
			
			_vm = dataContext as IMultiViewVM;

			if (_vm == null)
				return;

			// When the VM signals that a file import is starting, show the processing dialog.
			_vm.ImportStarted += OnImportStarted;

			SubscribeToViewPortEvents(_vm.VideoViewA);
			SubscribeToViewPortEvents(_vm.VideoViewB);
		}

		/// <summary>
		/// Subscribes to ShowQuickConfigDialog on all viewports that support it.
		/// </summary>
		private void SubscribeToViewPortEvents(IVideoViewVM? videoView)
		{
			if (videoView == null)
				return;

			// Only capture windows listed at bind time get the handler; a window added to the
			// collection later is not subscribed.
			foreach (var capture in videoView.CaptureWindowVMs)
			{
				capture.ShowQuickConfigDialog += HandleShowQuickConfigDialog;
			}
		}

		private void Unbind(object oldValue)
		{
			var oldVM = oldValue as IMultiViewVM;

			if (oldVM != null)
			{
				oldVM.ImportStarted -= OnImportStarted;
				
				UnsubscribeFromViewPortEvents(oldVM.VideoViewA);
				UnsubscribeFromViewPortEvents(oldVM.VideoViewB);
			}

			_vm = null;
		}

		/// <summary>
		/// Unsubscribes from ShowQuickConfigDialog on all viewports.
		/// </summary>
		private void UnsubscribeFromViewPortEvents(IVideoViewVM? videoView)
		{
			if (videoView == null)
				return;

			foreach (var capture in videoView.CaptureWindowVMs)
			{
				capture.ShowQuickConfigDialog -= HandleShowQuickConfigDialog;
			}
		}


		/// <summary>
		/// Needed for XAML design
		/// </summary>
		public MultiViewModeEnum ViewMode
		{
			get => (MultiViewModeEnum)(GetValue(ViewModeProperty) ?? MultiViewModeEnum.SingleSwing);
			set => SetValue(ViewModeProperty, value);
		}

		private void SetVisualState(object newValue)
		{
			var typedValue = (MultiViewModeEnum)newValue;

			// The state name is the enum member name, so each MultiViewModeEnum value needs a
			// matching visual state on LayoutRoot or the switch is logged and the layout stays as
			// it was.
			if (!VisualStateManager.GoToElementState(LayoutRoot, (typedValue).ToString(), true))
			{
				Log.Present.Error($"Failed to go to state {typedValue}");
				return;
			}
		}

		/// <summary>
		/// Opens the modal processing dialog when the VM signals
		/// that an import is starting.
		/// </summary>
		private void OnImportStarted(IImportPleaseWaitVM importVm)
		{
			// ShowDialog blocks until the wait dialog closes, so the using declaration disposes
			// the window manager only after the import dialog is gone.
			using var windowManager = WindowManager.Instance.CreateChildWindow<ProcessingPleaseWaitDialog, IProcessingPleaseWaitVM>(this, importVm);
			windowManager.ShowDialog();
		}

		/// <summary>
		/// Handles the ShowQuickConfigDialog event from a capture window.
		/// </summary>
		private void HandleShowQuickConfigDialog(IViewPortWindowVM viewPortVm)
		{
			if (viewPortVm is not IViewPortWindowCaptureVM captureVm)
			{
				Log.Present.Warn($"Quick config is only available for capture viewports");
				return;
			}

			// Create a config VM and populate it from the viewport's current device
			var configVm = captureVm.CreateConfigVM();

			// Create the dialog VM
			var dialogVm = new QuickCameraConfigDialogVM(configVm, $"Camera Settings - {viewPortVm.VideoSource.Name}");

			// Create the dialog and show it
			// Manual dispose required to prevent blocking
			var windowManager =
				WindowManager.Instance.CreateChildWindow<QuickCameraConfigDialog, IVideoDeviceConfigDialogVM>(
					this, dialogVm);

			// Shown modelessly, so this handler returns while the dialog is open; the config VM
			// and window manager therefore can't be disposed here and are released in the Closed
			// handler below.
			windowManager.Show();

			// Wrap the Window for disposal when closed
			windowManager.Window.Closed += (_, _) =>
			{
				// Dispose the config VM
				configVm.Dispose();

				// Dispose the window manager
				windowManager.Dispose();
			};
		}

		private void SwitchClubPopupA_OnPreviewMouseDown(object sender, MouseButtonEventArgs e)
		{
			// Keeps the popup open while a click inside it is handled; the mouse-up handler on
			// LayoutRoot turns it back to closing on outside clicks.
			SwitchClubPopupA.StaysOpen = true;
		}

		private void SwitchClubPopupB_OnPreviewMouseDown(object sender, MouseButtonEventArgs e)
		{
			SwitchClubPopupB.StaysOpen = true;
		}

		private void LayoutRoot_OnPreviewMouseUp(object sender, MouseButtonEventArgs e)
		{
			SwitchClubPopupA.StaysOpen = false;
			SwitchClubPopupB.StaysOpen = false;
		}
	}
}
