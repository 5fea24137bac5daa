/*
 * Drives lesson screen capture from the analysis menu. Start, pause and stop commands call the
 * lesson screen capture model, and the model's State stream feeds HandleStateChanged, which keeps
 * IsReady, IsCapturePaused and the lesson panel in step and raises the dialog events. Duration and
 * CanStopOrPause are derived from the model's observables through ReactiveUI output properties.
 * Capture failures become localized error dialogs, and VideoException error types map to specific
 * messages. When the work session ends, an active capture is stopped; otherwise the panel is
 * reset.
 */
using System;
using System.Linq;
using System.Reactive;
using System.Reactive.Concurrency;
using System.Reactive.Linq;
using System.Runtime.InteropServices;
using System.Threading;
using System.Threading.Tasks;
using System.Windows.Input;
using MelraLin.MotionCatalyst.Contexts.Interfaces.Persistence;
using MelraLin.MotionCatalyst.DomainModel.Analysis;
using MelraLin.MotionCatalyst.DomainModel.Video;
using MelraLin.Utils;
using MelraLin.Utils.Rx;
using MelraLin.Video.Core;
using MelraLin.Video.Core.Extensions;
using MelraLin.Video.Core.Playback;
using MelraLin.Video.Filtering.DirectX;
using MotionCatalyst.Logging;
using MotionCatalyst.Settings;
using ReactiveUI;
using TelnoRen.Installation.Info;
using TelnoRen.Model.Analytics;
using TelnoRen.Model.Hardware.Audio;
using TelnoRen.Model.Interfaces;
using TelnoRen.Model.Interfaces.Analytics;
using TelnoRen.Model.Interfaces.Messages;
using TelnoRen.Model.Interfaces.Platform;
using TelnoRen.Model.Interfaces.Services.Email.Providers;
using TelnoRen.Model.Interfaces.State;
using TelnoRen.Model.LessonCapture;
using TelnoRen.Model.Online;
using TelnoRen.Model.State;
using TelnoRen.Utilities;
using TelnoRen.ViewModel.Dialogs;
using TelnoRen.ViewModel.Interfaces;
using TelnoRen.ViewModel.Library;
using VideoErrorEnum = MelraLin.Video.Core.VideoErrorEnum;
using SystemStateEnum = TelnoRen.Model.Interfaces.SystemStateEnum;

namespace TelnoRen.ViewModel.Analysis.Menu
{
    public sealed class AnalysisLessonRecordingVM : ReactiveObject, IAnalysisLessonRecordingVM, IDisposable
    {
        private readonly IActiveStudentService _activeStudentService;
        private readonly IApplicationPaths _applicationPaths;
        private readonly IAudioDevicesModel _audioDevicesModel;
        private readonly ICollectAnalyticsFactory _collectAnalyticsFactory;
        private readonly IEmailProviderFactory _emailProviderFactory;
        private readonly IMessageDialogService _messageDialogService;
        private readonly ReactiveUI.ObservableAsPropertyHelper<bool> _canStopOrPauseProp;
        private readonly ReactiveUI.ObservableAsPropertyHelper<string> _durationProp;
        private readonly ReactiveUI.ObservableAsPropertyHelper<bool> _isLessonRecordVisibleProp;
        private readonly ILessonScreenCaptureModel _lessonScreenCaptureModel;
        private readonly IMailSettingsVM _mailSettingsVM;
        private readonly IPlaybackModel _playbackModel;
        private readonly IUnitOfWork _unitOfWork;
        private readonly ISettingsModel _settingsModel;
        private readonly TelnoRenOnlineModel _telnoRenOnlineModel;
        private readonly ISystemStateModel _systemStateModel;
        private readonly ISchedulers _schedulers;
        private readonly TaskModel _taskModel;
        private readonly IWorkModel _workModel;
        /// <summary>
        /// Only written, through the set-only DialogActive property; it raises a change
        /// notification but nothing in this class reads it back.
        /// </summary>
        private bool _dialogActive;
        private bool _isCapturePaused;
        private bool _isDisposed;
        private bool _isLessonModeAvailable;
        private bool _isLessonPanelExpanded;
        private bool _isReady;
        /// <summary>
        /// Limits the screen-not-recorded warning to one dialog per capture. Both warning paths
        /// share it, and entering Starting clears it.
        /// </summary>
        private bool _screenNotRecordedWarningShown;
        /// <summary>
        /// Pause and stop commands are built on first read and cached here so bindings keep getting
        /// the same instance.
        /// </summary>
        private ReactiveCommand<Unit, Unit> _pauseCaptureCommand;
        private ReactiveCommand<Unit, Unit> _stopCaptureCommand;
        /// <summary>
        /// Holds the constructor's model subscriptions so Dispose can release them together.
        /// </summary>
        private readonly DisposableGroup _subscriptions = new DisposableGroup();

        public AnalysisLessonRecordingVM(
            ILessonScreenCaptureModel lessonScreenCaptureModel,
            IWorkModel workModel,
            ISettingsModel settingsModel,
            TelnoRenOnlineModel telnoRenOnlineModel,
            IApplicationPaths applicationPaths,
            IMailSettingsVM mailSettingsVM,
            IUnitOfWork unitOfWork,
            IPlaybackModel playbackModel,
            TaskModel taskModel,
            IAudioDevicesModel audioDevicesModel,
            ISystemStateModel systemStateModel,
            IActiveStudentService activeStudentService,
            ILicensedProductModel licensedProductModel,
            IEmailProviderFactory emailProviderFactory,
            ICollectAnalyticsFactory collectAnalyticsFactory,
            IMessageDialogService messageDialogService,
            ISchedulers schedulers)
        {
            // Only schedulers, playback, task, audio devices, system state and active student are
            // null-checked. The other dependencies are stored as given.
            _schedulers = schedulers ?? throw new ArgumentNullException(nameof(schedulers));
            _messageDialogService = messageDialogService;
            _emailProviderFactory = emailProviderFactory;
            _lessonScreenCaptureModel = lessonScreenCaptureModel;
            _workModel = workModel;
            _settingsModel = settingsModel;
            _telnoRenOnlineModel = telnoRenOnlineModel;
            _applicationPaths = applicationPaths;
            _mailSettingsVM = mailSettingsVM;
            _unitOfWork = unitOfWork;
            _playbackModel = playbackModel ?? throw new ArgumentNullException(nameof(playbackModel));
            _taskModel = taskModel ?? throw new ArgumentNullException(nameof(taskModel));
            _audioDevicesModel = audioDevicesModel ?? throw new ArgumentNullException(nameof(audioDevicesModel));
            _systemStateModel = systemStateModel ?? throw new ArgumentNullException(nameof(systemStateModel));
            _collectAnalyticsFactory = collectAnalyticsFactory;

            _activeStudentService = activeStudentService ?? throw new ArgumentNullException(nameof(activeStudentService));

            IsLessonModeAvailable = true;

            // No ObserveOn here, so HandleStateChanged runs on whatever thread the model publishes
            // State on. The Error case therefore marshals its warning onto the UI dispatcher
            // itself.
            _subscriptions.Add(_lessonScreenCaptureModel.State.SubCatchLog(HandleStateChanged));

            // The error already present when this view model is built is remembered so it is not
            // reported again. Volatile access is used because the filter lambdas may run on a
            // different thread from this constructor.
            var errorAtCreation = _lessonScreenCaptureModel.ErrorException;
            _subscriptions.Add(_lessonScreenCaptureModel.State
                .Where(s =>
                {
                    // Only ScreenNotRecorded states go on to report an error.
                    if (s == LessonCaptureStateEnum.ScreenNotRecorded)
                    {
                        return true;
                    }

                    // Any other state forgets the creation-time error. Example: the model starts
                    // in ScreenNotRecorded with error E1, so E1 is dropped. After a Started state,
                    // a later ScreenNotRecorded with E1 still set does show E1, because the
                    // comparison is now against null.
                    Volatile.Write(ref errorAtCreation, null);
                    return false;
                })
                .Select(_ => _lessonScreenCaptureModel.ErrorException)
                .Where(e => e != Volatile.Read(ref errorAtCreation))
                .OfType<VideoException>()
                .ObserveOn(schedulers.UiDispatcher)
                .SubCatchLog(e => HandleVideoScreenCaptureError(e.ErrorType)));

            // Mid-capture screen-not-recorded events use a different message key from the
            // Error-state path. The shared flag keeps it to one warning per capture either way.
            _subscriptions.Add(_lessonScreenCaptureModel.ScreenNotRecorded
                .ObserveOn(schedulers.UiDispatcher)
                .SubCatchLog(_ => ShowScreenNotRecordedWarning("Warning.Message.ScreenNotRecorded")));

            // On a stream error, the failure is logged and the stream is completed empty. Duration
            // then keeps its last formatted value instead of the property faulting.
            _durationProp = _lessonScreenCaptureModel.Duration
                .Select(FormatDuration)
                .Catch<string, Exception>(e =>
                {
                    Log.VM.Error(e, "Error when getting the lesson duration");
                    return Observable.Empty<string>();
                })
                .ToProperty(this, vm => vm.Duration);

            // Stop and pause are enabled only in Started, Paused or ScreenNotRecorded.
            _canStopOrPauseProp = _lessonScreenCaptureModel.State
                .Select(v => v is LessonCaptureStateEnum.Started or LessonCaptureStateEnum.Paused or LessonCaptureStateEnum.ScreenNotRecorded)
                .Catch<bool, Exception>(e =>
                {
                    Log.VM.Error(e, "Error when determining whether we can stop or pause the lesson recording");
                    return Observable.Empty<bool>();
                })
                .ToProperty(this, vm => vm.CanStopOrPause);

            _isLessonRecordVisibleProp = licensedProductModel.Features.Lessons.IsRecordVisible.ToProperty(this, vm => vm.IsLessonRecordVisible);
            // Unhooked in Dispose.
            _workModel.WorkSessionEnding += WorkspaceWorkSessionEnding;
        }

        ~AnalysisLessonRecordingVM()
        {
            // The finalizer disposes the capture model, which Dispose does not do.
            _lessonScreenCaptureModel?.Dispose();
        }

        /// <summary>
        /// Raised by both CancelCapture and StopCaptureAsync after the model has been told to
        /// cancel or stop.
        /// </summary>
        public event Action RecordingEnded;

        public event Action RecordingPaused;

        public event Action RecordingStarted;

        /// <summary>
        /// The dialog view model passed here is disposed as soon as the handlers return, so a
        /// handler must finish using it before returning.
        /// </summary>
        public event Action<ILessonPreviewDialogVM> ShowLessonPreviewDialog;

        /// <summary>
        /// Raised once per Saving state with a new saving-progress view model that this class does
        /// not keep or dispose.
        /// </summary>
        public event Action<IProcessingPleaseWaitVM> ShowLessonSavingDialog;

        public bool CanStopOrPause => _canStopOrPauseProp.Value;

        public bool DialogActive
        {
            set => this.RaiseAndSetIfChanged(ref _dialogActive, value);
        }

        public string Duration => _durationProp.Value;

        public bool IsCapturePaused
        {
            get => _isCapturePaused;

            set
            {
                if (_isCapturePaused == value)
                {
                    return;
                }

                this.RaiseAndSetIfChanged(ref _isCapturePaused, value);
            }
        }

        public bool IsLessonModeAvailable
        {
            get => _isLessonModeAvailable;

            set
            {
                if (_isLessonModeAvailable == value)
                {
                    return;
                }

                this.RaiseAndSetIfChanged(ref _isLessonModeAvailable, value);
            }
        }

        public bool IsLessonPanelExpanded
        {
            get => _isLessonPanelExpanded;

            set
            {
                if (_isLessonPanelExpanded == value)
                {
                    return;
                }

                this.RaiseAndSetIfChanged(ref _isLessonPanelExpanded, value);
            }
        }

        public bool IsLessonRecordVisible => _isLessonRecordVisibleProp.Value;

        public bool IsReady
        {
            get => _isReady;

            set => this.RaiseAndSetIfChanged(ref _isReady, value);
        }

        /// <summary>
        /// TogglePauseAsync flips between paused and running in the model. A VideoException is
        /// mapped to a specific dialog, and any other exception is logged and shown as a generic
        /// capture error. Nothing propagates, so the command itself does not fault.
        /// </summary>
        public ICommand PauseCaptureCommand => _pauseCaptureCommand ??= ReactiveCommand.CreateFromTask(async () =>
        {
            try
            {
                await _lessonScreenCaptureModel.TogglePauseAsync();
            }
            catch (VideoException slse)
            {
                HandleVideoScreenCaptureError(slse.ErrorType);
            }
            catch (Exception ex)
            {
                Log.VM.Error(ex);
                _messageDialogService.ShowErrorDialog(
                    Loc.Service.GetString("Error.Title.Unspecified"),
                    Loc.Service.GetString("Error.Message.ScreenCaptureError"));
            }
        });

        /// <summary>
        /// Unlike pause and stop, this has no backing field, so each read creates a new command
        /// instance.
        /// </summary>
        public ICommand StartCaptureCommand => ReactiveCommand.CreateFromTask(async () =>
        {
            try
            {
                // If the hardware settings and audio devices pass LessonRequirements, StartAsync
                // gets true. If they fail and the user chooses OK on the warning, StartAsync gets
                // false. Any other answer cancels the capture instead of starting it.
                var allowMissingAudio = true;

                if (!LessonRequirements.IsValid(_settingsModel.Hardware, _audioDevicesModel))
                {
                    allowMissingAudio = false;

                    var messageDialogResult = _messageDialogService.ShowWarningDialog(
                        Loc.Service.GetString("Warning.Title.LessonCapture"),
                        Loc.Service.GetString("Warning.Message.MicrophoneDisconnected"),
                        MessageBoxButton.OKCancel);

                    if (messageDialogResult != MessageBoxResult.OK)
                    {
                        CancelCapture();

                        return;
                    }
                }

                await _lessonScreenCaptureModel.StartAsync(allowMissingAudio);
            }
            catch (VideoException slse)
            {
                HandleVideoScreenCaptureError(slse.ErrorType);
            }
            catch (Exception ex)
            {
                Log.VM.Error(ex);
                // Graphics-device failures, as decided by IsGraphicsDeviceFailure, get their own
                // start-error message; everything else gets the general start error.
                _messageDialogService.ShowErrorDialog(
                    Loc.Service.GetString("Error.Title.Unspecified"),
                    Loc.Service.GetString(IsGraphicsDeviceFailure(ex)
                        ? "Error.Message.LessonCaptureStartGraphicsError"
                        : "Error.Message.LessonCaptureStartError"));
            }
        });

        /// <summary>
        /// StopCaptureAsync already handles failures from StopAsync. The catch here sees only
        /// exceptions from the other steps, such as the system state model, playback, or
        /// RecordingEnded handlers. It rethrows after the dialog, so the command's ThrownExceptions
        /// stream still receives the error.
        /// </summary>
        public ICommand StopCaptureCommand => _stopCaptureCommand ??= ReactiveCommand.CreateFromTask(async () =>
        {
            try
            {
                await StopCaptureAsync();
            }
            catch (Exception)
            {
                _messageDialogService.ShowErrorDialog(
                    Loc.Service.GetString("Error.Title.StoppingCaptureFailed"),
                    Loc.Service.GetString("Error.Message.StoppingCaptureUnknown"));

                throw;
            }
        });

        /// <summary>
        /// _isDisposed is set in finally, so a step that throws is not retried on a second call.
        /// The capture model itself is left undisposed here.
        /// </summary>
        public void Dispose()
        {
            if (_isDisposed)
            {
                return;
            }

            try
            {
                _isLessonRecordVisibleProp.Dispose();

                _subscriptions.Dispose();
                _durationProp.Dispose();
                _canStopOrPauseProp.Dispose();
                _workModel.WorkSessionEnding -= WorkspaceWorkSessionEnding;
            }
            finally
            {
                _isDisposed = true;
            }
        }

        /// <summary>
        /// Scheduled on the UI dispatcher when the model enters Error. It warns only if the model
        /// reports that the recording missed the screen.
        /// </summary>
        private void WarnIfScreenWasNotRecorded()
        {
            if (!_lessonScreenCaptureModel.RecordingMissedScreen)
            {
                return;
            }

            ShowScreenNotRecordedWarning("Warning.Message.ScreenNotRecordedInLesson");
        }

        private void ShowScreenNotRecordedWarning(string messageKey)
        {
            if (_screenNotRecordedWarningShown)
            {
                return;
            }

            // The flag is set before the dialog is shown, so any later call returns early even
            // while this dialog is still open.
            _screenNotRecordedWarningShown = true;

            _messageDialogService.ShowWarningDialog(
                Loc.Service.GetString("Warning.Title.LessonCapture"),
                Loc.Service.GetString(messageKey));
        }

        /// <summary>
        /// The preview view model lives only for this call. Construction or handler exceptions are
        /// logged and swallowed, so the caller gets no failure signal.
        /// </summary>
        public void ShowLessonPreview(LessonVM lessonVM)
        {
            try
            {
                using var vm = new LessonPreviewDialogVM(
                    _activeStudentService,
                    _telnoRenOnlineModel,
                    _settingsModel,
                    _applicationPaths,
                    lessonVM,
                    _mailSettingsVM,
                    _taskModel,
                    _unitOfWork,
                    _emailProviderFactory,
                    _collectAnalyticsFactory,
                    _messageDialogService);
                ShowLessonPreviewDialog?.Invoke(vm);
            }
            catch (Exception e)
            {
                Log.VM.Error(e, "Unable to copy lesson to lessons folder");
            }
        }

        /// <summary>
        /// Uses the same step order as StopCaptureAsync: end system capture if the system is
        /// capturing, pause playback, act on the model, then signal the end. The only difference is
        /// that it calls Cancel rather than StopAsync.
        /// </summary>
        private void CancelCapture()
        {
            Log.VM.Info();

            if (_systemStateModel.SystemState == SystemStateEnum.Capture)
            {
                _systemStateModel.StopCapture();
            }

            _playbackModel.Pause();

            try
            {
                _lessonScreenCaptureModel.Cancel();
            }
            catch (Exception ex)
            {
                Log.VM.Error(ex);
            }

            RecordingEnded?.Invoke();

            // Makes bindings re-read Duration. The value is the last one the Duration stream
            // produced, not a freshly formatted one.
            this.RaisePropertyChanged(nameof(Duration));
        }

        /// <summary>
        /// The state is checked when each duration value arrives, so outside Started or Paused the
        /// display is the placeholder. Example: 1 h 5 min 7 s gives 65 total minutes and shows
        /// "65:07". Past 99 minutes, the minutes field widens to three digits.
        /// </summary>
        private string FormatDuration(TimeSpan t)
        {
            if (_lessonScreenCaptureModel is not null
                && _lessonScreenCaptureModel.State.Value is LessonCaptureStateEnum.Started or LessonCaptureStateEnum.Paused)
            {
                var hh = t.Hours * 60 + t.Minutes;
                return $"{hh:D2}:{t.Seconds:D2}";
            }

            return "--:--";
        }

        private void HandleSavingStarted()
        {
            var vm = new LessonSavingProcessDialogVM(_lessonScreenCaptureModel, this, _unitOfWork);
            ShowLessonSavingDialog?.Invoke(vm);
        }

        /// <summary>
        /// Maps each capture state to view-model updates. Unlisted states throw
        /// ArgumentOutOfRangeException, and Paused changes nothing here.
        /// </summary>
        private void HandleStateChanged(LessonCaptureStateEnum state)
        {
            switch (state)
            {
                case LessonCaptureStateEnum.Stopped:
                    // Back in Stopped, playback is paused and the panel is collapsed by Reset,
                    // ready for a new lesson.
                    IsCapturePaused = false;
                    _playbackModel.Pause();
                    this.RaisePropertyChanged(nameof(CanStopOrPause));
                    Reset();
                    break;
                case LessonCaptureStateEnum.Starting:
                    // A new capture is starting, so the screen-not-recorded warning may be shown
                    // again.
                    _screenNotRecordedWarningShown = false;
                    IsCapturePaused = false;
                    this.RaisePropertyChanged(nameof(CanStopOrPause));
                    IsReady = false;
                    break;
                case LessonCaptureStateEnum.Started:
                    IsCapturePaused = false;
                    this.RaisePropertyChanged(nameof(CanStopOrPause));
                    IsReady = true;
                    break;
                case LessonCaptureStateEnum.ScreenNotRecorded:
                    this.RaisePropertyChanged(nameof(CanStopOrPause));
                    IsReady = true;
                    break;
                // Only Saving opens the saving dialog. The states that end a save just clear
                // IsReady, so the dialog opens once per save.
                case LessonCaptureStateEnum.Saving:
                    HandleSavingStarted();
                    break;
                case LessonCaptureStateEnum.SavingAborted:
                case LessonCaptureStateEnum.SavingFailed:
                case LessonCaptureStateEnum.SavingFinished:
                    IsReady = false;
                    break;
                case LessonCaptureStateEnum.Error:
                    _schedulers.UiDispatcher.Schedule(WarnIfScreenWasNotRecorded);
                    break;
                case LessonCaptureStateEnum.Canceled:
                    this.RaisePropertyChanged(nameof(CanStopOrPause));
                    Reset();
                    break;
                case LessonCaptureStateEnum.Paused:
                    break;
                default:
                    throw new ArgumentOutOfRangeException(nameof(state), state, null);
            }
        }

        /// <summary>
        /// Walks the InnerException chain, outermost first. The first OutOfMemoryException, or
        /// COMException whose HResult DeviceLost reports as device lost, gives true. Example: an
        /// InvalidOperationException wrapping a device-lost COMException returns true at the second
        /// step. If nothing in the chain matches, the DeviceLost helpers still check the outer
        /// exception directly.
        /// </summary>
        private static bool IsGraphicsDeviceFailure(Exception exception)
        {
            for (var current = exception; current is not null; current = current.InnerException)
            {
                if (current is OutOfMemoryException
                    || (current is COMException comException && DeviceLost.IsDeviceLost(comException.HResult)))
                {
                    return true;
                }
            }

            return DeviceLost.IsDeviceLost(exception) || DeviceLost.IsOutOfMemory(exception);
        }

        /// <summary>
        /// AudioSourceNotFound and AudioSourceDeviceConnectionFailed get microphone messages.
        /// ArgumentOutOfRange and VideoSourceNotFound share the reinstall message. Every other
        /// error type falls through to the general microphone error.
        /// </summary>
        private void HandleVideoScreenCaptureError(VideoErrorEnum errorType)
        {
            Log.Model.Debug($"{errorType}");
            switch (errorType)
            {
                case VideoErrorEnum.AudioSourceNotFound:
                    _messageDialogService.ShowErrorDialog(
                        Loc.Service.GetString("Error.Title.MissingAudioSource"),
                        Loc.Service.GetString("Error.Message.MicrophoneNotFound"));
                    break;
                case VideoErrorEnum.AudioSourceDeviceConnectionFailed:
                    _messageDialogService.ShowErrorDialog(
                        Loc.Service.GetString("Error.Title.MissingAudioSource"),
                        Loc.Service.GetString("Error.Message.MicrophoneConnectionFailed"));
                    break;
                case VideoErrorEnum.ArgumentOutOfRange:
                case VideoErrorEnum.VideoSourceNotFound:
                    _messageDialogService.ShowErrorDialog(
                        Loc.Service.GetString("Error.Title.MissingVideoSource"),
                        Loc.Service.GetString("Error.Message.LessonCaptureReinstall"));
                    break;
                default:
                    _messageDialogService.ShowErrorDialog(
                        Loc.Service.GetString("Error.Title.Unspecified"),
                        Loc.Service.GetString("Error.Message.GeneralMicrophoneError"));
                    break;
            }
        }

        /// <summary>
        /// IsReady is always cleared. The panel is collapsed and the pause flag cleared only if the
        /// panel was expanded.
        /// </summary>
        private void Reset()
        {
            IsReady = false;

            if (IsLessonPanelExpanded)
            {
                IsLessonPanelExpanded = false;
                IsCapturePaused = false;
            }
        }

        /// <summary>
        /// Failures from StopAsync are shown as dialogs and not rethrown. RecordingEnded and the
        /// Duration refresh therefore still happen after a failed stop.
        /// </summary>
        private async Task StopCaptureAsync()
        {
            Log.VM.Info();

            if (_systemStateModel.SystemState == SystemStateEnum.Capture)
            {
                _systemStateModel.StopCapture();
            }

            _playbackModel.Pause();

            try
            {
                await _lessonScreenCaptureModel.StopAsync();
            }
            catch (VideoException slse)
            {
                HandleVideoScreenCaptureError(slse.ErrorType);
            }
            catch (Exception ex)
            {
                Log.VM.Error(ex);
                _messageDialogService.ShowErrorDialog(
                    Loc.Service.GetString("Error.Title.Unspecified"),
                    Loc.Service.GetString("Error.Message.LessonCaptureStopError"));
            }

            RecordingEnded?.Invoke();

            this.RaisePropertyChanged(nameof(Duration));
        }

        private void WorkspaceWorkSessionEnding()
        {
            // Only Started and Paused trigger a stop, which is not awaited. ScreenNotRecorded,
            // like every other state, takes the Reset branch.
            if (_lessonScreenCaptureModel.State.Value is LessonCaptureStateEnum.Started or LessonCaptureStateEnum.Paused)
            {
                StopCaptureAsync().RethrowExceptions();
            }
            else
            {
                Reset();
            }
        }
    }
}
