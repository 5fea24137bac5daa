/*
 * Backs the screen settings page: full-screen mode, the window scaling preset or custom factor,
 * the monitor list for the feedback screen, and the audio screen-capture child view model. The
 * setters write their values into the window settings and save them, and the constructor seeds
 * each property from those same settings. Picking a monitor item moves the feedback screen to that
 * monitor and shows it. Dispose tears down the monitor model, the audio child and the monitor list
 * subscription.
 */
using MelraLin.WpfFramework.VM;
using System;
using System.Diagnostics.CodeAnalysis;
using System.Reactive.Disposables;
using System.Windows;
using System.Windows.Input;
using DynamicData;
using MelraLin.Win32.Windowing;
using TelnoRen.Model.Audio;
using TelnoRen.Model.Interfaces;
using TelnoRen.Model.ProgramSettings;
using TelnoRen.Model.ProgramSettings.Program;
using TelnoRen.Services.Logging;
using TelnoRen.Utilities.Threads;
using TelnoRen.ViewModel.Dialogs;
using TelnoRen.ViewModel.Interfaces;
using MotionCatalyst.Present.Dialogs;


namespace TelnoRen.ViewModel.Menu.ScreenViewModels
{
	public class ScreenSettingsVM :
		ViewModelBase,
		IScreenSettingsVM
	{
		private readonly GeneralSettings _generalSettingsModel;
		private readonly ISettingsModel _settingsModel;

		private bool _fullScreenEnabled;

		private double _windowUserScaling;

		private bool _isSmallDpiSelected;

		private bool _isNormalDpiSelected;

		private bool _isLargeDpiSelected;

		private bool _isCustomDpiSelected;

		private readonly MonitorModel _monitorModel = new MonitorModel();

		private readonly System.Collections.ObjectModel.ReadOnlyObservableCollection<IFeedbackScreenListItemVM> _monitorsList;
		private readonly CompositeDisposable _subscriptions = new CompositeDisposable();


		public ScreenSettingsVM(
			IFeedbackScreenVM feedbackScreenVM,
			IAudioTriggerDeviceSettingsVM audioTriggerDeviceSettings,
			ISettingsModel settingsModel,
			IProductModel productModel,
			IAudioDevicesModel audioDevicesModel)
		{
			AudioTriggerDeviceSettings =
				audioTriggerDeviceSettings ?? throw new ArgumentNullException(nameof(audioTriggerDeviceSettings));

			if (null == productModel)
				throw new ArgumentNullException(nameof(productModel));
			if (null == audioDevicesModel)
				throw new ArgumentNullException(nameof(audioDevicesModel));

			_generalSettingsModel = settingsModel.General ?? throw new ArgumentNullException(nameof(settingsModel));
			FeedbackScreenVM = feedbackScreenVM ?? throw new ArgumentNullException(nameof(feedbackScreenVM));
			_settingsModel = settingsModel;

			// The child's device list updates are marshalled onto the main UI thread scheduler.
			AudioScreenCaptureDevices = new AudioScreenCaptureDevicesVM(settingsModel.Hardware, audioDevicesModel, ThreadingDiscipline.Instance.MainUiThreadScheduler);

			// Setting this on construction also saves the window settings and raises
			// UseFullscreen before any handler can be attached.
			FullScreenEnabled = _settingsModel.Windows.MainWindowFullScreen;

			// Each preset setter also sets WindowUserScaling and saves the mode if it differs; an
			// unknown stored mode throws and aborts construction.
			switch (_settingsModel.Windows.WindowUserScalingMode)
			{
			case WindowSettings.WindowUserScalingEnum.Small:
				IsSmallDpiSelected = true;
				break;
			case WindowSettings.WindowUserScalingEnum.Normal:
				IsNormalDpiSelected = true;
				break;
			case WindowSettings.WindowUserScalingEnum.Large:
				IsLargeDpiSelected = true;
				break;
			case WindowSettings.WindowUserScalingEnum.Custom:
				IsCustomDpiSelected = true;
				break;
			default:
				throw new ArgumentOutOfRangeException();
			}

			// Runs after the switch: for a preset the value already equals the preset factor and
			// nothing changes, while for Custom, whose setter leaves the scale alone, this is
			// where the stored custom factor is loaded.
			WindowUserScaling = _settingsModel.Windows.WindowUserScaling;

			// Each monitor becomes a list item that calls back into OnFeedbackScreenListItemClick;
			// with no ObserveOn, MonitorsList is updated on whichever thread the monitor model
			// publishes on.
			_subscriptions.Add(
				_monitorModel.Monitors
					.Connect()
					.Transform((Monitor m) => (IFeedbackScreenListItemVM)new FeedbackScreenListItemVM(m, OnFeedbackScreenListItemClick))
					.Bind(out _monitorsList, 25)
					.Subscribe());

			IdentifyDisplaysCommand = new DelegateCommand(IdentifyDisplays, CanIdentifyDisplays);

			RefreshCommand = new DelegateCommand(Refresh);
			// Fills the monitor list once at construction; RefreshCommand repeats this on demand.
			Refresh();

			// Each run creates a new test dialog with its own view model and shows it without
			// waiting.
			ShowTestDialogCommand = new DelegateCommand(() =>
			{
				var vm = new TestDialogVM();

				var window = new TestDialog()
				{
					DataContext = vm
				};

				window.Show();
			});			
		}

		public IAudioTriggerDeviceSettingsVM AudioTriggerDeviceSettings { get; }

		public IAudioScreenCaptureDevicesVM AudioScreenCaptureDevices { get; }

		public ICommand IdentifyDisplaysCommand { get; }

		public bool FullScreenEnabled
		{
			get => _fullScreenEnabled;
			set
			{
				// The result of SetValue is ignored, so the settings are saved and UseFullscreen
				// is raised on every assignment, even an unchanged one.
				SetValue(ref _fullScreenEnabled, value);

				_settingsModel.Windows.MainWindowFullScreen = value;
				_settingsModel.Windows.Save();

				OnFullScreenEvent(value);
			}
		}

		/// <summary>
		/// The raw monitor number, one lower than the label shown in the list.
		/// </summary>
		public int PrimaryMonitor => _monitorModel.PrimaryMonitor.Number;

		/// <summary>
		/// Read from the model's cache at call time; no change notification is raised for it.
		/// </summary>
		public int Monitors => _monitorModel.Monitors.Count;

		public IFeedbackScreenVM FeedbackScreenVM { get; }

		public System.Collections.ObjectModel.ReadOnlyObservableCollection<IFeedbackScreenListItemVM> MonitorsList =>
			_monitorsList;

		public event Action<bool> UseFullscreen;

		public ICommand RefreshCommand { get; }


		public ICommand ShowTestDialogCommand { get; }


		public void Refresh()
		{
			Log.VM.Info("Refresh list of monitors.");

			_monitorModel.UpdateMonitors();
		}

		public bool IsSmallDpiSelected
		{
			get => _isSmallDpiSelected;
			set
			{
				SetValue(ref _isSmallDpiSelected, value);

				if (value)
				{
					// Preset factors are Small 0.85, Normal 1.0 and Large 1.2. Assigning false
					// only clears the flag and touches no setting.
					WindowUserScaling = 0.85;

					if (_settingsModel.Windows.WindowUserScalingMode != WindowSettings.WindowUserScalingEnum.Small)
					{
						_settingsModel.Windows.WindowUserScalingMode = WindowSettings.WindowUserScalingEnum.Small;
						_settingsModel.Windows.Save();
					}
				}
			}
		}

		public bool IsNormalDpiSelected
		{
			get => _isNormalDpiSelected;
			set
			{
				SetValue(ref _isNormalDpiSelected, value);

				if (value)
				{
					WindowUserScaling = 1.0;

					if (_settingsModel.Windows.WindowUserScalingMode != WindowSettings.WindowUserScalingEnum.Normal)
					{
						_settingsModel.Windows.WindowUserScalingMode = WindowSettings.WindowUserScalingEnum.Normal;
						_settingsModel.Windows.Save();
					}
				}
			}
		}

		public bool IsLargeDpiSelected
		{
			get => _isLargeDpiSelected;
			set
			{
				SetValue(ref _isLargeDpiSelected, value);

				if (value)
				{
					WindowUserScaling = 1.2;

					if (_settingsModel.Windows.WindowUserScalingMode != WindowSettings.WindowUserScalingEnum.Large)
					{
						_settingsModel.Windows.WindowUserScalingMode = WindowSettings.WindowUserScalingEnum.Large;
						_settingsModel.Windows.Save();
					}
				}
			}
		}

		public bool IsCustomDpiSelected
		{
			get => _isCustomDpiSelected;
			set
			{
				SetValue(ref _isCustomDpiSelected, value);

				if (value)
				{
					// Unlike the presets, this saves unconditionally and keeps the current
					// WindowUserScaling.
					_settingsModel.Windows.WindowUserScalingMode = WindowSettings.WindowUserScalingEnum.Custom;
					_settingsModel.Windows.Save();
				}
			}
		}


		private void OnFeedbackScreenListItemClick(IFeedbackScreenListItemVM vm)
		{
			FeedbackScreenVM.MoveToMonitor(vm.Monitor);
			FeedbackScreenVM.Visible = true;
		}


		private void OnFullScreenEvent(bool value)
		{
			UseFullscreen?.Invoke(value);
		}


		private static bool CanIdentifyDisplays()
		{
			return true;
		}


		private static void IdentifyDisplays()
		{

		}

		public double WindowUserScaling
		{
			get => _windowUserScaling;

			set
			{
				// Only a real change continues. For example, choosing Large from Normal gives 1.2,
				// which differs from the stored 1.0, so it is saved and becomes the DpiAwareWindow
				// default.
				if (SetValue(ref _windowUserScaling, value))
				{
					var someStuff = _settingsModel.Windows.WindowUserScaling;
					if (someStuff != value)
					{
						_settingsModel.Windows.WindowUserScaling = value;
						_settingsModel.Windows.Save();
					}

					// Establishes default scaling factor when user changes Display Settings. This only works if it's called before new view models are instantiated.
					MelraLin.WPF.Controls.DpiAwareWindow.UserScalingFactorDefault = value;
				}
			}
		}





		private bool _isDisposed;

		public void Dispose()
		{
			// Repeat calls return at once; the flag is set even when a child Dispose throws, so a
			// second call does nothing.
			if (_isDisposed)
				return;

			try
			{
				_monitorModel?.Dispose();
				AudioScreenCaptureDevices?.Dispose();
				_subscriptions?.Dispose();
			}
			finally
			{
				_isDisposed = true;
			}
		}
	}
}
