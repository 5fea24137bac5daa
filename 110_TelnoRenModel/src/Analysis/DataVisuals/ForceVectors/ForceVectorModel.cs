/*
 * Turns force-plate data into ForceVectorData streams for two playback viewports (A and B) and one
 * live viewport, each held in a BehaviorSubject. For playback, each viewport pairs its active
 * analysis's data view and centre-of-pressure view with its timeline state. It finds the sample at
 * the playhead and sends it to ForceCalculationService through a single-, dual- or N-plate path
 * chosen by plate count and plate version. For live data, it subscribes to the first available
 * N-plate, dual or single force stream while the live model runs. An instant replay of the latest
 * capture takes over the live subject and suspends that live subscription. _liveGate serialises
 * this handoff with disposal, while system state plus plate layout decide whether per-foot forces
 * are offered in the settings.
 */
using System.Reactive;
using System.Reactive.Linq;
using System.Reactive.Subjects;
using System.Runtime.CompilerServices;
using DynamicData.Kernel;
using MelraLin.Collect.Core.ForcePlate;
using MelraLin.Collect.Core.SensorPlate.Versions;
using MelraLin.MotionCatalyst.DomainModel.Analysis;
using MelraLin.MotionCatalyst.DomainModel.Analysis.DataVisuals;
using MelraLin.MotionCatalyst.DomainModel.Collect.ForcePlate;
using MelraLin.MotionCatalyst.DomainModel.Types;
using MelraLin.MotionCatalyst.DomainModel.Utils;
using MelraLin.TimeLine;
using MelraLin.Utils.Rx;
using MelraLin.Collect.ForcePlate;
using MelraLin.Utils.Extensions;
using MelraLin.Utils.Extensions.ObservableSelect;
using MelraLin.Utils.Types.Extensions;
using MotionCatalyst.Logging;
using ReactiveUI;
using TelnoRen.Model.Capture;
using TelnoRen.Model.Interfaces;
using TelnoRen.Model.Interfaces.Analysis;
using TelnoRen.Model.Interfaces.Analysis.DataViews;
using TelnoRen.Model.Interfaces.Analysis.DataVisuals.ForceVectors;
using TelnoRen.Model.Interfaces.Analysis.SensorPlate;
using TelnoRen.Model.Interfaces.Capture;
using TelnoRen.Model.Interfaces.Hardware;
using SynchronizedForceSamples = TelnoRen.Model.Interfaces.Analysis.SynchronizedForceSamples;
using TelnoRen.Model.Interfaces.State;
using TelnoRen.Utilities;
using UnitsNet;
using ForceSample = MelraLin.MotionCatalyst.DomainModel.Collect.ForcePlate.ForceSample;
using SystemStateEnum = TelnoRen.Model.Interfaces.SystemStateEnum;
using ForcePlateDataVersion = MelraLin.Collect.Core.ForcePlate.ForcePlateDataVersion;
using TimeSpanExtensions = MelraLin.Utils.Types.Extensions.TimeSpanExtensions;

namespace TelnoRen.Model.Analysis.DataVisuals.ForceVectors;

/// <summary>
/// Model implementation for managing force vector data flows across different viewport states.
/// Supports both playback (single/dual/multi plate) and live data sources.
/// </summary>
public sealed class ForceVectorModel : IForceVectorModel, IDisposable
{
    private readonly ISchedulers _schedulers;
    private readonly IPlaybackModel _playbackModel;
    private readonly IActiveStudentService _activeStudentService;
    private readonly IAnalysisPlaybackModel _analysisPlaybackModel;
    private readonly IAnalysisLiveModel _liveModel;
    private readonly IForceVectorSettingsModel _forceVectorSettingsModel;
    private readonly IActiveCaptureModel _activeCaptureModel;
    /// <summary>
    /// Shared by every path; all results, whether playback, live or replay, come from its
    /// CalculateComplete and CalculateCompleteN overloads.
    /// </summary>
    private readonly ForceCalculationService _forceCalculationService = new();
    /// <summary>
    /// Each subject starts as Invalid so a subscriber always gets a value at once, and the latest
    /// computed vector is replayed to late subscribers.
    /// </summary>
    private readonly BehaviorSubject<ForceVectorData> _unifiedDataA = new(ForceVectorData.Invalid);
    private readonly BehaviorSubject<ForceVectorData> _unifiedDataB = new(ForceVectorData.Invalid);
    private readonly BehaviorSubject<ForceVectorData> _unifiedDataLive = new(ForceVectorData.Invalid);
    private readonly DisposableGroup _subscriptions = new();
    /// <summary>
    /// Guards _liveSub, _instantReplaySub, _isInstantReplayActive, _isLiveRunning and _isDisposed,
    /// which are touched by IsRunning and capture callbacks arriving on the default scheduler as
    /// well as by Dispose.
    /// </summary>
    private readonly object _liveGate = new();
    /// <summary>
    /// Kept outside _subscriptions because it is replaced every time the live running state or
    /// instant replay state changes.
    /// </summary>
    private IDisposable? _liveSub;
    private IDisposable? _instantReplaySub;
    /// <summary>
    /// True while the latest capture exposes a replay playback service; while set, no live force
    /// subscription is created.
    /// </summary>
    private bool _isInstantReplayActive;
    /// <summary>
    /// Last value seen from IsRunning, kept so the live subscription can be rebuilt when an instant
    /// replay ends.
    /// </summary>
    private bool _isLiveRunning;
    private bool _isDisposed;
    /// <summary>
    /// Used by TimeIsEqual for the first, near-exact pass of the sample lookup.
    /// </summary>
    private readonly ImpreciseComparerTimeSpan _impreciseComparerTimeSpan = new(TimeSpanExtensions.ms(1));
    private const int MinimumVerticalForceNewton = 10;

    /// <summary>
    /// Constructs the ForceVectorModel.
    /// </summary>
    public ForceVectorModel(
        IActiveCaptureModel activeCaptureModel,
        IActiveStudentService activeStudentService,
        IActiveSensorPlateLayoutModel activeSensorPlateLayoutModel,
        IAnalysisLiveModel liveModel,
        IAnalysisPlaybackModel analysisPlaybackModel,
        IForceVectorSettingsModel forceVectorSettingsModel,
        IPlaybackModel playbackModel,
        IPlaybackSensorPlateLayoutModel playbackSensorPlateLayoutModel,
        ISchedulers schedulers,
        ISystemStateModel systemStateModel)
    {
        _activeCaptureModel = activeCaptureModel;
        _activeStudentService = activeStudentService;
        _analysisPlaybackModel = analysisPlaybackModel;
        _forceVectorSettingsModel = forceVectorSettingsModel;
        _liveModel = liveModel;
        _playbackModel = playbackModel;
        _schedulers = schedulers;

        // Detect single vs multi-plate setup during playback
        systemStateModel.SystemStateObservable
            .Where(state => state == SystemStateEnum.Playback)
            .CombineLatest(
                playbackSensorPlateLayoutModel.SensorPlateVersionWithLayoutA,
                playbackSensorPlateLayoutModel.SensorPlateVersionWithLayoutB,
                (_, sensorPlateA, sensorPlateB) => (plateA: sensorPlateA?.Version, plateB: sensorPlateB?.Version))
            .Select(sensorPlatesVersion =>
                sensorPlatesVersion.plateA is IMultiForceSensorPlateVersion ||
                sensorPlatesVersion.plateB is IMultiForceSensorPlateVersion)
            .Subscribe(HandleForcesBySensorPlateVersion)
            .AddTo(_subscriptions);

        // Same decision for capture mode, but driven by the live layout; emissions with no plate
        // version are dropped.
        systemStateModel.SystemStateObservable
            .Where(state => state == SystemStateEnum.Capture)
            .CombineLatest(
                activeSensorPlateLayoutModel.SensorPlateVersionWithLayoutLive,
                (_, plateLive) => plateLive?.Version)
            .Where(x => x is not null)
            .Select(sensorPlate => sensorPlate is IMultiForceSensorPlateVersion)
            .Subscribe(HandleForcesBySensorPlateVersion)
            .AddTo(_subscriptions);

        // Both playback pipelines are built once here and stay active until Dispose.
        InitializeForceVectorsPlayback(ViewPortStateEnum.A);
        InitializeForceVectorsPlayback(ViewPortStateEnum.B);

        // Each IsRunning value tears down and rebuilds the live subscription on the default
        // scheduler.
        _liveModel.IsRunning
            .ObserveOn(_schedulers.Default)
            .Subscribe(InitializeForceVectorsLive)
            .AddTo(_subscriptions);

        InitializeInstantReplayForceVectors();
    }

    /// <summary>
    /// Per-foot forces are offered only for multi-plate versions. Combined display is forced on
    /// when per-foot display is off and otherwise keeps its value, so the two settings are not both
    /// off: per-foot false gives combined true, while per-foot true with combined false stays
    /// false.
    /// </summary>
    private void HandleForcesBySensorPlateVersion(bool isMultiPlate)
    {
        _forceVectorSettingsModel.SetIsForcesPerFootAvailable(isMultiPlate);
        _forceVectorSettingsModel.SetShowForcesCombined(!_forceVectorSettingsModel.ShowForcesPerFoot.Value || _forceVectorSettingsModel.ShowForcesCombined.Value);
    }

    private void InitializeForceVectorsPlayback(ViewPortStateEnum state)
    {
        IObservable<ITakeDataView> dataView;
        IObservableProperty<TimeLineState> timelineProperty;
        IObservable<ICenterOfPressureView> cop;
        switch (state)
        {
            case ViewPortStateEnum.A:
                // Only analyses that hold a value pass, so nothing is computed for a viewport with
                // no loaded take.
                dataView = _analysisPlaybackModel.ActiveAnalysisA.SelectOpt(v => v.DataView).WhereHasValue();
                cop = _analysisPlaybackModel.ActiveAnalysisA.SelectOpt(v => v.CenterOfPressure.CenterOfPressure.Latest()).WhereHasValue();
                timelineProperty = _playbackModel.StateTakeA;
                break;
            case ViewPortStateEnum.B:
                dataView = _analysisPlaybackModel.ActiveAnalysisB.SelectOpt(v => v.DataView).WhereHasValue();
                cop = _analysisPlaybackModel.ActiveAnalysisB.SelectOpt(v => v.CenterOfPressure.CenterOfPressure.Latest()).WhereHasValue();
                timelineProperty = _playbackModel.StateTakeB;
                break;
            case ViewPortStateEnum.Live:
            case ViewPortStateEnum.None:
            default:
                // Only A and B have playback sources; other states log and leave no subscription.
                Log.Analysis.Warn($"Cannot initialize force vectors in playback mode with the given state {state}");
                return;
        }

        // Emits only after both the data view and the centre-of-pressure view have emitted, then
        // on every change of either.
        var graphParamsObsBase = dataView.CombineLatest(cop, (t, c) => new { cop = c, take = t });
        // Playhead path: each timeline state samples the latest take and COP; states arriving
        // before any take exists are dropped by WithLatestFrom, and Start callbacks are ignored.
        timelineProperty.WithLatestFrom(graphParamsObsBase, (timeLineState, graphParams) => new { Pos = timeLineState, graphParams.take, graphParams.cop })
            .ObserveOn(_schedulers.Default)
            .Where(v => v.Pos.State != TimeLinePlayerStateCallbackType.Start)
            .Subscribe(v => UpdateEndPositionPlayback(v.Pos.Pos, v.take, state, v.cop))
            .AddTo(_subscriptions);

        // Take path: when the data view or COP changes, the viewport is cleared to Invalid and
        // recomputed at the current playhead, so vectors from a previous take are not shown while
        // the playhead is still.
        graphParamsObsBase.WithLatestFrom(timelineProperty, (graphParams, timeLineState) => new { Pos = timeLineState, graphParams.take, graphParams.cop })
            .ObserveOn(_schedulers.Default)
            .Subscribe(v =>
            {
                ResetForceVectors(state);
                UpdateEndPositionPlayback(v.Pos.Pos, v.take, state, v.cop);
            })
            .AddTo(_subscriptions);
    }

    private void InitializeForceVectorsLive(bool isRunning)
    {
        // The disposed check stops an IsRunning value that arrives after Dispose from creating a
        // new subscription.
        lock (_liveGate)
        {
            if (_isDisposed)
            {
                return;
            }

            InitializeForceVectorsLiveLocked(isRunning);
        }
    }

    /// <summary>
    /// Caller must hold _liveGate. The running flag is stored and the old subscription disposed
    /// before the replay check, so a replay in progress blocks live data, and the replay end
    /// handler can later restore it from the stored flag.
    /// </summary>
    private void InitializeForceVectorsLiveLocked(bool isRunning)
    {
        _isLiveRunning = isRunning;
        _liveSub?.Dispose();
        if (isRunning && _isInstantReplayActive)
        {
            return;
        }

        // Flattens the live COP analysis into its view stream, skipping entries whose view stream
        // is null or whose view has no value.
        IObservable<ICenterOfPressureView> cop = _liveModel.CenterOfPressureAnalysis.Where(o => o?.CenterOfPressure is not null).SelectMany(o => o.CenterOfPressure).WhereHasValue();
        // Sources are tried in the order N-plate, dual, single, and the first non-null one wins;
        // if all are null, no subscription is made and the live output is left as it was.
        if (isRunning)
        {
            if (_liveModel.NForceDataObs is not null)
            {
                // CombineLatest recomputes on either a new force batch or a new COP view; empty
                // batches are filtered out.
                _liveSub = _liveModel.NForceDataObs
                    .CombineLatest(cop, (forceSample, copView) => (forceSample, copView))
                    .ObserveOn(_schedulers.Default)
                    .Where(sample => sample.forceSample != null && sample.forceSample.Count > 0)
                    .Subscribe(v => UpdateEndPositionLiveN(v.forceSample, v.copView));
                return;
            }

            if (_liveModel.DualForceDataObs is not null)
            {
                // The dual path also joins the active student's handedness, so a change of student
                // recomputes with the last force batch.
                _liveSub = _liveModel.DualForceDataObs
                    .CombineLatest(cop, _activeStudentService.GetActiveStudentLeftHanded(), (forceSample, copView, isLeftHanded) => (forceSample, copView, isLeftHanded))
                    .ObserveOn(_schedulers.Default)
                    .Where(sample => sample.forceSample != null && sample.forceSample.Count > 0)
                    .Subscribe(v => UpdateEndPositionLiveDual(v.forceSample, v.copView, v.isLeftHanded));
                return;
            }

            if (_liveModel.ForceDataObs is not null)
            {
                // Unlike the other two paths, only force batches drive output here, and nothing is
                // emitted until COP has emitted at least once.
                _liveSub = _liveModel.ForceDataObs
                    .WithLatestFrom(cop, (forceSample, copView) => (forceSample, copView))
                    .ObserveOn(_schedulers.Default)
                    .Where(sample => sample.forceSample != null && sample.forceSample.Count > 0)
                    .Subscribe(v => UpdateEndPositionLiveSingle(v.forceSample, v.copView));
                return;
            }
        }
        else
        {
            // Stopping the live model clears the live viewport to Invalid.
            ResetForceVectors(ViewPortStateEnum.Live);
        }
    }

    private void InitializeInstantReplayForceVectors()
    {
        // Every capture emission, including one with no replay player, is handed to the instant
        // replay handler.
        _activeCaptureModel.LatestActiveCapture
            .ObserveOn(_schedulers.Default)
            .Subscribe(HandleInstantReplayCapture)
            .AddTo(_subscriptions);
    }

    private void HandleInstantReplayCapture(ITakeCaptureJob captureJob)
    {
        lock (_liveGate)
        {
            if (_isDisposed)
            {
                return;
            }

            HandleInstantReplayCaptureLocked(captureJob);
        }
    }

    /// <summary>
    /// Caller must hold _liveGate. Any earlier replay subscription is dropped first, so only the
    /// newest capture drives the live subject.
    /// </summary>
    private void HandleInstantReplayCaptureLocked(ITakeCaptureJob captureJob)
    {
        _instantReplaySub?.Dispose();
        _instantReplaySub = null;

        // Without a playback service the replay ends; live data is resubscribed only if a replay
        // was active and the live model is still running, otherwise nothing else changes.
        if (captureJob?.TakeGatherModel?.ReplayPlayer?.PlaybackService is null)
        {
            bool wasActive = _isInstantReplayActive;
            _isInstantReplayActive = false;
            if (wasActive && _isLiveRunning)
            {
                InitializeForceVectorsLiveLocked(true);
            }
            return;
        }

        // The live subscription is stopped so the replay is the only writer to _unifiedDataLive.
        _isInstantReplayActive = true;
        _liveSub?.Dispose();
        _liveSub = null;

        var takeGatherModel = captureJob.TakeGatherModel;
        var replayPlayer = takeGatherModel.ReplayPlayer;

        // Gather all force plate sources
        var forcePlateSources = takeGatherModel.DataSources
            .Where(s => s.Source is TakeCaptureSourceForcePlate)
            .ToList();

        // With no force plates the replay flag stays set and live data stays off until a capture
        // without a playback service arrives.
        if (forcePlateSources.Count == 0)
        {
            return;
        }

        if (forcePlateSources.Count >= 2)
        {
            // Multi-plate: subscribe to all force plates for combined calculation
            var forceDataObservables = forcePlateSources
                .Select(entry => entry
                    .WhenAnyValue(e => e.CapturedData)
                    .Where(data => data is TakeCaptureDataForcePlate)
                    .Cast<TakeCaptureDataForcePlate>()
                    .Where(d => d.Data.GetFrames().Count > 0))
                .ToList();

            if (forcePlateSources.Count == 2)
            {
                // Take(1) fixes the first pair in which both plates have frames; after that each
                // non-Start player state becomes a position looked up in that fixed data, and
                // later captured-data changes are ignored.
                _instantReplaySub = forceDataObservables[0]
                    .CombineLatest(forceDataObservables[1], (d1, d2) => (d1, d2))
                    .Take(1)
                    .SelectMany(data => replayPlayer.PlaybackService!.Observer.State
                        .ObserveOn(_schedulers.Default)
                        .Where(state => state.State != TimeLinePlayerStateCallbackType.Start)
                        .Select(state => (state.Pos, d1: data.d1.Data, d2: data.d2.Data)))
                    .Subscribe(v => UpdateInstantReplayForceVectorsDual(v.Pos, v.d1, v.d2));
            }
            else
            {
                // Multi-plate N (3+ plates)
                _instantReplaySub = forceDataObservables
                    .CombineLatest()
                    .Where(allData => allData.All(d => d != null))
                    .Take(1)
                    .SelectMany(allData => replayPlayer.PlaybackService!.Observer.State
                        .ObserveOn(_schedulers.Default)
                        .Where(state => state.State != TimeLinePlayerStateCallbackType.Start)
                        .Select(state => (state.Pos, allData: allData.Select(d => d.Data).ToList())))
                    .Subscribe(v => UpdateInstantReplayForceVectorsN(v.Pos, v.allData));
            }
        }
        else
        {
            // Single plate
            var forceDataObservable = forcePlateSources[0]
                .WhenAnyValue(e => e.CapturedData)
                .Where(data => data is TakeCaptureDataForcePlate)
                .Cast<TakeCaptureDataForcePlate>()
                .Where(forceData => forceData.Data.GetFrames().Count > 0);

            // Same pattern as the multi-plate paths: the first non-empty frame set is fixed, then
            // player positions drive lookups.
            _instantReplaySub = forceDataObservable
                .Take(1)
                .SelectMany(forceData => replayPlayer.PlaybackService!.Observer.State
                    .ObserveOn(_schedulers.Default)
                    .Where(state => state.State != TimeLinePlayerStateCallbackType.Start)
                    .Select(state => (state.Pos, forceData.Data)))
                .Subscribe(v => UpdateInstantReplayForceVectors(v.Pos, v.Data));
        }
    }

    /// <summary>
    /// Only V2 data is converted to a force sample; any other version or an unmatched position
    /// emits nothing, so the live subject keeps its previous value. COP is passed as null, and
    /// missing settings default to showing vectors and their decomposition.
    /// </summary>
    private void UpdateInstantReplayForceVectors(TimeSpan position, ForceData forceData)
    {
        var frames = forceData.GetFrames();
        int sampleIndex = GetSampleIndexCommon(position, frames, s => s.Time);
        if (sampleIndex < 0)
        {
            return;
        }

        var rawSample = frames[sampleIndex];
        var forceSample = forceData.Version switch
        {
            ForcePlateDataVersion.V2 => ForcePlateHelper.GetForceSampleFromRawForceV2(rawSample, forceData.Version),
            _ => null
        };

        if (forceSample == null)
        {
            return;
        }

        var calculatedData = _forceCalculationService.CalculateComplete(
            forceSample,
            null,
            _forceVectorSettingsModel.ShowForceVectorDecomposition?.Value ?? true,
            _forceVectorSettingsModel.ShowForceVectors?.Value ?? true);

        _unifiedDataLive.OnNext(calculatedData);
    }

    /// <summary>
    /// Both plates are looked up independently at the same position; if either has no frame within
    /// range or is not V2, the whole update is skipped.
    /// </summary>
    private void UpdateInstantReplayForceVectorsDual(TimeSpan position, ForceData forceData1, ForceData forceData2)
    {
        var frames1 = forceData1.GetFrames();
        var frames2 = forceData2.GetFrames();

        int sampleIndex1 = GetSampleIndexCommon(position, frames1, s => s.Time);
        int sampleIndex2 = GetSampleIndexCommon(position, frames2, s => s.Time);

        if (sampleIndex1 < 0 || sampleIndex2 < 0)
        {
            return;
        }

        var rawSample1 = frames1[sampleIndex1];
        var rawSample2 = frames2[sampleIndex2];

        var forceSample1 = forceData1.Version == ForcePlateDataVersion.V2
            ? ForcePlateHelper.GetForceSampleFromRawForceV2(rawSample1, forceData1.Version)
            : null;
        var forceSample2 = forceData2.Version == ForcePlateDataVersion.V2
            ? ForcePlateHelper.GetForceSampleFromRawForceV2(rawSample2, forceData2.Version)
            : null;

        if (forceSample1 == null || forceSample2 == null)
        {
            return;
        }

        var calculatedData = _forceCalculationService.CalculateComplete(
            null,
            forceSample1,
            forceSample2,
            null,
            _forceVectorSettingsModel.ShowForceVectorDecomposition?.Value ?? true,
            _forceVectorSettingsModel.ShowForceVectors?.Value ?? true);

        _unifiedDataLive.OnNext(calculatedData);
    }

    /// <summary>
    /// All plates must yield a V2 sample at the position, otherwise the update is skipped and no
    /// partial sum is published.
    /// </summary>
    private void UpdateInstantReplayForceVectorsN(TimeSpan position, List<ForceData> allForceData)
    {
        var forceSampleArray = new ForceSample[allForceData.Count];

        for (int i = 0; i < allForceData.Count; i++)
        {
            var frames = allForceData[i].GetFrames();
            int sampleIndex = GetSampleIndexCommon(position, frames, s => s.Time);
            if (sampleIndex < 0)
            {
                return;
            }

            var rawSample = frames[sampleIndex];
            var forceSample = allForceData[i].Version switch
            {
                ForcePlateDataVersion.V2 => ForcePlateHelper.GetForceSampleFromRawForceV2(rawSample, allForceData[i].Version),
                _ => null
            };

            if (forceSample == null)
            {
                return;
            }

            forceSampleArray[i] = forceSample;
        }

        // The plates are merged by summing their force components, with torques set to zero and
        // the time taken from the first plate. For example, Fz values of 300, 250 and 100 N become
        // 650 N, which then goes through the single-plate calculation.
        var combinedSample = new ForceSample(
            Force.FromNewtons(forceSampleArray.Sum(s => s.Fx.Newtons)),
            Force.FromNewtons(forceSampleArray.Sum(s => s.Fy.Newtons)),
            Force.FromNewtons(forceSampleArray.Sum(s => s.Fz.Newtons)),
            Torque.Zero,
            Torque.Zero,
            Torque.Zero,
            forceSampleArray[0].Time);

        var calculatedData = _forceCalculationService.CalculateComplete(
            combinedSample,
            null,
            _forceVectorSettingsModel.ShowForceVectorDecomposition?.Value ?? true,
            _forceVectorSettingsModel.ShowForceVectors?.Value ?? true);

        _unifiedDataLive.OnNext(calculatedData);
    }

    /// <summary>
    /// Publishes Invalid to the viewport's subject; None is ignored and any other value throws.
    /// </summary>
    private void ResetForceVectors(ViewPortStateEnum state)
    {
        Log.Analysis.Trace($"Resetting force vectors for state: {state}");
        var data = ForceVectorData.Invalid;
        switch (state)
        {
            case ViewPortStateEnum.A:
                _unifiedDataA.OnNext(data);
                break;
            case ViewPortStateEnum.B:
                _unifiedDataB.OnNext(data);
                break;
            case ViewPortStateEnum.Live:
                _unifiedDataLive.OnNext(data);
                break;
            default:
                throw new ArgumentOutOfRangeException(nameof(state), state, "Failed to reset force vectors");
            case ViewPortStateEnum.None:
                break;
        }
    }

    private void UpdateEndPositionPlayback(TimeSpan timeLinePos, ITakeDataView dataView, ViewPortStateEnum state, ICenterOfPressureView copView)
    {
        // Dispatches on plate count and version type: more than two plates need a multi-force
        // version, two plates need DualForceSensorPlateVersion, and one plate has no version
        // check. Any other case, such as zero plates or a mismatched version, publishes nothing
        // and leaves the viewport's last value.
        switch (dataView.ForceWithLayout.Count)
        {
            // Three or more plates → N-plate path
            case > 2 when dataView.SensorPlateVersion is IMultiForceSensorPlateVersion multiVersion:
                UpdateEndPositionPlaybackN(timeLinePos, dataView, multiVersion, state, copView);
                break;
            // Two plates → dual path with handedness resolution
            case 2 when dataView.SensorPlateVersion is DualForceSensorPlateVersion dualVersion:
                UpdateEndPositionPlaybackDual(timeLinePos, dataView, dualVersion, state, copView, dataView.IsLeftHanded);
                break;
            // Single plate → existing path
            case 1:
                UpdateEndPositionPlaybackSingle(timeLinePos, dataView, state, copView);
                break;
        }
    }

    private void UpdateEndPositionPlaybackSingle(TimeSpan timeLinePos, ITakeDataView dataView, ViewPortStateEnum state, ICenterOfPressureView copView)
    {
        // The lookup uses only the first plate's samples.
        var forceSamples = dataView.ForceWithLayout[0].Data;
        var sampleIndex = GetSampleIndex(timeLinePos, forceSamples);
        if (sampleIndex < 0)
        {
            Log.Analysis.Warn($"Found no force sample that matched the timeline position: {timeLinePos}");
            return;
        }

        var forceSample = forceSamples[sampleIndex];
        // The COP sample is taken at the force sample's index, so the two lists are treated as
        // index-aligned; an index past the end of the COP list gives null.
        CopSample? copSample = copView?.CopSamples is { } copSamples && sampleIndex < copSamples.Count
            ? copSamples[sampleIndex]
            : null;

        // Only A or B reach this point, so anything other than A writes to B.
        var targetSubject = state == ViewPortStateEnum.A ? _unifiedDataA : _unifiedDataB;
        var unifiedData = _forceCalculationService.CalculateComplete(
            forceSample,
            copSample,
            _forceVectorSettingsModel.ShowForceVectorDecomposition?.Value ?? true,
            _forceVectorSettingsModel.ShowForceVectors?.Value ?? true);
        targetSubject.OnNext(unifiedData);
    }

    private void UpdateEndPositionPlaybackDual(TimeSpan timeLinePos, ITakeDataView dataView, IDualForceSensorPlateVersion dualVersion, ViewPortStateEnum state, ICenterOfPressureView copView, bool isLeftHanded)
    {
        // Dual playback reads the synchronised view, where both plates share one time axis, rather
        // than ForceWithLayout.
        if (dataView.SynchronizedForceView == null)
        {
            Log.Analysis.Error("SynchronizedForceView is null. Can't use data from dual plate forces.");
            return;
        }

        var samples = dataView.SynchronizedForceView.Samples;
        var sampleIndex = GetSampleIndex(timeLinePos, samples);
        if (sampleIndex < 0)
        {
            Log.Analysis.Warn($"Found no force sample that matched the timeline position: {timeLinePos}");
            return;
        }

        // The handedness passed in comes from the data view, not from the active student as in the
        // live path.
        var dualSample = SynchronizedDualForceSample.FromSynchronizedSample(samples[sampleIndex], dualVersion);
        CopSample? copSample = copView?.CopSamples is { } copSamples && sampleIndex < copSamples.Count
            ? copSamples[sampleIndex]
            : null;

        var targetSubject = state == ViewPortStateEnum.A ? _unifiedDataA : _unifiedDataB;
        var unifiedData = _forceCalculationService.CalculateComplete(
            dualSample,
            copSample,
            isLeftHanded,
            _forceVectorSettingsModel.ShowForceVectorDecomposition?.Value ?? true,
            _forceVectorSettingsModel.ShowForceVectors?.Value ?? true);
        targetSubject.OnNext(unifiedData);
    }

    private void UpdateEndPositionPlaybackN(TimeSpan timeLinePos, ITakeDataView dataView, IMultiForceSensorPlateVersion multiVersion, ViewPortStateEnum state, ICenterOfPressureView copView)
    {
        if (dataView.SynchronizedForceView == null)
        {
            Log.Analysis.Error("SynchronizedForceView is null. Can't use data from multi-plate forces.");
            return;
        }

        var samples = dataView.SynchronizedForceView.Samples;
        var sampleIndex = GetSampleIndex(timeLinePos, samples);
        if (sampleIndex < 0)
        {
            Log.Analysis.Warn($"Found no force sample that matched the timeline position: {timeLinePos}");
            return;
        }

        // The synchronised row is converted into one N-plate sample using the multi-force version,
        // then sent to CalculateCompleteN.
        var nSample = SynchronizedNForceSample.FromSynchronizedSample(samples[sampleIndex], multiVersion);
        CopSample? copSample = copView?.CopSamples is { } copSamples && sampleIndex < copSamples.Count
            ? copSamples[sampleIndex]
            : null;

        var targetSubject = state == ViewPortStateEnum.A ? _unifiedDataA : _unifiedDataB;
        var unifiedData = _forceCalculationService.CalculateCompleteN(
            nSample,
            copSample,
            _forceVectorSettingsModel.ShowForceVectorDecomposition?.Value ?? true,
            _forceVectorSettingsModel.ShowForceVectors?.Value ?? true);
        targetSubject.OnNext(unifiedData);
    }

    private int GetSampleIndex(TimeSpan timeLinePos, IReadOnlyList<ITimeSample> forceSamples)
    {
        return GetSampleIndexCommon(timeLinePos, forceSamples, s => s.Time);
    }

    private int GetSampleIndex(TimeSpan timeLinePos, IReadOnlyList<SynchronizedForceSamples> forceSamples)
    {
        return GetSampleIndexCommon(timeLinePos, forceSamples, s => s.Time);
    }

    /// <summary>
    /// Two linear passes: first it returns the first sample the 1 ms comparer treats as equal. If
    /// none is found, it returns the nearest sample by absolute tick distance, with ties going to
    /// the earlier index. The result is -1 if the list is empty or the nearest sample is more than
    /// 50 ms away. For example, with samples at 0, 10 and 20 ms, a position of 14 ms gives index 1
    /// and a position of 200 ms gives -1.
    /// </summary>
    private int GetSampleIndexCommon<T>(TimeSpan timeLinePos, IReadOnlyList<T> samples, Func<T, TimeSpan> getTime)
    {
        if (samples.Count == 0)
        {
            return -1;
        }

        for (int i = 0; i < samples.Count; i++)
        {
            if (TimeIsEqual(timeLinePos, getTime(samples[i])))
            {
                return i;
            }
        }

        const int ImpreciseMatchThresholdMilliseconds = 50;
        var closestIndex = -1;
        var closestDelta = long.MaxValue;
        var impreciseMatchThresholdTicks = TimeSpan.FromMilliseconds(ImpreciseMatchThresholdMilliseconds).Ticks;
        for (int i = 0; i < samples.Count; i++)
        {
            var delta = Math.Abs((timeLinePos - getTime(samples[i])).Ticks);
            if (delta < closestDelta)
            {
                closestDelta = delta;
                closestIndex = i;
            }
        }

        return closestDelta > impreciseMatchThresholdTicks ? -1 : closestIndex;
    }

    /// <summary>
    /// A comparer result of zero counts as a match.
    /// </summary>
    private bool TimeIsEqual(TimeSpan timeLinePos, TimeSpan sampleTime)
    {
        var comparison = _impreciseComparerTimeSpan.Compare(timeLinePos, sampleTime);

        return comparison == 0;
    }

    private void UpdateEndPositionLiveSingle(IReadOnlyList<ForceSample> forceSample, ICenterOfPressureView copView)
    {
        // Only the first sample of each live batch is used; COP falls back to null when the view
        // has no samples.
        var force = forceSample[0];
        var cop = copView.CopSamples.FirstOrDefault();
        var unifiedData = _forceCalculationService.CalculateComplete(
            force,
            cop,
            _forceVectorSettingsModel.ShowForceVectorDecomposition?.Value ?? true,
            _forceVectorSettingsModel.ShowForceVectors?.Value ?? true);
        _unifiedDataLive.OnNext(unifiedData);
    }

    private void UpdateEndPositionLiveDual(IReadOnlyList<SynchronizedDualForceSample> forceSample, ICenterOfPressureView copView, bool isLeftHanded)
    {
        // Handedness here comes from the active student stream joined in the subscription.
        var force = forceSample[0];
        var cop = copView.CopSamples.FirstOrDefault();
        var unifiedData = _forceCalculationService.CalculateComplete(
            force,
            cop,
            isLeftHanded,
            _forceVectorSettingsModel.ShowForceVectorDecomposition?.Value ?? true,
            _forceVectorSettingsModel.ShowForceVectors?.Value ?? true);
        _unifiedDataLive.OnNext(unifiedData);
    }

    private void UpdateEndPositionLiveN(IReadOnlyList<SynchronizedNForceSample> forceSample, ICenterOfPressureView copView)
    {
        // The first synchronised N-plate sample of the batch is sent to CalculateCompleteN.
        var force = forceSample[0];
        var cop = copView.CopSamples.FirstOrDefault();
        var unifiedData = _forceCalculationService.CalculateCompleteN(
            force,
            cop,
            _forceVectorSettingsModel.ShowForceVectorDecomposition?.Value ?? true,
            _forceVectorSettingsModel.ShowForceVectors?.Value ?? true);
        _unifiedDataLive.OnNext(unifiedData);
    }

    /// <inheritdoc />
    public IObservable<ForceVectorData> UnifiedForceDataA => _unifiedDataA.AsObservable();

    /// <inheritdoc />
    public IObservable<ForceVectorData> UnifiedForceDataB => _unifiedDataB.AsObservable();

    /// <inheritdoc />
    public IObservable<ForceVectorData> UnifiedForceDataLive => _unifiedDataLive.AsObservable();

    /// <inheritdoc />
    public void Dispose()
    {
        // The flag is set under the lock so callbacks that enter the gate afterwards return at
        // once, and a second Dispose call does nothing. The subscriptions and subjects are then
        // disposed outside the lock, with the subjects last.
        lock (_liveGate)
        {
            if (_isDisposed)
            {
                return;
            }

            _isDisposed = true;
        }

        _subscriptions.Dispose();
        _liveSub?.Dispose();
        _instantReplaySub?.Dispose();

        _unifiedDataA.Dispose();
        _unifiedDataB.Dispose();
        _unifiedDataLive.Dispose();
    }
}
