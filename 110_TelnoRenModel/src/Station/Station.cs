/*
 * Keeps a station's force plates and pressure pads in one list of slot assignments, each flagged
 * by IsPressurePad, with every read and write of that list under a private lock. The constructor
 * rebuilds the list from a StationSetting. Stored slot records are merged with V2 records through
 * SensorPlatePersistenceAdapter, and bare identifiers become position-less Fixed slots. Each
 * assign, unassign and clear method touches only one device kind, matched by identifier or by
 * layout position. ToSnapshot and ToSetting copy the filtered lists under the lock and build their
 * output from those copies. The static ComputeReadiness does not read instance state.
 */
using MelraLin.MotionCatalyst.DomainModel.Entities.Students;
using MelraLin.MotionCatalyst.DomainModel.Protocol;
using MotionCatalyst.Settings.Program;
using TelnoRen.Model.Interfaces.Station;
using System.Collections.Immutable;

namespace TelnoRen.Model.Station;

public sealed class Station : IStation
{
    public Station(StationSetting setting)
    {
        // A null setting throws before any property is copied, so no partial station is built.
        ArgumentNullException.ThrowIfNull(setting);

        Id = setting.Id;
        Name = setting.Name;
        SensorPlateVersion = setting.SensorPlateVersion;
        DeviceLayoutId = setting.DeviceLayoutId;

        // Force-plate slots are appended before pressure-pad slots, so after construction the list
        // holds all force plates first, each kind in stored order.
        _deviceSlots = [];

        // Restore slot assignments from stored slots merged with V2 settings if available, else synthesize from identifiers
        var v1FpSlots = setting.ForcePlateSlots?.Count > 0
            ? setting.ForcePlateSlots.Select(s => new PlateSlotAssignment(
                s.DeviceIdentifier,
                s.LayoutPositionId,
                s.PositionName ?? "",
                (PlateSlotSource)s.Source,
                s.AssignedAtUtc,
                s.Confidence.HasValue ? (AutoAssignConfidence?)s.Confidence.Value : null,
                false)).ToList()
            : null;

        // V2 records are read only inside this branch, so a setting with V2 slots but an empty or
        // null V1 slot list falls through to the identifier path below.
        if (v1FpSlots is { Count: > 0 })
        {
            IReadOnlyList<PlateSlotAssignment> v2FpSlots = setting.ForcePlateSlotsV2?.Count > 0
                ? setting.ForcePlateSlotsV2.Select(SensorPlatePersistenceAdapter.ToSlotAssignment).ToList()
                : Array.Empty<PlateSlotAssignment>();
            var merged = SensorPlatePersistenceAdapter.MergeV1V2Slots(v1FpSlots, v2FpSlots);
            _deviceSlots.AddRange(merged);
        }
        else
        {
            // Each identifier becomes a Fixed slot with no layout position, an empty name, a
            // default timestamp and no confidence. A null list adds nothing, and repeated
            // identifiers are not collapsed.
            var fpIds = setting.ForcePlateIdentifiers ?? [];
            _deviceSlots.AddRange(fpIds.Select(id =>
                new PlateSlotAssignment(id, null, "", PlateSlotSource.Fixed, default, null, false)));
        }

        var v1PpSlots = setting.PressurePadSlots?.Count > 0
            ? setting.PressurePadSlots.Select(s => new PlateSlotAssignment(
                s.DeviceIdentifier,
                s.LayoutPositionId,
                s.PositionName ?? "",
                (PlateSlotSource)s.Source,
                s.AssignedAtUtc,
                s.Confidence.HasValue ? (AutoAssignConfidence?)s.Confidence.Value : null,
                true)).ToList()
            : null;

        // Same restore rule as for force plates, with each resulting slot flagged as a pressure
        // pad.
        if (v1PpSlots is { Count: > 0 })
        {
            IReadOnlyList<PlateSlotAssignment> v2PpSlots = setting.PressurePadSlotsV2?.Count > 0
                ? setting.PressurePadSlotsV2.Select(SensorPlatePersistenceAdapter.ToSlotAssignment).ToList()
                : Array.Empty<PlateSlotAssignment>();
            var merged = SensorPlatePersistenceAdapter.MergeV1V2Slots(v1PpSlots, v2PpSlots);
            _deviceSlots.AddRange(merged);
        }
        else
        {
            var ppIds = setting.PressurePadIdentifiers ?? [];
            _deviceSlots.AddRange(ppIds.Select(id =>
                new PlateSlotAssignment(id, null, "", PlateSlotSource.Fixed, default, null, true)));
        }

        Handedness = setting.Handedness;
    }

    #region IStation

    /// <summary>
    /// Set only in the constructor, so the station keeps its setting's Id for life.
    /// </summary>
    public Guid Id { get; }

    public string Name { get; set; }

    public int SensorPlateVersion { get; set; }

    public Guid DeviceLayoutId { get; set; }

    // Derived from _deviceSlots — compat bridge: returns FP-slot identifiers only (excludes PP).
    public IReadOnlyList<string> ForcePlateIdentifiers
    {
        get
        {
            lock (_deviceSlotsLock)
            {
                // Builds a new list under the lock, so callers may enumerate it while other
                // threads change slots.
                return _deviceSlots
                    .Where(s => !s.IsPressurePad)
                    .Select(s => s.DeviceIdentifier)
                    .ToList();
            }
        }
    }

    public IReadOnlyList<PlateSlotAssignment> ForcePlateSlots
    {
        get
        {
            lock (_deviceSlotsLock)
            {
                // Returns full slot records rather than identifiers, copied under the lock like
                // the identifier views.
                return _deviceSlots
                    .Where(s => !s.IsPressurePad)
                    .ToList();
            }
        }
    }

    public IReadOnlyList<PlateSlotAssignment> PressurePadSlots
    {
        get
        {
            lock (_deviceSlotsLock)
            {
                return _deviceSlots
                    .Where(s => s.IsPressurePad)
                    .ToList();
            }
        }
    }

    // Derived from _deviceSlots — compat bridge: returns PP-slot identifiers only (excludes FPs).
    public IReadOnlyList<string> PressurePadIdentifiers
    {
        get
        {
            lock (_deviceSlotsLock)
            {
                return _deviceSlots
                    .Where(s => s.IsPressurePad)
                    .Select(s => s.DeviceIdentifier)
                    .ToList();
            }
        }
    }

    public Handedness? Handedness { get; set; }

    public Student? ActivePlayer { get; set; }

    public StationReadiness Readiness { get; set; }

    /// <summary>
    /// Checks run in a fixed order and the first failing one decides the result. Disabled
    /// participation returns Ready without looking at the plates or the player. Otherwise the
    /// checks are no plates, then connection, then calibration, then player.
    /// </summary>
    public static StationReadiness ComputeReadiness(
        IReadOnlyList<string> assignedPlateIds,
        IReadOnlyCollection<string> connectedPlateIds,
        IReadOnlyCollection<string> calibratedPlateIds,
        bool hasPlayer,
        SensorPlateParticipation participation = SensorPlateParticipation.Enabled)
    {
        // AbsentAPack plates are expected to be disconnected — when all assigned plates are AbsentAPack,
        // there are no active plates to check and readiness is unconstrained by sensor state.
        if (participation == SensorPlateParticipation.Disabled)
            return StationReadiness.Ready;

        // An empty assignment list is MissingPlates, even when the connected and calibrated sets
        // are non-empty.
        if (assignedPlateIds.Count == 0)
            return StationReadiness.MissingPlates;

        // Counts assigned entries, not distinct ids: assigned [A, B] with connected {A} gives 1,
        // and 1 < 2 yields PartialPlates. Assigned [A, A] with connected {A} gives 2, which counts
        // as fully connected.
        var connectedCount = assignedPlateIds.Count(id => connectedPlateIds.Contains(id));
        if (connectedCount == 0)
            return StationReadiness.MissingPlates;
        if (connectedCount < assignedPlateIds.Count)
            return StationReadiness.PartialPlates;

        // All connected
        if (!assignedPlateIds.All(id => calibratedPlateIds.Contains(id)))
            return StationReadiness.NotCalibrated;

        // Reached only when every assigned plate is connected and calibrated. Without a player the
        // result is still NotCalibrated rather than Ready.
        if (!hasPlayer)
            return StationReadiness.NotCalibrated;

        return StationReadiness.Ready;
    }

    public void AssignForcePlate(string identifier)
    {
        ArgumentNullException.ThrowIfNull(identifier);
        // The duplicate check looks only at force-plate slots, so a pressure pad with the same
        // identifier does not block the add. The new slot is ManualPick with the current UTC time
        // and no position.
        lock (_deviceSlotsLock)
            if (_deviceSlots.All(s => s.IsPressurePad || s.DeviceIdentifier != identifier))
                _deviceSlots.Add(new PlateSlotAssignment(identifier, null, "", PlateSlotSource.ManualPick, DateTime.UtcNow, null, false));
    }

    public void UnassignForcePlate(string identifier)
    {
        // Removes every force-plate slot carrying the identifier, whether or not it has a layout
        // position.
        lock (_deviceSlotsLock)
            _deviceSlots.RemoveAll(s => !s.IsPressurePad && s.DeviceIdentifier == identifier);
    }

    public void ClearForcePlates()
    {
        lock (_deviceSlotsLock)
            _deviceSlots.RemoveAll(s => !s.IsPressurePad);
    }

    public void AssignForcePlateToSlot(PlateSlotAssignment assignment)
    {
        ArgumentNullException.ThrowIfNull(assignment);
        // The `with` expression makes a force-plate copy and leaves the caller's record unchanged.
        var fpSlot = assignment.IsPressurePad ? assignment with { IsPressurePad = false } : assignment;
        lock (_deviceSlotsLock)
        {
            // Remove any existing FP at the same slot position
            if (fpSlot.LayoutPositionId is { } posId)
            {
                // Frees the target position first. For example, if D1 sits at P1 and D2 is
                // assigned to P1, D1's slot goes. A slot without a position skips this step.
                _deviceSlots.RemoveAll(s => !s.IsPressurePad && s.LayoutPositionId == posId);
            }
            // Remove any existing FP at the same device identifier
            _deviceSlots.RemoveAll(s => !s.IsPressurePad && s.DeviceIdentifier == fpSlot.DeviceIdentifier);
            // After the removal by identifier, D2 appears once among force plates, at its new
            // position, appended at the end of the list.
            _deviceSlots.Add(fpSlot);
        }
    }

    public void UnassignForcePlateSlot(Guid layoutPositionId)
    {
        // Matches by position only, so slots added through AssignForcePlate, which have no
        // position, are never removed here.
        lock (_deviceSlotsLock)
            _deviceSlots.RemoveAll(s => !s.IsPressurePad && s.LayoutPositionId == layoutPositionId);
    }

    public void ClearForcePlateSlots()
    {
        // Slot-based and identifier-based assignment share one list, so clearing slots also clears
        // identifier-only force plates.
        ClearForcePlates();
    }

    public void AssignPressurePad(string identifier)
    {
        ArgumentNullException.ThrowIfNull(identifier);
        // Mirror of AssignForcePlate: only an existing pressure pad with this identifier blocks
        // the add.
        lock (_deviceSlotsLock)
            if (_deviceSlots.All(s => !s.IsPressurePad || s.DeviceIdentifier != identifier))
                _deviceSlots.Add(new PlateSlotAssignment(identifier, null, "", PlateSlotSource.ManualPick, DateTime.UtcNow, null, true));
    }

    public void AssignPressurePadToSlot(PlateSlotAssignment assignment)
    {
        ArgumentNullException.ThrowIfNull(assignment);
        // Forces the pressure-pad flag on a copy, so the slot cannot land among the force plates.
        var ppSlot = assignment.IsPressurePad ? assignment : assignment with { IsPressurePad = true };
        lock (_deviceSlotsLock)
        {
            if (ppSlot.LayoutPositionId is { } posId)
            {
                _deviceSlots.RemoveAll(s => s.IsPressurePad && s.LayoutPositionId == posId);
            }
            // As for force plates, the same pad is first removed from any other position, so it
            // ends up in only one slot.
            _deviceSlots.RemoveAll(s => s.IsPressurePad && s.DeviceIdentifier == ppSlot.DeviceIdentifier);
            _deviceSlots.Add(ppSlot);
        }
    }

    public void UnassignPressurePad(string identifier)
    {
        lock (_deviceSlotsLock)
            _deviceSlots.RemoveAll(s => s.IsPressurePad && s.DeviceIdentifier == identifier);
    }

    public void UnassignPressurePadSlot(Guid layoutPositionId)
    {
        lock (_deviceSlotsLock)
            _deviceSlots.RemoveAll(s => s.IsPressurePad && s.LayoutPositionId == layoutPositionId);
    }

    public void ClearPressurePads()
    {
        lock (_deviceSlotsLock)
            _deviceSlots.RemoveAll(s => s.IsPressurePad);
    }

    public void ClearPressurePadSlots()
    {
        ClearPressurePads();
    }

    public void ReplaceSlots(IReadOnlyList<PlateSlotAssignment> fpSlots, IReadOnlyList<PlateSlotAssignment> ppSlots)
    {
        ArgumentNullException.ThrowIfNull(fpSlots);
        ArgumentNullException.ThrowIfNull(ppSlots);
        lock (_deviceSlotsLock)
        {
            // The clear and refill happen inside one lock, so no reader sees a half-replaced list.
            // Each entry's kind comes from which argument holds it, not from its own flag, and
            // duplicates are kept.
            _deviceSlots.Clear();
            foreach (var fp in fpSlots) _deviceSlots.Add(fp.IsPressurePad ? fp with { IsPressurePad = false } : fp);
            foreach (var pp in ppSlots) _deviceSlots.Add(pp.IsPressurePad ? pp : pp with { IsPressurePad = true });
        }
    }

    public StationSnapshot ToSnapshot()
    {
        ImmutableArray<PlateSlotAssignment> fpSlots;
        ImmutableArray<PlateSlotAssignment> ppSlots;
        // Both kinds are filtered inside a single lock, so the two arrays describe the same moment
        // even if another thread changes slots right after.
        lock (_deviceSlotsLock)
        {
            fpSlots = _deviceSlots.Where(s => !s.IsPressurePad).ToImmutableArray();
            ppSlots = _deviceSlots.Where(s => s.IsPressurePad).ToImmutableArray();
        }

        // Identifier arrays are built outside the lock from the already-copied slot arrays.
        var fpIds = fpSlots.Select(s => s.DeviceIdentifier).ToImmutableArray();
        var ppIds = ppSlots.Select(s => s.DeviceIdentifier).ToImmutableArray();

        // Unlike ToSetting, the snapshot also carries Readiness and ActivePlayer.
        return new StationSnapshot(
            Id,
            Name,
            SensorPlateVersion,
            DeviceLayoutId,
            Handedness,
            Readiness,
            ActivePlayer,
            fpSlots,
            ppSlots,
            // Derived bridge fields — computed from slot lists for backward compat
            fpIds,
            ppIds);
    }

    /// <summary>
    /// Readiness and ActivePlayer are not written, so a station rebuilt from this setting starts
    /// without them. The V2 slot lists are not assigned here.
    /// </summary>
    public StationSetting ToSetting()
    {
        List<PlateSlotAssignment> fpSlots;
        List<PlateSlotAssignment> ppSlots;
        lock (_deviceSlotsLock)
        {
            // Copied under the lock, so the identifier and slot lists written below come from the
            // same state.
            fpSlots = _deviceSlots.Where(s => !s.IsPressurePad).ToList();
            ppSlots = _deviceSlots.Where(s => s.IsPressurePad).ToList();
        }

        return new StationSetting
        {
            Id = Id,
            Name = Name,
            SensorPlateVersion = SensorPlateVersion,
            DeviceLayoutId = DeviceLayoutId,
            ForcePlateIdentifiers = fpSlots.Select(s => s.DeviceIdentifier).ToList(),
            ForcePlateSlots = fpSlots.Select(s => new PlateSlotAssignmentSetting
            {
                DeviceIdentifier = s.DeviceIdentifier,
                LayoutPositionId = s.LayoutPositionId,
                PositionName = s.PositionName,
                Source = (PlateSlotAssignmentSource)s.Source,
                AssignedAtUtc = s.AssignedAtUtc,
                Confidence = s.Confidence.HasValue ? (PlateSlotAssignmentConfidence?)s.Confidence.Value : null
            }).ToList(),
            PressurePadIdentifiers = ppSlots.Select(s => s.DeviceIdentifier).ToList(),
            PressurePadSlots = ppSlots.Select(s => new PlateSlotAssignmentSetting
            {
                DeviceIdentifier = s.DeviceIdentifier,
                LayoutPositionId = s.LayoutPositionId,
                PositionName = s.PositionName,
                Source = (PlateSlotAssignmentSource)s.Source,
                AssignedAtUtc = s.AssignedAtUtc,
                Confidence = s.Confidence.HasValue ? (PlateSlotAssignmentConfidence?)s.Confidence.Value : null
            }).ToList(),
            Handedness = Handedness,
        };
    }

    #endregion

    /// <summary>
    /// Holds every device slot of both kinds. All access goes through _deviceSlotsLock, because
    /// List is not safe for concurrent writes.
    /// </summary>
    private readonly List<PlateSlotAssignment> _deviceSlots;
    private readonly object _deviceSlotsLock = new();
}
