using System.Reactive;
using System.Reactive.Linq;
using System.Reactive.Subjects;
using DynamicData;
using MelraLin.Collect.Core.ForcePlate;
using MelraLin.Collect.Core.PressurePad;
using MelraLin.Collect.EventLog;
using MotionCatalyst.Settings.Program;
using System.Collections.Immutable;
using TelnoRen.Model.Interfaces;
using TelnoRen.Model.Interfaces.Analysis.SensorPlate;
using TelnoRen.Model.Interfaces.Station;

namespace TelnoRen.Model.Station;

/// <summary>
/// Singleton container plus hardware store. Owns the station list and per-station
/// hardware bindings.
/// </summary>
public sealed partial class StationModel : IStationModel, IStationDirectory, IStationCommands, IStationHardwareStore, IDisposable
{
    private readonly SourceList<IStation> _stations = new();
    private readonly ReplaySubject<Unit> _plateAssignmentsChanged = new(1);

    private IStation _active;

    private readonly BehaviorSubject<bool> _isMultiStationMode = new(false);

    public IObservable<bool> IsMultiStationMode => _isMultiStationMode;

    public StationModel()
    {
        _active = new Station("station1", id: new Guid("8357eeb4-88c0-4fd9-8f72-8ac870ddaca1"));

        _stations.Add(_active);

        // BehaviorSubject replays its current value on subscribe, so this handler runs once during
        // construction; with the initial false it trims the list to the active station and signals
        // a change.
        _isMultiStationMode.Subscribe(_ =>
        {
            // Reads Value rather than the emitted argument; inside OnNext both match, so turning
            // multi-station mode off keeps only the active station.
            if (!_isMultiStationMode.Value)
            {
                // switching back to single mode - maintain only active station
                _stations.Edit(e =>
                {
                    e.Clear();
                    e.Add(_active);
                });
            }

            _plateAssignmentsChanged.OnNext(Unit.Default);
        });
    }

    public void Dispose()
    {
        _stations.Dispose();
        _plateAssignmentsChanged.Dispose();
    }

    /// <summary>
    /// Loads station plate slot assignments from a saved program's settings.
    /// </summary>
    public void LoadPlateAssignments(IReadOnlyList<MotionCatalyst.Settings.Program.PlateSlotAssignmentSetting> forcePlateAssignments, IReadOnlyList<MotionCatalyst.Settings.Program.PlateSlotAssignmentSetting> pressurePadAssignments)
    {
        // A missing PositionName becomes an empty string; the slot-position resolution is always
        // left null here.
        var fp = forcePlateAssignments
            .Select(s => new PlateSlotAssignment(
                s.DeviceIdentifier,
                s.LayoutPositionId,
                s.PositionName ?? "",
                s.Source,
                s.AssignedAtUtc,
                s.Confidence is { } c ? (AutoAssignConfidence?)c : null,
                SlotPositionResolution: null))
            .ToList();

        var pp = pressurePadAssignments
            .Select(s => new PlateSlotAssignment(
                s.DeviceIdentifier,
                s.LayoutPositionId,
                s.PositionName ?? "",
                s.Source,
                s.AssignedAtUtc,
                s.Confidence is { } c ? (AutoAssignConfidence?)c : null,
                SlotPositionResolution: null))
            .ToList();

        // Assignments only go to the active station; other stations keep whatever they had.
        _active.FpPlateAssignments.Items = fp;
        _active.PpPlateAssignments.Items = pp;

        // Signalled after both lists are replaced, so listeners see the force plates and pressure
        // pads together.
        _plateAssignmentsChanged.OnNext(Unit.Default);
    }

    /// <summary>
    /// Loads stations from a saved program's settings. Clears existing stations
    /// and creates new ones with their persisted IDs.
    /// </summary>
    public void LoadStations(IReadOnlyList<MotionCatalyst.Settings.Program.StationSetting> stationSettings)
    {
        // One Edit call, so subscribers get a single change set for the whole clear-and-reload.
        _stations.Edit(e =>
        {
            e.Clear();

            foreach (var setting in stationSettings)
            {
                // The stations created here are new objects, so _active is moved to the first
                // loaded station.
                var station = new Station(setting.Label, id: setting.Id);
                if (e.Count == 0) _active = station;
                e.Add(station);
            }

            // Safety: ensure at least one station exists.
            if (e.Count == 0)
            {
                // Same label and fixed id as the constructor's default, so an empty program falls
                // back to that default station.
                _active = new Station("station1", id: new Guid("8357eeb4-88c0-4fd9-8f72-8ac870ddaca1"));
                e.Add(_active);
            }
        });

        _plateAssignmentsChanged.OnNext(Unit.Default);
    }

    /// <summary>
    /// Sets the active station by ID.
    /// </summary>
    public void SetActiveStation(Guid stationId)
    {
        // Re-selecting the current station does nothing and emits no change.
        if (_active?.Id == stationId) return;

        var hadAssignments = (_active?.FpPlateAssignments.Items.Any() ?? false) || (_active?.PpPlateAssignments.Items.Any() ?? false);

        // An id not in the list leaves _active null; the null-conditional checks below and a later
        // selection must allow for that.
        _active = _stations.Items.FirstOrDefault(s => s.Id == stationId);

        // Signals when the previous or the new station has at least one force-plate or
        // pressure-pad assignment; switching between stations with none emits nothing.
        if (hadAssignments || (_active?.FpPlateAssignments.Items.Any() ?? false) || (_active?.PpPlateAssignments.Items.Any() ?? false))
        {
            _plateAssignmentsChanged.OnNext(Unit.Default);
        }
    }
}
