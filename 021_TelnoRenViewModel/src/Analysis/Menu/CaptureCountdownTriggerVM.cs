/*
 * Turns capture-parameter, session-mode and countdown observables into bindable properties for a
 * countdown trigger button and its time-left display. It also offers one command that cancels a
 * running countdown or starts a new one. Starting a countdown also subscribes to the time left to
 * play a tick sound each whole second and a finish sound at zero. The constructor sets up every
 * property helper. Dispose tears them down together with the sound subscription, and it does so
 * only once.
 */
using System;
using System.Reactive;
using System.Reactive.Disposables;
using System.Reactive.Linq;
using System.Windows.Input;
using MelraLin.Utils.Extensions;
using MelraLin.Utils.Types.Extensions;
using MotionCatalyst.Settings.Program;
using ReactiveUI;
using TelnoRen.Model.Capture.Trigger;
using TelnoRen.Model.Interfaces;
using TelnoRen.Model.Interfaces.Capture;
using TelnoRen.Model.Interfaces.Platform;
using TelnoRen.ViewModel.Interfaces;
using TelnoRen.ViewModel.Interfaces.Settings;

namespace TelnoRen.ViewModel.Analysis.Menu
{
	public sealed class CaptureCountdownTriggerVM : ReactiveObject, ICaptureCountdownTriggerVM, IDisposable
	{
		public CaptureCountdownTriggerVM(
			IWorkSessionModel workSessionModel,
			ICurrentCaptureParametersModel currentCaptureParametersModel,
			CountdownTriggerModel countdownTriggerModel,
			IStartCaptureModel startCaptureModel,
			IGeneralSettingsVM generalSettingsVM,
			IMessageDialogService messageDialogService,
			ISoundPlayerService soundPlayerService)
		{
			_messageDialogService = messageDialogService;
			_soundPlayerService = soundPlayerService;
			ArgumentNullException.ThrowIfNull(currentCaptureParametersModel);
			ArgumentNullException.ThrowIfNull(startCaptureModel);

			_countdownTriggerModel = countdownTriggerModel ?? throw new ArgumentNullException(nameof(countdownTriggerModel));
			_generalSettingsVM = generalSettingsVM ?? throw new ArgumentNullException(nameof(generalSettingsVM));

			// The button shows only when the latest parameters' flag set contains Countdown, and
			// it stays hidden until the first parameters arrive.
			_showCountdownTriggerButtonProp = currentCaptureParametersModel.CurrentCaptureParameters
				.Select(v => v.AvailableTriggerTypes.HasFlag(TriggerTypesEnum.Countdown))
				.ToProperty(this, vm => vm.ShowCountdownTriggerButton, initialValue: false);

			_countdownTimeLeftProp = countdownTriggerModel.CountdownTimeLeft
				.ToProperty(this, vm => vm.CountdownTimeLeft);

			// CombineLatest emits only once both sources have produced a value, so the initial
			// false holds until then. For example, Analysis mode with 3 s left gives true, and the
			// same mode with zero left gives false.
			_showCountdownTimeLeftProp = Observable
				.CombineLatest(
					workSessionModel.SessionMode,
					countdownTriggerModel.CountdownTimeLeft.Select(v => v > TimeSpan.Zero),
					(sessionMode, countdownTimeLeft) => sessionMode == SessionModeEnum.Analysis && countdownTimeLeft)
				.ToProperty(this, vm => vm.ShowCountdownTimeLeft, initialValue: false);

			_canTriggerProp = startCaptureModel.CanStartNewCapture
				.SampleResponsive(100.ms())
				.ToProperty(this, vm => vm.CanTrigger, initialValue: false);

			_isCountingDownProp = countdownTriggerModel.IsCountingDown
				.ToProperty(this, vm => vm.IsCountingDown, initialValue: false);

			// No initial value is given, so ButtonText is null until the model first reports its
			// counting state.
			_buttonTextProp = countdownTriggerModel.IsCountingDown
				.Select(value => value ? "Stop countdown trigger" : "Start countdown trigger")
				.ToProperty(this, vm => vm.ButtonText);
		}

		// Properties
		public bool IsCountingDown => _isCountingDownProp.Value;

		public string ButtonText => _buttonTextProp.Value;

		public bool CanTrigger => _canTriggerProp.Value;

		public TimeSpan CountdownTimeLeft => _countdownTimeLeftProp.Value;

		// Commands
		public ICommand CountdownTriggerCommand => _countdownTriggerCommand ??= ReactiveCommand.Create(() =>
		{
			try
			{
				// The cached helper value is read here, so the toggle follows the model's last
				// emitted state rather than querying the model directly.
				if (IsCountingDown)
				{
					_countdownTriggerModel.CancelCountdown();
				}
				else
				{
					_countdownTriggerModel.StartCountdown();
					// This subscription is started only after StartCountdown returns without
					// throwing.
					PlayCountdownSound();
				}
			}
			catch (Exception)
			{
				_messageDialogService.ShowErrorDialog("Countdown trigger failed", "Countdown trigger failed due to an unknown error.");
				// Rethrowing after the dialog lets the ReactiveCommand report the exception
				// through its ThrownExceptions stream.
				throw;
			}
		});

		/// <summary>
		/// The selected sound is read on every tick, so a settings change during a countdown takes
		/// effect on the next second. Any name other than the two listed falls back to the xylophone
		/// pair.
		/// </summary>
		private SoundType GetSoundType(bool stopping) => (_generalSettingsVM.SelectedSound.SoundName, stopping) switch
		{
			("Standard", false) => SoundType.CaptureCountdownTimer,
			("Soft bell", false) => SoundType.CaptureCountdownTimerBell,
			(_, false) => SoundType.CaptureCountdownTimerXylo,
			("Standard", true) => SoundType.CaptureCountdownTimerDone,
			("Soft bell", true) => SoundType.CaptureCountdownTimerBellDone,
			(_, true) => SoundType.CaptureCountdownTimerXyloDone
		};

		public void PlayCountdownSound()
		{
			// Assigning to the SerialDisposable disposes any earlier sound subscription, so
			// starting again never plays sounds twice. Truncating to whole seconds and dropping
			// repeats gives one sound per second. For example, 3.7 s gives 3 and plays a tick, 3.2
			// s also gives 3 and is skipped, 2.9 s gives 2 and ticks, and 0.4 s gives 0 and plays
			// the finish sound.
			_countdownSound.Disposable = _countdownTriggerModel
				.CountdownTimeLeft
				.Select(v => (int)v.TotalSeconds)
				.DistinctUntilChanged()
				.Subscribe(v =>
				{
					switch (v)
					{
						// Any value below zero matches neither case and plays nothing.
						case >= 1:
							var soundType = GetSoundType(false);
							_soundPlayerService.PlaySound(soundType);
							break;
						case 0:
							var stopSoundType = GetSoundType(true);
							_soundPlayerService.PlaySound(stopSoundType);
							break;
					}
				});
		}

		public bool ShowCountdownTimeLeft => _showCountdownTimeLeftProp.Value;

		public bool ShowCountdownTriggerButton => _showCountdownTriggerButtonProp.Value;

		// Dispose
		public void Dispose()
		{
			// A repeated call returns here without touching helpers that are already disposed.
			if (_isDisposed)
			{
				return;
			}

			try
			{
				_buttonTextProp.Dispose();
				_isCountingDownProp.Dispose();
				_showCountdownTimeLeftProp.Dispose();
				_showCountdownTriggerButtonProp.Dispose();
				_countdownSound?.Dispose();
				_canTriggerProp.Dispose();
				_countdownTimeLeftProp.Dispose();
				_showCountdownTriggerButtonProp.Dispose();
			}
			finally
			{
				// This runs in finally, so the object counts as disposed even when one of the
				// Dispose calls throws, and a later call will not retry the rest.
				_isDisposed = true;
			}
		}

		// Fields
		private readonly ObservableAsPropertyHelper<bool> _canTriggerProp;
		private readonly ObservableAsPropertyHelper<bool> _isCountingDownProp;
		private readonly ObservableAsPropertyHelper<TimeSpan> _countdownTimeLeftProp;
		private readonly CountdownTriggerModel _countdownTriggerModel;
		private readonly IGeneralSettingsVM _generalSettingsVM;
		private readonly ObservableAsPropertyHelper<bool> _showCountdownTimeLeftProp;
		private readonly ObservableAsPropertyHelper<bool> _showCountdownTriggerButtonProp;
		private ReactiveCommand<Unit, Unit>? _countdownTriggerCommand;
		/// <summary>
		/// The field holds at most one live sound subscription at a time.
		/// </summary>
		private readonly SerialDisposable _countdownSound = new();
		private bool _isDisposed;
		private readonly ObservableAsPropertyHelper<string> _buttonTextProp;
		private readonly IMessageDialogService _messageDialogService;
		private readonly ISoundPlayerService _soundPlayerService;
	}
}
