/*
 * View model for a capture options menu that shows trigger choices, countdown durations, the
 * free-movement capture length, the capture mode, a live microphone level and the auto-export
 * status. Writable trigger and mode properties raise change notifications and then write through
 * the settings model with UpdateAndSaveIfNeeded. The settings sections' Saved events flow back
 * into the same properties, so edits made elsewhere reach the menu. Derived flags and texts are
 * built once in the constructor as WhenAnyValue/ToProperty pipelines, and the microphone level
 * comes from the audio trigger model's events. Dispose detaches every event handler added in the
 * constructor and disposes the pipelines, and it only does this on its first call.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Reactive.Concurrency;
using GalaSoft.MvvmLight.Messaging;
using MotionCatalyst.Settings.Program;
using System.Reactive.Linq;
using System.Reactive.Subjects;
using System.Runtime.CompilerServices;
using System.Windows.Input;
using MelraLin.Collect.Core;
using MelraLin.DomainModel.Core;
using MelraLin.MotionCatalyst.DomainModel.Analysis;
using MelraLin.Utils.Types.Extensions;
using MotionCatalyst.Logging;
using MotionCatalyst.Settings;
using MotionCatalyst.Settings.Capture;
using MotionCatalyst.Settings.Hardware;
using ReactiveUI;
using TelnoRen.Model.Interfaces;
using TelnoRen.Model.Interfaces.Capture;
using TelnoRen.Model.Interfaces.Hardware.Audio;
using TelnoRen.Model.Interfaces.Messages;
using TelnoRen.Utilities;
using TelnoRen.ViewModel.Interfaces;
using TelnoRen.ViewModel.Interfaces.Settings.Camera;
using TelnoRen.ViewModel.Interfaces.Settings.Hardware;
using TelnoRen.ViewModel.Settings;
using SystemStateEnum = TelnoRen.Model.Interfaces.SystemStateEnum;

namespace TelnoRen.ViewModel.Analysis.Menu
{
	/// <summary>
	/// Implements the value-changed handler so the FreeMovementTime entry, which is given this
	/// instance and a tag, reports edits back through ValueChanged.
	/// </summary>
	public sealed class CaptureOptionsVM : ReactiveObject, ICaptureOptionsVM, TelnoRen.ViewModel.Interfaces.Settings.IHandleValueChangedHandler<long, string>
	{
		/// <summary>
		/// Seeded with the saved capture mode. It feeds both the CaptureMode property and the
		/// subscription that saves the mode.
		/// </summary>
		private readonly BehaviorSubject<CaptureModeEnum> _captureMode;
		private readonly ObservableAsPropertyHelper<CaptureModeEnum> _captureModeProp;
		private readonly ISettingsModel _settingsModel;
		private readonly ObservableAsPropertyHelper<bool> _showAutomaticTriggerInfoProp;
		private readonly ObservableAsPropertyHelper<bool> _showTriggerLabelProp;
		private readonly ObservableAsPropertyHelper<bool> _isMicrophoneTriggerCheckedProp;
		private readonly ObservableAsPropertyHelper<bool> _isMicrophoneTriggerVisibleProp;
		private readonly ObservableAsPropertyHelper<bool> _isLMTriggerVisibleProp;
		private readonly ObservableAsPropertyHelper<bool> _isLaunchMonitorConnectedProp;
		private readonly ObservableAsPropertyHelper<string> _lmTriggerToolTipTextProp;
		private readonly ObservableAsPropertyHelper<string> _lmConnectionStatusTextProp;
		private readonly ObservableAsPropertyHelper<bool> _showCountdownTriggerProp;
		private readonly ISystemStateModel _systemStateModel;
		private readonly IAudioTriggerModel _triggerMic;
		/// <summary>
		/// Holds subscriptions made in the constructor so Dispose can end them together.
		/// </summary>
		private readonly DisposableGroup _subscriptions = new DisposableGroup();
		private readonly List<ICountdownOptionEntryVm> _countdownOptionsList = new List<ICountdownOptionEntryVm>();
		private double _currentMicVolume;
		private bool _isDisposed;
		private bool _isJumpOffTriggerChecked;
		private bool _isJumpOffTriggerVisible;
		private bool _isForcePeakTriggerChecked;
		private bool _isForcePeakTriggerVisible;
		private bool _activityHasCustomizableDuration;
		private bool _isCopDistributionShiftTriggerVisible;
		private bool _isCopDistributionShiftTriggerChecked;
		private bool _isLaunchMonitorEnabled;
		private bool _isLaunchMonitorTriggerChecked;
		/// <summary>
		/// Stays null when the saved countdown duration matches none of the listed options.
		/// </summary>
		private ICountdownOptionEntryVm countdownSelected;
		private readonly ObservableAsPropertyHelper<bool> _isAutoExportEnabledProp;
		private readonly ObservableAsPropertyHelper<string> _autoExportStatusTextProp;
		public ILaunchMonitorSettingsVM LaunchMonitorSettings { get; }

		public CaptureOptionsVM(
			ISettingsModel settingsModel, IAudioTriggerModel triggerMic, ISystemStateModel systemStateModel, ILicensedProductModel productModel,
			ILaunchMonitorSettingsVM launchMonitorSettings, ICurrentCaptureParametersModel currentCaptureParameters, ILaunchMonitorTriggerVisibilityModel launchMonitorTriggerVisibilityModel)
		{
			LaunchMonitorSettings = launchMonitorSettings;
			_settingsModel = settingsModel ?? throw new ArgumentNullException(nameof(settingsModel));
			_triggerMic = triggerMic ?? throw new ArgumentNullException(nameof(triggerMic));
			_systemStateModel = systemStateModel ?? throw new ArgumentNullException(nameof(systemStateModel));

			// Goes through the MicThreshold setter, so the saved percent is pushed into the audio
			// trigger model unless it already differs by less than 0.001.
			MicThreshold = _settingsModel.Hardware.AudioTriggerDevice.TriggerPercent;
			_isLaunchMonitorEnabled = _settingsModel.Hardware.LaunchMonitor.IsEnabled;
			_isLaunchMonitorTriggerChecked = _settingsModel.Hardware.LaunchMonitor.UseAsTrigger;
			// TimeSpan.Seconds is the seconds component, not the total, so a 12 s duration reads
			// as 12. It later seeds the FreeMovementTime entry.
			var durationSeconds = _settingsModel.Capture.FreeMovementCaptureDuration.Seconds;

			// When launch monitors become unsupported, the launch monitor trigger is unchecked,
			// and that setter also writes the setting.
			_subscriptions.Add(productModel.Features.LaunchMonitors.AreSupported
				.Subscribe(OnAddonsChanged));

			// Visibility flags go through their setters, but the checked flags are written
			// straight to the fields, so building the view model does not call
			// UpdateAndSaveIfNeeded for them.
			IsJumpOffTriggerVisible = _settingsModel.Capture.ShowJumpOffTriggerOption;
			_isJumpOffTriggerChecked = _settingsModel.Capture.UseJumpOffTrigger;
			IsForcePeakTriggerVisible = _settingsModel.Capture.ShowForcePeakTriggerOption;
			_isForcePeakTriggerChecked = _settingsModel.Capture.UseForcePeakTrigger;
			IsCopDistributionShiftTriggerVisible = _settingsModel.Capture.ShowCopDistributionShiftOption;
			_isCopDistributionShiftTriggerChecked = _settingsModel.Capture.UseCopDistributionShiftTrigger;
			// Sets the flag once now. The same method is attached to General.Saved below to keep
			// it current.
			UpdateActivityHasCustomizableDuration(_settingsModel.General);

			// WhenAnyValue follows the SelectedDevice.IsChecked chain, so the flag updates when
			// the device changes or when its IsChecked changes.
			_isLaunchMonitorConnectedProp =
				launchMonitorSettings.WhenAnyValue(x => x.SelectedDevice.IsChecked)
					.ToProperty(this, v => v.IsLaunchMonitorConnected);

			_lmTriggerToolTipTextProp = this.WhenAnyValue(v => v.IsLaunchMonitorConnected)
				.Select(v => v ? "Enables automatic trigger for launch monitors" : "No launch monitor connected")
				.ToProperty(this, v => v.LmTriggerTooltipText);

			_lmConnectionStatusTextProp = this.WhenAnyValue(v => v.IsLaunchMonitorConnected)
				.Select(v => v ? "Connected" : "Not connected")
				.ToProperty(this, v => v.LaunchMonitorConnectionStatus);

			// Mirrors the visibility model's IsVisible into this view model.
			_isLMTriggerVisibleProp = launchMonitorTriggerVisibilityModel.WhenAnyValue(x => x.IsVisible)
				.ToProperty(this, v => v.IsLaunchMonitorTriggerVisible);

			_isMicrophoneTriggerVisibleProp = triggerMic.WhenAnyValue(x => x.IsVisible)
				.ToProperty(this, v => v.IsMicrophoneTriggerVisible);

			// On an error the pipeline logs it and completes, so the property keeps its last
			// value, or false if nothing arrived.
			_isMicrophoneTriggerCheckedProp = triggerMic.WhenAnyValue(x => x.IsEnabled)
				.Catch<bool, Exception>(e =>
				{
					Log.VM.Error(e, "Error when determining whether the microphone trigger is enabled or not");
					return Observable.Empty<bool>();
				})
				.ToProperty(this, v => v.IsMicrophoneTriggerChecked);

			// True only when no automatic trigger is active. The launch monitor counts only when
			// enabled, checked and visible. For example, if the launch monitor is enabled and
			// checked but not visible and all other triggers are off, the warning shows.
			_showAutomaticTriggerInfoProp = this.WhenAnyValue(vm => vm.IsMicrophoneTriggerChecked, vm => vm.IsLaunchMonitorEnabled,
					              vm => vm.IsLaunchMonitorTriggerChecked, vm => vm.IsJumpOffTriggerChecked, vm => vm.IsForcePeakTriggerChecked,
					              vm => vm.IsCopDistributionShiftTriggerChecked, vm => vm.IsLaunchMonitorTriggerVisible, (mic, lm, lmTrigger, jumpOff, forcePeak, copDistributionShift, lmVisible) =>
						              !mic && !(lm && lmTrigger && lmVisible) && !jumpOff && !forcePeak && !copDistributionShift)
				.Catch<bool, Exception>(e =>
				{
					Log.VM.Error(e,
						"Error when determining whether to show the no auto trigger warning or not");
					return Observable.Empty<bool>();
				})
				.ToProperty(this, vm => vm.ShowNoAutoTriggerWarning);

			// The trigger label shows when at least one trigger option is visible.
			_showTriggerLabelProp = this.WhenAnyValue(vm => vm.IsMicrophoneTriggerVisible, vm => vm.IsJumpOffTriggerVisible,
					vm => vm.IsForcePeakTriggerVisible, vm => vm.IsCopDistributionShiftTriggerVisible, vm => vm.IsLaunchMonitorTriggerVisible,
					(microphone, jumpOff, forcePeak, copDistributionShift, launchMonitor) => microphone || jumpOff || forcePeak || launchMonitor || copDistributionShift)
				.ToProperty(this, vm => vm.ShowTriggerLabel);

			// True when the current capture parameters' AvailableTriggerTypes include the
			// Countdown flag.
			_showCountdownTriggerProp = currentCaptureParameters.CurrentCaptureParameters
				.Select(v => v.AvailableTriggerTypes.HasFlag(TriggerTypesEnum.Countdown))
				.ToProperty(this, vm => vm.ShowCountdownTrigger);

			_captureMode = new BehaviorSubject<CaptureModeEnum>(_settingsModel.Capture.CaptureMode);
			_captureModeProp = _captureMode.ToProperty(this, v => v.CaptureMode);
			// The BehaviorSubject replays the seeded mode at once, and DistinctUntilChanged drops
			// repeated sets of the same mode. Only real changes reach UpdateAndSaveIfNeeded.
			_subscriptions.Add(_captureMode.DistinctUntilChanged().SubCatchLog(v => _settingsModel.Capture.UpdateAndSaveIfNeeded(v2 => v2.CaptureMode, v)));

			// Plain .NET events. Dispose must detach these, or the models keep this instance
			// alive.
			_triggerMic.AudioValueChanged += TriggerMicOnAudioValueChanged;
			_systemStateModel.SystemStateChanged += OnSystemStateChanged;

			_settingsModel.Hardware.Saved += LaunchMonitorOnSettingsChanged;
			_settingsModel.Capture.Saved += CaptureOnSettingsChanged;
			// General.Saved gets two handlers: this one and OnGeneralSettingsChanged, which is
			// added further down. Dispose removes both.
			_settingsModel.General.Saved += UpdateActivityHasCustomizableDuration;

			// Fixed choices of 5, 10 and 15 seconds. The match below compares TimeSpans exactly,
			// so any other saved duration leaves no selection.
			_countdownOptionsList.Add(new CountDownOptionEntryVM(TimeSpanExtensions.s(5)));
			_countdownOptionsList.Add(new CountDownOptionEntryVM(TimeSpanExtensions.s(10)));
			_countdownOptionsList.Add(new CountDownOptionEntryVM(TimeSpanExtensions.s(15)));

			// Ensure that we have set the UI to match the saved setting.
			countdownSelected = _countdownOptionsList.FirstOrDefault(f => f.Time == _settingsModel.Capture.CountdownTriggerDuration);

			// Range is 4 to 30 seconds in steps of 1. The tag nameof(FreeMovementTime) is what
			// ValueChanged switches on.
			FreeMovementTime = new SettingsEntryLongVM<string>(this, nameof(FreeMovementTime))
			{
				Min = 4,
				Max = 30,
				Increment = 1,
				FormatString = "##0",
				ShowButtonSpinner = true,
				Value = durationSeconds
			};

			// Auto-export properties
			AutoExportSettings autoExport = _settingsModel.General.AutoExport;
			// Emits a single value taken at construction. The public IsAutoExportEnabled and
			// AutoExportStatusText getters read the live settings instead.
			_isAutoExportEnabledProp = Observable.Return(autoExport.AutoExportTakeFilesEnabled || autoExport.AutoExportRawDataEnabled)
				.ToProperty(this, v => v.IsAutoExportEnabled);
			_autoExportStatusTextProp = Observable.Return(GetAutoExportStatusText(autoExport))
				.ToProperty(this, v => v.AutoExportStatusText);
			// Added after the constructor's other General.Saved handler, so it runs after that one
			// on each save.
			_settingsModel.General.Saved += OnGeneralSettingsChanged;
			OpenAutoExportSettingsCommand = ReactiveCommand.Create(OnOpenAutoExportSettings);
		}

		/// <summary>
		/// Maps the two export flags to a label. For example, takes on and raw data off gives
		/// "Takes", and both off gives "Disabled".
		/// </summary>
		private static string GetAutoExportStatusText(AutoExportSettings autoExport)
		{
			bool takes = autoExport.AutoExportTakeFilesEnabled;
			bool rawData = autoExport.AutoExportRawDataEnabled;

			if (takes && rawData) return "Takes + Raw Data";
			if (takes) return "Takes";
			if (rawData) return "Raw Data";
			return "Disabled";
		}

		/// <summary>
		/// Broadcasts through the default messenger a request to open the settings menu at the
		/// AutoExport category. This view model does not open anything itself.
		/// </summary>
		private void OnOpenAutoExportSettings()
		{
			Messenger.Default.Send(new OpenSettingsMenuMessage(SettingsCategory.AutoExport));
		}

		/// <summary>
		/// Raises notifications only. Bindings then re-read the getters, which compute from the
		/// current General.AutoExport settings.
		/// </summary>
		private void OnGeneralSettingsChanged(GeneralSettings settings)
		{
			this.RaisePropertyChanged(nameof(IsAutoExportEnabled));
			this.RaisePropertyChanged(nameof(AutoExportStatusText));
		}
		public bool ShowCountdownTrigger => _showCountdownTriggerProp.Value;
		public List<ICountdownOptionEntryVm> CountdownOptionsList => _countdownOptionsList;

		/// <summary>
		/// The setter stores the option and writes its Time as CountdownTriggerDuration.
		/// </summary>
		public ICountdownOptionEntryVm CountdownSelected
		{
			get => countdownSelected;
			set
			{
				countdownSelected = value;
				_settingsModel.Capture.UpdateAndSaveIfNeeded(v => v.CountdownTriggerDuration, value.Time);
			}
		}

		/// <summary>
		/// Only clears the trigger. Support coming back does not re-check it.
		/// </summary>
		private void OnAddonsChanged(bool launchMonitorSupported)
		{
			if (!launchMonitorSupported)
			{
				IsLaunchMonitorTriggerChecked = false;
			}
		}

		/// <summary>
		/// The setter pushes into the subject, and the getter reads the ToProperty helper, so the
		/// new value reaches readers through that pipeline.
		/// </summary>
		public CaptureModeEnum CaptureMode
		{
			get => _captureModeProp.Value;
			set => _captureMode.OnNext(value);
		}

		/// <summary>
		/// Changes smaller than 0.001 are dropped without notification. For example, going from
		/// 0.5000 to 0.5005 raises nothing.
		/// </summary>
		public double CurrentMicVolume
		{
			get => _currentMicVolume;
			private set
			{
				if (Math.Abs(_currentMicVolume - value) < 0.001) return;
				this.RaiseAndSetIfChanged(ref _currentMicVolume, value);
			}
		}

		/// <summary>
		/// Raises the notification first, then persists. The setter is used both by the UI and by
		/// CaptureOnSettingsChanged after a save.
		/// </summary>
		public bool IsJumpOffTriggerChecked
		{
			get => _isJumpOffTriggerChecked;
			set
			{
				this.RaiseAndSetIfChanged(ref _isJumpOffTriggerChecked, value);
				_settingsModel.Capture.UpdateAndSaveIfNeeded(v => v.UseJumpOffTrigger, value);
			}
		}

		public bool IsJumpOffTriggerVisible
		{
			get => _isJumpOffTriggerVisible;
			private set => this.RaiseAndSetIfChanged(ref _isJumpOffTriggerVisible, value);
		}

		/// <summary>
		/// Same pattern as the jump-off trigger, writing UseForcePeakTrigger.
		/// </summary>
		public bool IsForcePeakTriggerChecked
		{
			get => _isForcePeakTriggerChecked;
			set
			{
				this.RaiseAndSetIfChanged(ref _isForcePeakTriggerChecked, value);
				_settingsModel.Capture.UpdateAndSaveIfNeeded(v => v.UseForcePeakTrigger, value);
			}
		}

		public bool IsForcePeakTriggerVisible
		{
			get => _isForcePeakTriggerVisible;
			private set => this.RaiseAndSetIfChanged(ref _isForcePeakTriggerVisible, value);
		}

		public bool IsCopDistributionShiftTriggerVisible
		{
			get => _isCopDistributionShiftTriggerVisible;
			private set => this.RaiseAndSetIfChanged(ref _isCopDistributionShiftTriggerVisible, value);
		}

		/// <summary>
		/// Same pattern, writing UseCopDistributionShiftTrigger to the capture settings.
		/// </summary>
		public bool IsCopDistributionShiftTriggerChecked
		{
			get => _isCopDistributionShiftTriggerChecked;
			set
			{
				this.RaiseAndSetIfChanged(ref _isCopDistributionShiftTriggerChecked, value);
				_settingsModel.Capture.UpdateAndSaveIfNeeded(v => v.UseCopDistributionShiftTrigger, value);
			}
		}

		/// <summary>
		/// Persists to the hardware settings section, not the capture section.
		/// LaunchMonitorOnSettingsChanged reassigns it after hardware saves.
		/// </summary>
		public bool IsLaunchMonitorEnabled
		{
			get => _isLaunchMonitorEnabled;
			set
			{
				this.RaiseAndSetIfChanged(ref _isLaunchMonitorEnabled, value);
				_settingsModel.Hardware.UpdateAndSaveIfNeeded(v => v.LaunchMonitor.IsEnabled, value);
			}
		}

		/// <summary>
		/// Also cleared by OnAddonsChanged when launch monitors are unsupported.
		/// </summary>
		public bool IsLaunchMonitorTriggerChecked
		{
			get => _isLaunchMonitorTriggerChecked;
			set
			{
				this.RaiseAndSetIfChanged(ref _isLaunchMonitorTriggerChecked, value);
				_settingsModel.Hardware.UpdateAndSaveIfNeeded(v => v.LaunchMonitor.UseAsTrigger, value);
			}
		}

		/// <summary>
		/// Has no backing field. The setter writes to the audio trigger model, and the new state
		/// returns through the IsEnabled pipeline built in the constructor.
		/// </summary>
		public bool IsMicrophoneTriggerChecked
		{
			get => _isMicrophoneTriggerCheckedProp.Value;
			set => _triggerMic.IsEnabled = value;
		}

		/// <summary>
		/// The threshold lives in the audio trigger model. Differences under 0.001 neither write
		/// nor notify.
		/// </summary>
		public double MicThreshold
		{
			get => _triggerMic.AudioTriggerPercent;
			set
			{
				if (Math.Abs(_triggerMic.AudioTriggerPercent - value) < 0.001) return;
				_triggerMic.AudioTriggerPercent = value;
				this.RaisePropertyChanged();
			}
		}

		public bool ActivityHasCustomizableDuration
		{
			get => _activityHasCustomizableDuration;
			private set => this.RaiseAndSetIfChanged(ref _activityHasCustomizableDuration, value);
		}

		public bool ShowNoAutoTriggerWarning => _showAutomaticTriggerInfoProp.Value;
		public bool ShowTriggerLabel => _showTriggerLabelProp.Value;

		/// <summary>
		/// Assigned once in the constructor. Edits reach the settings through ValueChanged.
		/// </summary>
		public ISettingsEntryMinMaxLongVM FreeMovementTime { get; private set; }

		public string LmTriggerTooltipText => _lmTriggerToolTipTextProp.Value;
		public string LaunchMonitorConnectionStatus => _lmConnectionStatusTextProp.Value;
		public bool IsLaunchMonitorTriggerVisible => _isLMTriggerVisibleProp.Value;
		public bool IsLaunchMonitorConnected => _isLaunchMonitorConnectedProp.Value;
		public bool IsMicrophoneTriggerVisible => _isMicrophoneTriggerVisibleProp.Value;
		public bool IsAutoExportEnabled => _settingsModel.General.AutoExport.AutoExportTakeFilesEnabled ||
		                                   _settingsModel.General.AutoExport.AutoExportRawDataEnabled;
		public string AutoExportStatusText => GetAutoExportStatusText(_settingsModel.General.AutoExport);
		public ICommand OpenAutoExportSettingsCommand { get; }

		/// <summary>
		/// Runs its body once. The flag is set in finally, so a later call returns at once even if
		/// a disposal threw part way through.
		/// </summary>
		public void Dispose()
		{
			if (_isDisposed) return;
			try
			{
				_captureMode.Dispose();
				_showTriggerLabelProp.Dispose();
				_isLMTriggerVisibleProp.Dispose();
				_isMicrophoneTriggerVisibleProp.Dispose();
				_showAutomaticTriggerInfoProp.Dispose();
				_showCountdownTriggerProp.Dispose();
				_captureModeProp.Dispose();
				_subscriptions.Dispose();
				_isMicrophoneTriggerCheckedProp.Dispose();
				_isLaunchMonitorConnectedProp.Dispose();
				_lmTriggerToolTipTextProp.Dispose();
				_lmConnectionStatusTextProp.Dispose();
				_isAutoExportEnabledProp.Dispose();
				_autoExportStatusTextProp.Dispose();
				_systemStateModel.SystemStateChanged -= OnSystemStateChanged;
				_triggerMic.AudioValueChanged -= TriggerMicOnAudioValueChanged;
				_settingsModel.Hardware.Saved -= LaunchMonitorOnSettingsChanged;
				_settingsModel.Capture.Saved -= CaptureOnSettingsChanged;
				_settingsModel.General.Saved -= UpdateActivityHasCustomizableDuration;
				_settingsModel.General.Saved -= OnGeneralSettingsChanged;
			}
			finally
			{
				_isDisposed = true;
			}
		}

		private void OnSystemStateChanged(SystemStateEnum currentstate)
		{
			// Reset MicVolume to zero whenever we are NOT recording,
			// so the volume bar does not show stale values outside of recording.
			if (currentstate != SystemStateEnum.Capture)
			{
				CurrentMicVolume = 0;
			}
		}

		/// <summary>
		/// Every audio value event goes through CurrentMicVolume's 0.001 filter.
		/// </summary>
		private void TriggerMicOnAudioValueChanged(double value)
		{
			CurrentMicVolume = value;
		}

		/// <summary>
		/// Copies the saved hardware values back through the setters, which call
		/// UpdateAndSaveIfNeeded with those same values.
		/// </summary>
		private void LaunchMonitorOnSettingsChanged(HardwareSettings hardwareSettings)
		{
			IsLaunchMonitorEnabled = hardwareSettings.LaunchMonitor.IsEnabled;
			IsLaunchMonitorTriggerChecked = hardwareSettings.LaunchMonitor.UseAsTrigger;
		}

		/// <summary>
		/// Reads from _settingsModel.Capture rather than the passed captureSettings.
		/// </summary>
		private void CaptureOnSettingsChanged(CaptureSettings captureSettings)
		{
			IsJumpOffTriggerVisible = _settingsModel.Capture.ShowJumpOffTriggerOption;
			IsJumpOffTriggerChecked = _settingsModel.Capture.UseJumpOffTrigger;
			IsForcePeakTriggerVisible = _settingsModel.Capture.ShowForcePeakTriggerOption;
			IsForcePeakTriggerChecked = _settingsModel.Capture.UseForcePeakTrigger;
			IsCopDistributionShiftTriggerVisible = _settingsModel.Capture.ShowCopDistributionShiftOption;
			IsCopDistributionShiftTriggerChecked = _settingsModel.Capture.UseCopDistributionShiftTrigger;
		}

		/// <summary>
		/// Handles only the FreeMovementTime tag, and the updating flag is not consulted. For
		/// example, 12 saves a 12 s duration, 35 is ignored as above Max, and a value equal to the
		/// stored duration returns without saving.
		/// </summary>
		public void ValueChanged(long value, string tag, bool updating)
		{
			switch (tag)
			{
				case nameof(FreeMovementTime):
					if (_settingsModel.Capture.FreeMovementCaptureDuration == TimeSpan.FromSeconds(value)) return;
					if (value < FreeMovementTime.Min || value > FreeMovementTime.Max) return;
					_settingsModel.Capture.FreeMovementCaptureDuration = TimeSpan.FromSeconds(value);
					_settingsModel.Capture.Save();
					break;
			}
		}

		/// <summary>
		/// Ignores its argument and reads _settingsModel.General. Only GolfSwing and BatSwing count
		/// as activities with a customizable duration.
		/// </summary>
		private void UpdateActivityHasCustomizableDuration(GeneralSettings generalSettings)
		{
			ActivityHasCustomizableDuration = _settingsModel.General.Activity == ActivityEnum.GolfSwing ||
			                                  _settingsModel.General.Activity == ActivityEnum.BatSwing;
		}
	}
}
