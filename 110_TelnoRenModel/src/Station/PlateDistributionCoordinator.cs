using System.Collections.Concurrent;
using System.Collections.Immutable;
using System.Reactive;
using System.Reactive.Concurrency;
using System.Reactive.Linq;
using System.Reactive.Subjects;
using DynamicData;
using MelraLin.Collect.Core;
using MelraLin.Collect.Core.ForcePlate;
using MelraLin.Collect.Core.PressurePad;
using MelraLin.Collect.Core.SensorPlate.Versions;
using MelraLin.MotionCatalyst.DomainModel.Types;
using TelnoRen.Model.Capture;
using TelnoRen.Model.Interfaces;
using TelnoRen.Model.Interfaces.Capture;
using TelnoRen.Model.Interfaces.Collect;
using TelnoRen.Model.Interfaces.Station;
using TelnoRen.Utilities;
using MotionCatalyst.Logging;

using MelraLin.Utils.Extensions;
using MotionCatalyst.Settings.Hardware;
using MotionCatalyst.Settings.Program;
using TelnoRen.Model.Interfaces.Analysis.SensorPlate;

namespace TelnoRen.Model.Station;

/// <summary>
/// Coordinates automatic plate-to-station assignment and publishes the result to
/// <see cref="IStationModel"/> via <see cref="Station"/>.
/// Subscribes to plate devices, sensor plate version, and stations,
/// debounces changes, builds <see cref="StationInput"/>s, runs
/// <see cref="PlateDistributionService"/>, then applies results.
/// </summary>
public sealed class PlateDistributionCoordinator : IPlateDistributionCoordinator, IDisposable
{
    private readonly PlateDistributionService _distributionService;
    private readonly StationAssignmentStateProjector _assignmentProjector;
    private readonly CaptureRoutingPlanProjector _routingProjector;
    private readonly IStationModel _stationModel;
    private readonly IForcePlateDevicesModel _forcePlateDevicesModel;
    private readonly IPressurePadDevicesModel _pressurePadDevicesModel;
    private readonly IActiveSensorPlateLayoutModel _activeSensorPlateLayoutModel;
    private readonly MotionCatalyst.Settings.Hardware.HardwareSettings? _hardwareSettings;

    private readonly DisposableGroup _subscriptions = new();
    private readonly object _distributionLock = new();
    private int _suppressionCount;
    private bool _pendingDistribution;

    /// <summary>
    /// Raw snapshot of the active plate version with layout. Not debounced —
    /// used by ResumeDistribution to flush deferred distributions immediately
    /// without waiting for the debounce window to expire.
    /// </summary>
    private ISensorPlateVersionWithDeviceLayout? _latestVersionWithLayout;

    public PlateDistributionCoordinator(
        PlateDistributionService distributionService,
        StationAssignmentStateProjector assignmentProjector,
        IStationModel stationModel,
        IForcePlateDevicesModel forcePlateDevicesModel,
        IPressurePadDevicesModel pressurePadDevicesModel,
        IActiveSensorPlateLayoutModel activeSensorPlateLayoutModel,
        HardwareSettings? hardwareSettings = null,
        IScheduler? throttleScheduler = null,
        IScheduler? observeOnScheduler = null,
        IObservable<Unit>? captureCompleted = null)
    {
        _distributionService = distributionService;
        _assignmentProjector = assignmentProjector;
        _routingProjector = new CaptureRoutingPlanProjector();
        _stationModel = stationModel;
        _forcePlateDevicesModel = forcePlateDevicesModel;
        _pressurePadDevicesModel = pressurePadDevicesModel;
        _activeSensorPlateLayoutModel = activeSensorPlateLayoutModel;
        _hardwareSettings = hardwareSettings;

        IScheduler throttle = throttleScheduler ?? Scheduler.Default;
        IScheduler observeOn = observeOnScheduler ?? TaskPoolScheduler.Default;

        Log.Model.Debug("PlateDistributionCoordinator created, subscribing to inputs");

        // ── Distribution inputs ──
        //
        // Each source emits plain (immediate) snapshots of the underlying
        // reactive feed. The coordinator composes them under a single
        // `Throttle(300 ms, throttle)` so a burst of changes collapses to one
        // distribution run per debounce window instead of queueing many
        // routing/apply passes.

        IObservable<IReadOnlyCollection<IForcePlateDevice>> distFpDevices = forcePlateDevicesModel
            .Devices.Connect()
            .ToCollection()
            .StartWith([])
            .Do(d => Log.Model.Trace($"Distribution input: {d.Count} FP devices"));

        IObservable<IReadOnlyCollection<IPressurePadDevice>> distPpDevices = pressurePadDevicesModel
            .Devices.Connect()
            .ToCollection()
            .StartWith([])
            .Do(d => Log.Model.Trace($"Distribution input: {d.Count} PP devices"));

        IObservable<ISensorPlateVersionWithDeviceLayout?> distVersion = activeSensorPlateLayoutModel
            .SensorPlateVersionWithLayoutLive
            .Do(v =>
            {
                Volatile.Write(ref _latestVersionWithLayout, v);
                Log.Model.Trace($"Distribution input: version={v?.Version?.GetType().Name ?? "null"}");
            });

        IObservable<IReadOnlyCollection<IStation>> distStations = stationModel
            .Stations.Connect()
            .ToCollection()
            .Do(s => Log.Model.Trace($"Distribution input: {s.Count} stations"));

        // Config source: a config-source change re-runs the throttled
        // distribution alongside device/version/station shifts.
        IObservable<ConfigurationSource> distConfigSource = stationModel.PlateConfigurationSource
            .Do(s => Log.Model.Trace($"Distribution input: configSource={s}"));

        // Manual assignments: a change re-runs the distribution; StartWith
        // covers the at-subscribe case so the combined stream never waits on it.
        IObservable<Unit> distManualAssignments = stationModel.ManualAssignmentsChanged
            .StartWith(Unit.Default)
            .Do(_ => Log.Model.Trace("Distribution input: manual assignments changed"));

        // Single-station mode: with more than one station record, the capture
        // surface can only show the active one, so distribution runs over that
        // station alone — the others are left exactly as they are. Multi-station
        // mode distributes plates across every station. `null` means "all stations".
        IObservable<Guid?> distScope = stationModel.IsMultiStationMode
            .CombineLatest(
                stationModel.ActiveStation.Select(s => s?.Id),
                (isMultiStationMode, activeStationId) => isMultiStationMode ? null : activeStationId)
            .DistinctUntilChanged()
            .Do(scope => Log.Model.Trace($"Distribution input: scope={(scope is null ? "all stations" : "active station only")}"));

        // The throttle sits after CombineLatest, so a burst of changes across all seven inputs
        // collapses into one run. CombineLatest emits only after every source has produced a
        // value; the device and manual-assignment inputs start with a default value, but stations,
        // version, config source and scope do not.
        Observable
            .CombineLatest(
                distFpDevices,
                distPpDevices,
                distVersion,
                distStations,
                distConfigSource,
                distManualAssignments,
                distScope,
                (devices, ppDevices, vwl, stations, _, _, _) => (devices, ppDevices, vwl, stations))
            .Throttle(TimeSpan.FromMilliseconds(300), throttle)
            .ObserveOn(observeOn)
            .Subscribe(x => RunDistribution(x.devices, x.ppDevices, x.vwl, x.stations))
            .AddTo(_subscriptions);

        // After a capture completes, promote Solver-produced slots (Source =
        // Solver) back to Recall so they persist across layout shifts — the
        // new position matched a detected plate and the user accepted it by
        // capturing.
        if (captureCompleted is not null)
        {
            // This subscription has no ObserveOn, so the promotion runs on whatever thread the
            // capture-completed signal fires on.
            captureCompleted.Subscribe(_ => PromoteSolverSlotsToRecall())
                .AddTo(_subscriptions);
        }
    }

    public IObservable<PlateDistributionResult> DistributionState => _stationModel.DistributionState;

    /// <inheritdoc />
    public void SuppressDistribution()
    {
        Interlocked.Increment(ref _suppressionCount);
        Log.Model.Trace($"Distribution suppressed (count={_suppressionCount})");
    }

    /// <inheritdoc />
    public void ResumeDistribution()
    {
        int newCount = Interlocked.Decrement(ref _suppressionCount);
        Log.Model.Trace($"Distribution resumed (count={newCount})");

        // Once the count reaches zero, any further ResumeDistribution call drives it negative, so
        // the count is reset to zero. This way one extra Resume can't leave the next Suppress with
        // no effect.
        if (newCount <= 0)
        {
            Interlocked.Exchange(ref _suppressionCount, 0);

            // If a distribution arrived while suppressed, flush it now with
            // fresh snapshots of the latest state. The version may have
            // changed (e.g. Solver accepted a new config), so we read
            // _latestVersionWithLayout which was updated by the raw version
            // subscription — NOT the debounced copy which would be empty.
            bool shouldFlush;
            // The pending flag is read and cleared under the same lock that RunDistribution uses
            // to set it. A deferred run is therefore flushed at most once, even if a throttled
            // tick races with this resume.
            lock (_distributionLock)
            {
                shouldFlush = _pendingDistribution;
                _pendingDistribution = false;
            }

            if (shouldFlush)
            {
                Log.Model.Info("Flushing deferred distribution after suppression lifted");

                // These are direct snapshots of the source caches rather than the combined
                // stream's values. The flush must not depend on the throttle window having closed.
                List<IForcePlateDevice> devices = [.. _forcePlateDevicesModel.Devices.Items];
                List<IPressurePadDevice> ppDevices = [.. _pressurePadDevicesModel.Devices.Items];
                List<IStation> stations = [.. _stationModel.Stations.Items];

                // Use the raw (non-debounced) version observable directly —
                // the debounced copy may have lost the packet if the throttle
                // window is still open.
                ISensorPlateVersionWithDeviceLayout? vwl = Volatile.Read(ref _latestVersionWithLayout);

                // This runs on the thread that called ResumeDistribution, not on the observeOn
                // scheduler. RunDistribution's lock is what keeps it from overlapping a throttled
                // run.
                RunDistribution(devices, ppDevices, vwl, stations);
            }
        }
    }

    /// <summary>
    /// Runs the actual distribution logic. Called from the combined observable
    /// once debounce fires.
    /// </summary>
    private void RunDistribution(
        IReadOnlyCollection<IForcePlateDevice> devices,
        IReadOnlyCollection<IPressurePadDevice> ppDevices,
        ISensorPlateVersionWithDeviceLayout? vwl,
        IReadOnlyCollection<IStation> stations)
    {
        lock (_distributionLock)
        {
            // The suppression check happens under the distribution lock. A run that arrives while
            // suppressed is remembered as pending and not dropped, so ResumeDistribution can
            // replay it later.
            if (_suppressionCount > 0)
            {
                Log.Model.Trace("RunDistribution skipped (distribution suppressed)");
                _pendingDistribution = true;
                return;
            }

            try
            {
                ISensorPlateVersion? version = vwl?.Version;

                // Without a plate version there are no positions to solve against. Stations are
                // cleared by applying the empty result instead of keeping stale assignments.
                if (version is null)
                {
                    Log.Model.Trace("RunDistribution: no version, emitting Empty");
                    _stationModel.ApplyDistribution(PlateDistributionResult.Empty);
                    return;
                }

                if (stations.Count == 0)
                {
                    Log.Model.Trace("RunDistribution: no stations, emitting Empty");
                    _stationModel.ApplyDistribution(PlateDistributionResult.Empty);
                    return;
                }

                // Single-station mode distributes over the active station alone.
                // Any plate a non-active station already holds is excluded from
                // the solve, unless the active station holds it too, so the
                // active station doesn't claim plates pinned to the others.
                var stationsInScope = SelectStationsInScope(stations);
                // This returns an empty set when every station is in scope, so in multi-station
                // mode or with a single station no device is filtered out.
                var heldOutsideScope = CollectIdentifiersHeldOutsideScope(
                    stations, stationsInScope);

                // Identifiers are compared case-insensitively, because the held-outside set uses
                // OrdinalIgnoreCase.
                var forcePlates = devices
                    .Where(d => !heldOutsideScope.Contains(d.Identifier.ToStringId()))
                    .Select(d => new SensorPlateDeviceForcePlate(d.Identifier))
                    .ToList();
                var pressurePads = ppDevices
                    .Where(d => !heldOutsideScope.Contains(d.Identifier.ToStringId()))
                    .Select(d => new SensorPlateDevicePressurePad(d.Identifier))
                    .ToList();

                // ── Get plate positions from the version ──
                IReadOnlyList<ForcePlateDescriptor> positions;
                // Multi-plate versions carry their own plate positions. Single-plate versions
                // derive one position per force plate in the device layout, and get none if the
                // layout or plate is missing.
                if (version is IMultiForceSensorPlateVersion multi)
                    positions = multi.ForcePlates;
                else
                    positions = GetSinglePlatePositions(version, vwl);

                // ── Build station inputs ──
                var stationInputs = stationsInScope
                    .Select(s => new StationInput(
                        s.Id,
                        s.Name,
                        positions,
                        [.. s.ForcePlateSlots
                            .Where(slot => slot.Source != PlateSlotSource.Solver)],
                        [.. s.PressurePadSlots
                            .Where(slot => slot.Source != PlateSlotSource.Solver)]))
                    .ToList();

                // ── Distribute ──
                var result = _distributionService.Distribute(stationInputs, forcePlates, pressurePads, version);

                // ── Normalize station confidence ──
                // Station confidence becomes the max of the slots' non-null
                // confidences.
                result = NormalizeStationConfidence(result);

                // ── Apply amplifier+chassis conflict rule ──
                PlateDistributionResult correctedResult = ApplyAmplifierConflictRule(result, devices, stations);

                // ── Apply results ──
                Log.Model.Info($"RunDistribution: {devices.Count} FP, {ppDevices.Count} PP, " +
                    $"version={vwl?.Version?.GetType().Name ?? "null"}, " +
                    $"{stationsInScope.Count} of {stations.Count} stations in scope, " +
                    $"assignments={correctedResult.StationAssignments.Count}, " +
                    $"serviceUnassigned={result.UnassignedDeviceIds.Length}");

                // Only the corrected result is published. The later shadow diff is logging-only
                // and catches its own exceptions, so it cannot change what gets applied.
                _stationModel.ApplyDistribution(correctedResult);

                // ── Parallel-path shadow diff (no behavior change) ──
                LogShadowDiff(correctedResult, stations, devices, ppDevices, vwl);
            }
            catch (Exception ex)
            {
                // All exceptions are swallowed here so that one failed run doesn't end the Rx
                // subscription. Stations keep whatever was last applied.
                Log.Model.Error(ex, "Plate distribution failed");
            }
        }
    }

    /// <summary>
    /// Picks the stations a distribution run covers. Multi-station mode — and a
    /// single stored station — always cover every station. Single-station mode
    /// covers the active station alone, which stops the unshown stations'
    /// temporarily-unplugged slots from holding plates hostage. A no-op when the
    /// active station can't be resolved (e.g. mid-switch), so the run degrades
    /// to the previous all-stations behavior rather than dropping it.
    /// </summary>
    private IReadOnlyCollection<IStation> SelectStationsInScope(
        IReadOnlyCollection<IStation> stations)
    {
        // With zero or one station there is nothing to narrow, so the scope is always the full
        // list.
        if (stations.Count <= 1)
        {
            return stations;
        }

        if (_stationModel.IsMultiStationMode.Latest())
        {
            return stations;
        }

        IStation? activeStation = _stationModel.ActiveStation.Latest();
        if (activeStation is null)
        {
            return stations;
        }

        // If the active station's id is not in this snapshot, for example right after it was
        // removed, the run falls back to all stations.
        var scoped = stations.Where(s => s.Id == activeStation.Id).ToList();
        if (scoped.Count == 0)
        {
            return stations;
        }

        Log.Model.Debug(
            $"Single-station mode: distributing over active station '{activeStation.Name}' alone, " +
            $"leaving {stations.Count - scoped.Count} dormant station record(s) as they are");
        return scoped;
    }

    /// <summary>
    /// The identifiers held in slots of stations <i>outside</i> the scope — the
    /// dormant stations a single-station distribution run leaves untouched.
    /// Their plates are pinned to those stations, so the scoped station's
    /// distribution must not claim them. An identifier that also sits in a
    /// scoped station's slot config stays available: the scoped station owns
    /// its copy. A no-op when every station is in scope.
    /// </summary>
    private static HashSet<string> CollectIdentifiersHeldOutsideScope(
        IReadOnlyCollection<IStation> allStations,
        IReadOnlyCollection<IStation> stationsInScope)
    {
        // The set is case-insensitive so it matches the OrdinalIgnoreCase lookups made against
        // device identifiers.
        var heldOutside = new HashSet<string>(StringComparer.OrdinalIgnoreCase);
        if (allStations.Count == stationsInScope.Count)
        {
            return heldOutside;
        }

        HashSet<Guid> inScopeIds = [.. stationsInScope.Select(s => s.Id)];
        foreach (IStation station in allStations.Where(s => !inScopeIds.Contains(s.Id)))
        {
            foreach (string id in station.ForcePlateIdentifiers)
            {
                heldOutside.Add(id);
            }

            foreach (string id in station.PressurePadIdentifiers)
            {
                heldOutside.Add(id);
            }
        }

        // Removal happens after every outside station has been added. An identifier held by both
        // an outside station and a scoped station therefore stays available to the scoped station,
        // whatever order the stations come in.
        foreach (IStation station in stationsInScope)
        {
            foreach (string id in station.ForcePlateIdentifiers)
            {
                heldOutside.Remove(id);
            }

            foreach (string id in station.PressurePadIdentifiers)
            {
                heldOutside.Remove(id);
            }
        }

        return heldOutside;
    }

    // ════════════════════════════════════════════════════════════════════
    // Parallel-path shadow diff — old coordinator vs. new projector
    //
    // Compares the effective capture enablement computed the old way (from
    // PlateDistributionResult) with the one computed from the
    // StationAssignmentStateProjector snapshots. Logs one trace line per
    // divergence.
    //
    // Same for the capture-routing plan: compares the outcome derived from
    // the PlateDistributionResult against CaptureRoutingPlanProjector.Project(...),
    // both mapped to a common status string.
    // ════════════════════════════════════════════════════════════════════

    /// <summary>
    /// Bucketed effective-capture-enablement values used by the shadow diff so
    /// the old and new paths can be compared on coarse behavior.
    /// </summary>
    internal enum ShadowCaptureCategory
    {
        CaptureReady,
        RequiresIdentification,
        Unassigned,
        NoDevices
    }

    /// <summary>Logs a per-tick shadow-diff sample of the parallel paths.</summary>
    private void LogShadowDiff(
        PlateDistributionResult correctedResult,
        IReadOnlyCollection<IStation> stations,
        IReadOnlyCollection<IForcePlateDevice> devices,
        IReadOnlyCollection<IPressurePadDevice> ppDevices,
        ISensorPlateVersionWithDeviceLayout? vwl)
    {
        // This is diagnostics only. Any exception is reduced to a trace line so the distribution
        // that was already applied is never affected.
        try
        {
            // The shadow computations must never affect distribution, so any
            // failure is caught and logged below.

            var activeStation = _stationModel.ActiveStation.Latest();
            bool isMultiStationMode = _stationModel.IsMultiStationMode.Latest();
            SensorPlateParticipation sensorPlateParticipation =
                _stationModel.SensorPlateParticipation.Latest();

            var assignmentStates = _assignmentProjector.Project(
                stations,
                devices,
                ppDevices,
                vwl);

            var legacyEffectiveCapture =
                ComputeLegacyEffectiveCapture(correctedResult, stations);
            var newEffectiveCapture =
                ComputeNewEffectiveCapture(assignmentStates);

            if (legacyEffectiveCapture != newEffectiveCapture)
            {
                Log.Model.Trace(
                    $"shadow-diff capture: legacy={legacyEffectiveCapture}, new={newEffectiveCapture}, " +
                    $"stations={stations.Count}");
            }

            // ── Capture-routing plan shadow diff ──

            LogShadowRoutingDiff(
                assignmentStates,
                correctedResult,
                devices,
                ppDevices,
                activeStation,
                isMultiStationMode,
                sensorPlateParticipation);
        }
        catch (Exception ex)
        {
            Log.Model.Trace($"shadow-diff skipped: {ex.GetType().Name}");
        }
    }

    /// <summary>
    /// Runs the legacy + new capture-routing derivations back to back for the
    /// same inputs and logs the diff. The legacy outcome comes from the
    /// already-populated <see cref="PlateDistributionResult"/> and the device
    /// counts; the new outcome comes from <see cref="CaptureRoutingPlanProjector"/>
    /// (<see cref="StationAssignmentState"/> snapshots + the device lists).
    /// </summary>
    private void LogShadowRoutingDiff(
        ImmutableArray<StationAssignmentState> assignmentStates,
        PlateDistributionResult correctedResult,
        IReadOnlyCollection<IForcePlateDevice> devices,
        IReadOnlyCollection<IPressurePadDevice> ppDevices,
        IStation? activeStation,
        bool isMultiStationMode,
        SensorPlateParticipation sensorPlateParticipation)
    {
        Guid? activeStationId = activeStation?.Id;
        // This flag is set purely as the inverse of multi-station mode, so single-station mode is
        // passed through as single-plate mode.
        bool singlePlateModeActive = !isMultiStationMode;
        bool includeSensorPlate =
            sensorPlateParticipation == SensorPlateParticipation.IncludedInCaptures;

        var plan = _routingProjector.Project(
            assignmentStates,
            activeStationId,
            singlePlateModeActive,
            includeSensorPlate,
            devices,
            ppDevices,
            _ => null);

        int legacyDeviceCount = devices.Count + ppDevices.Count;
        int newDeviceCount = plan.Routes.Length;
        string legacyOutcome = ComputeLegacyRoutingOutcome(
            correctedResult,
            devices,
            ppDevices);
        string newOutcome = ComputeNewRoutingOutcome(plan);

        var diff = new CaptureRoutingDiff(
            LegacyDeviceCount: legacyDeviceCount,
            NewDeviceCount: newDeviceCount,
            DeviceSetMatches: legacyDeviceCount == newDeviceCount,
            LegacyOutcome: legacyOutcome,
            NewOutcome: newOutcome);

        if (!diff.DeviceSetMatches || legacyOutcome != newOutcome)
        {
            Log.Model.Trace(
                $"shadow capture-routing diff: legacy={diff.LegacyOutcome} ({diff.LegacyDeviceCount} devices), " +
                $"new={diff.NewOutcome} ({diff.NewDeviceCount}); deviceSet match={diff.DeviceSetMatches}");
        }
    }

    /// <summary>
    /// Maps the legacy <see cref="PlateDistributionResult"/> to a stable
    /// status string the shadow diff can compare to the new plan's
    /// <see cref="CaptureBlockingReason"/> via <see cref="ComputeNewRoutingOutcome"/>.
    /// No-devices wins first (legacy path treats both FP+PP empty as idle);
    /// otherwise unassigned → needs user input → station only → routed.
    /// </summary>
    internal static string ComputeLegacyRoutingOutcome(
        PlateDistributionResult correctedResult,
        IReadOnlyCollection<IForcePlateDevice> devices,
        IReadOnlyCollection<IPressurePadDevice> ppDevices)
    {
        // The no-devices check comes first. With zero force plates and zero pressure pads, the
        // result is "NoDevices" whatever the assignments say.
        if (devices.Count == 0 && ppDevices.Count == 0)
        {
            return "NoDevices";
        }

        if (correctedResult is null)
        {
            return "Routed";
        }

        // "Unassigned" is returned only when nothing at all was assigned. Some unassigned devices
        // alongside at least one assignment fall through to the checks below.
        if (correctedResult.UnassignedDeviceIds.Length > 0
            && correctedResult.StationAssignments.Count == 0)
        {
            return "Unassigned";
        }

        var assignments = correctedResult.StationAssignments.Values;
        bool needsUserInput = assignments.Any(
            a => a.Confidence == AutoAssignConfidence.Partial
                 && a.Slots.IsEmpty);
        if (needsUserInput)
        {
            return "NeedsUserInput";
        }

        // All() is true for an empty assignment set, so no assignments with unassigned ids left
        // empty yields "StationOnly" rather than "Unassigned".
        bool stationOnly = assignments.All(a => a.Confidence == AutoAssignConfidence.StationOnly);
        if (stationOnly)
        {
            return "StationOnly";
        }

        bool anyExact = assignments.Any(a => a.Confidence == AutoAssignConfidence.Exact);
        if (anyExact)
        {
            return "Routed";
        }

        return "Unassigned";
    }

    /// <summary>
    /// Maps the new <see cref="CaptureRoutingPlan"/> to the same status
    /// vocabulary as <see cref="ComputeLegacyRoutingOutcome"/> so the shadow
    /// diff can compare the two outcomes 1-to-1.
    /// </summary>
    internal static string ComputeNewRoutingOutcome(CaptureRoutingPlan plan) => plan.BlockingReason switch
    {
        CaptureBlockingReason.EmptyDeviceList => "NoDevices",
        CaptureBlockingReason.Unassigned => "Unassigned",
        CaptureBlockingReason.NeedsUserInput => "NeedsUserInput",
        CaptureBlockingReason.NoActiveStation => "NoActiveStation",
        CaptureBlockingReason.InternalError => "InternalError",
        CaptureBlockingReason.None => plan.Routes.IsEmpty ? "NoDevices" : "Routed",
        _ => "Unassigned"
    };

    /// <summary>
    /// Maps the old coordinator-derived effective capture flag to a
    /// category.  The comparison is limited to the
    /// presence/absence of assignments and empty-device states; detailed
    /// latch semantics live in the new projector and shadow diff only
    /// records whether the two paths agree on the coarse behavior.
    /// </summary>
    internal static ShadowCaptureCategory ComputeLegacyEffectiveCapture(
        PlateDistributionResult result,
        IReadOnlyCollection<IStation> stations)
    {
        var assignments = result.StationAssignments.Values;

        // An assignment with neither force-plate nor pressure-pad slots counts as having no
        // devices. This check runs before the unassigned check, so that check can only fire after
        // this one passes.
        if (!assignments.Any()
            || assignments.All(a => a.Slots.IsEmpty && a.PressurePadSlots.IsEmpty))
        {
            return ShadowCaptureCategory.NoDevices;
        }

        if (result.UnassignedDeviceIds.Length > 0 && result.StationAssignments.Count == 0)
        {
            return ShadowCaptureCategory.Unassigned;
        }

        bool needsUserInput = assignments.Any(
            a => a.Confidence == AutoAssignConfidence.Partial && a.Slots.IsEmpty);

        if (needsUserInput)
        {
            return ShadowCaptureCategory.RequiresIdentification;
        }

        // This is true for any assignment that isn't a slotless Partial one. Since the check above
        // already ruled out slotless Partial assignments, it is true whenever any assignment
        // remains.
        bool anyPartial = assignments.Any(
            a => a.Confidence != AutoAssignConfidence.Partial || !a.Slots.IsEmpty);

        return anyPartial ? ShadowCaptureCategory.CaptureReady : ShadowCaptureCategory.Unassigned;
    }

    /// <summary>
    /// New path: derive the same category from the projector's per-station
    /// <see cref="StationAssignmentState"/> snapshots plus the cross-station
    /// HasAnyDevices aggregate.
    /// </summary>
    internal static ShadowCaptureCategory ComputeNewEffectiveCapture(
        ImmutableArray<StationAssignmentState> assignmentStates)
    {
        if (assignmentStates.IsEmpty ||
            !assignmentStates.Any(s => s.HasAnyDevices))
        {
            return ShadowCaptureCategory.NoDevices;
        }

        if (assignmentStates.Any(
            s => s.FpResolution is SlotPositionResolution.Partial or SlotPositionResolution.RequiresIdentification))
        {
            return ShadowCaptureCategory.RequiresIdentification;
        }

        bool anyReady = assignmentStates.Any(s =>
            s.HasAnyDevices && s.IsCaptureReady);

        return anyReady ? ShadowCaptureCategory.CaptureReady : ShadowCaptureCategory.Unassigned;
    }

    /// <summary>
    /// Builds the position list for a single-plate version from the device
    /// layout's force plates, each sized by the version's force plate area and
    /// named after the layout entry or, failing that, the version.
    /// </summary>
    private static ForcePlateDescriptor[] GetSinglePlatePositions(
        ISensorPlateVersion version,
        ISensorPlateVersionWithDeviceLayout? vwl)
    {
        // A missing force plate spec or device layout yields no positions. Distribution then
        // proceeds with only the stations' existing slots.
        if (version.ForcePlate is null || vwl?.DeviceLayout is null)
            return [];

        return [.. vwl.DeviceLayout.ForcePlates
            .Select(fp => new ForcePlateDescriptor(
                fp.LayoutDeviceId,
                fp.Name ?? version.Name,
                new OrientedSize(version.ForcePlate.TotalArea)))];
    }

    // ════════════════════════════════════════════════════════════════════
    // Amplifier+chassis conflict rule
    //
    // When two FP device serials on the same station resolve to the same
    // plate version via the captured-amplifier path and the configured-chassis
    // path, prefer the configured-chassis device, mark the captured-amplifier
    // device Excess, and record an AmplifierConflict so the ViewModel can
    // raise a user prompt.
    // ════════════════════════════════════════════════════════════════════

    private PlateDistributionResult ApplyAmplifierConflictRule(
        PlateDistributionResult result,
        IReadOnlyCollection<IForcePlateDevice> devices,
        IReadOnlyCollection<IStation> stations)
    {
        // With no hardware settings there are no persisted serial-to-version picks, so no device
        // can resolve through the amplifier path and the rule is skipped.
        if (_hardwareSettings is null)
        {
            return result;
        }

        // Build lookup: device ID string → ForcePlateIdentifier.
        var deviceById = devices.ToDictionary(
            d => d.Identifier.ToStringId(),
            d => d.Identifier,
            StringComparer.OrdinalIgnoreCase);

        // Per-station: which devices resolve to which version via amplifier vs chassis.
        var amplifierConflicts = ImmutableDictionary.CreateBuilder<string, AmplifierConflict>();
        // Builders start from the existing outcomes and unassigned list, so only conflicting
        // amplifiers are overwritten or added.
        var deviceOutcomes = result.DeviceOutcomes.ToBuilder();
        var unassigned = result.UnassignedDeviceIds.ToBuilder();

        foreach ((Guid stationId, var assignment) in result.StationAssignments)
        {
            if (assignment.Slots.IsEmpty)
            {
                continue;
            }

            var station = stations.FirstOrDefault(s => s.Id == stationId);
            if (station is null)
            {
                continue;
            }

            // Classify each FP device on this station as amplifier-resolved or chassis-resolved.
            var ampResolved = new List<(string deviceId, string serial, int pickedVersion)>();
            var chassisResolved = new List<(string deviceId, int? chassisVersion)>();

            foreach (var slot in assignment.Slots)
            {
                string devId = slot.DeviceIdentifier;
                // Slots whose identifier is not a currently connected force plate are skipped, as
                // are pressure pads and disconnected devices.
                if (!deviceById.TryGetValue(devId, out var fpId))
                {
                    continue;
                }

                if (!ForcePlateIdentifierTorbetro.TryParseFromIdentifier(
                    fpId, out var serial, out var model, out var sizeMm))
                {
                    continue; // not a TORBETRO plate
                }

                // An amplifier model reporting a 0×0 mm size has no chassis of its own, so its
                // version comes only from the persisted per-serial pick. A pick of 0 means none is
                // stored, and the device is ignored.
                if (IsAmplifierModel(model) && sizeMm.Equals(Length2d.FromMillimeters(0, 0)))
                {
                    int pickedVersion = ResolveAmplifierPickedVersion(serial);
                    if (pickedVersion > 0)
                    {
                        ampResolved.Add((devId, serial, pickedVersion));
                    }
                }
                else
                {
                    // Physical chassis — the station's configured version.
                    chassisResolved.Add((devId, station.SensorPlateVersion > 0 ? station.SensorPlateVersion : null));
                }
            }

            // A conflict needs at least one device on each path for the same station.
            if (ampResolved.Count == 0 || chassisResolved.Count == 0)
            {
                // No conflict possible — one resolution path only.
                continue;
            }

            // Conflict: for each amplifier-resolved device, check if any chassis-resolved
            // device matches its version. If so, conflict.
            foreach (var (ampId, ampSerial, pickedVersion) in ampResolved)
            {
                var matchingChassis = chassisResolved.FirstOrDefault(c =>
                    c.chassisVersion == pickedVersion);

                // Only the first chassis with a matching version is named in the conflict. Several
                // amplifiers matching one chassis each get their own conflict entry, keyed by
                // amplifier id.
                if (matchingChassis is { chassisVersion: not null })
                {
                    string resolvedName = SensorPlateVersions.TryGetFromVersionNumber(pickedVersion)?.Name
                        ?? $"version {pickedVersion}";

                    Log.Model.Warn(
                        $"Amplifier+chassis conflict on station '{station.Name}': " +
                        $"amplifier {ampId} (serial={ampSerial}) and chassis {matchingChassis.deviceId} " +
                        $"both resolve to {resolvedName} — marking amplifier as Excess");

                    // Mark amplifier as Excess.
                    deviceOutcomes[ampId] = new DeviceOutcome
                    {
                        DeviceId = ampId,
                        Reason = DeviceOutcomeReason.Excess,
                        AssignedStationId = stationId,
                    };

                    // The check is case-insensitive so the same amplifier isn't listed twice when
                    // its id appears with different casing.
                    if (!unassigned.Any(id => string.Equals(id, ampId, StringComparison.OrdinalIgnoreCase)))
                    {
                        unassigned.Add(ampId);
                    }

                    amplifierConflicts[ampId] = new AmplifierConflict(
                        StationId: stationId,
                        AmplifierDeviceId: ampId,
                        ChassisDeviceId: matchingChassis.deviceId,
                        VersionNumber: pickedVersion,
                        VersionName: resolvedName,
                        StationName: station.Name);
                }
            }
        }

        // The original result instance is returned when nothing conflicted.
        if (amplifierConflicts.Count == 0)
        {
            return result;
        }

        return result with
        {
            DeviceOutcomes = deviceOutcomes.ToImmutable(),
            UnassignedDeviceIds = unassigned.ToImmutable(),
            AmplifierConflicts = amplifierConflicts.ToImmutable(),
        };
    }

    /// <summary>Reads the persisted plate version for a device serial from hardware settings.</summary>
    private int ResolveAmplifierPickedVersion(string serial)
    {
        if (_hardwareSettings is null)
        {
            return 0;
        }

        // The first entry matching the serial case-insensitively wins. With no entry, 0 is
        // returned, which callers treat as "no pick".
        var entry = _hardwareSettings.PlateVersionByDeviceSerial
            .FirstOrDefault(e => string.Equals(e.Serial, serial, StringComparison.OrdinalIgnoreCase));

        return entry?.Version ?? 0;
    }

    /// <summary>Returns <see langword="true"/> if the plate model is a TORBETRO amplifier family.</summary>
    private static bool IsAmplifierModel(string model)
        => TorbetroAmplifierIdentification.IsAmplifierModelNumber(model);

    // ════════════════════════════════════════════════════════════════════
    // Station confidence normalization
    //
    // Sets each station's confidence to the max of its force plate and
    // pressure pad slots' non-null confidences. Stations without any slot
    // confidence keep their existing value.
    // ════════════════════════════════════════════════════════════════════

    /// <summary>
    /// Sets station confidence to the max non-null slot confidence. Stations
    /// whose slot confidences are all null keep their existing value; the
    /// result is returned unchanged when no station changed.
    /// </summary>
    internal static PlateDistributionResult NormalizeStationConfidence(PlateDistributionResult result)
    {
        var normalized = ImmutableDictionary.CreateBuilder<Guid, StationAssignment>();
        bool mutated = false;

        foreach ((Guid stationId, var assignment) in result.StationAssignments)
        {
            // Pressure pad slots are included too. For example, force plate slots of Partial and a
            // pad slot of Exact give a station confidence equal to whichever value sorts higher in
            // the enum.
            var forcePlateConfidences = assignment.Slots
                .AddRange(assignment.PressurePadSlots)
                .Where(s => s.Confidence is not null)
                .Select(s => s.Confidence!.Value)
                .ToList();

            // A station whose slots all have null confidence keeps its service-assigned confidence
            // unchanged.
            if (forcePlateConfidences.Count == 0)
            {
                normalized[stationId] = assignment;
                continue;
            }

            AutoAssignConfidence maxConfidence = forcePlateConfidences
                .Max();

            if (maxConfidence != assignment.Confidence)
            {
                normalized[stationId] = assignment with { Confidence = maxConfidence };
                mutated = true;
            }
            else
            {
                normalized[stationId] = assignment;
            }
        }

        // The original result is returned when no station changed, so reference equality is
        // preserved for callers.
        return mutated
            ? result with { StationAssignments = normalized.ToImmutable() }
            : result;
    }

    // ════════════════════════════════════════════════════════════════════
    // Promote Solver slots to Recall
    // ════════════════════════════════════════════════════════════════════

    /// <summary>
    /// After a capture succeeds, walks every station and promotes Solver-produced
    /// slots (Source = Solver) to Recall so the auto-detected configuration
    /// persists across layout shifts. The new position matched a detected plate
    /// and the user accepted it by capturing.
    /// </summary>
    private void PromoteSolverSlotsToRecall()
    {
        foreach (var station in _stationModel.Stations.Items)
        {
            // Stations with nothing to promote are skipped, so ReplaceStationSlots is only called
            // where something actually changes.
            bool hasSolverSlots =
                station.ForcePlateSlots.Any(s => s.Source == PlateSlotSource.Solver) ||
                station.PressurePadSlots.Any(s => s.Source == PlateSlotSource.Solver);

            if (!hasSolverSlots)
            {
                continue;
            }

            // Slot order is kept and only the Source changes. The next distribution run then
            // treats these slots as fixed input instead of filtering them out as Solver output.
            var promotedFp = station.ForcePlateSlots
                .Select(s => s.Source == PlateSlotSource.Solver
                    ? s with { Source = PlateSlotSource.Recall }
                    : s)
                .ToList();

            var promotedPp = station.PressurePadSlots
                .Select(s => s.Source == PlateSlotSource.Solver
                    ? s with { Source = PlateSlotSource.Recall }
                    : s)
                .ToList();

            _stationModel.ReplaceStationSlots(station.Id, promotedFp, promotedPp);

            Log.Model.Debug($"Promoted Solver slots to recall on station '{station.Name}'");
        }
    }

    public void Dispose()
    {
        _subscriptions.Dispose();
    }
}
