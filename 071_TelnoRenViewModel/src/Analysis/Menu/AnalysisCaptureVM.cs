/*
 * Turns the capture model, the active-capture model, station switching, licensing and GUI settings
 * into bindable read-only properties for a capture screen: state text, buffer and gather progress,
 * an arc, a traffic light and problem flags. Most outputs are ObservableAsPropertyHelper fields
 * built once in the constructor from Rx and DynamicData pipelines. Each take-capture job that
 * appears on LatestActiveCapture gets one TakeCaptureJobVM, stored in _jobVMs by reference. The
 * newest job's VM becomes ActiveCaptureVM, and an ended job's VM is disposed once its WaitTask
 * completes and it is no longer the active job. _syncRoot serializes the job, arm and state
 * subscriptions with RemoveEndedJobVM and Dispose. Commands arm or stop capture through the system
 * state model and fire the manual trigger.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Reactive;
using System.Reactive.Linq;
using System.Reactive.Subjects;
using System.Threading;
using System.Threading.Tasks;
using System.Windows.Input;
using DynamicData;
using DynamicData.Binding;
using MelraLin.DomainModel.Core;
using MelraLin.MotionCatalyst.DomainModel.Analysis;
using MelraLin.MotionCatalyst.DomainModel.Capture;
using MelraLin.MotionCatalyst.DomainModel.Entities.Students;
using MelraLin.MotionCatalyst.DomainModel.Protocol;
using MelraLin.Utils;
using MelraLin.Utils.Extensions;
using MelraLin.Utils.Types.Extensions;
using MotionCatalyst.Logging;
using MotionCatalyst.Settings;
using MotionCatalyst.Settings.Program;
using ReactiveUI;
using TelnoRen.Model.Capture.Trigger;
using TelnoRen.Model.Interfaces;
using TelnoRen.Model.Interfaces.Capture;
using TelnoRen.Model.Persistence.DB;
using TelnoRen.Utilities;
using TelnoRen.Utilities.Threads;
using TelnoRen.ViewModel.Interfaces;
using TelnoRen.ViewModel.Interfaces.Capture;
using System.Collections.ObjectModel;
using System.Windows;
using MelraLin.MotionCatalyst.Contexts.Interfaces.Persistence;
using MelraLin.MotionCatalyst.DomainModel.Entities.Takes;
using MelraLin.Utils.Types;
using TelnoRen.Model.Interfaces.Assessment;
using TelnoRen.Model.Interfaces.Export.AutoExport;
using TelnoRen.Model.Interfaces.Platform;
using TelnoRen.Model.Interfaces.State;
using TelnoRen.Model.Interfaces.Station;
using IStartCaptureModel = TelnoRen.Model.Interfaces.IStartCaptureModel;
using SystemStateEnum = TelnoRen.Model.Interfaces.SystemStateEnum;


namespace TelnoRen.ViewModel.Analysis.Menu
{
    /// <summary>
    /// Dispose must be called by the owner to detach the handlers added to the work model and
    /// student service events, because those events hold delegates to this instance.
    /// </summary>
    public sealed class AnalysisCaptureVM : ReactiveObject, IAnalysisCaptureVM, IDisposable
    {
        private readonly IWorkModel _workModel;
        private readonly IActiveStudentService _activeStudentService;
        private readonly ManualTriggerModel _manualTriggerModel;
        private readonly IToastVM _toastVM;
        private readonly ISettingsModel _settingsModel;
        /// <summary>
        /// Starts true in the constructor and becomes false whenever the newly active student is
        /// read-only.
        /// </summary>
        private bool _canEnable;
        /// <summary>
        /// Follows the capture model state, except that ToggleArm forces it false when no student
        /// is selected.
        /// </summary>
        private bool _isArmButtonChecked;

        private bool _isDisposed;
        /// <summary>
        /// Created lazily on first read of ManualTriggerCommand and reused afterwards.
        /// </summary>
        private ReactiveCommand<Unit, Unit> _manualTriggerCommand;
        private bool _showCaptureProgress;
        private ICommand _toggleArmCommand;
        /// <summary>
        /// The VM that the view shows for the current job; null when there is no active job.
        /// </summary>
        private ITakeCaptureVM _activeCaptureVM;
        /// <summary>
        /// The job whose VM is in _activeCaptureVM. It is written under _syncRoot, and
        /// RemoveEndedJobVM reads it under the same lock so that it never hands out the active
        /// job's VM for disposal.
        /// </summary>
        private ITakeCaptureJob _activeCaptureJob;

        private readonly ObservableAsPropertyHelper<double> _fillBufferProgress;
        private readonly ObservableAsPropertyHelper<bool> _isReadyToCapture;
        /// <summary>
        /// Holds one of "CaptureReplay", "ReadyToCapture", "Buffering", "Capturing" or "Stopped",
        /// or null before the first emission. DetermineTrafficLightState, _arcProgress and _showArc
        /// compare against these exact strings, so a rename must update every one of them.
        /// </summary>
        private string _state;
        private readonly ReadOnlyObservableCollection<ICaptureModelSource> _captureModelSources;
        private readonly ObservableAsPropertyHelper<bool> _canManualTriggerProperty;
        private readonly ISystemStateModel _systemStateModel;
        private readonly ObservableAsPropertyHelper<double> _fillBufferDurationRemaining;
        private readonly ObservableAsPropertyHelper<string> _captureInfoTextProp;
        private readonly ObservableAsPropertyHelper<bool> _showCaptureInfoTextProp;
        private readonly ObservableAsPropertyHelper<bool> _showManualTriggerButtonProp;
        private readonly ObservableAsPropertyHelper<bool> _showSelectSportButtonProp;
        private readonly ObservableAsPropertyHelper<TrafficLightStateEnum> _trafficLightStateProp;
        private readonly ObservableAsPropertyHelper<bool> _hasAnyProblemProp;
        private readonly ObservableAsPropertyHelper<bool> _hasBlockingErrorProp;
        private readonly ObservableAsPropertyHelper<int> _bufferingSecondsRemainingProp;
        private readonly ObservableAsPropertyHelper<double> _gatherProgress;
        private readonly ObservableAsPropertyHelper<double> _arcProgress;
        private readonly ObservableAsPropertyHelper<bool> _showArc;
        /// <summary>
        /// The stored preference only; the value exposed through IsTrafficLightExpanded is also
        /// forced true by a blocking error.
        /// </summary>
        private bool _isTrafficLightExpanded;
        private ICommand _toggleTrafficLightExpandedCommand;
        private bool _showTechnicalDetails;
        private ICommand _toggleShowTechnicalDetailsCommand;
        /// <summary>
        /// Null means no override, which is the "default" radio option.
        /// </summary>
        private Handedness? _handednessOverride;
        private readonly IMessageDialogService _messageDialogService;
        private readonly IActiveCaptureModel _activeCaptureModel;
        private readonly ISoundPlayerService _soundPlayerService;
        /// <summary>
        /// True from WorkSessionEnding until WorkSessionEndedEvent; while it is set, failed
        /// captures play no error sound.
        /// </summary>
        private bool IsExitingWorkSession { get; set; }


        /// <summary>
        /// Checks the dependencies, subscribes to events and builds every derived property. Values
        /// from models that are used only inside lambdas, such as stationModel and
        /// autoExportService, are captured by those closures rather than stored in fields.
        /// </summary>
        public AnalysisCaptureVM(
            IWorkModel workModel,
            IActiveStudentService activeStudentService,
            ISettingsModel settingsModel,
            ICaptureModel captureModel,
            IStartCaptureModel startCaptureModel,
            IActiveCaptureModel activeCaptureModel,
            ManualTriggerModel manualTriggerModel,
            PersistenceModel persistenceModel,
            IUnitOfWork unitOfWork,
            IToastVM toastVM,
            ISystemStateModel systemStateModel,
            InstantReplaySettings instantReplaySettings,
            ICurrentCaptureParametersModel currentCaptureParametersModel,
            ICaptureCountdownTriggerVM countdownTriggerVM,
            ICaptureOptionsVM captureOptionsVM,
            IAssessmentModel assessmentModel,
            ISportActivityModel sportActivityModel,
            ILicensedProductModel licensedProductModel,
            IAutoExportService autoExportService,
            IStationModel stationModel,
            IMessageDialogService messageDialogService,
            ISoundPlayerService soundPlayerService)
        {
            // These two are stored without a null check, unlike the other dependencies.
            _messageDialogService = messageDialogService;
            _soundPlayerService = soundPlayerService;
            _activeCaptureModel = activeCaptureModel ?? throw new ArgumentNullException(nameof(activeCaptureModel));
            if (settingsModel == null) throw new ArgumentNullException("settingsModel");
            if (captureModel == null) throw new ArgumentNullException("captureModel");
            if (activeCaptureModel == null) throw new ArgumentNullException("activeCaptureModel"); // make sure active capture model gets created
            if (persistenceModel == null) throw new ArgumentNullException("persistenceModel");
            if (unitOfWork == null) throw new ArgumentNullException("unitOfWork");
            if (currentCaptureParametersModel == null) throw new ArgumentNullException("currentCaptureParametersModel");
            if (captureOptionsVM == null) throw new ArgumentNullException("captureOptionsVM");
            _workModel = workModel ?? throw new ArgumentNullException("workModel");
            _activeStudentService = activeStudentService ?? throw new ArgumentNullException("activeStudentService");
            _manualTriggerModel = manualTriggerModel ?? throw new ArgumentNullException("manualTriggerModel");
            _toastVM = toastVM ?? throw new ArgumentNullException(nameof(toastVM));
            _systemStateModel = systemStateModel ?? throw new ArgumentNullException(nameof(systemStateModel));

            _settingsModel = settingsModel;
            // These are checked but never stored; the job subscription and the station-switch
            // guards below capture them in closures.
            ArgumentNullException.ThrowIfNull(autoExportService);
            ArgumentNullException.ThrowIfNull(stationModel);

            CountdownTriggerVM = countdownTriggerVM ?? throw new ArgumentNullException("countdownTriggerVM");
            // Enabled until ChangeAvailabilityOnActiveStudentChanged sees a read-only student.
            CanEnable = true;
            // True outside assessment sessions. In an assessment it is true only for the Current
            // or Redo recording mode, so an assessment in any other mode yields false.
            // CombineLatest emits nothing until both sources have produced a value.
            var canTriggerOnCapture = workModel.SessionMode.CombineLatest(
                    assessmentModel.RecordingMode,
                    (sessionMode, assessmentRecordingMode) =>
                        sessionMode != SessionModeEnum.Assessment
                        || assessmentRecordingMode is RecordingModeEnum.Current or RecordingModeEnum.Redo);
            // Shown when the current capture parameters include the Manual trigger flag and
            // canTriggerOnCapture holds. Values that arrive while a station switch is in progress
            // are dropped, so the button keeps its last value. Because of WithLatestFrom, nothing
            // passes until IsSwitchingStationObs has emitted once.
            _showManualTriggerButtonProp = currentCaptureParametersModel.CurrentCaptureParameters
                .Select(v => v.AvailableTriggerTypes.HasFlag(TriggerTypesEnum.Manual))
                .CombineLatest(canTriggerOnCapture, (manualTriggerAvailable, canTriggerOnCapture) => manualTriggerAvailable && canTriggerOnCapture)
                .WithLatestFrom(stationModel.IsSwitchingStationObs, (val, switching) => (val, switching))
                .Where(x => !x.switching)
                .Select(x => x.val)
                .ToProperty(this, vm => vm.ShowManualTriggerButton);

            // All three handlers are removed again in Dispose.
            _workModel.WorkSessionEnding += WorkspaceWorkSessionEnding;
            _workModel.WorkSessionEndedEvent += WorkModelOnWorkSessionEndedEvent;
            _activeStudentService.ActiveStudentChanged += ChangeAvailabilityOnActiveStudentChanged;

            // Follows only the newest job's state stream, because Switch drops the previous job's
            // states as soon as another job arrives. With a null job the inner stream is empty, so
            // no state is reported.
            _subscriptions.Add(
                activeCaptureModel.LatestActiveCapture
                    .Select(takeCaptureJob => takeCaptureJob?.TakeCaptureStateModel.State ?? Observable.Empty<TakeCaptureModelStateEnum>())
                    .Switch()
                    .SubCatchLog(TakeCaptureModelOnStateChanged));

            // Keeps _jobVMs and ActiveCaptureVM in step with the active job.
            // Synchronize(_syncRoot) stops this handler from interleaving with RemoveEndedJobVM
            // calls that come from task continuations on other threads.
            _subscriptions.Add(
                activeCaptureModel
                    .LatestActiveCapture
                    .DistinctUntilChanged()
                    .Synchronize(_syncRoot)
                    .SubCatchLog(takeCaptureJob =>
                    {
                        // With no active job, progress is hidden and the VM is cleared. Every
                        // cached job VM is then disposed, including those of jobs that are still
                        // running. The nested finally blocks make sure the disposal runs even if a
                        // property-change handler throws.
                        if (takeCaptureJob is null)
                        {
                            _activeCaptureJob = null;
                            try
                            {
                                ShowCaptureProgress = false;
                            }
                            finally
                            {
                                try
                                {
                                    ActiveCaptureVM = null;
                                }
                                finally
                                {
                                    // The snapshot is taken and the dictionary cleared before any
                                    // Dispose call, so a later RemoveEndedJobVM for these jobs
                                    // finds nothing and returns null.
                                    var toDispose = _jobVMs.Values.ToArray();
                                    _jobVMs.Clear();

                                    foreach (var viewModel in toDispose)
                                    {
                                        viewModel.Dispose();
                                    }
                                }
                            }
                        }
                        else
                        {
                            // The previous job is kept so its VM can be released below if that job
                            // already ended while it was active.
                            var oldCaptureJob = _activeCaptureJob;
                            // DistinctUntilChanged filters only consecutive repeats. A sequence of
                            // jobs A, B, A therefore reuses A's cached VM, provided it has not
                            // been removed in the meantime.
                            var isNewJob = !_jobVMs.TryGetValue(takeCaptureJob, out var jobVm);

                            if (isNewJob)
                            {
                                jobVm = new TakeCaptureJobVM(
                                    takeCaptureJob,
                                    activeCaptureModel,
                                    _workModel,
                                    activeStudentService,
                                    settingsModel,
                                    unitOfWork,
                                    instantReplaySettings,
                                    autoExportService, toastVM, messageDialogService);
                                // Keys use reference equality, so the same job object always maps
                                // to the same VM.
                                _jobVMs.Add(takeCaptureJob, jobVm);
                            }

                            // Assigned before ActiveCaptureVM so that any RemoveEndedJobVM call
                            // for this job already treats it as active and leaves its VM alone.
                            _activeCaptureJob = takeCaptureJob;
                            try
                            {
                                ActiveCaptureVM = jobVm;
                            }
                            finally
                            {
                                try
                                {
                                    ShowCaptureProgress = true;
                                }
                                finally
                                {
                                    // Only a newly created VM gets a continuation, so each job
                                    // schedules exactly one cleanup.
                                    if (isNewJob)
                                    {
                                        DisposeVMWhenJobEnds(takeCaptureJob);
                                    }

                                    // If the old job finished while it was still active, its
                                    // continuation returned null and did nothing. It is no longer
                                    // active, so its VM is released here instead.
                                    if (oldCaptureJob != null && oldCaptureJob.WaitTask.IsCompleted)
                                    {
                                        RemoveEndedJobVM(oldCaptureJob)?.Dispose();
                                    }
                                }
                            }
                        }
                    }));

            // The arm button is checked for ReadyToCapture, Buffering and Capturing and unchecked
            // for Stopped. Updates that arrive during a station switch are skipped, and after an
            // error Catch ends the stream, so the button keeps its last value.
            _subscriptions.Add(
                captureModel.CurrentState
                .DistinctUntilChanged()
                .Synchronize(_syncRoot)
                .Catch<CaptureModelState, Exception>(e =>
                {
                    Log.VM.Error(e, "Error when listening on manual trigger");
                    return Observable.Empty<CaptureModelState>();
                })
                .SubCatchLog(captureModelState =>
                {
                    if (stationModel.IsSwitchingStation)
                    {
                        return;
                    }
                    IsArmButtonChecked = captureModelState == CaptureModelState.ReadyToCapture ||
                                            captureModelState == CaptureModelState.Buffering ||
                                            captureModelState == CaptureModelState.Capturing;
                }));

            // Derives State. Any non-null job yields "CaptureReplay" whatever the capture state
            // is; otherwise the capture state is mapped to its name. Nothing is produced until
            // both streams have emitted. A CaptureModelState outside the four handled values
            // throws inside the handler.
            _subscriptions.Add(
                activeCaptureModel.LatestActiveCapture
                    .DistinctUntilChanged()
                    .CombineLatest(
                        captureModel.CurrentState.DistinctUntilChanged(),
                        (captureJob, state) => (captureJob, state))
                    .Synchronize(_syncRoot)
                    .Catch<(ITakeCaptureJob captureJob, CaptureModelState state), Exception>(e =>
                    {
                        Log.VM.Error(e, "Error when listening on manual trigger");
                        return Observable.Empty<(ITakeCaptureJob captureJob, CaptureModelState state)>();
                    })
                    .SubCatchLog(v =>
                    {
                        // During a station switch State keeps its previous value.
                        if (stationModel.IsSwitchingStation)
                        {
                            return;
                        }
                        switch (v)
                        {
                            case (captureJob: not null, _):
                                State = "CaptureReplay";
                                break;
                            case var (_, state): switch (state)
                            {
                                case CaptureModelState.ReadyToCapture:
                                    State = "ReadyToCapture";
                                    break;
                                case CaptureModelState.Buffering:
                                    State = "Buffering";
                                    break;
                                case CaptureModelState.Capturing:
                                    State = "Capturing";
                                    break;
                                case CaptureModelState.Stopped:
                                    State = "Stopped";
                                    break;
                                default:
                                    throw new ArgumentOutOfRangeException();
                            }
                                break;
                        }
                    }));

            // One source drives three outputs: the ready sound, CanManualTrigger and
            // IsReadyToCapture.
            var isReadyToCaptureSubject = startCaptureModel.CanStartNewCapture;

            // Only true values reach the sampler, so changing to not-ready never plays the ready
            // sound.
            _subscriptions.Add(
                isReadyToCaptureSubject
                    .Where(v => v)
                    .SampleResponsive(1.s())
                    .SubCatchLog(_ =>
                    {
                        _soundPlayerService.PlaySound(SoundType.CaptureReady);
                    }));


            // as long as we are not in gather mode, we can capture manually
            _canManualTriggerProperty = isReadyToCaptureSubject
                                          .SampleResponsive(100.ms())
                                          .CombineLatest(
                                              canTriggerOnCapture,
                                              (sampleResponse, canTriggerOnCapture) => sampleResponse && canTriggerOnCapture)
                                          .ToProperty(this, vm => vm.CanManualTrigger);

            // Rounds the remaining buffer time up to whole seconds; for example, 2.1 s becomes 3.
            // After an error the stream ends and the property keeps its last value.
            _fillBufferDurationRemaining = captureModel.FillBufferDurationRemaining
                                                       .Select(v => Math.Ceiling(v.TotalSeconds))
                                                       .Catch<double, Exception>(e =>
                                                       {
                                                           Log.VM.Error(e, "Error when getting the fill buffer duration remaining");
                                                           return Observable.Empty<double>();
                                                       })
                                                       .ToProperty(this, v => v.FillBufferDurationRemainingSeconds);

            _fillBufferProgress = captureModel.FillBufferProgress
                .Catch<double, Exception>(e =>
                {
                    Log.VM.Error(e, "Error when getting the fill buffer progress");
                    return Observable.Empty<double>();
                })
                .ToProperty(this, v => v.FillBufferProgress);

            // Reports ready only when the start-capture model allows a new capture and no station
            // switch is running. For example, (true, switching) gives false.
            _isReadyToCapture = isReadyToCaptureSubject
                                .CombineLatest(
                                    stationModel.IsSwitchingStationObs,
                                    (ready, switching) => ready && !switching)
                                .Catch<bool, Exception>(e =>
                                {
                                    Log.VM.Error(e, "Error when determining whether we are ready to capture or not");
                                    return Observable.Empty<bool>();
                                })
                                .ToProperty(this, v => v.IsReadyToCapture);

            // Mirrors the capture sources into _captureModelSources and applies the changes on the
            // UI scheduler, so the bound collection changes only on that scheduler.
            _subscriptions.Add(
                captureModel.CaptureSources.Connect()
                            .ObserveOn(ThreadingDiscipline.UiScheduler)
                            .Bind(out _captureModelSources)
                            .Subscribe());

            CaptureOptions = captureOptionsVM;

            // False for null or empty text. This can read CaptureInfoText before
            // _captureInfoTextProp is assigned further down, which is why that getter uses a
            // null-conditional.
            _showCaptureInfoTextProp = this.WhenAnyValue(vm => vm.CaptureInfoText)
                                           .Select(v => !v.IsNullOrEmpty())
                                           .ToProperty(this, vm => vm.ShowCaptureInfoText);

            // Raw TimeSpan values, passed to GetCaptureStateString, which formats them itself.
            var bufferRemaining = captureModel.FillBufferDurationRemaining
                                              .DistinctUntilChanged();
            // Reports zero remaining gather time when there is no job, so the text falls back to
            // plain "Recording" for a gathering state.
            var gatherRemaining = activeCaptureModel.LatestActiveCapture
                                              .DistinctUntilChanged()
                                              .Select(v => v?.TakeGatherModel.GatherProgressDurationRemaining ?? Observable.Return(TimeSpan.Zero))
                                              .Switch()
                                              .DistinctUntilChanged();
            // With no active job the state counts as NotStarted, so GetCaptureStateString reports
            // buffering or ready.
            var state = activeCaptureModel.LatestActiveCapture
                                   .DistinctUntilChanged()
                                   .Select(v => v?.TakeCaptureStateModel.State ?? Observable.Return(TakeCaptureModelStateEnum.NotStarted))
                                   .Switch()
                                   .DistinctUntilChanged();

           
            // Progress is 0 without a job. The 100 ms Sample limits updates to about ten per
            // second, and an interval with no new value emits nothing.
            var gatherProgress = activeCaptureModel.LatestActiveCapture
                                                   .DistinctUntilChanged()
                                                   .Select(v => v?.TakeGatherModel.GatherProgress ?? Observable.Return(0d))
                                                   .Switch()
                                                   .Sample(100.ms());
            // After an error the property keeps its last progress value.
            _gatherProgress = gatherProgress
                              .Catch<double, Exception>(e =>
                              {
                                  Log.VM.Error(e, "Error when getting gather progress");
                                  return Observable.Empty<double>();
                              })
                              .ToProperty(this, v => v.GatherProgress);

            // StartWith(false) gives the CombineLatest below an initial value, so the info text
            // can appear before the CanPlayback chain produces anything.
            var canPlaybackProperty = this.WhenAnyValue(vm => vm.ActiveCaptureVM.CanPlayback).StartWith(false);
            // Example: with state NotStarted and 2.3 s of buffer left, the text is "Buffering 3s".
            var capturingStateText = bufferRemaining.CombineLatest(
                gatherRemaining,
                state,
                GetCaptureStateString);
            // Example: "Buffering 3s" with playback available becomes "Buffering 3s + Instant
            // replay".
            _captureInfoTextProp = capturingStateText.CombineLatest(
                    canPlaybackProperty,
                    (captureState, canPlayback) =>
                    {
                        return canPlayback ? captureState + " + Instant replay" : captureState;
                    })
                .ToProperty(this, vm => vm.CaptureInfoText);

            // Visible when more than one activity is licensed or the promote flag is set. One
            // activity with the flag false hides the button.
            _showSelectSportButtonProp = sportActivityModel.LicensedActivities.Connect()
                .ToCollection()
                .CombineLatest(licensedProductModel.Features.Branding.PromoteMCInSC, (activities, PromoteMCInSC) => activities.Count > 1 || PromoteMCInSC)
                .ToProperty(this, vm => vm.ShowSelectSportButton);

            // Both preferences are read once here; after that, their setters persist changes back
            // to the GUI settings.
            _isTrafficLightExpanded = _settingsModel.Gui.CaptureStateIndicatorExpanded;
            _showTechnicalDetails = _settingsModel.Gui.CaptureStateIndicatorShowTechnicalDetails;

            // Only sources that implement the connection interface count. AutoRefresh re-evaluates
            // the set when a source's HasProblem changes, and the result is forced false while a
            // station switch runs.
            _hasAnyProblemProp = captureModel.CaptureSources
                                .Connect()
                                .Filter(source => source is ICaptureModelSourceWithConnection)
                                .Transform(source => (ICaptureModelSourceWithConnection)source)
                                .AutoRefresh(source => source.HasProblem)
                                .ToCollection()
                                .Select(sources => sources.Any(s => s.HasProblem))
                                .CombineLatest(
                                    stationModel.IsSwitchingStationObs,
                                    (val, switching) => switching ? false : val)
                                .ObserveOn(ThreadingDiscipline.UiScheduler)
                                .ToProperty(this, vm => vm.HasAnyProblem);

            // A source blocks only if it has a problem and at least one detected heuristic with
            // Error severity. Re-evaluation is triggered by changes to the collection and to
            // HasProblem.
            _hasBlockingErrorProp = captureModel.CaptureSources
                                .Connect()
                                .Filter(source => source is ICaptureModelSourceWithConnection)
                                .Transform(source => (ICaptureModelSourceWithConnection)source)
                                .AutoRefresh(source => source.HasProblem)
                                .ToCollection()
                                .Select(sources => sources.Any(s =>
                                    s.HasProblem
                                    && s.ProblemHeuristics.Any(h =>
                                        h.IsProblemDetected
                                        && h.Severity == SeverityEnum.Error)
                                        /* We exclude warnings from blocking capture
                                           so that users can still capture */
                                        ))
                                .CombineLatest(
                                    stationModel.IsSwitchingStationObs,
                                    (val, switching) => switching ? false : val)
                                .ObserveOn(ThreadingDiscipline.UiScheduler)
                                .ToProperty(this, vm => vm.HasBlockingError);

            // Integer ceiling plus DistinctUntilChanged means only whole-second steps notify; for
            // example, 4.9 s and 4.2 s both give 5, so only the first of them raises a change.
            _bufferingSecondsRemainingProp = captureModel.FillBufferDurationRemaining
                                                   .Select(v => (int)Math.Ceiling(v.TotalSeconds))
                                                   .DistinctUntilChanged()
                                                   .ToProperty(this, vm => vm.BufferingSecondsRemaining);

            // Re-evaluated whenever State or HasBlockingError changes; see
            // DetermineTrafficLightState for the mapping.
            _trafficLightStateProp = this.WhenAnyValue(vm => vm.State)
                .CombineLatest(
                    this.WhenAnyValue(vm => vm.HasBlockingError),
                    DetermineTrafficLightState)
                .ToProperty(this, vm => vm.TrafficLightState);

            // Raise property notifications when blocking error state changes
            // This is needed because IsTrafficLightExpanded depends on HasBlockingError
            _subscriptions.Add(
                this.WhenAnyValue(vm => vm.HasBlockingError)
                    .Subscribe(_ =>
                    {
                        this.RaisePropertyChanged(nameof(IsTrafficLightExpanded));
                    }));

            // Buffering shows buffer-fill progress; Capturing and CaptureReplay show gather
            // progress; any other state, including null, shows 0.
            _arcProgress = this.WhenAnyValue(vm => vm.State)
                .CombineLatest(
                    this.WhenAnyValue(vm => vm.FillBufferProgress),
                    this.WhenAnyValue(vm => vm.GatherProgress),
                    (state, fillProgress, gatherProgress) =>
                    {
                        return state switch
                        {
                            "Buffering" => fillProgress,
                            "Capturing" or "CaptureReplay" => gatherProgress,
                            _ => 0
                        };
                    })
                .ToProperty(this, vm => vm.ArcProgress);

            // Shown for the same three states that give the arc a non-zero source.
            _showArc = this.WhenAnyValue(vm => vm.State)
                .Select(state => state is "Buffering" or "Capturing" or "CaptureReplay")
                .ToProperty(this, vm => vm.ShowArc);
        }

        /// <summary>
        /// Any state that is not listed, including "Stopped" and null, maps to Error. For example,
        /// ("Capturing", false) gives Buffering, while ("Capturing", true) gives Error.
        /// </summary>
        private static TrafficLightStateEnum DetermineTrafficLightState(string state, bool hasBlockingError)
        {
            // Error takes precedence regardless of capture state
            if (hasBlockingError)
                return TrafficLightStateEnum.Error;

            // Map capture state to traffic light color
            return state switch
            {
                "ReadyToCapture" or "CaptureReplay" => TrafficLightStateEnum.Ready,
                "Buffering" or "Capturing" => TrafficLightStateEnum.Buffering,
                _ => TrafficLightStateEnum.Error
            };
        }


        /// <summary>
        /// Counts are rounded up and printed without decimals. For example, 0.4 s of buffer left
        /// gives "Buffering 1s", and zero or negative time gives "Ready to capture".
        /// </summary>
        private static string GetCaptureStateString(TimeSpan fillBufferDurationRemaining, TimeSpan gatherProgressDurationRemaining, TakeCaptureModelStateEnum state)
        {
            switch (state)
            {
                case TakeCaptureModelStateEnum.NotStarted:
                    if (fillBufferDurationRemaining <= TimeSpan.Zero)
                    {
                        return "Ready to capture";
                    }
                    return $"Buffering {Math.Ceiling(fillBufferDurationRemaining.TotalSeconds):F0}s";
                // When no gather time remains, it shows "Recording" without a count, the same text
                // as GatherFinished.
                case TakeCaptureModelStateEnum.StartedGathering:
                    if (gatherProgressDurationRemaining <= TimeSpan.Zero)
                    {
                        return "Recording";
                    }
                    return $"Recording {Math.Ceiling(gatherProgressDurationRemaining.TotalSeconds):F0}s";
                case TakeCaptureModelStateEnum.GatherFinished:
                    return "Recording";
                case TakeCaptureModelStateEnum.StartedSerialize:
                case TakeCaptureModelStateEnum.SerializeFinished:
                    return "Encoding";
                case TakeCaptureModelStateEnum.StartedSave:
                case TakeCaptureModelStateEnum.SavingFinished:
                case TakeCaptureModelStateEnum.Completed:
                    return "Recording complete";
                case TakeCaptureModelStateEnum.FailedUnknown:
                    return "Recording failed";
                case TakeCaptureModelStateEnum.FailedTimeout:
                    return "Recording timed out";
                case TakeCaptureModelStateEnum.FailedToSave:
                    return "Recording failed to save";
                case TakeCaptureModelStateEnum.Canceled:
                    return "Recording canceled";
                case TakeCaptureModelStateEnum.FailedToGather:
                    return "Recording failed";
                case TakeCaptureModelStateEnum.FailedToSerialize:
                    return "Encoding failed";
                default:
                    throw new ArgumentOutOfRangeException(nameof(state), state, null);
            }
        }

        public double FillBufferDurationRemainingSeconds => _fillBufferDurationRemaining.Value;

        /// <summary>
        /// The null-conditional covers reads made during construction, before _captureInfoTextProp
        /// has been assigned.
        /// </summary>
        public string CaptureInfoText => _captureInfoTextProp?.Value;
        public bool ShowCaptureInfoText => _showCaptureInfoTextProp.Value;
        public bool IsReadyToCapture => _isReadyToCapture.Value;

        /// <summary>
        /// Set only by the job subscription in the constructor.
        /// </summary>
        public ITakeCaptureVM ActiveCaptureVM
        {
            get => _activeCaptureVM;
            private set => this.RaiseAndSetIfChanged(ref _activeCaptureVM, value);
        }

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
        /// The continuation runs however the task ends, because no continuation option filters the
        /// outcome. If WaitTask is already complete, ExecuteSynchronously runs it at once on the
        /// calling thread, which may already hold _syncRoot. The lock is re-entrant, and because
        /// the job is already _activeCaptureJob the call returns null.
        /// </summary>
        private void DisposeVMWhenJobEnds(ITakeCaptureJob job)
        {
            job.WaitTask.ContinueWith(_ =>
            {
                try
                {
                    // Disposal happens outside the lock, after RemoveEndedJobVM has returned.
                    RemoveEndedJobVM(job)?.Dispose();
                }
                catch (Exception e)
                {
                    Log.VM.Warn(e, "Failed to dispose the view model of a capture job that ended");
                }
            }, CancellationToken.None,
            TaskContinuationOptions.ExecuteSynchronously,
            TaskScheduler.Default);
        }

        /// <summary>
        /// Returns the VM for the caller to dispose, or null when the job is still active or its VM
        /// was already removed. Removing the entry inside the lock makes sure only one caller ever
        /// gets a given VM.
        /// </summary>
        private ITakeCaptureVM RemoveEndedJobVM(ITakeCaptureJob job)
        {
            lock (_syncRoot)
            {
                if (job == _activeCaptureJob || !_jobVMs.Remove(job, out var jobVm))
                {
                    return null;
                }

                return jobVm;
            }
        }

        /// <summary>
        /// Safe to call repeatedly because of _isDisposed. The finally sets the flag even if a
        /// disposal throws, so a second call does not retry the disposals.
        /// </summary>
        public void Dispose()
        {
            if (_isDisposed)
            {
                return;
            }

            try
            {
                _captureInfoTextProp.Dispose();
                _showCaptureInfoTextProp.Dispose();
                _fillBufferDurationRemaining.Dispose();
                _showManualTriggerButtonProp.Dispose();
                _showSelectSportButtonProp.Dispose();
                _fillBufferProgress.Dispose();
                _gatherProgress.Dispose();
                _arcProgress.Dispose();
                _showArc.Dispose();
                _isReadyToCapture.Dispose();
                // Ends the job, arm and state subscriptions, so _jobVMs stops changing from
                // LatestActiveCapture.
                _subscriptions.Dispose();
                _canManualTriggerProperty.Dispose();
                _trafficLightStateProp.Dispose();
                _hasAnyProblemProp.Dispose();
                _hasBlockingErrorProp.Dispose();
                _bufferingSecondsRemainingProp.Dispose();

                _workModel.WorkSessionEnding -= WorkspaceWorkSessionEnding;
                _workModel.WorkSessionEndedEvent -= WorkModelOnWorkSessionEndedEvent;
                _activeStudentService.ActiveStudentChanged -= ChangeAvailabilityOnActiveStudentChanged;

                // Clearing the active job under the lock lets the continuations of still-running
                // jobs remove and dispose their VMs when those jobs end.
                ITakeCaptureJob oldCaptureJob;
                lock (_syncRoot)
                {
                    oldCaptureJob = _activeCaptureJob;
                    _activeCaptureJob = null;
                }

                // A job that already ended while active had its continuation skip it, so its VM is
                // released here.
                if (oldCaptureJob != null && oldCaptureJob.WaitTask.IsCompleted)
                {
                    RemoveEndedJobVM(oldCaptureJob)?.Dispose();
                }
            }
            finally
            {
                _isDisposed = true;
            }
        }

        /// <summary>
        /// Set to true in the constructor and to the inverse of the student's ReadOnly flag on each
        /// student change.
        /// </summary>
        public bool CanEnable
        {
            get => _canEnable;
            set => this.RaiseAndSetIfChanged(ref _canEnable, value);
        }
        public bool CanManualTrigger => _canManualTriggerProperty.Value;
        public bool IsArmButtonChecked
        {
            get => _isArmButtonChecked;
            set => this.RaiseAndSetIfChanged(ref _isArmButtonChecked, value);
        }

        /// <summary>
        /// Written only by the State subscription in the constructor; see _state for the possible
        /// values.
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
        /// Plays the error sound for the five failure states, unless a work session is ending.
        /// Canceled and all progress states are silent, and an unknown value throws.
        /// </summary>
        private void TakeCaptureModelOnStateChanged(TakeCaptureModelStateEnum state)
        {
            switch (state)
            {
                case TakeCaptureModelStateEnum.FailedUnknown:
                case TakeCaptureModelStateEnum.FailedTimeout:
                case TakeCaptureModelStateEnum.FailedToSave:
                case TakeCaptureModelStateEnum.FailedToGather:
                case TakeCaptureModelStateEnum.FailedToSerialize:
                    if (IsExitingWorkSession)
                    {
                        break;
                    }

                    _soundPlayerService.PlaySound(SoundType.Error);
                    break;
                case TakeCaptureModelStateEnum.NotStarted:
                    break;
                case TakeCaptureModelStateEnum.StartedGathering:
                    break;
                case TakeCaptureModelStateEnum.GatherFinished:
                    break;
                case TakeCaptureModelStateEnum.StartedSerialize:
                    break;
                case TakeCaptureModelStateEnum.SerializeFinished:
                    break;
                case TakeCaptureModelStateEnum.StartedSave:
                    break;
                case TakeCaptureModelStateEnum.SavingFinished:
                    break;
                case TakeCaptureModelStateEnum.Completed:
                    break;
                case TakeCaptureModelStateEnum.Canceled:
                    break;
                default:
                    throw new ArgumentOutOfRangeException(nameof(state), state, null);
            }
        }

        /// <summary>
        /// Passes each value on to the active capture model, then raises the three radio
        /// properties, since their getters derive from this value.
        /// </summary>
        public Handedness? HandednessOverride
        {
            get => _handednessOverride;
            set
            {
                this.RaiseAndSetIfChanged(ref _handednessOverride, value);
                _activeCaptureModel.HandednessOverride = value;

                this.RaisePropertyChanged(nameof(HandednessOverrideIsDefault));
                this.RaisePropertyChanged(nameof(HandednessOverrideIsRight));
                this.RaisePropertyChanged(nameof(HandednessOverrideIsLeft));
            }
        }

        /// <summary>
        /// False is ignored, so unchecking one radio button does not change the override; only
        /// checking a button selects its value.
        /// </summary>
        public bool HandednessOverrideIsDefault
        {
            get => !HandednessOverride.HasValue;
            set
            {
                if (value)
                    HandednessOverride = null;
            }
        }

        public bool HandednessOverrideIsRight
        {
            get => HandednessOverride == Handedness.Right;
            set
            {
                if (value)
                    HandednessOverride = Handedness.Right;
            }
        }

        public bool HandednessOverrideIsLeft
        {
            get => HandednessOverride == Handedness.Left;
            set
            {
                if (value)
                    HandednessOverride = Handedness.Left;
            }
        }

        /// <summary>
        /// Each student change resets the override to the default, so an override never carries
        /// over to another student.
        /// </summary>
        private void ChangeAvailabilityOnActiveStudentChanged(Student student)
        {
            CanEnable = !student.ReadOnly;
            HandednessOverride = null;
        }

        /// <summary>
        /// Paired with WorkModelOnWorkSessionEndedEvent to bracket the period in which failure
        /// sounds are muted.
        /// </summary>
        private void WorkspaceWorkSessionEnding()
        {
            IsExitingWorkSession = true;
        }

        private void WorkModelOnWorkSessionEndedEvent()
        {
            IsExitingWorkSession = false;
        }

        /// <summary>
        /// After showing the error dialog the exception is rethrown, so it also reaches the
        /// command's ThrownExceptions stream.
        /// </summary>
        public ICommand ManualTriggerCommand =>
            _manualTriggerCommand ??= ReactiveCommand.Create(() =>
            {
                try
                {
                    _manualTriggerModel.Execute();
                }
                catch (Exception)
                {
                    _messageDialogService.ShowErrorDialog("Manual trigger failed", "Manual trigger failed due to an unknown error.");
                    throw;
                }
            });

        /// <summary>
        /// Created on first access and reused afterwards.
        /// </summary>
        public ICommand ToggleArmCommand => _toggleArmCommand ??= ReactiveCommand.Create(ToggleArm);
        public double FillBufferProgress => _fillBufferProgress.Value;
        public double GatherProgress => _gatherProgress.Value;
        public double ArcProgress => _arcProgress.Value;
        public bool ShowArc => _showArc.Value;

        public ReadOnlyObservableCollection<ICaptureModelSource> CaptureModelSources => _captureModelSources;

        public event Action ShowSwitchStudentOrGroupDropdownEvent;

        public ICaptureOptionsVM CaptureOptions { get; }

        public bool ShowManualTriggerButton => _showManualTriggerButtonProp.Value;
        public bool ShowSelectSportButton => _showSelectSportButtonProp.Value;
        public ICaptureCountdownTriggerVM CountdownTriggerVM { get; }

        public TrafficLightStateEnum TrafficLightState => _trafficLightStateProp.Value;
        /// <summary>
        /// Reads true whenever there is a blocking error, whatever the stored preference is. The
        /// setter stores and persists the preference, and the constructor raises a change for this
        /// property when HasBlockingError changes.
        /// </summary>
        public bool IsTrafficLightExpanded
        {
            get => HasBlockingError || _isTrafficLightExpanded;
            set
            {
                this.RaiseAndSetIfChanged(ref _isTrafficLightExpanded, value);
                _settingsModel.Gui.UpdateAndSaveIfNeeded(v => v.CaptureStateIndicatorExpanded, value);
            }
        }
        /// <summary>
        /// While a blocking error is present this reads true and so writes false, which stores a
        /// collapsed preference without collapsing the indicator.
        /// </summary>
        public ICommand ToggleTrafficLightExpandedCommand =>
            _toggleTrafficLightExpandedCommand ??= ReactiveCommand.Create(() => IsTrafficLightExpanded = !IsTrafficLightExpanded);
        public bool HasAnyProblem => _hasAnyProblemProp.Value;
        public bool HasBlockingError => _hasBlockingErrorProp.Value;
        /// <summary>
        /// The preference is persisted to the GUI settings on every set, and RaiseAndSetIfChanged
        /// notifies only on a real change.
        /// </summary>
        public bool ShowTechnicalDetails
        {
            get => _showTechnicalDetails;
            set
            {
                this.RaiseAndSetIfChanged(ref _showTechnicalDetails, value);
                _settingsModel.Gui.UpdateAndSaveIfNeeded(v => v.CaptureStateIndicatorShowTechnicalDetails, value);
            }
        }
        public ICommand ToggleShowTechnicalDetailsCommand =>
            _toggleShowTechnicalDetailsCommand ??= ReactiveCommand.Create(() => ShowTechnicalDetails = !ShowTechnicalDetails);
        public int BufferingSecondsRemaining => _bufferingSecondsRemainingProp.Value;

        /// <summary>
        /// Without a student, arming is refused: the button is unchecked again and the student
        /// picker is requested. Playback starts capture just as Initialized does.
        /// </summary>
        private void ToggleArm()
        {
            var student = _activeStudentService.ActiveStudent;
            if (student is null)
            {
                _toastVM.ShowToast("Please select a student");
                IsArmButtonChecked = false;
                ShowSwitchStudentOrGroupDropdownEvent?.Invoke();
                return;
            }
            // Initialized and Playback both start capture, Capture stops it, and any other system
            // state throws.
            switch (_systemStateModel.SystemState)
            {
                case SystemStateEnum.Initialized:
                case SystemStateEnum.Playback:
                    _systemStateModel.StartCapture();
                    break;
                case SystemStateEnum.Capture:
                    _systemStateModel.StopCapture();
                    break;
                default:
                    throw new ArgumentOutOfRangeException();
            }
        }

        /// <summary>
        /// These fields are declared last, but field initializers run before the constructor body,
        /// so the constructor can use them.
        /// </summary>
        private readonly TelnoRen.Utilities.DisposableGroup _subscriptions = new();
        /// <summary>
        /// ReferenceEqualityComparer keys jobs by object identity, whatever Equals the job type
        /// defines.
        /// </summary>
        private readonly Dictionary<ITakeCaptureJob, ITakeCaptureVM> _jobVMs =
            new(ReferenceEqualityComparer.Instance);
        /// <summary>
        /// Shared lock for the Synchronize calls, RemoveEndedJobVM and Dispose.
        /// </summary>
        private readonly object _syncRoot = new();
    }
}
