using System.Collections.Immutable;
using System.Reactive;
using System.Reactive.Linq;
using System.Reactive.Subjects;
using DynamicData;
using DynamicData.Binding;
using MelraLin.Collect.Core.ForcePlate;
using MelraLin.Collect.Core.PressurePad;
using MelraLin.MotionCatalyst.DomainModel.Entities;
using MotionCatalyst.Settings.Program;
using TelnoRen.Model.Interfaces;
using TelnoRen.Model.Interfaces.Analysis.SensorPlate;
using TelnoRen.Model.Interfaces.Station;

namespace TelnoRen.Model.Station;

/// <summary>
/// Read-side facade over <see cref="StationModel"/>. Aggregates station state
/// with the indirect <see cref="IActiveSensorPlateLayoutModel"/> and the live
/// device collections, projects them through <see cref="StationAssignmentStateProjector"/>,
/// and exposes the per-station setup statuses and the unassigned warning.
/// </summary>
public sealed class StationSelectors : IStationSelectors
{
    public StationSelectors(
        IStationModel stationModel,
        IForcePlateDevicesModel forcePlateDevicesModel,
        IPressurePadDevicesModel pressurePadDevicesModel,
        IActiveSensorPlateLayoutModel activeSensorPlateLayoutModel,
        StationAssignmentStateProjector projector
    )
    {
        // Re-emit whenever station-level assignments change in a way that stations$,
        // FP, and PP collection observables don't surface: a layout-position swap
        // replaces the whole PlateSlotAssignment record (new device id + still the
        // same list size), so the FP device collection emits nothing — but the
        // projected assignment state must update. The handlers now fire this for
        // layout traffic too (single- and multi-station).
        var plateAssignmentsChangedObs = stationModel.PlateAssignmentsChanged
            .StartWith(Unit.Default);

        // StartWith on both inputs lets CombineLatest emit at once instead of waiting for the
        // first list change and the first assignment signal.
        var stationsObs = Observable.CombineLatest(
            stationModel.Stations.Connect()
                .ToCollection()
                .StartWith(Array.Empty<IStation>()),
            plateAssignmentsChangedObs,
            (stations, _) => stations);

        // Starts empty so the projection can run before any force plate is found.
        var fpDevicesObs = forcePlateDevicesModel.Devices.Connect()
            .ToCollection()
            .StartWith(Array.Empty<IForcePlateDevice>());

        var ppDevicesObs = pressurePadDevicesModel.Devices.Connect()
            .ToCollection()
            .StartWith(Array.Empty<IPressurePadDevice>());

        var versionWithLayoutObs = activeSensorPlateLayoutModel.SensorPlateVersionWithLayoutLive
            .Select(x => x);

        // No value is produced until the layout observable has emitted at least once, because it
        // has no StartWith.
        var stationAssignmentStatesObs = Observable.CombineLatest(
            stationsObs, fpDevicesObs, ppDevicesObs, versionWithLayoutObs,
            (stations, fp, pp, vwl) =>
                projector.Project(stations, fp, pp, vwl)
        );

        var isMultiModeObs = stationModel.IsMultiStationMode.Select(x => x);

        UnassignedWarning = Observable.CombineLatest(
            stationAssignmentStatesObs,
            versionWithLayoutObs,
            isMultiModeObs,
            (states, vwl, isMulti) =>
            {
                var version = vwl?.Version;
                // With no version, one force plate and no pressure pads are expected.
                int fpExpected = version?.NumForcePlates ?? 1;
                int ppExpected = version?.NumPressurePads ?? 0;

                // Shortfalls are clamped at zero per station and per device type, so surplus
                // devices never offset a gap. Example: 2 plates expected and 1 assigned, 1 pad
                // expected and 3 assigned, gives 1.
                int unassignedCount = states.Sum(state =>
                    Math.Max(0, fpExpected - state.AssignedFpDeviceIds.Length) +
                    Math.Max(0, ppExpected - state.AssignedPpDeviceIds.Length));

                // Gaps block only in multi-station mode; in single mode the count is still
                // reported but does not block.
                bool hasBlockingGap = isMulti && unassignedCount > 0;
                return new UnassignedWarning(unassignedCount, hasBlockingGap);
            }
        );

        StationSetupStatuses = Observable.CombineLatest(
            stationAssignmentStatesObs,
            versionWithLayoutObs,
            (states, vwl) => BuildSetupStatuses(states, vwl)
        );

        // Reports whether the **active station** is capture-ready once
        // Cluster W has finished sorting. Drives the outer Play button
        // enabled-state transition; the per-station External Play button
        // reads the equivalent value for the station its handler carries instead.
        var activeStationObs = stationModel.ActiveStation.Select(s => s);
        ActiveStationCaptureReady = Observable.CombineLatest(
            stationAssignmentStatesObs, activeStationObs,
            static (states, activeStation) =>
            {
                // A null active station, for example after an unknown id was selected, means not
                // ready.
                if (activeStation == null) return false;
                // A station with no projected state counts as not ready.
                return states.FirstOrDefault(s => s.StationId == activeStation.Id)?.IsCaptureReady == true;
            });
    }

    private static ImmutableArray<StationSetupStatus> BuildSetupStatuses(
        ImmutableArray<StationAssignmentState> states,
        ISensorPlateVersionWithDeviceLayout? vwl)
    {
        var version = vwl?.Version;

        var builder = ImmutableArray.CreateBuilder<StationSetupStatus>(states.Length);
        foreach (var state in states)
        {
            // Same defaults as the unassigned warning, so the count and completeness agree.
            int fpExpected = version?.NumForcePlates ?? 1;
            int ppExpected = version?.NumPressurePads ?? 0;
            int fpActual = state.AssignedFpDeviceIds.Length;
            int ppActual = state.AssignedPpDeviceIds.Length;

            bool fpCountComplete = fpActual >= fpExpected;
            // With no pressure pads expected, the pad side is always complete, whatever is
            // assigned.
            bool ppCountComplete = ppExpected == 0 || ppActual >= ppExpected;
            // Both the force-plate and the pressure-pad resolutions gate completeness.
            bool resolutionsHealthy =
                state.FpResolution is SlotPositionResolution.Resolved or SlotPositionResolution.NotApplicable &&
                state.PpResolution is SlotPositionResolution.Resolved or SlotPositionResolution.NotApplicable;

            // NOTE: sensor-plate routing presence is intentionally NOT part
            // of this composite — it's surfaced via the separate
            // InactiveReason + capture ignition rule. Including routing
            // here would lock the warning banner before the routing
            // purchase / Test Hardware gate completes.
            bool isComplete = fpCountComplete && ppCountComplete && resolutionsHealthy;

            builder.Add(new StationSetupStatus(
                StationId: state.StationId,
                FpAssigned: fpActual,
                FpExpected: fpExpected,
                PpAssigned: ppActual,
                PpExpected: ppExpected,
                FpResolution: state.FpResolution,
                PpResolution: state.PpResolution,
                IsFullyAssigned: isComplete,
                IsCaptureReady: state.IsCaptureReady));
        }
        return builder.ToImmutable();
    }

    public IObservable<UnassignedWarning> UnassignedWarning { get; }

    /// <summary>
    /// Per-station setup completeness — counts, gaps, and overall
    /// <see cref="StationSetupStatus.IsFullyAssigned"/>. Drives the warning banner and
    /// the capture-ignition block.
    /// </summary>
    public IObservable<ImmutableArray<StationSetupStatus>> StationSetupStatuses { get; }

    /// <summary>
    /// Reports whether the active station is <see cref="StationAssignmentState.IsCaptureReady"/>
    /// once Cluster W has sorted. Drives the outer Play button's enabled-state — the
    /// command's async flow no-ops when the station isn't ready, but a dim Play with
    /// no tooltip left students guessing about what was blocking. The per-station
    /// External station presenter holds a separate per-station variant for the
    /// External Play button.
    /// </summary>
    public IObservable<bool> ActiveStationCaptureReady { get; }
}
