/*
 * Builds and rebuilds the live analysis pipeline for a fixed set of sensor plate sources whenever
 * the active sensor plate version and device layout change. Start subscribes to the layout stream
 * once per run, and each distinct layout push runs SyncAnalysisEntries. That method tears down the
 * previous views, checks that the streaming devices still fit the layout, and then publishes
 * pressure and force views, synchronized force streams, a stance analyser and a center of pressure
 * analysis through behavior subjects. A layout mismatch is reported as drift: one notification per
 * run, a stored failure for late readers, and IsRunning pushed to false while the run flag stays
 * set. A generation counter, bumped by every rebuild and by Stop, lets late force emissions from a
 * torn down pipeline be ignored; Stop re-arms Start, and Dispose tears everything down once.
 */
using System.Collections.Generic;
using System.Diagnostics.CodeAnalysis;
using System.Linq;
using System.Reactive.Subjects;
using System.Threading;
using MelraLin.Collect.Core;
using MelraLin.Collect.Core.PressurePad;
using TelnoRen.Model.Interfaces;
using TelnoRen.Model.Hardware.PressurePad;
using TelnoRen.Model.Interfaces.Analysis;
using TelnoRen.Model.Interfaces.Platform;
using MelraLin.Utils.Extensions;
using MelraLin.Utils.Rx;
using MelraLin.MotionCatalyst.DomainModel.Collect.ForcePlate;
using System.Reactive.Linq;
using TelnoRen.Model.Analysis.DataViews;
using System;
using System.Collections;
using TelnoRen.Model.Analysis.Stance;
using TelnoRen.Model.Analysis.PersonWeight;
using MelraLin.Collect.Core.SensorPlate.Versions;
using MotionCatalyst.Logging;
using MotionCatalyst.Settings;
using MotionCatalyst.Settings.Hardware;
using MotionCatalyst.Settings.Program;
using TelnoRen.Model.Interfaces.Analysis.SensorPlate;
using TelnoRen.Model.Interfaces.State;
using TelnoRen.Utilities;
using MelraLin.Collect;
using LiveAnalysisSourcePair = (TelnoRen.Model.Analysis.Live.AnalysisLiveSourceForcePlate Source, TelnoRen.Model.Analysis.Live.ForcePlateDataViewLive View);
using TelnoRen.Model.Analysis.CenterOfPressure;
using TelnoRen.Model.Capture;

namespace TelnoRen.Model.Analysis.Live;

public sealed class AnalysisLiveModel : IAnalysisLiveModel
{
    private readonly DisposableGroup _cds = new();
    private readonly ISettingsModel _settingsModel;
    private readonly IActiveStudentService _activeStudentService;
    /// <summary>
    /// Starts as null and holds the current pressure pad view; it is reset through
    /// NullAndDisposeValue on every rebuild, Stop and Dispose.
    /// </summary>
    private readonly BehaviorSubject<PressureDataViewLive?> _pressurePadView = new(null);
    private readonly BehaviorSubject<ICenterOfPressureAnalysisLive?> _centerOfPressureAnalysis = new(null);
    /// <summary>
    /// The same object that is pushed into _pressurePadView when a pressure pad source exists. It
    /// is kept here so the stance and center of pressure analyses can be built from it, and so it
    /// can be disposed directly.
    /// </summary>
    private PressureDataViewLive? _filteredPressureData;
    /// <summary>
    /// Public run state. It can read false while _isRunning is still 1, for example after drift or
    /// an incomplete rig.
    /// </summary>
    private readonly BehaviorSubject<bool> _isRunningObs = new(false);
    /// <summary>
    /// Volatile so that rebuilds running on layout or stream threads see a Dispose made on another
    /// thread.
    /// </summary>
    private volatile bool _isDisposed;
    private LiveAnalysisPersonWeightFromForceDataBuffer? _livePersonWeightView;

    /// <summary>
    /// Each force plate source is paired with the filtered view built for it, in source order. This
    /// model disposes these views on every rebuild, on a null layout and on Stop.
    /// </summary>
    private List<LiveAnalysisSourcePair> _filteredForceData;
    /// <summary>
    /// Holds 0 or 1 and is switched with Interlocked, so only one Start call can begin a run until
    /// Stop or a failure path writes 0 back.
    /// </summary>
    private int _isRunning;
    private IActiveSensorPlateLayoutModel _activeSensorPlateLayoutModel;
    private ISportActivityModel _sportActivityModel;

    /// <summary>
    /// These three stay null until a rebuild assigns them. They are set back to null on drift, on
    /// the missing device catch and in Stop, so a reader must expect null.
    /// </summary>
    private IObservable<IReadOnlyList<ForceSample>> _forceDataObs;
    private IObservable<IReadOnlyList<SynchronizedDualForceSample>> _dualForceDataObs;
    private IObservable<IReadOnlyList<SynchronizedNForceSample>> _nForceDataObs;

    /// <summary>
    /// Emits at most once per run, because SignalDrift guards it with _driftSignaled.
    /// </summary>
    private readonly Subject<LiveAnalysisDriftFailure> _driftDetectedObs = new();
    /// <summary>
    /// 0 or 1 latch. SignalDrift sets it to 1, and ClearDrift sets it back to 0 after a rebuild
    /// that passes the drift check.
    /// </summary>
    private int _driftSignaled;
    /// <summary>
    /// Overwritten on every SignalDrift call even after the latch is set, so it holds the most
    /// recent failure rather than the first one.
    /// </summary>
    private volatile LiveAnalysisDriftFailure? _currentDriftFailure;

    private readonly BehaviorSubject<IStanceAnalyserLive?> _stanceAnalyserObs = new(null);

    // Generation token, one content equal layout push is one pipeline rebuild.
    // Late operator emissions and rebuilds that were torn down mid flight drop on mismatch.
    private int _pipelineGeneration;
    /// <summary>
    /// The layout subscription made by Start. Disposing it stops further rebuilds, which is why
    /// Stop and Dispose release it before the views.
    /// </summary>
    private IDisposable? _layoutObs;

    public IObservable<IStanceAnalyserLive?> StanceAnalyser => _stanceAnalyserObs;
    
    public AnalysisLiveModel(ISettingsModel settingsModel,
        IActiveStudentService activeStudentService,
        ISchedulers schedulerProvider,
        IActiveSensorPlateLayoutModel activeSensorPlateLayoutModel,
        ISportActivityModel sportActivityModel)
    {
        // All four dependencies are required. The scheduler provider is accepted but not stored.
        _settingsModel = settingsModel ?? throw new ArgumentNullException(nameof(settingsModel));
        _activeStudentService = activeStudentService ?? throw new ArgumentNullException(nameof(activeStudentService));
        _activeSensorPlateLayoutModel = activeSensorPlateLayoutModel ?? throw new ArgumentNullException(nameof(activeSensorPlateLayoutModel));
        _sportActivityModel = sportActivityModel ?? throw new ArgumentNullException(nameof(sportActivityModel));
        // Starts empty rather than null, so the foreach loops in rebuild and Stop need no null
        // check.
        _filteredForceData = [];
    }

    public void Dispose()
    {
        // Makes Dispose idempotent; the flag is set before any teardown so that concurrent
        // rebuilds and SignalDrift bail out.
        if (_isDisposed) return;
        _isDisposed = true;

        // The layout subscription is released first, so no new rebuild can start while the
        // subjects below are being disposed.
        _layoutObs?.Dispose();
        _cds.Dispose();

        _isRunningObs.Dispose();
        _driftDetectedObs.Dispose();

        // Each value subject has its current value released before the subject itself is disposed.
        _stanceAnalyserObs.NullAndDisposeValue();
        _stanceAnalyserObs.Dispose();

        _filteredPressureData?.Dispose();
        _centerOfPressureAnalysis.NullAndDisposeValue();
        _centerOfPressureAnalysis.Dispose();

        _pressurePadView.NullAndDisposeValue();
        _pressurePadView.Dispose();
        _livePersonWeightView?.Dispose();
    }

    public INonBlockingObservable<bool> IsRunning => _isRunningObs.CastToNonBlocking();

    // Raised when the live device set no longer matches the active layout. Carries the
    // technician facing failure detail directly.
    public IObservable<LiveAnalysisDriftFailure> DeviceLayoutDriftDetected => _driftDetectedObs.AsObservable();

    // Late subscribers fall back to this property, which is the same
    // failure handed out at emission time.
    public LiveAnalysisDriftFailure? CurrentDriftFailure => _currentDriftFailure;

    public IObservable<PressureDataViewLive?> PressurePadView => _pressurePadView;
    public IObservable<ICenterOfPressureAnalysisLive?> CenterOfPressureAnalysis => _centerOfPressureAnalysis;

    /// <summary>
    /// Each read returns whatever the field holds at that moment. A subscriber that read it before
    /// a rebuild keeps the old pipeline, and a read before Start or after Stop yields null.
    /// </summary>
    public IObservable<IReadOnlyList<ForceSample>> ForceDataObs => _forceDataObs;

    public IObservable<IReadOnlyList<SynchronizedDualForceSample>> DualForceDataObs => _dualForceDataObs;

    public IObservable<IReadOnlyList<SynchronizedNForceSample>> NForceDataObs => _nForceDataObs;

    public ISettingsModel SettingsModel => _settingsModel;

    public void Start(IReadOnlyCollection<IAnalysisLiveSource> sources)
    {
        // The null check runs before the disposed check, so a null argument throws even on a
        // disposed model.
        ArgumentNullException.ThrowIfNull(sources);

        if (_isDisposed) return;
        // Start is a no-op while a run is active. For example, a second Start without Stop returns
        // here because the flag is already 1.
        if (Interlocked.CompareExchange(ref _isRunning, 1, 0) != 0) return;

        try
        {
            // Publish _isRunning true only after the pipeline finished assembling, otherwise the capture port's
            // IsRunning gate can read true while _forceDataObs is still null.
            _layoutObs?.Dispose();
            // DistinctUntilChanged makes only changed layout values trigger a rebuild, and every
            // rebuild runs against the same sources captured here.
            _layoutObs = _activeSensorPlateLayoutModel.SensorPlateVersionWithLayoutLive
                .DistinctUntilChanged()
                .Subscribe(versionWithDeviceLayout =>
                {
                    SyncAnalysisEntries(versionWithDeviceLayout, sources);
                });
        }
        catch
        {
            // Subscribing failed, so the run flag is released and false is published.
            // ObjectDisposedException is swallowed in case Dispose already disposed the subject.
            Volatile.Write(ref _isRunning, 0);
            try { _isRunningObs.OnNext(false); } catch (ObjectDisposedException) { }
            throw; // Existing caller contract, callers expect the throw today
        }
    }

    /// <summary>
    /// Rebuilds the whole pipeline for one layout value. It always disposes the prior views first,
    /// then either signals drift, stops on an incomplete rig, or publishes new views and sets
    /// IsRunning to true. Exceptions are caught here rather than thrown into the layout
    /// subscription.
    /// </summary>
    private void SyncAnalysisEntries(ISensorPlateVersionWithDeviceLayout? versionWithDeviceLayout,
        IReadOnlyCollection<IAnalysisLiveSource> sources)
    {
        // The generation is taken first and captured by the guarded force mappers below. A later
        // rebuild or a Stop increments it, so those mappers can tell they belong to a stale
        // pipeline.
        int generation = Interlocked.Increment(ref _pipelineGeneration);
        if (_isDisposed) return;

        try
        {
            if (versionWithDeviceLayout is null)
            {
                // A null layout after Start means the active layout was removed.
                // Sources still streaming against a dropped layout is drift, not a clean stop.
                _centerOfPressureAnalysis.NullAndDisposeValue();
                _pressurePadView.NullAndDisposeValue();
                _stanceAnalyserObs.NullAndDisposeValue();
                _filteredPressureData?.Dispose();
                _filteredPressureData = null;
                // Views are disposed before the list is cleared; the list itself is reused across
                // rebuilds.
                foreach ((_, ForcePlateDataViewLive? v) in _filteredForceData)
                {
                    v?.Dispose();
                }
                _filteredForceData.Clear();
                _forceDataObs = null;
                _dualForceDataObs = null;
                _nForceDataObs = null;
                // Only force plate and pressure pad sources count here. Other source kinds with a
                // null layout end as a running model with no views.
                if (sources.OfType<AnalysisLiveSourceForcePlate>().Any() || sources.OfType<AnalysisLiveSourcePressurePad>().Any())
                {
                    Log.Model.Warn("Active device layout became null while sensor plate sources are streaming, treating as drift");
                    // An empty affected list is passed, so the failure message carries no device
                    // line.
                    SignalDrift(BuildDriftFailure([]));
                    return;
                }

                // No sensor plate source is streaming, so any stale drift is cleared and the run
                // is reported as running with nothing built.
                ClearDrift();
                _isRunningObs.OnNext(true);
                return;
            }

            DeviceLayoutSetting activeLayout = versionWithDeviceLayout.DeviceLayout;
            ISensorPlateVersion sensorPlateVersion = versionWithDeviceLayout.Version;
            
            // Teardown happens before any check below, so a drift or exception path leaves no
            // views from the previous layout published.
            _centerOfPressureAnalysis.NullAndDisposeValue();
            _pressurePadView.NullAndDisposeValue();
            _stanceAnalyserObs.NullAndDisposeValue();
            _filteredPressureData?.Dispose();
            _filteredPressureData = null;
            if (_filteredForceData.Count > 0)
            {
                foreach ((_, ForcePlateDataViewLive? v) in _filteredForceData)
                {
                    v?.Dispose();
                }
                _filteredForceData.Clear();
            }

            // Thrown inside the try block, this lands in the general catch, which logs it and
            // publishes IsRunning false instead of propagating.
            if (sources.OfType<AnalysisLiveSourcePressurePad>().Count() > 1) throw new ArgumentException("Multiple pressurepads are not yet supported");
            // SingleOrDefault cannot throw here, because the count was checked on the line above.
            AnalysisLiveSourcePressurePad? pressurePad = sources.OfType<AnalysisLiveSourcePressurePad>().SingleOrDefault();
            List<AnalysisLiveSourceForcePlate> sourcesFP = sources.OfType<AnalysisLiveSourceForcePlate>().ToList();

            // Drift precheck, done before any view is built so nothing is lost when it fires.
            // Positionless sources (RoutedByPlan false) keep the legacy identifier name mapping.
            if (TryFindLayoutDrift(activeLayout, sourcesFP, pressurePad, out LiveAnalysisDriftFailure? failure))
            {
                // Both branches handle drift the same way; only the log level differs, depending
                // on whether exact routing is active given that some source is routed by plan.
                if (CaptureRoutingDecision.IsExactRoutingActive(
                        sourcesFP.Any(fp => fp.RoutedByPlan) || (pressurePad != null && pressurePad.RoutedByPlan)))
                {
                    Log.Model.Error($"Layout-drift guard fired under exact capture routing. " +
                                    $"Affected devices: {string.Join(", ", failure.AffectedDevices)}");
                }
                else
                {
                    Log.Model.Warn($"Device layout drift detected, stopping live analysis. "
                                   + $"Affected devices: {string.Join(", ", failure.AffectedDevices)}");
                }
                // Clears the force streams so that no consumer keeps reading from a layout that no
                // longer matches.
                _forceDataObs = null;
                _dualForceDataObs = null;
                _nForceDataObs = null;
                SignalDrift(failure);
                return;
            }

            // Passing the drift check re-arms the drift latch for this run.
            ClearDrift();

            // One left handed stream is shared by every view and analyser built below.
            IObservable<bool> leftHanded = _activeStudentService.GetActiveStudentLeftHanded();

            if (pressurePad != null)
            {
                // The pressure pad requires a pressure pad version, a pressure pad layout and at
                // least one pressure pad entry; otherwise the general catch stops the run.
                if (sensorPlateVersion.PressurePad is null || activeLayout.PressurePadLayout is null || activeLayout.PressurePads.Count == 0)
                {
                    throw new ArgumentException("Cannot create pressure data view without a version and a layout")
                        .AddData(sensorPlateVersion, nameof(sensorPlateVersion))
                        .AddData(activeLayout, nameof(activeLayout));

                }

                // Settings are fetched or created per identifier, so a new pad gets default
                // settings instead of failing.
                _filteredPressureData = new PressureDataViewLive(
                    pressurePad.Buffer,
                    pressurePad.Identifier,
                    _settingsModel.Hardware.GetOrCreatePressurePadSettings(pressurePad.Identifier),
                    activeLayout,
                    sensorPlateVersion.PressurePad,
                    activeLayout.PressurePadLayout,
                    _settingsModel.Debug,
                    leftHanded,
                    pressurePad.RouteLayoutPositionId,
                    pressurePad.RoutedByPlan);

                _pressurePadView.OnNext(_filteredPressureData);
            }

            // Stays null unless the multi force branch runs; the center of pressure analysis
            // receives it as is.
            IObservable<IReadOnlyList<SynchronizedForceSamples>>? syncForce = null;

            if (sourcesFP.Count != 0)
            {
                // One filtered view is built per force plate source, all against the same layout
                // and version.
                foreach (AnalysisLiveSourceForcePlate SrcLive in sourcesFP) 
                {
                    _filteredForceData.Add(
                        (
                            SrcLive, 
                            new ForcePlateDataViewLive(
                                SrcLive.Buffer,
                                _settingsModel.Hardware.GetOrCreateForcePlateSettings(SrcLive.Identifier),
                                activeLayout,
                                leftHanded,
                                SrcLive.Identifier,
                                sensorPlateVersion,
                                SrcLive.RouteLayoutPositionId,
                                SrcLive.RoutedByPlan)));
                }
                
                // we can create the total weight view as soon as we have the first _forceplate_ buffer
                _livePersonWeightView = new LiveAnalysisPersonWeightFromForceDataBuffer(
                    [.. sourcesFP.Select(v => v.Buffer)]
                );

                // Also sync force plates into total view if this version is multi force
                if (sensorPlateVersion is IMultiForceSensorPlateVersion multiForce && sourcesFP.Count >= multiForce.ForcePlates.Count)
                {
                    // A dual force rig has independent serial clocks, with no receipt time tolerance the merge
                    // keeps one unmatched partner frame per cycle forever and the partners drift off by a
                    // sample or two.
                    int syncTolerance = sensorPlateVersion.HasIndependentDeviceClocks
                        ? _settingsModel.Hardware.SensorPlate.AxioForce.DualPlateSyncToleranceMs
                        : 0;

                    // Replay(1).RefCount() shares one upstream synchronization among all derived
                    // streams, replays the latest batch to late subscribers, and disconnects when
                    // the last subscriber leaves.
                    syncForce = SynchronizedForcePlatesView.SynchronizeForceViewsLive(_filteredForceData, multiForce, activeLayout, syncTolerance)
                        .Replay(1)
                        .RefCount();

                    // Collapses each synchronized group into one total force sample, so consumers
                    // of ForceDataObs see a single plate shaped stream even on a multi plate rig.
                    _forceDataObs = syncForce
                            .Select(data => data.Select(TelnoRen.Model.Analysis.CenterOfPressure.CenterOfPressureAnalysisDualForce.TotalForceSampleFromSynchronizedSamples).ToList())
                            .Replay(1)
                            .RefCount();

                    if (sensorPlateVersion is DualForceSensorPlateVersion dualForceSensorPlateVersion)
                    {
                        // The mapping goes through MapForceSamplesGuarded, so a layout mismatch
                        // found while mapping becomes drift instead of an error on this stream.
                        _dualForceDataObs = syncForce
                            .Select(sample => MapForceSamplesGuarded(generation, sample, s =>
                                SynchronizedDualForceSample.FromSynchronizedSamples(s, dualForceSensorPlateVersion)))
                            .Replay(1)
                            .RefCount();

                        // Stance is driven by the last synchronized group of each batch. Empty
                        // batches produce a default value that WhereNotDefault drops.
                        CurrentStanceForceAnalysisLive dualStance = new(
                                                            dualForceSensorPlateVersion,
                                                            activeLayout,
                                                            syncForce
                              .Select(v => v.LastOrDefault())
                              .WhereNotDefault(),
                                                            leftHanded);
                        _stanceAnalyserObs.OnNext(new StanceAnalyzerLive(dualStance));
                    }
                    else
                    {
                        // Any multi force version that is not the dual version uses the N plate
                        // sample shape.
                        _nForceDataObs = syncForce
                            .Select(sample => MapForceSamplesGuarded(generation, sample, s =>
                                SynchronizedNForceSample.FromSynchronizedSamples(s, multiForce)))
                            .Replay(1)
                            .RefCount();

                        CurrentStanceForceAnalysisLive nForceStance = new(
                                                            multiForce,
                                                            activeLayout,
                                                            syncForce
                              .Select(v => v.LastOrDefault())
                              .WhereNotDefault(),
                                                            leftHanded);
                        _stanceAnalyserObs.OnNext(new StanceAnalyzerLive(nForceStance));
                    }
                }
                else
                {
                    if (sensorPlateVersion is IMultiForceSensorPlateVersion incompleteRig)
                    {
                        // Wireless discovery resolves devices one by one. A two plate rig can therefore arrive as one
                        // source until the second plate connects, which rebuilds this pipeline. Running over the
                        // partial set would wire stance analysis to a single plate while the active layout still
                        // expects more, so live analysis waits for the full set.
                        Log.Model.Debug($"Incomplete multi-force rig: {sourcesFP.Count} of {incompleteRig.ForcePlates.Count} plates connected; live analysis not started");
                        // Writes 0 to the run flag and publishes false. The filtered force views
                        // and the weight view built above remain in place until the next rebuild
                        // or Stop.
                        Volatile.Write(ref _isRunning, 0);
                        _isRunningObs.OnNext(false);
                        return;
                    }

                    // First() cannot fail here, because at least one force plate source exists and
                    // each one was added to the list above.
                    IForcePlateDataBuffer ffb = _filteredForceData.First().Source.Buffer;
                    
                    // A lone plate streams its raw buffer events, with no synchronization or total
                    // force mapping.
                    _forceDataObs = Observable.FromEvent<IReadOnlyList<ForceSample>>(x => ffb.DataReceived += x,
                                    x => ffb.DataReceived -= x)
                                    .Replay(1)
                                    .RefCount();
                }
            }

            // The pressure stance analyzer runs for a pressure pad alone, and with at most one force plate.
            // Multi force rigs got their stance analyzer above.
            if (pressurePad != null && sourcesFP.Count <= 1)
            {
                // This repeats the version and layout check made when the pad view was built, here
                // without the pad count condition.
                if (sensorPlateVersion.PressurePad is null || activeLayout.PressurePadLayout is null)
                {
                    throw new ArgumentException("Cannot create pressure data view without a version and a layout")
                        .AddData(sensorPlateVersion.PressurePad, "sensorPlateVersion.PressurePad")
                        .AddData(activeLayout.PressurePadLayout, "activeLayout.PressurePadLayout");
                }

                // CurrentStancePressureLiveAnalysis watches the filtered pressure view.
                CurrentStancePressureLiveAnalysis curStance = new(
                                       sensorPlateVersion.PressurePad,
                                       activeLayout.PressurePadLayout,
                                       _filteredPressureData ?? throw new InvalidOperationException(),
                                       leftHanded);

                // Pressure wins when both are present, so a pad with one force plate uses pressure
                // stance and the force plate branch below is skipped.
                _stanceAnalyserObs.OnNext(new StanceAnalyzerLive(curStance.CurrentStance));
            }
            else if (sourcesFP.Count == 1) // Just a lone force plate
            {
                // The lone force plate stance is built from the version, sport activity, student
                // and layout rather than from a force stream.
                CurrentStanceForceAnalysisLive curStanceFP = new(sensorPlateVersion, _sportActivityModel,
                    _activeStudentService, activeLayout);
                
                _stanceAnalyserObs.OnNext(new StanceAnalyzerLive(curStanceFP));
            }

            if (StanceAnalyser is not null)
            {
                // Center of pressure runs for a force only sensor plate too.

                // Pressure pad views used by the pressure pad path.
                List<(AnalysisLiveSourcePressurePad, PressureDataViewLive)> pressureData = [];

                // Both values are non-null together whenever a pad source passed the checks above.
                if (pressurePad != null && _filteredPressureData != null)
                    pressureData.Add((pressurePad, _filteredPressureData));

                // A center of pressure analysis is only built when at least one pressure or force
                // view exists.
                if (pressureData.Count != 0 || _filteredForceData.Count != 0)
                {
                    // Reads the stance analyser published earlier in this rebuild; syncForce is
                    // null unless the multi force branch ran.
                    CenterOfPressureAnalysisLive centerOfPressureAnalysis = new(_activeStudentService,
                        _stanceAnalyserObs.Value!,
                        pressureData,
                        _filteredForceData,
                        syncForce,
                        activeLayout,
                        sensorPlateVersion,
                        new CenterOfPressureViewFactory());

                    _centerOfPressureAnalysis.OnNext(centerOfPressureAnalysis);
                }
            }
            
            // Reached only after every view is built, so IsRunning turns true only once the force
            // streams are assigned.
            _isRunningObs.OnNext(true);
        }
        catch (DeviceLayoutMissingDeviceException e)
        {
            // Layout entries with empty serials plus a detected plate throws here synchronously, same drift, not a crash.
            Log.Model.Warn(e, "A streaming device is missing from the active layout, signalling drift");
            // Handled like a drift precheck failure, with no device list; the run flag stays 1.
            _forceDataObs = null;
            _dualForceDataObs = null;
            _nForceDataObs = null;
            SignalDrift(BuildDriftFailure([]));
        }
        catch (ObjectDisposedException e) when (_isDisposed)
        {
            // Teardown raced this rebuild, the disposed subject is the signal, drop it here, _isDisposed guards every other touch.
            Log.Model.Debug(e, "Live analysis rebuild ran against a disposed model, ignoring");
            // Only the flag is reset, because publishing on a disposed subject would throw again.
            Volatile.Write(ref _isRunning, 0);
        }
        catch (Exception e)
        {
            // Do not dispose of sources, the caller is the one responsible for this object.
            // If we throw out of a subscribe delegate the stream unsubscribes on its own, so clear the flag directly.
            Log.Model.Error(e, "Error synchronizing analysis entries, stopping...");
            // The flag goes back to 0, so a later Start can begin a new run.
            Volatile.Write(ref _isRunning, 0);
            if (!_isDisposed)
            {
                _isRunningObs.OnNext(false);
            }
        }
    }

    // Drift check: positional sources (RoutedByPlan) must still have their slot, logical only sources keep the old name mapping. 

    internal static bool TryFindLayoutDrift(DeviceLayoutSetting activeLayout,
        IReadOnlyList<AnalysisLiveSourceForcePlate> sourcesFP,
        AnalysisLiveSourcePressurePad? pressurePad,
        [NotNullWhen(true)] out LiveAnalysisDriftFailure? failure)
    {
        // Collects the identifier of every source that no longer fits the layout; an empty list
        // means no drift.
        List<string> affected = [];

        foreach (AnalysisLiveSourceForcePlate fp in sourcesFP)
        {
            // A planned source with a slot is matched only by slot id; its identifier is ignored.
            if (fp.RoutedByPlan && fp.RouteLayoutPositionId.HasValue)
            {
                // Positional source, it still exists on the layout when its slot still does.
                if (activeLayout.ForcePlates.Any(v => v.LayoutDeviceId == fp.RouteLayoutPositionId.Value))
                    continue;

                affected.Add(fp.Identifier.Identifier);
                continue;
            }

            // Counts layout entries whose identifier equals the source's. Entries with a null
            // identifier never match.
            int identifierMatches = activeLayout.ForcePlates
                .Count(v => v.Identifier?.Equals(fp.Identifier) ?? false);
            // Accepts a placeholder entry of the same type when nothing matched by identifier. For
            // example, zero matches plus one same type entry named ForcePlateIdentifier-NotSet
            // gives no drift.
            bool onlyTypeMatch = identifierMatches == 0
                                 && activeLayout.ForcePlates.Any(v => v.Identifier is not null
                                                                      && v.Identifier.Identifier == "ForcePlateIdentifier-NotSet"
                                                                      && v.Identifier.Type.Equals(fp.Identifier.Type));

            // Exactly one match is required. Two layout entries with the same identifier give a
            // count of 2, and since onlyTypeMatch needs zero matches, the source is reported.
            if (identifierMatches == 1)
                continue;

            if (!onlyTypeMatch)
            {
                affected.Add(fp.Identifier.Identifier);
            }
        }

        if (pressurePad != null)
        {
            // The pressure pad follows the same slot or identifier rules as force plates, using
            // its own placeholder name.
            if (pressurePad.RoutedByPlan && pressurePad.RouteLayoutPositionId.HasValue)
            {
                if (!activeLayout.PressurePads.Any(v => v.LayoutDeviceId == pressurePad.RouteLayoutPositionId.Value))
                    affected.Add(pressurePad.Identifier.Identifier);
            }
            else
            {
                int identifierMatches = activeLayout.PressurePads
                    .Count(v => v.Identifier?.Equals(pressurePad.Identifier) ?? false);
                bool onlyTypeMatch = identifierMatches == 0
                                     && activeLayout.PressurePads.Any(v => v.Identifier is not null
                                                                           && v.Identifier.Identifier == "PressurePadIdentifier-NotSet"
                                                                           && v.Identifier.Type.Equals(pressurePad.Identifier.Type));

                if (identifierMatches != 1 && !onlyTypeMatch)
                {
                    affected.Add(pressurePad.Identifier.Identifier);
                }
            }
        }

        // Returns false with a null failure, which matches the NotNullWhen(true) contract on the
        // out parameter.
        if (affected.Count == 0)
        {
            failure = null;
            return false;
        }

        failure = BuildDriftFailure(affected);
        return true;
    }

    /// <summary>
    /// Title and message come from localization with English fallbacks, and the affected list is
    /// carried into the failure unchanged.
    /// </summary>
    private static LiveAnalysisDriftFailure BuildDriftFailure(IReadOnlyList<string> affected)
    {
        string title = Loc.Service.GetString("Capture.Blocked.DeviceLayoutDrift.Title", "Device configuration changed");
        string message = Loc.Service.GetString("Capture.Blocked.DeviceLayoutDrift.Message",
            "A connected sensor plate is no longer part of the active device layout, so its live data could not be shown. " +
            "Capture has been stopped so incomplete data is not recorded. Open Settings, then Hardware, to review your " +
            "sensor plate configuration, then start capture again.");

        // With no affected devices the message has no device line; the null layout, missing device
        // and mapping paths take this route.
        if (affected.Count > 0)
        {
            string template = Loc.Service.GetString("Capture.Blocked.DeviceLayoutDrift.AffectedDevices", "Affected sensor plate: {0}");
            string devices = string.Join(", ", affected);
            string formatted;
            try
            {
                // Devices are joined with a comma, so ["A", "B"] gives "Affected sensor plate: A,
                // B" with the fallback template.
                formatted = string.Format(template, devices);
            }
            catch (FormatException)
            {
                // A localized template with a malformed placeholder would throw on Format, so the
                // devices are appended after a space instead.
                formatted = template + " " + devices;
            }
            // A blank line separates the device line from the main message.
            message = message + Environment.NewLine + Environment.NewLine + formatted;
        }

        return new LiveAnalysisDriftFailure(title, message, affected);
    }

    /// <summary>
    /// Runs a force sample mapping that indexes the active layout, so its
    /// <see cref="InvalidOperationException"/> or
    /// <see cref="System.Collections.Generic.KeyNotFoundException"/> means the layout and these sources
    /// disagree. That is signalled as drift instead of bubbling out of the force subscribe.
    /// </summary>
    private List<TResult> MapForceSamplesGuarded<TResult>(int generation, IReadOnlyList<SynchronizedForceSamples> sample, Func<IReadOnlyList<SynchronizedForceSamples>, IEnumerable<TResult>> project)
    {
        try
        {
            // The spread forces the projection to enumerate here, so exceptions from lazy
            // enumeration are raised inside this try block.
            return [.. project(sample)];
        }
        catch (Exception e) when (e is InvalidOperationException or System.Collections.Generic.KeyNotFoundException)
        {
            // Teardown logging noise, a disposing chain still emits into a signalled pipeline.
            if (_isDisposed || Volatile.Read(ref _pipelineGeneration) != generation) return [];

            // Skips the warning and signal once drift has already fired this run; repeated
            // mismatching batches only return empty lists.
            if (Volatile.Read(ref _driftSignaled) == 0)
            {
                Log.Model.Warn(e, "Force sample no longer matches the active layout, signalling drift");
                SignalDrift(BuildDriftFailure([]));
            }

            // An empty batch is returned instead of rethrowing, so the Rx chain keeps running.
            return [];
        }
    }

    // One drift notification per analysis run.
    private void SignalDrift(LiveAnalysisDriftFailure failure)
    {
        // After Dispose the subjects may already be disposed, so nothing is published.
        if (_isDisposed) return;

        // Stored before the latch check, so CurrentDriftFailure holds the latest failure even when
        // no new event is raised.
        _currentDriftFailure = failure;
        if (Interlocked.CompareExchange(ref _driftSignaled, 1, 0) == 0)
        {
            _driftDetectedObs.OnNext(failure);
        }
        // Published on every call, even when the drift event was suppressed by the latch.
        _isRunningObs.OnNext(false);
        // _isRunning stays 1 on purpose, Stop is what clears it.
    }

    /// <summary>
    /// Called only after a rebuild passes its drift check, or from Stop, so a later drift emits
    /// again.
    /// </summary>
    private void ClearDrift()
    {
        _currentDriftFailure = null;
        Interlocked.Exchange(ref _driftSignaled, 0);
    }


    /// <summary>
    /// Unlike Dispose, Stop leaves the subjects usable, so Start can build a new run afterwards.
    /// </summary>
    public void Stop()
    {
        if (_isDisposed) return;

        // Invalidate the rebuild token so late emissions of the torn down pipeline are dropped.
        Interlocked.Increment(ref _pipelineGeneration);

        // A disposed subject can be hit here when Stop races Dispose; the catch logs it, and the
        // finally block still clears state.
        try
        {
            _layoutObs?.Dispose();

            _centerOfPressureAnalysis.NullAndDisposeValue();
            _pressurePadView.NullAndDisposeValue();
            _stanceAnalyserObs.NullAndDisposeValue();
            _filteredPressureData?.Dispose();

            foreach ((_, ForcePlateDataViewLive? v) in _filteredForceData)
            {
                v?.Dispose();
            }
        }
        catch (ObjectDisposedException e)
        {
            LogSubjectLostDuringStop(e);
        }
        finally
        {
            // Runs even if teardown threw, so the streams are always nulled and the run flag
            // released.
            _forceDataObs = null;
            _dualForceDataObs = null;
            _nForceDataObs = null;
            Interlocked.Exchange(ref _isRunning, 0);
        }

        try
        {
            // Runs after the flag is cleared, so a subscriber reacting to false can call Start
            // right away.
            _isRunningObs.OnNext(false);
            ClearDrift();
        }
        catch (ObjectDisposedException e)
        {
            LogSubjectLostDuringStop(e);
        }
    }

    /// <summary>
    /// Dispose racing Stop is expected and logged at debug level; a disposed subject on a live
    /// model is logged as a warning.
    /// </summary>
    private void LogSubjectLostDuringStop(ObjectDisposedException e)
    {
        if (_isDisposed)
        {
            Log.Model.Debug(e,
                "Stop raced with Dispose; the model is already torn down.");
            return;
        }

        Log.Model.Warn(e,
            "Stop hit a disposed subject while the model is still alive.");
    }
}
