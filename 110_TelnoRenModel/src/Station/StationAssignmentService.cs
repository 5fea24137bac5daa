#nullable enable

using System;
using System.Collections.Generic;
using System.Linq;
using System.Reactive.Concurrency;
using System.Reactive.Disposables;
using System.Reactive.Linq;
using System.Reactive.Subjects;
using System.Reactive.Threading.Tasks;
using System.Threading;
using System.Threading.Tasks;
using MelraLin.Collect.Core;
using MelraLin.Collect.Core.Calibration;
using MelraLin.Collect.Core.ForcePlate;
using MelraLin.Collect.Core.ForcePlate.Versions;
using MelraLin.Collect.Core.PressurePad;
using MelraLin.Collect.Core.PressurePad.Versions;
using MelraLin.Collect.Core.SensorPlate.Versions;
using MelraLin.Utils.Extensions;
using MelraLin.Utils.Rx;
using MotionCatalyst.Logging;
using TelnoRen.Model.Capture.BusinessLogic;
using TelnoRen.Model.Hardware;
using TelnoRen.Model.Interfaces;
using TelnoRen.Model.Interfaces.Analysis.SensorPlate;
using TelnoRen.Model.Interfaces.Station;
using UnitsNet.NumberExtensions.NumberToMass;

namespace TelnoRen.Model.Station;

/// <summary>
/// Coordinates station assignment workflows — the single authority for claiming a
/// station plate slot.
/// <para>
/// Holds the one-active-workflow-at-a-time gate, enforced here rather than in the UI.
/// </para>
/// <para>
/// AssignByStepOnAsync runs the "Step On to Assign" detection workflow: declare
/// DetectingDevices, discover connected devices and claim each into a station slot
/// (via step-on detection), declare CommittingAssignments, persist the full assignment
/// set in one write, then declare Complete.
/// </para>
/// </summary>
public sealed class StationAssignmentService : IStationAssignmentService, IDisposable
{
    /// <summary>
    /// Maximum time to wait for a step-on result per device.
    /// </summary>
    private static readonly TimeSpan DetectionTimeout = TimeSpan.FromSeconds(30);

    /// <summary>
    /// How long a successful ("Complete") workflow state is held visible before the
    /// surface returns to Idle automatically.
    /// </summary>
    private static readonly TimeSpan SuccessDisplayDuration = TimeSpan.FromSeconds(3);

    private readonly IStationCommands _stationCommands;
    private readonly IPlateDistributionCoordinator _plateDistributionCoordinator;
    private readonly IForcePlateDevicesModel _forcePlateDevicesModel;
    private readonly IPressurePadDevicesModel _pressurePadDevicesModel;
    private readonly IActiveSensorPlateLayoutModel _activeSensorPlateLayoutModel;
    private readonly IScheduler _scheduler;
    private bool _isDisposed;

    private readonly BehaviorSubject<StationAssignmentWorkflow?> _activeWorkflowSubject = new(null);
    private readonly SerialDisposable _successClear = new();
    private readonly object _lock = new();
    private Guid _activeStationId = Guid.Empty;

    /// <summary>
    /// Creates the assignment service with its attached detection dependencies.
    /// </summary>
    public StationAssignmentService(
        IStationCommands stationCommands,
        IPlateDistributionCoordinator plateDistributionCoordinator,
        IForcePlateDevicesModel forcePlateDevicesModel,
        IPressurePadDevicesModel pressurePadDevicesModel,
        IActiveSensorPlateLayoutModel activeSensorPlateLayoutModel,
        ISchedulers schedulers)
    {
        _stationCommands = stationCommands;
        _plateDistributionCoordinator = plateDistributionCoordinator;
        _forcePlateDevicesModel = forcePlateDevicesModel;
        _pressurePadDevicesModel = pressurePadDevicesModel;
        _activeSensorPlateLayoutModel = activeSensorPlateLayoutModel;
        _scheduler = schedulers.Default;
    }

    /// <summary>Emits the currently running workflow, or <c>null</c> when idle.</summary>
    public IObservable<StationAssignmentWorkflow?> ActiveWorkflow =>
        _activeWorkflowSubject.AsObservable();

    /// <summary>Workflow emissions for one station only; other stations' workflows map to <c>null</c>.</summary>
    public IObservable<StationAssignmentWorkflow?> WorkflowForStation(Guid stationId)
    {
        // DistinctUntilChanged stops repeated null emissions when other stations' workflows change
        // state.
        return _activeWorkflowSubject
            .Select(w => w is not null && w.StationId == stationId ? w : null)
            .DistinctUntilChanged();
    }

    /// <summary>
    /// Runs the "Step On to Assign" workflow for one station, if the one-workflow
    /// gate permits it.
    /// </summary>
    public async Task<AssignmentWorkflowResult> AssignByStepOnAsync(
        Guid stationId,
        CancellationToken cancellationToken = default)
    {
        // Check-and-claim happen under one lock so two concurrent callers cannot both see an empty
        // gate; the loser gets WorkflowConflict naming the station that holds it. Guid.Empty marks
        // the gate as free.
        lock (_lock)
        {
            if (_activeStationId != Guid.Empty)
            {
                return new AssignmentWorkflowResult.WorkflowConflict(_activeStationId);
            }

            _activeStationId = stationId;
        }

        AssignmentWorkflowResult result;
        try
        {
            result = await RunWorkflowAsync(stationId, cancellationToken).ConfigureAwait(false);
        }
        finally
        {
            // Released in finally so a throwing workflow never leaves the gate claimed; the
            // release happens before the terminal state is published below.
            lock (_lock) { _activeStationId = Guid.Empty; }
        }

        // Terminal states are published here, after the gate is released, so a TimedOut or Failed
        // surface can be retried at once.
        switch (result)
        {
            case AssignmentWorkflowResult.TimedOut:
                Emit(stationId, StationAssignmentWorkflowState.TimedOut);
                break;
            case AssignmentWorkflowResult.Failed:
                Emit(stationId, StationAssignmentWorkflowState.Failed);
                break;
            case AssignmentWorkflowResult.Committed:
                // Hold "Complete" briefly, then return the surface to Idle.
                ScheduleSuccessClear(stationId);
                break;
            default:
                // Any other outcome (e.g. cancellation) returns the surface to Idle.
                _activeWorkflowSubject.OnNext(null);
                break;
        }

        return result;
    }

    /// <summary>
    /// The detection workflow proper: DetectingDevices → (claim each device into a
    /// station slot) → CommittingAssignments → Complete, mapped to an
    /// <see cref="AssignmentWorkflowResult"/>. The caller owns the gate and the
    /// timeout/failure surfacing.
    /// </summary>
    private async Task<AssignmentWorkflowResult> RunWorkflowAsync(
        Guid stationId, CancellationToken cancellationToken)
    {
        // Latest() reads the current snapshot once; later layout changes do not affect a workflow
        // already running.
        var versionWithLayout = _activeSensorPlateLayoutModel.SensorPlateVersionWithLayoutLive.Latest();
        var fpVersion = versionWithLayout?.Version?.ForcePlate;
        if (fpVersion is null)
        {
            Log.Model.Warn($"{nameof(AssignByStepOnAsync)}: no force plate version available");
            return new AssignmentWorkflowResult.Failed(
                new InvalidOperationException("No sensor plate version configured."));
        }

        var connectedFp = _forcePlateDevicesModel.Devices.Items.ToList();
        if (connectedFp.Count == 0)
        {
            Log.Model.Warn($"{nameof(AssignByStepOnAsync)}: no force plate devices connected");
            return new AssignmentWorkflowResult.Failed(
                new InvalidOperationException("No force plate devices connected."));
        }

        // Slot assignments collected from the detection sweep. Persisted together
        // with the pressure-pad set in one ReplaceStationSlots write at commit —
        // nothing persists per detection.
        var pendingFpSlots = new List<PlateSlotAssignment>();
        var pendingPpSlots = new List<PlateSlotAssignment>();

        // Plate distribution is suppressed while detection runs.
        _plateDistributionCoordinator.SuppressDistribution();
        // The finally below resumes distribution on every exit path, including the early return
        // for a probe result.
        try
        {
            Emit(stationId, StationAssignmentWorkflowState.DetectingDevices);

            // A non-null result ends the workflow before any pressure pad is detected or any slot
            // is persisted.
            var fpProbeResult = await DetectForcePlatesAsync(
                stationId, versionWithLayout!, fpVersion, connectedFp, pendingFpSlots,
                cancellationToken).ConfigureAwait(false);
            if (fpProbeResult is not null)
            {
                return fpProbeResult;
            }

            await DetectPressurePadsAsync(
                stationId, versionWithLayout!, pendingPpSlots, cancellationToken).ConfigureAwait(false);
        }
        catch (OperationCanceledException)
        {
            Log.Model.Info($"{nameof(AssignByStepOnAsync)}: detection cancelled");
            return new AssignmentWorkflowResult.Cancelled();
        }
        catch (TimeoutException)
        {
            Log.Model.Warn($"{nameof(AssignByStepOnAsync)}: detection timed out");
            return new AssignmentWorkflowResult.TimedOut();
        }
        catch (Exception ex)
        {
            Log.Model.Error(ex, $"{nameof(AssignByStepOnAsync)}: detection failed");
            return new AssignmentWorkflowResult.Failed(ex);
        }
        finally
        {
            _plateDistributionCoordinator.ResumeDistribution();
        }

        // All detection complete — commit the whole set at once.
        Emit(stationId, StationAssignmentWorkflowState.CommittingAssignments);

        // FP slots and PP slots persist in a single call for the whole station.
        _stationCommands.ReplaceStationSlots(stationId, pendingFpSlots, pendingPpSlots);

        Emit(stationId, StationAssignmentWorkflowState.Complete);

        return new AssignmentWorkflowResult.Committed();
    }

    /// <summary>
    /// First leg of step-on detection: claims each connected force plate into a station
    /// plate slot, one per detection step. Each device's identifier is collected into
    /// <paramref name="pendingFpSlots"/>.
    /// </summary>
    /// <returns>
    /// <c>null</c> on success (caller proceeds to pressure pads); cancellation and
    /// timeout surface as exceptions.
    /// </returns>
    private async Task<AssignmentWorkflowResult?> DetectForcePlatesAsync(
        Guid stationId,
        ISensorPlateVersionWithDeviceLayout versionWithLayout,
        IForcePlateVersion fpVersion,
        List<IForcePlateDevice> connectedFp,
        List<PlateSlotAssignment> pendingFpSlots,
        CancellationToken cancellationToken)
    {
        // Copied so removing detected devices never alters the caller's list.
        var candidates = connectedFp.ToList();

        // How many positions does this sensor plate actually have? Detect only
        // those — a sensor plate can sit on fewer plates than are connected.
        int expectedForcePlates = versionWithLayout.Version?.NumForcePlates ?? 1;
        // Example: 3 connected plates on a 2-plate version detects 2 positions and leaves one
        // plate unassigned; 1 connected plate on a 2-plate version detects 1.
        int totalToDetect = Math.Min(candidates.Count, expectedForcePlates);

        // Which position each detected plate belongs to, in detection order.
        // Null when the version is not a multi-plate version — no position data
        // is then attached to the slots.
        IReadOnlyList<ForcePlateDescriptor>? claimPositions = null;
        if (versionWithLayout.Version is IMultiForceSensorPlateVersion multi)
        {
            claimPositions = GetDetectionPositions(versionWithLayout, multi);
        }

        int positionIndex = 0;
        // The candidate check also ends the loop if the device list runs out before the position
        // count does.
        while (positionIndex < totalToDetect && candidates.Count > 0)
        {
            cancellationToken.ThrowIfCancellationRequested();

            // Signal the surface which position is about to be detected so
            // it can highlight the correct empty slot.
            Emit(stationId, StationAssignmentWorkflowState.DetectingDevices, positionIndex);

            string identifier;
            // Taken only when exactly one candidate remains, so with a single connected plate no
            // step-on is ever required.
            if (candidates.Count == 1)
            {
                // Last remaining device: auto-assign by elimination, no step-on
                // detection needed — it is the only device left to occupy the
                // final position.
                identifier = candidates[0].Identifier.ToStringId();
                Log.Model.Info($"Auto-assigning last FP '{identifier}' by elimination to station {stationId}");
            }
            else
            {
                // The cast throws if a force plate device does not implement
                // IHardwareDeviceCalibrate; that exception surfaces as Failed in RunWorkflowAsync.
                var detection = WhenNotCalibrating(
                        candidates.Select(d => ((IHardwareDeviceCalibrate)d).CalibrationTaskFactory), cancellationToken)
                    .SelectMany(_ => ForcePlateBusinessLogic.DetectMassLoadOnPlates(
                        candidates,
                        fpVersion,
                        20.Kilograms(),
                        TimeSpan.FromMilliseconds(500),
                        _scheduler))
                    .Replay(1);

                using (detection.Connect())
                {
                    // The timeout covers calibration waiting plus detection, 30 seconds per
                    // device; expiry throws TimeoutException, mapped to TimedOut.
                    var detected = await detection
                        .Timeout(DetectionTimeout, _scheduler)
                        .FirstAsync()
                        .ToTask(cancellationToken)
                        .ConfigureAwait(false);

                    identifier = detected.Item1.Identifier.ToStringId();
                    // Removing the detected device means the next step and the elimination rule
                    // only consider unclaimed plates.
                    candidates.Remove(detected.Item1);
                }
            }

            // Positions beyond the descriptor list, or a version without positions, get no layout
            // id and an empty name.
            Guid? deviceLayoutId = claimPositions is not null && positionIndex < claimPositions.Count
                ? claimPositions[positionIndex].LayoutDeviceId
                : null;
            string positionName = claimPositions is not null && positionIndex < claimPositions.Count
                ? claimPositions[positionIndex].Name
                : string.Empty;

            // DateTime default leaves the assignment time unset.
            pendingFpSlots.Add(new PlateSlotAssignment(
                DeviceIdentifier: identifier,
                LayoutPositionId: deviceLayoutId,
                PositionName: positionName,
                Source: PlateSlotSource.Manual,
                default(DateTime),
                Confidence: null,
                IsPressurePad: false));

            positionIndex++;
        }

        return null;
    }

    /// <summary>
    /// Second leg of step-on detection: claims each connected pressure pad into a pad
    /// plate slot (when the version has pads), collecting identifiers into
    /// <paramref name="pendingPpSlots"/>. Pads produce no failure result themselves — a
    /// timeout throws and is surfaced by <see cref="RunWorkflowAsync"/>.
    /// </summary>
    private async Task DetectPressurePadsAsync(
        Guid stationId,
        ISensorPlateVersionWithDeviceLayout versionWithLayout,
        List<PlateSlotAssignment> pendingPpSlots,
        CancellationToken cancellationToken)
    {
        // Versions without pads, or with no pads connected, skip this leg and commit force plates
        // only.
        int expectedPressurePads = versionWithLayout.Version?.NumPressurePads ?? 0;
        if (expectedPressurePads == 0)
        {
            return;
        }

        var connectedPp = _pressurePadDevicesModel.Devices.Items.ToList();
        if (connectedPp.Count == 0)
        {
            return;
        }

        var ppVersion = versionWithLayout.Version?.PressurePad;
        if (ppVersion is null)
        {
            return;
        }

        var candidates = connectedPp.ToList();
        // Example: 2 pads on a version declaring 1 detects 1 pad by step-on, since 2 candidates
        // remain at that step.
        int totalToDetect = Math.Min(candidates.Count, expectedPressurePads);

        for (int positionIndex = 0; positionIndex < totalToDetect && candidates.Count > 0; positionIndex++)
        {
            cancellationToken.ThrowIfCancellationRequested();

            string identifier;
            if (candidates.Count == 1)
            {
                // Last remaining device: auto-assign by elimination, no step-on
                // detection needed — it is the only device left to occupy the
                // final position.
                identifier = candidates[0].Identifier.ToStringId();
            }
            else
            {
                var detection = WhenNotCalibrating(
                        candidates.Select(d => (d as IHardwareDeviceCalibrate)?.CalibrationTaskFactory), cancellationToken)
                    .SelectMany(_ => PressurePadBusinessLogic.DetectMassLoadOnPads(
                        candidates,
                        ppVersion,
                        20.Kilograms(),
                        TimeSpan.FromMilliseconds(500),
                        _scheduler))
                    .Replay(1);

                using (detection.Connect())
                {
                    var detected = await detection
                        .Timeout(DetectionTimeout, _scheduler)
                        .FirstAsync()
                        .ToTask(cancellationToken)
                        .ConfigureAwait(false);

                    identifier = detected.Item1.Identifier.ToStringId();
                    candidates.Remove(detected.Item1);
                }
            }

            // Pad slots carry no layout position; ordering is the detection order.
            pendingPpSlots.Add(new PlateSlotAssignment(
                DeviceIdentifier: identifier,
                LayoutPositionId: null,
                PositionName: string.Empty,
                Source: PlateSlotSource.Manual,
                default(DateTime),
                Confidence: null,
                IsPressurePad: true));
        }
    }

    /// <summary>
    /// Delays a detection emission until no device in the set is calibrating. Devices
    /// with nothing in flight pass straight through on first subscription — no artificial
    /// delay for the common case.
    /// </summary>
    private IObservable<System.Reactive.Unit> WhenNotCalibrating(
        IEnumerable<IDeviceCalibrationTaskFactory?> calibrations, CancellationToken cancellationToken)
    {
        // ToArray starts each wait immediately, so all calibrating devices are awaited in
        // parallel.
        var inFlight = calibrations
            .Where(c => c is not null && c.IsCalibrating)
            .Select(c => c!.WhenNotCalibratingAsync(cancellationToken))
            .ToArray();

        if (inFlight.Length == 0)
        {
            // Emits at once on subscription, so detection starts with no delay when nothing is
            // calibrating.
            return Observable.Return(System.Reactive.Unit.Default);
        }

        Log.Model.Info(
            $"Step-on detection waits for {inFlight.Length} device(s) to finish calibrating");
        // A cancelled token faults the combined wait, which surfaces as cancellation in
        // RunWorkflowAsync.
        return Task.WhenAll(inFlight).ToObservable(_scheduler);
    }

    /// <summary>
    /// Returns the shared workflow subject to idle once a terminal state (success or
    /// reachable-failure) has been on screen. No-op if a newer workflow has started or
    /// the service has been disposed.
    /// </summary>
    public void DismissWorkflow(Guid stationId)
    {
        if (_isDisposed)
        {
            return;
        }

        // Running states are left alone so a dismiss cannot hide a workflow still in progress.
        var current = _activeWorkflowSubject.Value;
        if (current is not null && current.StationId == stationId && !current.State.IsRunning())
        {
            _activeWorkflowSubject.OnNext(null);
        }
    }

    private void ScheduleSuccessClear(Guid stationId)
    {
        // Assigning a new schedule disposes the previous one, so only the latest success timer is
        // pending.
        _successClear.Disposable = _scheduler.Schedule(SuccessDisplayDuration, () =>
        {
            var current = _activeWorkflowSubject.Value;
            // The state check keeps the timer from clearing a newer workflow that started during
            // the 3-second hold.
            if (!_isDisposed && current is not null && current.StationId == stationId &&
                current.State == StationAssignmentWorkflowState.Complete)
            {
                _activeWorkflowSubject.OnNext(null);
            }
        });
    }

    /// <summary>
    /// Positions of a multi-plate version in detection order — the layout device's
    /// force plates in their render order. The version's own ordering when no layout
    /// is bound and no default layout can be created.
    /// </summary>
    internal static IReadOnlyList<ForcePlateDescriptor> GetDetectionPositions(
        ISensorPlateVersionWithDeviceLayout versionWithLayout,
        IMultiForceSensorPlateVersion multi)
    {
        var versionPositions = multi.ForcePlates; // positions as the version declares them

        var layout = versionWithLayout.DeviceLayout;  // positions as the layout renders them
        if (layout is null)
        {
            // No bound layout — fall back to a default layout for the version.
            try
            {
                // A layout failure does not fail detection; it only falls back to version order.
                layout = DeviceLayoutSettingFactory.Create(multi);
            }
            catch (Exception ex)
            {
                Log.Model.Warn(ex, "No default layout available for detection ordering; using version order");

                return versionPositions;
            }
        }

        // Matched positions are removed so duplicate layout ids in the layout do not claim the
        // same position twice.
        var remaining = versionPositions.ToList();
        var ordered = new List<ForcePlateDescriptor>(versionPositions.Count);
        foreach (var slot in layout.ForcePlates)
        {
            // Layout slots whose id matches no version position are skipped.
            int matchIndex = remaining.FindIndex(p => p.LayoutDeviceId == slot.LayoutDeviceId);
            if (matchIndex >= 0)
            {
                ordered.Add(remaining[matchIndex]);
                remaining.RemoveAt(matchIndex);
            }
        }

        // A well-formed layout references every position; if it somehow does not,
        // append the stragglers in version order so detection still covers them.
        if (remaining.Count > 0)
        {
            Log.Model.Warn(
                $"Device layout does not reference {remaining.Count} of {versionPositions.Count} force plate " +
                $"positions; appending them in version order after the layout-ordered positions");
        }

        // Example: version order A,B,C with layout listing C,A gives C,A,B.
        ordered.AddRange(remaining);

        return ordered;
    }

    private void Emit(
        Guid stationId,
        StationAssignmentWorkflowState state,
        int positionIndex = -1)
    {
        // Idle publishes null, matching the surface's idle representation.
        var workflow = state == StationAssignmentWorkflowState.Idle
            ? null
            : new StationAssignmentWorkflow(
                StationId: stationId,
                State: state,
                Error: null,
                CanRetry: CanRetry(state),
                DetectingPositionIndex: positionIndex);

        _activeWorkflowSubject.OnNext(workflow);
    }

    private static bool CanRetry(StationAssignmentWorkflowState state) => state switch
    {
        StationAssignmentWorkflowState.TimedOut => true,
        StationAssignmentWorkflowState.Failed => true,
        _ => false,
    };

    /// <summary>
    /// Releases the success-clear schedule and completes the progress subject.
    /// </summary>
    public void Dispose()
    {
        if (_isDisposed)
        {
            return;
        }

        // Set before teardown so a pending success-clear or a dismiss that runs afterwards becomes
        // a no-op.
        _isDisposed = true;

        _successClear.Dispose();
        _activeWorkflowSubject.OnCompleted();
        _activeWorkflowSubject.Dispose();
    }
}
