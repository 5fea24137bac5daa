/*
 * Builds a live capture routing plan by combining the station list, the connected force-plate and
 * pressure-pad devices, the active sensor-plate layout, the active station, multi-station mode and
 * sensor-plate participation into one Rx stream. Whenever any input changes, Project passes the
 * inputs through StationAssignmentStateProjector and then CaptureRoutingPlanProjector. It then
 * stamps the result with whether station-scoped routing is required. A plan whose content key
 * matches the previous plan's is suppressed, and the latest plan is shared with subscribers and
 * replayed to new ones.
 */
using System;
using System.Collections.Generic;
using System.Collections.Immutable;
using System.Linq;
using System.Reactive;
using System.Reactive.Concurrency;
using System.Reactive.Linq;
using DynamicData;
using DynamicData.Kernel;
using MelraLin.Collect.Core.ForcePlate;
using MelraLin.Collect.Core.PressurePad;
using MelraLin.Utils.Extensions;
using MelraLin.Utils.Rx;
using MotionCatalyst.Logging;
using MotionCatalyst.Settings;
using MotionCatalyst.Settings.Capture;
using TelnoRen.Model.Interfaces;
using TelnoRen.Model.Interfaces.Analysis;
using TelnoRen.Model.Interfaces.Analysis.SensorPlate;
using TelnoRen.Model.Interfaces.Capture;
using TelnoRen.Model.Interfaces.Station;
using TelnoRen.Model.Station;

namespace TelnoRen.Model.Capture;

public sealed class CaptureRoutingPlanModel : ICaptureRoutingPlanModel, IDisposable
{
    private readonly StationAssignmentStateProjector _assignmentStateProjector;
    private readonly CaptureRoutingPlanProjector _captureRoutingPlanProjector;
    /// <summary>
    /// Null when no settings model is supplied; Project then falls back to the Automatic routing
    /// mode.
    /// </summary>
    private readonly CaptureSettings? _captureSettings;

    public CaptureRoutingPlanModel(
        IStationDirectory stationDirectory,
        IStationHardwareStore stationHardwareStore,
        IForcePlateDevicesModel forcePlateDevicesModel,
        IPressurePadDevicesModel pressurePadDevicesModel,
        IActiveSensorPlateLayoutModel activeSensorPlateLayoutModel,
        StationAssignmentStateProjector assignmentStateProjector,
        CaptureRoutingPlanProjector captureRoutingPlanProjector,
        ISettingsModel? settingsModel = null)
    {
        ArgumentNullException.ThrowIfNull(stationDirectory);
        ArgumentNullException.ThrowIfNull(stationHardwareStore);
        ArgumentNullException.ThrowIfNull(forcePlateDevicesModel);
        ArgumentNullException.ThrowIfNull(pressurePadDevicesModel);
        ArgumentNullException.ThrowIfNull(activeSensorPlateLayoutModel);
        ArgumentNullException.ThrowIfNull(assignmentStateProjector);
        ArgumentNullException.ThrowIfNull(captureRoutingPlanProjector);

        _assignmentStateProjector = assignmentStateProjector;
        _captureRoutingPlanProjector = captureRoutingPlanProjector;
        _captureSettings = settingsModel?.Capture;

        // Plate-assignment changes don't alter the station collection itself, so each tick
        // re-emits the current stations to force a fresh projection. StartWith lets CombineLatest
        // proceed before any assignment change has occurred.
        var stationTicks = stationHardwareStore.PlateAssignmentsChanged.StartWith(Unit.Default);
        var stationSource = stationDirectory.Stations
            .Connect()
            .ToCollection()
            .Select(c => (IReadOnlyCollection<IStation>)c)
            .StartWith(Array.Empty<IStation>())
            .CombineLatest(stationTicks, (stations, _) => stations);

        // As with stations, the empty seed keeps CombineLatest from waiting on a device list. The
        // four sources below have no seed, so no plan is emitted until each of them has produced a
        // value.
        var fpSource = forcePlateDevicesModel.Devices.Connect()
            .ToCollection()
            .StartWith(Array.Empty<IForcePlateDevice>());

        var ppSource = pressurePadDevicesModel.Devices.Connect()
            .ToCollection()
            .StartWith(Array.Empty<IPressurePadDevice>());

        var versionSource = activeSensorPlateLayoutModel.SensorPlateVersionWithLayoutLive;
        var activeStation = stationDirectory.ActiveStation;
        var isMultiStation = stationDirectory.IsMultiStationMode;
        var participation = stationHardwareStore.SensorPlateParticipation;

        // Replay(1).RefCount() shares one upstream subscription among all subscribers and hands
        // late subscribers the latest plan. It disposes the upstream subscription when the last
        // subscriber leaves.
        Plan = Observable.CombineLatest(
                stationSource,
                fpSource,
                ppSource,
                versionSource,
                activeStation,
                isMultiStation,
                participation,
                Project)
            .DistinctUntilChanged(PlanContentKey)
            .Replay(1)
            .RefCount()
            .CastToNonBlocking();
    }

    public INonBlockingObservable<CaptureRoutingPlan> Plan { get; }

    /// <summary>
    /// Equality key for DistinctUntilChanged. Route and warning strings are sorted ordinally, so a
    /// plan listing routes B then A gets the same key as one listing A then B and is not
    /// re-emitted.
    /// </summary>
    private static string PlanContentKey(CaptureRoutingPlan plan) =>
        string.Join(
            '|',
            plan.BlockingReason,
            plan.RequiresStationScopedRouting,
            string.Join(";", plan.Routes
                .Select(r => $"{r.Kind}:{r.DeviceId}:{r.StationId}:{r.CaptureChannel}:{r.LayoutPositionId}")
                .OrderBy(s => s, StringComparer.Ordinal)),
            string.Join(";", plan.Warnings
                .Select(w => $"{w.Category}:{w.Count}")
                .OrderBy(s => s, StringComparer.Ordinal)));

    private CaptureRoutingPlan Project(
        IReadOnlyCollection<IStation> stations,
        IReadOnlyCollection<IForcePlateDevice> connectedFp,
        IReadOnlyCollection<IPressurePadDevice> connectedPp,
        ISensorPlateVersionWithDeviceLayout versionWithLayout,
        IStation? activeStation,
        bool isMultiStation,
        SensorPlateParticipation participation)
    {
        // Computed outside the try so both the projected plan and the failure plan carry the same
        // flag.
        var requiresStationScopedRouting = CaptureRoutingDecision.RequiresStationScopedRouting(
            isMultiStation,
            _captureSettings?.CaptureRoutingMode ?? CaptureRoutingModeSetting.Automatic);

        try
        {
            var sensorPlateParticipationEnabled = participation != SensorPlateParticipation.Excluded;
            var isSingleStationModeOverride = !isMultiStation;
            var activeStationId = activeStation?.Id;
            var assignmentStates = _assignmentStateProjector.Project(stations, connectedFp, connectedPp, versionWithLayout);

            // In single-station mode the active station id is dropped and the projector uses the
            // sole assignment state instead. The channel map always returns null, so every route
            // gets a null channel.
            var projected = _captureRoutingPlanProjector.Project(
                assignmentStates,
                isSingleStationModeOverride ? null : activeStationId,
                isSingleStationModeOverride,
                sensorPlateParticipationEnabled,
                connectedFp,
                connectedPp,
                _ => null);

            return projected with { RequiresStationScopedRouting = requiresStationScopedRouting };
        }
        catch (Exception ex)
        {
            // Catching here keeps an exception from erroring the combined stream, which would end
            // Plan for every subscriber. Subscribers instead receive an empty plan blocked with
            // ProjectionFailed.
            Log.Model.Error(ex, "Capture routing plan projection failed");

            return new CaptureRoutingPlan(
                ImmutableArray<DeviceRoute>.Empty,
                CaptureBlockingReason.ProjectionFailed,
                ImmutableArray<CaptureWarning>.Empty)
            {
                RequiresStationScopedRouting = requiresStationScopedRouting,
            };
        }
    }

    public void Dispose()
    {
        // No-op — Plan is an RX pipeline; consumers unsubscribe themselves.
    }
}
