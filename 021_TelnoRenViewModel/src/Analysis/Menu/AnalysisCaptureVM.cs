/*
 * Drives the capture panel of the analysis menu. It turns reactive streams from the capture,
 * active-capture, start-capture, work, assessment, licensing and sport models into bindable
 * read-only properties, and exposes commands that arm, disarm and manually trigger a capture. The
 * constructor wires every stream once, and each subscription or output property it creates is kept
 * in a field or in _subscriptions so Dispose can release it. The three handlers that write
 * ActiveCaptureVM, IsArmButtonChecked and State run under the shared _syncRoot lock. Work-session
 * events set a flag that keeps failure sounds quiet while a session ends, and the active student's
 * read-only flag drives CanEnable.
 */
using System;
using System.Collections.ObjectModel;
using System.ComponentModel;
using System.Reactive.Concurrency;
using System.Reactive.Linq;
using System.Windows.Input;
using MelraLin.Collect.Interfaces;
using MelraLin.DomainModel.Core;
using MelraLin.MotionCatalyst.DomainModel;
using MelraLin.MotionCatalyst.DomainModel.Analysis;
using MelraLin.MotionCatalyst.DomainModel.Capture;
using MelraLin.MotionCatalyst.DomainModel.Entities;
using MelraLin.Utils.Extensions;
using MelraLin.Utils.Types.Extensions;
using MelraLin.Video.Core.Interfaces;
using MelraLin.WPF.Audio;
using Microsoft.Extensions.Logging;
using Microsoft.Win32;
using MotionCatalyst.Logging;
using MotionCatalyst.Settings;
using ReactiveUI;
using TelnoRen.Model.Interfaces;
using TelnoRen.Model.Interfaces.Assessment;
using TelnoRen.Model.Interfaces.Capture;
using TelnoRen.Model.Interfaces.Persistence.DB;
using TelnoRen.Model.Interfaces.State;
using TelnoRen.Model.Capture;
using TelnoRen.Model.Capture.Trigger;
using TelnoRen.Model.Interfaces.Capture.Trigger;
using TelnoRen.Model.Persistence.DB;
using TelnoRen.Utilities;
using TelnoRen.Utilities.Threads;
using TelnoRen.ViewModel.Enums;
using TelnoRen.ViewModel.Interfaces;
using TelnoRen.ViewModel.Interfaces.Toast;
using Autofac;
using MelraLin.Video.Common;
using MelraLin.Video.Common.Live;
using MelraLin.WPF.VM;
using MelraLin.WPF.Dialogs;
using MelraLin.WPF.VM.DelegateCommands;
using TelnoRen.ViewModel.Interfaces.State;
using DynamicData;
using ReactiveUI.Fody.Helpers;

namespace TelnoRen.ViewModel.Analysis.Menu;

/// <summary>
/// Owns the TakeCaptureJobVM it creates for the current capture job and disposes it when the job
/// changes, is cleared or the view model is disposed.
/// </summary>
public sealed class AnalysisCaptureVM : ReactiveObject, IAnalysisCaptureVM, IDisposable
{
    private readonly IWorkModel _workModel;
    private readonly IActiveStudentService _activeStudentService;
    private readonly ManualTriggerModel _manualTriggerModel;
    private readonly IToastVM _toastVM;
    /// <summary>
    /// Lock object passed to Synchronize by the ActiveCaptureVM, IsArmButtonChecked and State
    /// subscriptions, so none of those handlers runs while another is running.
    /// </summary>
    private readonly object _syncRoot = new();
    /// <summary>
    /// Nullable because it is assigned last in the constructor, after _showCaptureInfoTextProp has
    /// already started observing CaptureInfoText; the getter's null-conditional returns null until
    /// then.
    /// </summary>
    private readonly ObservableAsPropertyHelper<string>? _captureInfoTextProp;
    private readonly ObservableAsPropertyHelper<bool> _showCaptureInfoTextProp;
    private readonly ObservableAsPropertyHelper<double> _fillBufferDurationRemaining;
    private readonly ObservableAsPropertyHelper<bool> _showManualTriggerButtonProp;
    private readonly ObservableAsPropertyHelper<bool> _showSelectSportButtonProp;
    private bool _canEnable;
    private bool _isArmButtonChecked;
    private bool _isDisposed;
    private DelegateCommand? _manualTriggerCommand;
    private bool _showCaptureProgress;
    private ICommand? _toggleArmCommand;
    /// <summary>
    /// True from WorkSessionEnding until WorkSessionEndedEvent; while set,
    /// TakeCaptureModelOnStateChanged plays no failure siren.
    /// </summary>
    private bool IsExitingWorkSession { get; set; }
    /// <summary>
    /// Collects the stream subscriptions that are not held by an output property, so that Dispose
    /// can end all of them in one call.
    /// </summary>
    private readonly DisposableGroup _subscriptions = new();
    /// <summary>
    /// Holds the view model for the current capture job, or null when there is none; it is cast to
    /// IDisposable and disposed when it is replaced.
    /// </summary>
    private ITakeCaptureVM _activeCaptureVM;
    private readonly ObservableAsPropertyHelper<double> _fillBufferProgress;
    private readonly ObservableAsPropertyHelper<bool> _isReadyToCapture;
    /// <summary>
    /// Holds the name of a CaptureOptionsStateEnum member, produced with nameof, not the enum value
    /// itself.
    /// </summary>
    private string _state;
    private readonly ReadOnlyObservableCollection<ICaptureModelSource> _captureModelSources;
    private readonly ObservableAsPropertyHelper<bool> _canManualTriggerProperty;
    private readonly ISystemStateModel _systemStateModel;

    public AnalysisCaptureVM(IWorkModel workModel,
                             IActiveStudentService activeStudentService,
                             ISettingsModel settingsModel,
                             ICaptureModel captureModel,
                             IStartCaptureModel startCaptureModel,
                             IActiveCaptureModel activeCaptureModel,
                             ManualTriggerModel manualTriggerModel,
                             PersistenceModel persistenceModel,
                             IDbRepository dbRepository,
                             IToastVM toastVM,
                             ISystemStateModel systemStateModel,
                             InstantReplaySettings instantReplaySettings,
                             ICurrentCaptureParametersModel currentCaptureParametersModel,
                             ICaptureCountdownTriggerVM countdownTriggerVM,
                             ICaptureOptionsVM captureOptionsVM,
                             IAssessmentModel assessmentModel,
                             ISportActivityModel sportActivityModel,
                             ILicensedProductModel licensedProductModel)
    {
        // These dependencies are not stored in fields; they are used only by the streams and the
        // TakeCaptureJobVM factory built in this constructor, so they are checked here before any
        // of that wiring runs.
        ArgumentNullException.ThrowIfNull(settingsModel);
        ArgumentNullException.ThrowIfNull(captureModel);
        ArgumentNullException.ThrowIfNull(activeCaptureModel);
        ArgumentNullException.ThrowIfNull(persistenceModel);
        ArgumentNullException.ThrowIfNull(dbRepository);
        ArgumentNullException.ThrowIfNull(currentCaptureParametersModel);
        ArgumentNullException.ThrowIfNull(captureOptionsVM);

        _workModel              = workModel ?? throw new ArgumentNullException(nameof(workModel));
        _activeStudentService    = activeStudentService ?? throw new ArgumentNullException(nameof(activeStudentService));
        _manualTriggerModel     = manualTriggerModel ?? throw new ArgumentNullException(nameof(manualTriggerModel));
        _toastVM                = toastVM ?? throw new Remotion.Data.Linq.Utilities.ArgumentEmptyException(nameof(toastVM));
        _systemStateModel        = systemStateModel ?? throw new ArgumentNullException(nameof(systemStateModel));
        CountdownTriggerVM      = countdownTriggerVM ?? throw new ArgumentNullException(nameof(countdownTriggerVM));

        // Starts enabled; from then on ChangeAvailabilityOnActiveStudentChanged sets it from the
        // student's ReadOnly flag.
        CanEnable = true;

        // Emits true unless the session is in Assessment mode with a recording mode other than
        // None or Full. For example, Assessment with Full gives true, while any non-assessment
        // session gives true whatever the recording mode. Because it uses CombineLatest, nothing
        // is emitted until both sources have produced a value.
        var captureButtonExpr =
            _workModel.SessionMode
                     .CombineLatest(assessmentModel.RecordingMode, (sessionMode, assessmentRecordingMode) =>
                                                                       sessionMode != SessionModeEnum.Assessment ||
                                                                       assessmentRecordingMode is RecordingModeEnum.None or RecordingModeEnum.Full
                                   );

        // Manual trigger ok if the trigger type is manual and we can trigger
        _showManualTriggerButtonProp =
            OAPHCreationHelperMixin.ToProperty(currentCaptureParametersModel.CurrentCaptureParameters
                                                                      .Select(v => v.AvailableTriggerTypes.HasFlag(TriggerTypesEnum.Manual))
                                                                      .CombineLatest(captureButtonExpr,
                                                                                     (manualTriggerAvailable, canTriggerOnCapture) => manualTriggerAvailable && canTriggerOnCapture),
                                                                      this,
                                                                      v => v.ShowManualTriggerButton);

        // Both handlers toggle IsExitingWorkSession; they are removed again in Dispose.
        _workModel.WorkSessionEnding += WorkspaceWorkSessionEnding;
        _workModel.WorkSessionEndedEvent += WorkModelOnWorkSessionEndedEvent;

        // Removed in Dispose; the handler reads the new student's ReadOnly flag.
        _activeStudentService.ActiveStudentChanged += ChangeAvailabilityOnActiveStudentChanged;

        // For each capture job, Switch follows that job's state stream and drops the previous
        // job's stream. When the job becomes null it switches to an empty stream, so no state
        // reaches TakeCaptureModelOnStateChanged until the next job appears.
        _subscriptions.Add(activeCaptureModel.LatestActiveCapture
                                             .Select(takeCaptureJob => takeCaptureJob?.TakeCaptureStateModel.State ?? Observable.Empty<TakeCaptureModelStateEnum>())
                                             .Switch()
                                             .SubCatchLog(TakeCaptureModelOnStateChanged));

        // Each new capture job gets a fresh TakeCaptureJobVM, and the previous one is released
        // once it is replaced or the job becomes null. Synchronize on _syncRoot keeps this
        // handler from interleaving with the arm-state and State handlers, which share the same
        // lock.
        _subscriptions.Add(activeCaptureModel.LatestActiveCapture
                                             .DistinctUntilChanged()
                                             .Synchronize(_syncRoot)
                                             .SubCatchLog(takeCaptureJob =>
                                              {
                                                  // With no job, the progress display is hidden. The
                                                  // property is set to null before the old view model
                                                  // is disposed, so the property never exposes an
                                                  // instance that has already been disposed.
                                                  if (takeCaptureJob is null)
                                                  {
                                                      ShowCaptureProgress = false;
                                                      var previousCaptureVM = (IDisposable?)ActiveCaptureVM;
                                                      ActiveCaptureVM = null;
                                                      previousCaptureVM?.Dispose();
                                                      return;
                                                  }

                                                  // The new view model is published first and the
                                                  // replaced one is disposed after, so ActiveCaptureVM
                                                  // points at a live object throughout the swap.
                                                  var replacedCaptureVM = (IDisposable?)ActiveCaptureVM;
                                                  ActiveCaptureVM = new TakeCaptureJobVM(takeCaptureJob,
                                                                                         activeCaptureModel,
                                                                                         _workModel,
                                                                                         activeStudentService,
                                                                                         settingsModel,
                                                                                         dbRepository,
                                                                                         instantReplaySettings);
                                                  replacedCaptureVM?.Dispose();
                                                  // Shown only while a job is active; the null-job
                                                  // branch above hides it again.
                                                  ShowCaptureProgress = true;
                                              })
                    );

        // The arm button is checked while the capture model is Waiting, Buffering or Capturing and
        // unchecked when Stopped. If the source errors, Catch logs the error and ends the stream,
        // so the button keeps its last value from then on.
        _subscriptions.Add(captureModel.CurrentState
                                       .DistinctUntilChanged()
                                       .Synchronize(_syncRoot)
                                       .Catch<CaptureModelState, Exception>(e =>
                                        {
                                            Log.VM.Error(e, "Error when listening on manual trigger");
                                            return Observable.Empty<CaptureModelState>();
                                        }
                                       )
                                       .SubCatchLog(
                                                    captureModelState => IsArmButtonChecked = captureModelState == CaptureModelState.Waiting ||
                                                                                              captureModelState == CaptureModelState.Buffering ||
                                                                                              captureModelState == CaptureModelState.Capturing)
                   );

        // Combines the latest job with the latest capture state to pick the panel State. A
        // non-null job always wins: job present and state Waiting gives CaptureReplay. With no
        // job, the capture state maps one to one; for example, null job with Buffering gives
        // "Buffering". Nothing is emitted until both sources have produced a value.
        _subscriptions.Add(activeCaptureModel.LatestActiveCapture
                                             .DistinctUntilChanged()
                                             .CombineLatest(captureModel.CurrentState.DistinctUntilChanged(),
                                                            (captureJob, state) => (captureJob, state))
                                             .Synchronize(_syncRoot)
                                             .Catch<(ITakeCaptureJob? captureJob, CaptureModelState state), Exception>(e =>
                                              {
                                                  Log.VM.Error(e, "Error when listening on manual trigger");
                                                  return Observable.Empty<(ITakeCaptureJob? captureJob, CaptureModelState state)>();
                                              }
                                             )
                                             .SubCatchLog(v =>
                                              {
                                                  // Any active job means a capture is being replayed
                                                  // or processed, whatever the capture model's own
                                                  // state is.
                                                  if (v.captureJob != null)
                                                      State = nameof(CaptureOptionsStateEnum.CaptureReplay);
                                                  else
                                                      switch (v.state)
                                                      {
                                                          case CaptureModelState.Waiting:
                                                              State = nameof(CaptureOptionsStateEnum.ReadyToCapture);
                                                              break;
                                                          case CaptureModelState.Buffering:
                                                              State = nameof(CaptureOptionsStateEnum.Buffering);
                                                              break;
                                                          case CaptureModelState.Capturing:
                                                              State = nameof(CaptureOptionsStateEnum.Capturing);

                                                              break;
                                                          case CaptureModelState.Stopped:
                                                              State = nameof(CaptureOptionsStateEnum.Stopped);

                                                              break;
                                                          // A capture state outside the four handled members
                                                          // throws inside the handler rather than leaving
                                                          // State unchanged.
                                                          default:
                                                              throw new ArgumentOutOfRangeException();
                                                      }
                                              })
                   );

        // The same readiness stream feeds three consumers below: the lock sound, CanManualTrigger
        // and IsReadyToCapture.
        var isReadyToCaptureObservable = startCaptureModel.CanStartNewCapture;

        // Only true values pass the filter, and they go through SampleResponsive with a one-second
        // argument before the lock sound plays, so a false value never makes a sound.
        _subscriptions.Add(isReadyToCaptureObservable
                          .Where(v => v)
                          .SampleResponsive(1.s())
                          .SubCatchLog(_ =>
                           {
                               SoundPlayerService.PlaySound(SoundType.icbm_Aud_01_Lock);
                           })
                   );

        // Manual trigger is allowed only when the readiness stream, passed through
        // SampleResponsive at 100 ms, is true and captureButtonExpr is also true.
        _canManualTriggerProperty = OAPHCreationHelperMixin.ToProperty(isReadyToCaptureObservable.SampleResponsive(100.ms())
                                                            .CombineLatest(captureButtonExpr,
                                                                           (sampleResponse, canTriggerOnCapture) => sampleResponse && canTriggerOnCapture), this,
                                                                  vm => vm.CanManualTrigger);

        // Remaining buffer time is rounded up to whole seconds, so 2.1 s shows as 3 and 0 s shows
        // as 0. On an error, Catch logs it and ends the stream, and the property keeps its last
        // value.
        _fillBufferDurationRemaining = OAPHCreationHelperMixin.ToProperty(captureModel.FillBufferDurationRemaining.Select(v => (Math.Ceiling(v.TotalSeconds)))
                                                                  .Catch<double, Exception>(e =>
                                                                   {
                                                                       Log.VM.Error(e, "Error when getting the fill buffer duration remaining");
                                                                       return Observable.Empty<double>();
                                                                   } ),
                                                               this, v => v.FillBufferDurationRemainingSeconds);

        _fillBufferProgress = OAPHCreationHelperMixin.ToProperty(captureModel.FillBufferProgress
                                                                  .Catch<double, Exception>(e =>
                                                                   {
                                                                       Log.VM.Error(e, "Error when getting the fill buffer progress");
                                                                       return Observable.Empty<double>();
                                                                   } ),
                                               this, v => v.FillBufferProgress);

        // Mirrors the readiness stream without sampling, unlike CanManualTrigger; an error is
        // logged and the property keeps its last value.
        _isReadyToCapture = OAPHCreationHelperMixin.ToProperty(isReadyToCaptureObservable.Catch<bool, Exception>(e =>
                                                                                                            {
                                                                                                                Log.VM.Error(e,
                                                                                                                             "Error when determining whether we are ready to capture or not");
                                                                                                                return Observable.Empty<bool>();
                                                                                                            }),
                                                 this, v => v.IsReadyToCapture);

        // Bind fills _captureModelSources from the source list's change sets, and ObserveOn moves
        // every change to the UI scheduler, so the bound collection is only modified on the UI
        // thread.
        _subscriptions.Add(captureModel.CaptureSources
                                       .Connect()
                                       .ObserveOn(ThreadingDiscipline.UiScheduler)
                                       .Bind(out _captureModelSources)
                                       .Subscribe());

        // Taken as given; it is null-checked at the top of the constructor.
        CaptureOptions = captureOptionsVM;

        // True whenever CaptureInfoText has text, and false for null or empty text, including the
        // time before _captureInfoTextProp is assigned.
        _showCaptureInfoTextProp = OAPHCreationHelperMixin.ToProperty(this.WhenAnyValue(vm => vm.CaptureInfoText)
                                                                    .Select(v => !v.IsNullOrEmpty()),
                                                                this, v => v.ShowCaptureInfoText);

        // Remaining gather time of the current job. When there is no job it falls back to
        // TimeSpan.Zero, which GetCaptureStateString shows as plain "Recording" if the state is
        // GatherProgress.
        var gatherProgressDurationRemainingExpr = activeCaptureModel.LatestActiveCapture
                                                                    .DistinctUntilChanged()
                                                                    .Select(v => v?.TakeGatherModel.GatherProgressDurationRemaining ??
                                                                                 Observable.Return(TimeSpan.Zero))
                                                                    .Switch()
                                                                    .DistinctUntilChanged();

        // When there is no job, the state falls back to Buffering, so the info text shows the
        // buffer countdown or "Ready to capture" instead of a job state.
        var takeCaptureModelState = activeCaptureModel.LatestActiveCapture
                                                      .DistinctUntilChanged()
                                                      .Select(v => v?.TakeCaptureStateModel.State ??
                                                                   Observable.Return(TakeCaptureModelStateEnum.Buffering))
                                                      .Switch()
                                                      .DistinctUntilChanged();

        // WhenAnyValue produces nothing while ActiveCaptureVM is null, so StartWith(false)
        // supplies a first value and lets the CombineLatest below emit before any job exists.
        var instantReplayExpr = this.WhenAnyValue(vm => vm.ActiveCaptureVM.CanPlayback)
                                    .StartWith(false);

        // Each combination of buffer time, gather time and job state is turned into a text by
        // GetCaptureStateString; for example, 1.4 s of buffer with no job gives "Buffering 2s".
        var captureInfoTextExp = captureModel.FillBufferDurationRemaining.DistinctUntilChanged()
                                             .CombineLatest(gatherProgressDurationRemainingExpr,
                                                            takeCaptureModelState,
                                                            GetCaptureStateString);

        // Appends a suffix when the active job can play back; for example, "Recording 4s" becomes
        // "Recording 4s + Instant replay".
        _captureInfoTextProp = OAPHCreationHelperMixin.ToProperty(captureInfoTextExp.CombineLatest(instantReplayExpr,
                                                                                             (captureState, canPlayback) => canPlayback
                                                                                                 ? captureState + " + Instant replay"
                                                                                                 : captureState), this, vm => vm.CaptureInfoText);

        // We show the select activity button if the user has more the one license or if the feature flag is enabled
        _showSelectSportButtonProp = OAPHCreationHelperMixin.ToProperty(sportActivityModel.LicensedActivities
                                                                                    .Connect()
                                                                                    .ToCollection()
                                                                                    .CombineLatest(licensedProductModel.Features.Branding.PromoteMCInSC,
                                                                                                   (activities, PromoteMCInSC) => activities.Count > 1 || PromoteMCInSC),
                                                                  this,
                                                                  v => v.ShowSelectSportButton);
    }

    /// <summary>
    /// Maps a job state to the text shown in the capture panel. Only Buffering uses the buffer time
    /// and only GatherProgress uses the gather time; every other state has a fixed text. A state
    /// not listed here throws ArgumentOutOfRangeException.
    /// </summary>
    private static string GetCaptureStateString(TimeSpan fillBufferDurationRemaining, TimeSpan gatherProgressDurationRemaining,
                                                TakeCaptureModelStateEnum state)
    {
        string? result;

        switch (state)
        {
            case TakeCaptureModelStateEnum.Buffering:
                // Zero or negative time reads "Ready to capture"; otherwise the seconds are
                // rounded up, so 2.3 s gives "Buffering 3s".
                result = fillBufferDurationRemaining <= TimeSpan.Zero ? "Ready to capture" : $"Buffering {Math.Ceiling(fillBufferDurationRemaining.TotalSeconds):F0}s";

                break;
            case TakeCaptureModelStateEnum.GatherProgress:
                // Zero or negative time gives "Recording" with no count; 4.2 s gives "Recording
                // 5s".
                result = gatherProgressDurationRemaining <= TimeSpan.Zero ? "Recording" : $"Recording {Math.Ceiling(gatherProgressDurationRemaining.TotalSeconds):F0}s";

                break;
            case TakeCaptureModelStateEnum.WriteProgress:
                result = "Recording";

                break;
            case TakeCaptureModelStateEnum.TransitionProgress:
            case TakeCaptureModelStateEnum.CompressProgress:
                result = "Encoding";

                break;
            case TakeCaptureModelStateEnum.Transitioned:
            case TakeCaptureModelStateEnum.Encoded:
            case TakeCaptureModelStateEnum.FixedFrameRate:
                result = "Recording complete";

                break;
            case TakeCaptureModelStateEnum.TransitionFailed:
                result = "Recording failed";

                break;
            case TakeCaptureModelStateEnum.TransitionTimeout:
                result = "Recording timed out";

                break;
            case TakeCaptureModelStateEnum.WriteFailed:
                result = "Recording failed to save";

                break;
            case TakeCaptureModelStateEnum.WriteCanceled:
                result = "Recording canceled";

                break;
            case TakeCaptureModelStateEnum.EncodeFailed:
                result = "Recording failed";

                break;
            case TakeCaptureModelStateEnum.CompressFailed:
                result = "Encoding failed";

                break;
            default:
                throw new ArgumentOutOfRangeException(nameof(state), state, null);
        }


        return result;
    }

    /// <summary>
    /// Gets the fill buffer duration remaining.
    /// </summary>
    public double FillBufferDurationRemainingSeconds => _fillBufferDurationRemaining.Value;

    /// <summary>
    /// Returns null until _captureInfoTextProp is assigned in the constructor.
    /// </summary>
    public string? CaptureInfoText => _captureInfoTextProp?.Value;

    public bool ShowCaptureInfoText => _showCaptureInfoTextProp.Value;

    public bool IsReadyToCapture => _isReadyToCapture.Value;

    /// <summary>
    /// Null whenever there is no active capture job, even though the declared type is not nullable.
    /// </summary>
    public ITakeCaptureVM ActiveCaptureVM
    {
        get => _activeCaptureVM;
        private set => this.RaiseAndSetIfChanged(ref _activeCaptureVM, value);
    }

    /// <summary>
    ///     Gets or sets a value indicating whether whether or not the wait on trigger animation is shown.
    /// </summary>
    public bool ShowCaptureProgress
    {
        get => _showCaptureProgress;
        set
        {
            this.RaiseAndSetIfChanged(ref _showCaptureProgress, value);
            Log.VM.Trace($"= {value}");
        }
    }

    /// <summary>
    /// Can be called more than once: the flag is set in finally, so a later call returns at once
    /// even if one of the disposals threw.
    /// </summary>
    public void Dispose()
    {
        if (_isDisposed)
            return;

        try
        {
            // Disposes the output properties first, then the shared subscriptions, then the owned
            // capture view model, and finally detaches the event handlers.
            _captureInfoTextProp?.Dispose();
            _showCaptureInfoTextProp.Dispose();
            _fillBufferDurationRemaining.Dispose();
            _showManualTriggerButtonProp.Dispose();
            _showSelectSportButtonProp.Dispose();

            _fillBufferProgress.Dispose();
            _isReadyToCapture.Dispose();

            _subscriptions.Dispose();
            ((IDisposable?)_activeCaptureVM)?.Dispose();
            _canManualTriggerProperty.Dispose();
            // Detaches the handlers attached in the constructor, so the work model and student
            // service stop calling into this instance.
            _workModel.WorkSessionEnding -= WorkspaceWorkSessionEnding;
            _workModel.WorkSessionEndedEvent -= WorkModelOnWorkSessionEndedEvent;
            
            _activeStudentService.ActiveStudentChanged -= ChangeAvailabilityOnActiveStudentChanged;
        }
        finally
        {
            _isDisposed = true;
        }

    }

    /// <summary>
    /// Public setter, but it is also overwritten whenever the active student changes.
    /// </summary>
    public bool CanEnable
    {
        get => _canEnable;
        set => this.RaiseAndSetIfChanged(ref _canEnable, value);
    }
    
    public bool CanManualTrigger => _canManualTriggerProperty.Value;

    /// <summary>
    /// Written by the capture-state subscription and reset by ToggleArm when no student is
    /// selected.
    /// </summary>
    public bool IsArmButtonChecked
    {
        get => _isArmButtonChecked;

        set => this.RaiseAndSetIfChanged(ref _isArmButtonChecked, value);
    }

    /// <summary>
    /// Written only by the combined job and capture-state subscription, always with a
    /// CaptureOptionsStateEnum member name.
    /// </summary>
    public string State
    {
        get => _state;

        private set
        {
            this.RaiseAndSetIfChanged(ref _state, value);
            Log.VM.Trace($"= {value}");
        }
    }

    /// <summary>
    /// Plays the siren for each failure state unless a work session is ending. WriteCanceled and
    /// the progress or completion states stay silent, and any other value throws.
    /// </summary>
    private void TakeCaptureModelOnStateChanged(TakeCaptureModelStateEnum state)
    {
        switch (state)
        {
            case TakeCaptureModelStateEnum.TransitionFailed:
            case TakeCaptureModelStateEnum.TransitionTimeout:
            case TakeCaptureModelStateEnum.WriteFailed:
            case TakeCaptureModelStateEnum.EncodeFailed:
            case TakeCaptureModelStateEnum.CompressFailed:
                // Failures reported while a session is ending make no sound.
                if (IsExitingWorkSession)
                    break;

                SoundPlayerService.PlaySound(SoundType.icbm_Aud_02_Siren1);
                break;
            case TakeCaptureModelStateEnum.Buffering:
            case TakeCaptureModelStateEnum.GatherProgress:
            case TakeCaptureModelStateEnum.WriteProgress:
            case TakeCaptureModelStateEnum.TransitionProgress:
            case TakeCaptureModelStateEnum.Transitioned:
            case TakeCaptureModelStateEnum.CompressProgress:
            case TakeCaptureModelStateEnum.Encoded:
            case TakeCaptureModelStateEnum.FixedFrameRate:
            case TakeCaptureModelStateEnum.WriteCanceled:
                break;
            default:
                throw new ArgumentOutOfRangeException(nameof(state), state, null);
        }
    }

    /// <summary>
    /// A read-only student disables the panel and any other student enables it.
    /// </summary>
    private void ChangeAvailabilityOnActiveStudentChanged(IStudentInfo student)
    {
        CanEnable = !student.ReadOnly;
    }

    /// <summary>
    /// Set before the session ends, so failures raised during shutdown make no siren.
    /// </summary>
    private void WorkspaceWorkSessionEnding()
    {
        IsExitingWorkSession = true;
    }

    /// <summary>
    /// Cleared once the session has ended, so failure sounds return for the next session.
    /// </summary>
    private void WorkModelOnWorkSessionEndedEvent()
    {
        IsExitingWorkSession = false;
    }

    /// <summary>
    /// Created on first access and reused afterwards. If the trigger throws, an error dialog is
    /// shown and the exception is rethrown to the command's caller.
    /// </summary>
    public ICommand ManualTriggerCommand => _manualTriggerCommand ??= new DelegateCommand(() =>
    {
        try
        {
            _manualTriggerModel.Execute();
        }
        catch (Exception)
        {
            MessageDialog.Current.ShowErrorDialog(@"Manual trigger failed", "Manual trigger failed due to an unknown error.");
            throw;
        }
    });

    /// <summary>
    /// Created on first access and reused afterwards; each execution runs ToggleArm.
    /// </summary>
    public ICommand ToggleArmCommand => _toggleArmCommand ??= new DelegateCommand(ToggleArm);

    public double FillBufferProgress => _fillBufferProgress.Value;

    /// <summary>
    /// Filled and kept in step on the UI scheduler by the Bind subscription in the constructor.
    /// </summary>
    public ReadOnlyObservableCollection<ICaptureModelSource> CaptureModelSources => _captureModelSources;

    /// <summary>
    /// Raised by ToggleArm when there is no active student, so that a listener can offer the
    /// student or group selection.
    /// </summary>
    public event Action? ShowSwitchStudentOrGroupDropdownEvent;
    
    public ICaptureOptionsVM CaptureOptions { get; }

    public bool ShowManualTriggerButton => _showManualTriggerButtonProp.Value;

    public bool ShowSelectSportButton => _showSelectSportButtonProp.Value;

    public ICaptureCountdownTriggerVM CountdownTriggerVM { get; }

    /// <summary>
    /// Without an active student, arming is refused: a toast is shown, the button is unchecked and
    /// the dropdown event is raised. Otherwise any system state ordered below Capture starts
    /// capture, Capture stops it, and a state above Capture throws. This relies on the numeric
    /// order of SystemStateEnum members.
    /// </summary>
    private void ToggleArm()
    {
        if (_activeStudentService.ActiveStudent is null)
        {
            _toastVM.ShowToast("Please select a student");
            // Unchecks the arm button, so it does not stay checked when arming is refused.
            IsArmButtonChecked = false;
            ShowSwitchStudentOrGroupDropdownEvent?.Invoke();
            return;
        }

        switch (_systemStateModel.SystemState)
        {
            case < SystemStateEnum.Capture:
                _systemStateModel.StartCapture();
                break;
            case SystemStateEnum.Capture:
                _systemStateModel.StopCapture();
                break;
            default:
                throw new ArgumentOutOfRangeException();
        }
    }
}
