/*
 * Assigns connected force plates and pressure pads to the layout positions of one or more
 * stations, and reports for each device and position whether it was placed. Distribute first drops
 * plates of the wrong type for the version. Versions that are not multi-force either leave
 * everything for manual assignment across several stations, or run the per-station routine for
 * one. Multi-force versions try recall from each station's previous assignments, then size
 * matching or the per-station routine for one station, or solver edges for several. Apart from the
 * early none and ambiguous results, each path ends in AssignPressurePadsToResult, which adds pad
 * slots on top of the finished plate result. The only instance state is the clock that timestamps
 * new slots.
 */
namespace TelnoRen.Model.Station;

using System.Collections.Immutable;
using MelraLin.Collect.Core.ForcePlate;
using MelraLin.Collect.Core.PressurePad;
using MelraLin.Collect.Core.SensorPlate.Versions;
using MelraLin.MotionCatalyst.DomainModel.Types;
using Interfaces;
using Interfaces.Station;

/// <summary>
/// Service responsible for persisted-first plate-to-slot distribution across multiple Stations.
/// Applies layered scenario resolution:
/// 1. Persisted recall — re-attaches plates that match known fingerprints (by device identifier)
/// 2. Size-based matching — when recall is incomplete, matches device sizes to position sizes
/// 3. Fallback — solver-based distribution for multiple stations, AssignAllToSingleStation for one
/// </summary>
public sealed class PlateDistributionService
{
    /// <summary>
    /// Size tolerance in millimetres. Comparisons use a strict less-than, so two sizes 2.0 mm apart
    /// on an axis do not match while 1.9 mm does. It also sets the cell width of the approximate
    /// hash used to count distinct sizes.
    /// </summary>
    private const double SizeToleranceMm = 2.0;

    /// <summary>
    /// Clock for the timestamps of the slots this service creates; slots taken over unchanged from
    /// history keep their own times. Each slot calls GetUtcNow separately, so slots built in one
    /// call can carry slightly different times.
    /// </summary>
    private readonly TimeProvider _timeProvider;

    public PlateDistributionService(TimeProvider? timeProvider = null)
    {
        // Without a provider the system clock is used.
        this._timeProvider = timeProvider ?? TimeProvider.System;
    }

    /// <summary>
    /// Distributes connected plates across all stations using persisted-first resolution.
    /// </summary>
    public PlateDistributionResult Distribute(
        IReadOnlyList<StationInput> stations,
        IReadOnlyCollection<SensorPlateDeviceForcePlate> connectedDevices,
        IReadOnlyCollection<SensorPlateDevicePressurePad> connectedPressurePads,
        ISensorPlateVersion version)
    {
        // With no version or no stations nothing can be placed: plates get reason NoStation,
        // plates and pads are listed as unassigned, and any stations get empty NeedsAssignment
        // entries listing all their positions.
        if (version == null! || stations.Count == 0)
        {
            return NoneResult(stations.Count > 0 ? stations : Array.Empty<StationInput>(), connectedDevices, connectedPressurePads);
        }

        // Nothing is connected, so the result only lists each station as needing assignment, with
        // no device outcomes.
        if (connectedDevices.Count == 0 && connectedPressurePads.Count == 0)
        {
            return NoneResult(stations, connectedDevices);
        }

        // Plates whose type differs from the version's expected force-plate type are dropped here.
        // From this point they appear only in the none result below; later paths see
        // compatibleDevices alone.
        var compatibleDevices = connectedDevices.Count > 0
            ? PreFilterByDeviceType(version, connectedDevices)
            : new List<SensorPlateDeviceForcePlate>();

        // Every plate failed the type filter and there are no pads, so the original plates are
        // reported as NoStation.
        if (compatibleDevices.Count == 0 && connectedPressurePads.Count == 0)
        {
            return NoneResult(stations, connectedDevices);
        }

        // Versions that are not multi-force skip the recall step here. With several stations there
        // is no way to tell which station a plate belongs to, so no plate is placed. With one
        // station the per-station routine runs, and it does its own recall.
        if (version is not IMultiForceSensorPlateVersion)
        {
            if (stations.Count >= 1 && (compatibleDevices.Count >= 1 || connectedPressurePads.Count >= 1))
            {
                if (stations.Count > 1)
                {
                    // Every station starts empty with all positions marked NeedsAssignment, and
                    // every compatible plate is listed as unassigned.
                    var result = AmbiguousSinglePlateResult(stations, compatibleDevices);

                    // When plates are present, the pads are also left for manual assignment. With
                    // pads only, they still go through normal pad assignment against the empty
                    // station entries.
                    if (compatibleDevices.Count > 0)
                    {
                        return AmbiguousSinglePlateResultWithPps(result, connectedPressurePads);
                    }

                    return AssignPressurePadsToResult(result, stations, connectedPressurePads, version);
                }

                // Single-station fast path
                return AssignAllToSingleStation(stations[0], compatibleDevices, connectedPressurePads, version);
            }

            return NoneResult(stations, connectedDevices);
        }

        // Recall is Full only when every station has as many recall edges as it has positions.
        var recall = TryPersistedRecallAllStations(stations, compatibleDevices);
        if (recall.Type == RecallType.Full)
        {
            var fullResult = BuildRecallResult(stations, recall, compatibleDevices);
            // Pads are added on top of the recalled plates; plates that were not recalled are
            // already reported as NoStation.
            return AssignPressurePadsToResult(fullResult, stations, connectedPressurePads, version);
        }

        // Single station: try size-based matching before falling back to per-station logic.
        if (stations.Count == 1)
        {
            // Needs at least one recall anchor. It returns null when a size does not parse, the
            // positions cannot be told apart by size, or not every position is covered. The
            // per-station routine then runs from the start, including a second recall attempt for
            // this station.
            var sizeBased = TrySizeBasedGlobalDistribution(stations, compatibleDevices);

            if (sizeBased != null!)
            {
                return AssignPressurePadsToResult(sizeBased, stations, connectedPressurePads, version);
            }

            return AssignAllToSingleStation(stations[0], compatibleDevices, connectedPressurePads, version);
        }

        // Two or more stations without full recall: recalled stations keep their slots, and edges
        // from PlateDistributionSolver.Solve fill the rest.
        var multiStationResult = HandleMultiStationAmbiguous(stations, recall, compatibleDevices);
        return AssignPressurePadsToResult(multiStationResult, stations, connectedPressurePads, version);
    }

    /// <summary>
    /// Backward-compatible overload that delegates to the new Distribute with an empty pressure pad list.
    /// </summary>
    public PlateDistributionResult Distribute(
        IReadOnlyList<StationInput> stations,
        IReadOnlyCollection<SensorPlateDeviceForcePlate> connectedDevices,
        ISensorPlateVersion version)
    {
        // An empty pad list makes AssignPressurePadsToResult return the plate result unchanged.
        return Distribute(stations, connectedDevices, Array.Empty<SensorPlateDevicePressurePad>(), version);
    }

    /// <summary>
    /// Every connected plate passes when the version has no force-plate entry or no expected
    /// measurement type. Otherwise only plates whose identifier type equals that type are kept. A
    /// new list is returned in both cases.
    /// </summary>
    private static List<SensorPlateDeviceForcePlate> PreFilterByDeviceType(
        ISensorPlateVersion version,
        IReadOnlyCollection<SensorPlateDeviceForcePlate> connectedDevices)
    {
        var expectedType = version.ForcePlate?.MeasurementDeviceType;

        if (expectedType is null)
        {
            return connectedDevices.ToList();
        }

        return connectedDevices
            .Where(fp => fp.Identifier.Type == expectedType)
            .ToList();
    }

    /// <summary>
    /// Builds RecallEdges by matching connected devices against persisted fingerprints across all stations.
    /// Returns one edge per (station, device, slot) eligible for recall.
    /// Stations flagged as corrupt are skipped, and a device can only produce one edge.
    /// </summary>
    internal static IReadOnlyList<RecallEdge> BuildRecallAnchors(
        IReadOnlyList<StationInput> stations,
        List<SensorPlateDeviceForcePlate> compatibleDevices)
    {
        // If either side is empty there are no edges, so no station can be recalled and size-based
        // global matching declines.
        if (stations.Count == 0 || compatibleDevices.Count == 0)
        {
            return Array.Empty<RecallEdge>();
        }

        // Connected identifiers are compared here with exact, case-sensitive matching against the
        // stored identifiers of previous assignments.
        var connectedIds = new HashSet<string>(compatibleDevices.Select(fp => fp.Identifier.ToStringId()));
        // Computed from the history of all stations passed in, whether or not the devices are
        // connected now. A device remembered at a position in two stations disqualifies both.
        var corruptStations = DetectCorruptStations(stations);
        // Tracks devices that have already produced an edge. When one station lists the same
        // connected device at two positions, only the entry listed first yields an edge.
        var consumedDevices = new HashSet<string>();
        var edges = new List<RecallEdge>();

        foreach (var station in stations)
        {
            if (corruptStations.Contains(station.StationId))
            {
                continue;
            }

            foreach (var assignment in station.PreviousAssignments)
            {
                // An entry qualifies only if it has a stored position, its device is connected and
                // not yet used, and the position still exists in the station's current layout.
                // Example: history d1@P1 and d2@P9, with P9 removed from the layout and both
                // plates connected, gives one edge (station, P1, d1).
                if (assignment.LayoutPositionId.HasValue
                    && connectedIds.Contains(assignment.DeviceIdentifier)
                    && !consumedDevices.Contains(assignment.DeviceIdentifier)
                    && station.Positions.Any(p => p.LayoutDeviceId == assignment.LayoutPositionId))
                {
                    edges.Add(new RecallEdge(
                        station.StationId,
                        assignment.LayoutPositionId.Value,
                        assignment.DeviceIdentifier,
                        assignment.DeviceIdentifier));
                    consumedDevices.Add(assignment.DeviceIdentifier);
                }
            }
        }

        return edges;
    }

    /// <summary>
    /// Turns recall anchors into per-station slot lists. A station is recalled only when its edge
    /// count equals its position count. For example, a station with positions P1 and P2 and edges
    /// d1@P1 and d2@P2 is recalled, while a single edge leaves it out entirely. The kind of recall
    /// depends on how many of the stations passed in were recalled.
    /// </summary>
    private RecallResult TryPersistedRecallAllStations(
        IReadOnlyList<StationInput> stations,
        List<SensorPlateDeviceForcePlate> compatibleDevices)
    {
        var edges = BuildRecallAnchors(stations, compatibleDevices);

        var recalledAssignments = new Dictionary<Guid, List<PlateSlotAssignment>>();
        var recalledDeviceIds = new HashSet<string>();

        // Grouping by station lets each station's edges be counted against its positions.
        var edgesByStation = edges.GroupBy(e => e.StationId)
            .ToDictionary(g => g.Key, g => g.ToList());

        foreach (var station in stations)
        {
            if (edgesByStation.TryGetValue(station.StationId, out var stationEdges)
                && stationEdges.Count == station.Positions.Count)
            {
                var slots = stationEdges.Select(e =>
                {
                    // Each edge came from a previous assignment with the same device and position,
                    // so this lookup finds a match. If there are duplicates, the first one is
                    // used.
                    var prev = station.PreviousAssignments.First(a =>
                        a.DeviceIdentifier == e.DeviceId && a.LayoutPositionId == e.SlotPositionId);

                    // Manual entries are returned unchanged, keeping their source, time and
                    // confidence. Any other entry is rebuilt as an Automatic, Confirmed slot with
                    // the current time and the stored position name.
                    if (prev.Source == PlateSlotSource.Manual)
                    {
                        return prev;
                    }

                    return new PlateSlotAssignment(
                        e.DeviceId,
                        e.SlotPositionId,
                        prev.PositionName,
                        PlateSlotSource.Automatic,
                        this._timeProvider.GetUtcNow().UtcDateTime,
                        AutoAssignConfidence.Confirmed);
                }).ToList();

                // The recalled device ids are passed on so later stages treat these plates as
                // already placed.
                recalledAssignments[station.StationId] = slots;
                foreach (var s in slots)
                {
                    recalledDeviceIds.Add(s.DeviceIdentifier);
                }
            }
        }

        // Full means every station passed in was recalled, Partial means some were, and None means
        // none were.
        if (recalledAssignments.Count == stations.Count)
        {
            return new RecallResult(RecallType.Full, recalledAssignments, recalledDeviceIds);
        }

        if (recalledAssignments.Count > 0)
        {
            return new RecallResult(RecallType.Partial, recalledAssignments, recalledDeviceIds);
        }

        return new RecallResult(RecallType.None, recalledAssignments, recalledDeviceIds);
    }

    /// <summary>
    /// A device whose positioned fingerprint appears in more than one station marks
    /// all of those stations as corrupt.
    /// </summary>
    private static HashSet<Guid> DetectCorruptStations(IReadOnlyList<StationInput> stations)
    {
        var deviceOccurrences = new Dictionary<string, HashSet<Guid>>();

        foreach (var station in stations)
        {
            foreach (var assignment in station.PreviousAssignments)
            {
                if (assignment.LayoutPositionId.HasValue)
                {
                    if (!deviceOccurrences.TryGetValue(assignment.DeviceIdentifier, out var stations2))
                    {
                        stations2 = new HashSet<Guid>();
                        deviceOccurrences[assignment.DeviceIdentifier] = stations2;
                    }

                    stations2.Add(station.StationId);
                }
            }
        }

        var corrupt = new HashSet<Guid>();
        foreach (var (_, stationIds) in deviceOccurrences)
        {
            if (stationIds.Count > 1)
            {
                corrupt.UnionWith(stationIds);
            }
        }

        return corrupt;
    }

    /// <summary>
    /// Called only after Full recall, because it looks up every station id in RecalledAssignments
    /// and would throw KeyNotFoundException for a missing one. Each station gets its recalled slots
    /// with Confirmed confidence and one Assigned outcome per slot. Compatible plates without a
    /// recalled slot are listed as unassigned with reason NoStation.
    /// </summary>
    private static PlateDistributionResult BuildRecallResult(
        IReadOnlyList<StationInput> stations,
        RecallResult recall,
        List<SensorPlateDeviceForcePlate> compatibleDevices)
    {
        var deviceOutcomes = ImmutableDictionary.CreateBuilder<string, DeviceOutcome>();
        var stationAssignments = ImmutableDictionary.CreateBuilder<Guid, StationAssignment>();

        foreach (var station in stations)
        {
            var slots = recall.RecalledAssignments[station.StationId]!;

            stationAssignments[station.StationId] = new StationAssignment
            {
                Slots = slots.ToImmutableArray(),
                Confidence = AutoAssignConfidence.Confirmed,
                PositionOutcomes = slots
                    .Select(s => new PositionOutcome
                    {
                        PositionId = s.LayoutPositionId!.Value,
                        Reason = DeviceOutcomeReason.Assigned
                    })
                    .ToImmutableArray()
            };

            foreach (var slot in slots)
            {
                deviceOutcomes[slot.DeviceIdentifier] = new DeviceOutcome
                {
                    DeviceId = slot.DeviceIdentifier,
                    Reason = DeviceOutcomeReason.Assigned,
                    AssignedStationId = station.StationId
                };
            }
        }

        var unassigned = compatibleDevices
            .Select(fp => fp.Identifier.ToStringId())
            .Where(id => !recall.RecalledDeviceIds.Contains(id))
            .ToImmutableArray();

        foreach (var id in unassigned)
        {
            deviceOutcomes[id] = new DeviceOutcome
            {
                DeviceId = id,
                Reason = DeviceOutcomeReason.NoStation
            };
        }

        return new PlateDistributionResult
        {
            StationAssignments = stationAssignments.ToImmutable(),
            UnassignedDeviceIds = unassigned,
            DeviceOutcomes = deviceOutcomes.ToImmutable()
        };
    }

    /// <summary>
    /// Size-based distribution across all station positions.
    /// Requires recall anchors and a parseable size in every device identifier.
    /// </summary>
    private PlateDistributionResult? TrySizeBasedGlobalDistribution(
        IReadOnlyList<StationInput> stations,
        List<SensorPlateDeviceForcePlate> compatibleDevices)
    {
        // The anchors only act as a gate here: their contents are not used, but with none at all
        // the method declines.
        var edges = BuildRecallAnchors(stations, compatibleDevices);

        if (edges.Count == 0)
        {
            return null;
        }

        // Parse device sizes
        var deviceSizes = new List<(SensorPlateDeviceForcePlate Device, Length2d Size)>();
        foreach (var fp in compatibleDevices)
        {
            // A single plate whose identifier yields no size aborts the whole size pass.
            if (ForcePlateIdentifierTorbetro.TryParseFromIdentifier(fp.Identifier, out _, out _, out var size))
            {
                deviceSizes.Add((fp, size));
            }
            else
            {
                return null;
            }
        }

        // Gather all positions across stations
        var allPositions = new List<(Guid StationId, ForcePlateDescriptor Pos)>();
        foreach (var station in stations)
        {
            foreach (var pos in station.Positions)
            {
                allPositions.Add((station.StationId, pos));
            }
        }

        // Check uniqueness of positions - if ambiguous, fall back
        var uniquePositions = allPositions.Select(p => p.Pos.Size.Size)
            .Distinct(new Length2dApproxComparer())
            .Count();

        // If there is more than one position and all of them have the same size within tolerance,
        // size cannot tell them apart. A single position passes this check.
        if (uniquePositions <= 1 && allPositions.Count > 1)
        {
            return null;
        }

        // Greedy size-based assignment
        var usedPositions = new HashSet<(Guid StationId, Guid PositionId)>();
        var assignedDevices = new HashSet<string>();
        var assignedByStation = new Dictionary<Guid, List<PlateSlotAssignment>>();

        foreach (var station in stations)
        {
            assignedByStation[station.StationId] = new List<PlateSlotAssignment>();
        }

        // Greedy pass in device order, then position order: each plate takes the first free
        // position whose size matches on both axes, without rotation. Example: plates 400x600 and
        // 600x900 mm against positions 600x900 and 401x599 mm send plate 1 to position 2 and plate
        // 2 to position 1.
        foreach (var (device, deviceSize) in deviceSizes)
        {
            foreach (var (stationId, pos) in allPositions)
            {
                if (usedPositions.Contains((stationId, pos.LayoutDeviceId)))
                {
                    continue;
                }

                if (SizeMatchesWithTolerance(deviceSize, pos.Size.Size))
                {
                    var deviceId = device.Identifier.ToStringId();
                    assignedByStation[stationId].Add(new PlateSlotAssignment(
                        deviceId,
                        pos.LayoutDeviceId,
                        pos.Name,
                        PlateSlotSource.Automatic,
                        this._timeProvider.GetUtcNow().UtcDateTime,
                        AutoAssignConfidence.Confirmed));
                    usedPositions.Add((stationId, pos.LayoutDeviceId));
                    assignedDevices.Add(deviceId);
                    break;
                }
            }
        }

        // Completion pass: if a station is missing exactly one position AND
        // exactly one device is unassigned, pair them.
        foreach (var station in stations)
        {
            // The counts are recomputed for each station. Once one station has been completed, the
            // unassigned count drops, so no later station is paired.
            var covered = usedPositions.Count(p => p.StationId == station.StationId);
            var missing = station.Positions.Count - covered;
            var unassignedCount = compatibleDevices.Count - assignedDevices.Count;

            // The leftover plate takes the leftover position whatever its size. Example: 3
            // positions, 2 of them matched by size, and 3 plates with one unmatched pairs that
            // plate with the open position.
            if (missing == 1 && unassignedCount == 1)
            {
                var device = compatibleDevices.First(fp => !assignedDevices.Contains(fp.Identifier.ToStringId()));
                var pos = station.Positions.First(p => !usedPositions.Contains((station.StationId, p.LayoutDeviceId)));
                var deviceId = device.Identifier.ToStringId();
                assignedByStation[station.StationId].Add(new PlateSlotAssignment(
                    deviceId,
                    pos.LayoutDeviceId,
                    pos.Name,
                    PlateSlotSource.Automatic,
                    this._timeProvider.GetUtcNow().UtcDateTime,
                    AutoAssignConfidence.Confirmed));
                usedPositions.Add((station.StationId, pos.LayoutDeviceId));
                assignedDevices.Add(deviceId);
            }
        }

        // If all positions covered, it's a valid result
        var totalPositions = allPositions.Count;

        // Each plate fills at most one position, so the assigned count equals the number of
        // covered positions. Fewer than the total means a gap, and the method declines. Plates
        // beyond the number of positions become NoStation.
        if (assignedDevices.Count < totalPositions)
        {
            return null;
        }

        var deviceOutcomes = ImmutableDictionary.CreateBuilder<string, DeviceOutcome>();
        var stationAssignments = ImmutableDictionary.CreateBuilder<Guid, StationAssignment>();

        // Result assembly matches BuildRecallResult: Confirmed station entries with one Assigned
        // outcome per slot, and leftover plates as NoStation.
        foreach (var station in stations)
        {
            var slots = assignedByStation[station.StationId];

            stationAssignments[station.StationId] = new StationAssignment
            {
                Slots = slots.ToImmutableArray(),
                Confidence = AutoAssignConfidence.Confirmed,
                PositionOutcomes = slots
                    .Select(s => new PositionOutcome
                    {
                        PositionId = s.LayoutPositionId!.Value,
                        Reason = DeviceOutcomeReason.Assigned
                    })
                    .ToImmutableArray()
            };

            foreach (var slot in slots)
            {
                deviceOutcomes[slot.DeviceIdentifier] = new DeviceOutcome
                {
                    DeviceId = slot.DeviceIdentifier,
                    Reason = DeviceOutcomeReason.Assigned,
                    AssignedStationId = station.StationId
                };
            }
        }

        var unassigned = compatibleDevices
            .Select(fp => fp.Identifier.ToStringId())
            .Where(id => !assignedDevices.Contains(id))
            .ToImmutableArray();

        foreach (var id in unassigned)
        {
            deviceOutcomes[id] = new DeviceOutcome
            {
                DeviceId = id,
                Reason = DeviceOutcomeReason.NoStation
            };
        }

        return new PlateDistributionResult
        {
            StationAssignments = stationAssignments.ToImmutable(),
            UnassignedDeviceIds = unassigned,
            DeviceOutcomes = deviceOutcomes.ToImmutable()
        };
    }

    /// <summary>
    /// Per-station assignment: persisted recall, then size matching, then placement
    /// based on the station's previous assignments.
    /// </summary>
    private PlateDistributionResult AssignAllToSingleStation(
        StationInput station,
        List<SensorPlateDeviceForcePlate> compatibleDevices,
        IReadOnlyCollection<SensorPlateDevicePressurePad> pressurePads,
        ISensorPlateVersion? version = null)
    {
        var recall = TryPersistedRecallAllStations(new[] { station }, compatibleDevices);
        if (recall.Type == RecallType.Full)
        {
            var result = BuildRecallResult(new[] { station }, recall, compatibleDevices);
            return AssignPressurePadsToResult(result, new[] { station }, pressurePads, version);
        }

        var sizeBased = TrySizeBasedForStation(station, compatibleDevices);

        if (sizeBased != null!)
        {
            return AssignPressurePadsToResult(sizeBased, new[] { station }, pressurePads, version);
        }

        // One plate and at most one position: the plate takes that position, or, with no
        // positions, a slot with no position id and an empty name. Size matching runs first, so
        // with zero positions and a parseable size this branch is not reached.
        if (compatibleDevices.Count == 1 && station.Positions.Count <= 1)
        {
            var device = compatibleDevices[0];
            PlateSlotAssignment slot;

            if (station.Positions.Count == 1)
            {
                var pos = station.Positions[0];
                slot = new PlateSlotAssignment(
                    device.Identifier.ToStringId(),
                    pos.LayoutDeviceId,
                    pos.Name,
                    PlateSlotSource.Automatic,
                    this._timeProvider.GetUtcNow().UtcDateTime,
                    AutoAssignConfidence.Confirmed);
            }
            else
            {
                slot = new PlateSlotAssignment(
                    device.Identifier.ToStringId(),
                    null,
                    string.Empty,
                    PlateSlotSource.Automatic,
                    this._timeProvider.GetUtcNow().UtcDateTime,
                    AutoAssignConfidence.Confirmed);
            }

            var result = BuildSingleStationResult(
                station,
                new List<PlateSlotAssignment> { slot },
                compatibleDevices,
                AutoAssignConfidence.Confirmed);

            return AssignPressurePadsToResult(result, new[] { station }, pressurePads, version);
        }

        // From here on, identifiers are compared without regard to case.
        var connectedIds = new HashSet<string>(compatibleDevices.Select(fp => fp.Identifier.ToStringId()), StringComparer.OrdinalIgnoreCase);

        // Step-on anchors are previous StepOn slots that have a position and whose plate is
        // connected now.
        var stepOnAnchors = station.PreviousAssignments
            .Where(a => a.Source == PlateSlotSource.StepOn && a.LayoutPositionId is not null && connectedIds.Contains(a.DeviceIdentifier))
            .ToList();

        // Used only when anchors exist but are fewer than the positions; anchors covering every
        // position fall through to the next stage. Example: 3 positions, a step-on anchor d1@P1
        // and a previous automatic slot d9@P2 with d9 disconnected give slots d1@P1 and d9@P2,
        // with P3 left empty and confidence Likely.
        if (stepOnAnchors.Count > 0 && stepOnAnchors.Count < station.Positions.Count)
        {
            var stepOnPositions = stepOnAnchors.Select(a => a.LayoutPositionId!.Value).ToHashSet();

            // Non-manual history of disconnected plates keeps its position when no anchor claims
            // that position and it still exists, so the disconnected plate's identifier holds it.
            // The anchors and these entries are reused as stored, with their original source and
            // time.
            var stepOnSlots = station.PreviousAssignments
                .Where(a => a.Source != PlateSlotSource.Manual
                    && a.LayoutPositionId is not null
                    && !connectedIds.Contains(a.DeviceIdentifier)
                    && !stepOnPositions.Contains(a.LayoutPositionId.Value)
                    && station.Positions.Any(p => p.LayoutDeviceId == a.LayoutPositionId.Value))
                .ToList();

            var result = BuildSingleStationResult(
                station,
                stepOnAnchors.Concat(stepOnSlots).ToList(),
                compatibleDevices,
                AutoAssignConfidence.Likely);

            return AssignPressurePadsToResult(result, new[] { station }, pressurePads, version);
        }

        // Line-step proxy: match previous device by identifier first; keep step-on positions if device absent.
        var manualSlots = station.PreviousAssignments
            .Where(a => a.Source == PlateSlotSource.Manual && connectedIds.Contains(a.DeviceIdentifier))
            .ToList();

        var manualDeviceIds = new HashSet<string>(
            manualSlots.Select(a => a.DeviceIdentifier),
            StringComparer.OrdinalIgnoreCase);

        var unassignedDevices = compatibleDevices
            .Where(fp => !manualDeviceIds.Contains(fp.Identifier.ToStringId()))
            .ToList();

        // The positions left after manual slots limit how many other plates get slots, never going
        // below zero. Example: 3 positions, 1 manual slot and 4 other plates give 2 slots, taken
        // by the first two plates in input order; the other two become NoStation.
        var slotsNeeded = station.Positions.Count - manualSlots.Count;
        var toAssign = Math.Min(unassignedDevices.Count, Math.Max(0, slotsNeeded));

        var slotDevices = unassignedDevices.Take(Math.Max(0, toAssign)).ToList();

        var knownStationDeviceIds = new HashSet<string>(
            station.PreviousAssignments.Select(a => a.DeviceIdentifier),
            StringComparer.OrdinalIgnoreCase);

        // True when every compatible plate appears in this station's history under any source,
        // with or without a position.
        var allStationDevicesAreConnected = compatibleDevices.All(fp => knownStationDeviceIds.Contains(fp.Identifier.ToStringId()));
        // For plates that will get slots, known means each has an entry with a position in this
        // station's history. When no plate gets a slot, the broader check above decides instead.
        var allSlotDevicesAreKnown = slotDevices.Count > 0
            ? slotDevices.All(fp => station.PreviousAssignments.Any(a => a.LayoutPositionId is not null
                && string.Equals(a.DeviceIdentifier, fp.Identifier.ToStringId(), StringComparison.OrdinalIgnoreCase)))
            : allStationDevicesAreConnected;

        var usedPositions = manualSlots
            .Where(a => a.LayoutPositionId is not null)
            .Select(a => a.LayoutPositionId!.Value)
            .ToHashSet();

        var lineStepSlots = new List<PlateSlotAssignment>();

        foreach (var fp in slotDevices)
        {
            var deviceId = fp.Identifier.ToStringId();
            // Positions are reused only when every slot plate is known, so a single new plate
            // leaves all of them without a position. Each plate takes its first stored position
            // that is free, still in the layout, and not taken by a manual slot or an earlier
            // plate. Example: d1 known at P1 and d2 new give both slots a null position.
            var prevMatch = allSlotDevicesAreKnown
                ? station.PreviousAssignments.FirstOrDefault(a => a.LayoutPositionId is not null
                    && string.Equals(a.DeviceIdentifier, deviceId, StringComparison.OrdinalIgnoreCase)
                    && !usedPositions.Contains(a.LayoutPositionId.Value)
                    && station.Positions.Any(p => p.LayoutDeviceId == a.LayoutPositionId.Value))
                : null;
            // A plate with no usable stored position still gets a slot, with a null position and
            // an empty name.
            var positionId = prevMatch?.LayoutPositionId;

            if (positionId is not null)
            {
                usedPositions.Add(positionId.Value);
            }

            lineStepSlots.Add(new PlateSlotAssignment(
                deviceId,
                positionId,
                prevMatch?.PositionName ?? string.Empty,
                PlateSlotSource.Automatic,
                this._timeProvider.GetUtcNow().UtcDateTime,
                AutoAssignConfidence.Likely));
        }

        // When all slot plates are known, previous non-manual slots of disconnected plates are
        // carried over onto positions that are free and still in the layout.
        if (allSlotDevicesAreKnown)
        {
            var stepOnPreviousSlots = station.PreviousAssignments
                .Where(a => a.LayoutPositionId is not null
                    && a.Source != PlateSlotSource.Manual
                    && !connectedIds.Contains(a.DeviceIdentifier)
                    && !usedPositions.Contains(a.LayoutPositionId.Value)
                    && station.Positions.Any(p => p.LayoutDeviceId == a.LayoutPositionId.Value))
                .ToList();

            foreach (var prev in stepOnPreviousSlots)
            {
                usedPositions.Add(prev.LayoutPositionId!.Value);
                lineStepSlots.Add(prev);
            }
        }

        var allSlots = manualSlots.Concat(lineStepSlots).ToList();

        // Confirmed only when manual slots alone make up as many slots as there are positions. Any
        // line-step or carried-over slot gives Likely.
        var confidence = manualSlots.Count > 0
            && lineStepSlots.Count == 0
            && allSlots.Count == station.Positions.Count
                ? AutoAssignConfidence.Confirmed
                : AutoAssignConfidence.Likely;

        var finalResult = BuildSingleStationResult(station, allSlots, compatibleDevices, confidence);

        return AssignPressurePadsToResult(finalResult, new[] { station }, pressurePads, version);
    }

    /// <summary>
    /// Overload with no pads and no version; the empty pad list makes the pad step return the plate
    /// result as it is.
    /// </summary>
    private PlateDistributionResult AssignAllToSingleStation(
        StationInput station,
        List<SensorPlateDeviceForcePlate> compatibleDevices)
    {
        return AssignAllToSingleStation(station, compatibleDevices, Array.Empty<SensorPlateDevicePressurePad>(), null);
    }

    /// <summary>
    /// Assigns pressure pad (PP) devices to slots across stations based on existing fingerprints,
    /// then propagates remaining unassigned PPs by shape or where exactly one device and one open
    /// station remain; on a single station the remaining PPs fill the open slots.
    /// </summary>
    private PlateDistributionResult AssignPressurePadsToResult(
        PlateDistributionResult fpResult,
        IReadOnlyList<StationInput> stations,
        IReadOnlyCollection<SensorPlateDevicePressurePad> pressurePads,
        ISensorPlateVersion? version = null)
    {
        if (pressurePads.Count == 0)
        {
            return fpResult;
        }

        var ppAssignments = new Dictionary<Guid, List<PlateSlotAssignment>>();
        var assignedPpIds = new HashSet<string>(StringComparer.OrdinalIgnoreCase);
        // At least 1, even when the version reports zero pads or is missing.
        var effectiveCap = EffectivePpCap(version);

        foreach (var station in stations)
        {
            ppAssignments[station.StationId] = new List<PlateSlotAssignment>();

            // History is walked in stored order, and the station stops taking pads once it reaches
            // its cap.
            foreach (var prev in station.PreviousPressurePadAssignments)
            {
                if (ppAssignments[station.StationId].Count >= effectiveCap)
                {
                    break; // station already at its PP slot budget
                }

                var device = pressurePads.FirstOrDefault(p =>
                    p.Identifier.ToStringId().Equals(prev.DeviceIdentifier, StringComparison.OrdinalIgnoreCase));

                // Add fails for a pad that is already claimed. A pad remembered by several
                // stations therefore goes to the first station in list order, and a pad listed
                // twice in one history counts once.
                if (device != null! && assignedPpIds.Add(device.Identifier.ToStringId()))
                {
                    // The position comes from the slot's index, not from where the pad was before.
                    // Example: cap 2, history pA manual@Q1 then pB automatic@Q2, station pad
                    // positions Q1 and Q2. pA resolves to Q1 and keeps its manual record; pB
                    // becomes a new Automatic, Confirmed slot at Q2.
                    var slotIndex = ppAssignments[station.StationId].Count;
                    var (resolvedId, resolvedName) = ResolvePpSlotPosition(station, version, slotIndex);

                    // Manual assignments that resolve to the same position keep their provenance.
                    var preserveManual = prev.Source == PlateSlotSource.Manual
                        && prev.LayoutPositionId.HasValue
                        && prev.LayoutPositionId == resolvedId;

                    ppAssignments[station.StationId].Add(preserveManual
                        ? prev
                        : new PlateSlotAssignment(
                            device.Identifier.ToStringId(),
                            resolvedId,
                            resolvedName,
                            PlateSlotSource.Automatic,
                            this._timeProvider.GetUtcNow().UtcDateTime,
                            AutoAssignConfidence.Confirmed,
                            IsPressurePad: true));
                }
            }
        }

        // Shape-aware optimal PP matching for multi-station: finds the optimal bijection of
        // unassigned PP devices to unassigned PP slots across stations (bipartite matching).
        // Falls back to the single-device-single-slot heuristic if shape-aware matching is
        // inconclusive (e.g. unknown sizes).
        if (stations.Count > 1 && !TryPropagateResidualPpByShape(stations, pressurePads, ppAssignments, assignedPpIds, version))
        {
            // Runs when shape matching declines. It places a pad only when exactly one pad and
            // exactly one open station remain.
            TryPropagateResidualPp(stations, pressurePads, ppAssignments, assignedPpIds, version);
        }

        var unassignedPpDevices = pressurePads.Where(pp => !assignedPpIds.Contains(pp.Identifier.ToStringId())).ToList();

        // Single station: the remaining pads fill slots by index, in input order, up to the cap.
        if (unassignedPpDevices.Count > 0 && stations.Count == 1)
        {
            var station = stations[0];
            var alreadyCount = ppAssignments[station.StationId].Count;
            // Confirmed only for a pad-only version with exactly one leftover pad and exactly one
            // free slot, for example cap 2, one slot from history and one new pad. Otherwise
            // Likely.
            var confidence = version != null && version.IsPressurePadOnly()
                && unassignedPpDevices.Count == 1 && effectiveCap - alreadyCount == 1
                ? AutoAssignConfidence.Confirmed
                : AutoAssignConfidence.Likely;

            // The local count limits additions to the cap minus the slots already held.
            foreach (var ppDevice in unassignedPpDevices)
            {
                if (alreadyCount >= effectiveCap)
                {
                    break;
                }

                var stationPpSlots = ppAssignments[station.StationId];
                var (assignedPosId, assignedPosName) = ResolvePpSlotPosition(station, version, stationPpSlots.Count);

                stationPpSlots.Add(new PlateSlotAssignment(
                    ppDevice.Identifier.ToStringId(),
                    assignedPosId,
                    assignedPosName,
                    PlateSlotSource.Automatic,
                    this._timeProvider.GetUtcNow().UtcDateTime,
                    confidence,
                    IsPressurePad: true));
                assignedPpIds.Add(ppDevice.Identifier.ToStringId());
                alreadyCount++;
            }
        }

        // Pads still unclaimed after every phase.
        var finalUnassignedPpIds = pressurePads
            .Where(pp => !assignedPpIds.Contains(pp.Identifier.ToStringId()))
            .Select(pp => pp.Identifier.ToStringId())
            .ToList();

        var updatedAssignments = fpResult.StationAssignments.ToBuilder();

        foreach (var (stationId, ppSlots) in ppAssignments)
        {
            if (updatedAssignments.TryGetValue(stationId, out var stationAssignment))
            {
                // The existing station record is copied with its pad slots set; its plate slots,
                // confidence and outcomes are unchanged.
                updatedAssignments[stationId] = stationAssignment with
                {
                    PressurePadSlots = ppSlots.ToImmutableArray()
                };
            }
        }

        // Leftover pad ids are appended after the plate ids; their DeviceOutcomes are not touched.
        var updatedUnassignedIds = fpResult.UnassignedDeviceIds
            .AddRange(finalUnassignedPpIds);

        return fpResult with
        {
            StationAssignments = updatedAssignments.ToImmutable(),
            UnassignedDeviceIds = updatedUnassignedIds
        };
    }

    /// <summary>
    /// Per-station size matching, without the recall-anchor gate. It declines when several
    /// positions share one size, when any plate's size does not parse, or when a position stays
    /// empty. With zero positions it returns a result with no slots and every plate as NoStation.
    /// Plates take positions greedily in input order, matching both axes without rotation. The
    /// completion pass then gives the last open position to the first unmatched plate. Example:
    /// positions 400x600, 600x900 and 500x500 with plates 400x600, 600x900 and 450x450 fill all
    /// three.
    /// </summary>
    private PlateDistributionResult? TrySizeBasedForStation(
        StationInput station,
        List<SensorPlateDeviceForcePlate> compatibleDevices)
    {
        var positionSizes = station.Positions.Select(p => (Pos: p, Size: p.Size.Size)).ToList();
        var distinctSizes = positionSizes.Select(p => p.Size).Distinct(new Length2dApproxComparer()).Count();

        if (distinctSizes <= 1 && station.Positions.Count > 1)
        {
            return null;
        }

        var deviceSizes = new List<(SensorPlateDeviceForcePlate Device, Length2d Size)>();

        foreach (var fp in compatibleDevices)
        {
            if (ForcePlateIdentifierTorbetro.TryParseFromIdentifier(fp.Identifier, out _, out _, out var size))
            {
                deviceSizes.Add((fp, size));
            }
            else
            {
                return null;
            }
        }

        var slots = new List<PlateSlotAssignment>();
        var usedPositions = new HashSet<Guid>();
        var assignedDevices = new HashSet<string>();

        foreach (var (device, deviceSize) in deviceSizes)
        {
            foreach (var (pos, posSize) in positionSizes)
            {
                if (usedPositions.Contains(pos.LayoutDeviceId))
                {
                    continue;
                }

                if (SizeMatchesWithTolerance(deviceSize, posSize))
                {
                    var deviceId = device.Identifier.ToStringId();
                    slots.Add(new PlateSlotAssignment(
                        deviceId,
                        pos.LayoutDeviceId,
                        pos.Name,
                        PlateSlotSource.Automatic,
                        this._timeProvider.GetUtcNow().UtcDateTime,
                        AutoAssignConfidence.Confirmed));
                    usedPositions.Add(pos.LayoutDeviceId);
                    assignedDevices.Add(deviceId);
                    break;
                }
            }
        }

        // Completion pass: when all other positions matched by size, the remaining device
        // takes the remaining position even if its size differs.
        if (slots.Count == station.Positions.Count - 1
            && compatibleDevices.Count - assignedDevices.Count >= 1
            && station.Positions.Count - usedPositions.Count == 1)
        {
            var remainingDevice = compatibleDevices.First(d => !assignedDevices.Contains(d.Identifier.ToStringId()));
            var remainingPosition = station.Positions.First(p => !usedPositions.Contains(p.LayoutDeviceId));
            var deviceId = remainingDevice.Identifier.ToStringId();

            slots.Add(new PlateSlotAssignment(
                deviceId,
                remainingPosition.LayoutDeviceId,
                remainingPosition.Name,
                PlateSlotSource.Automatic,
                this._timeProvider.GetUtcNow().UtcDateTime,
                AutoAssignConfidence.Confirmed));
            assignedDevices.Add(deviceId);
        }

        if (slots.Count == station.Positions.Count)
        {
            return BuildSingleStationResult(station, slots, compatibleDevices, AutoAssignConfidence.Confirmed);
        }

        return null;
    }

    /// <summary>
    /// Builds a multi-station result from partial or no recall. Recalled stations keep their slots;
    /// other stations start empty, with every position marked NeedsAssignment. Solver edges for
    /// plates that are already recalled or placed are skipped, and each other edge becomes a
    /// MassAssignment slot. When an edge lands on a station, its confidence is recomputed from its
    /// slots alone. Plates left over get reason NeedsAssignment, not NoStation.
    /// </summary>
    private PlateDistributionResult HandleMultiStationAmbiguous(
        IReadOnlyList<StationInput> stations,
        RecallResult recall,
        List<SensorPlateDeviceForcePlate> compatibleDevices)
    {
        var deviceOutcomes = ImmutableDictionary.CreateBuilder<string, DeviceOutcome>();
        var stationAssignments = ImmutableDictionary.CreateBuilder<Guid, StationAssignment>();

        var assignedDeviceIds = new HashSet<string>(recall.RecalledDeviceIds);

        foreach (var station in stations)
        {
            if (recall.RecalledAssignments.TryGetValue(station.StationId, out var recallSlots))
            {
                stationAssignments[station.StationId] = new StationAssignment
                {
                    Slots = recallSlots.ToImmutableArray(),
                    Confidence = AutoAssignConfidence.Confirmed,
                    PositionOutcomes = recallSlots
                        .Select(s => new PositionOutcome
                        {
                            PositionId = s.LayoutPositionId!.Value,
                            Reason = DeviceOutcomeReason.Assigned
                        })
                        .ToImmutableArray()
                };

                foreach (var slot in recallSlots)
                {
                    deviceOutcomes[slot.DeviceIdentifier] = new DeviceOutcome
                    {
                        DeviceId = slot.DeviceIdentifier,
                        Reason = DeviceOutcomeReason.Assigned,
                        AssignedStationId = station.StationId
                    };
                }

                continue;
            }

            stationAssignments[station.StationId] = new StationAssignment
            {
                Slots = ImmutableArray<PlateSlotAssignment>.Empty,
                Confidence = AutoAssignConfidence.NeedsAssignment,
                PositionOutcomes = station.Positions
                    .Select(p => new PositionOutcome
                    {
                        PositionId = p.LayoutDeviceId,
                        Reason = DeviceOutcomeReason.NeedsAssignment
                    })
                    .ToImmutableArray()
            };
        }

        // The solver receives anchors for all stations, including recalled ones.
        var edges = BuildRecallAnchors(stations, compatibleDevices);
        foreach (var edge in PlateDistributionSolver.Solve(stations, compatibleDevices, edges))
        {
            if (assignedDeviceIds.Contains(edge.DeviceId))
            {
                continue;
            }

            var slot = new PlateSlotAssignment(
                edge.DeviceId,
                edge.SlotPositionId,
                edge.SlotName,
                PlateSlotSource.MassAssignment,
                this._timeProvider.GetUtcNow().UtcDateTime,
                AutoAssignConfidence.Confirmed);

            assignedDeviceIds.Add(edge.DeviceId);

            if (stationAssignments.TryGetValue(edge.StationId, out var existing))
            {
                var newSlots = existing.Slots.Add(slot);

                // The position's NeedsAssignment outcome is replaced by Assigned, keeping one
                // outcome per position.
                var newOutcomes = existing.PositionOutcomes
                    .Where(o => o.PositionId != edge.SlotPositionId)
                    .Append(new PositionOutcome
                    {
                        PositionId = edge.SlotPositionId,
                        Reason = DeviceOutcomeReason.Assigned
                    })
                    .ToImmutableArray();

                // The result is Confirmed when all of the station's slots are Confirmed, even if
                // some positions are still open. A recalled manual slot with another confidence
                // makes it NeedsAssignment.
                stationAssignments[edge.StationId] = existing with
                {
                    Slots = newSlots,
                    Confidence = newSlots.All(s => s.Confidence == AutoAssignConfidence.Confirmed)
                        ? AutoAssignConfidence.Confirmed
                        : AutoAssignConfidence.NeedsAssignment,
                    PositionOutcomes = newOutcomes
                };
            }

            deviceOutcomes[edge.DeviceId] = new DeviceOutcome
            {
                DeviceId = edge.DeviceId,
                Reason = DeviceOutcomeReason.Assigned,
                AssignedStationId = edge.StationId
            };
        }

        foreach (var device in compatibleDevices)
        {
            var id = device.Identifier.ToStringId();
            if (!assignedDeviceIds.Contains(id))
            {
                deviceOutcomes[id] = new DeviceOutcome
                {
                    DeviceId = id,
                    Reason = DeviceOutcomeReason.NeedsAssignment
                };
            }
        }

        return new PlateDistributionResult
        {
            StationAssignments = stationAssignments.ToImmutable(),
            UnassignedDeviceIds = compatibleDevices
                .Select(fp => fp.Identifier.ToStringId())
                .Where(id => !assignedDeviceIds.Contains(id))
                .ToImmutableArray(),
            DeviceOutcomes = deviceOutcomes.ToImmutable()
        };
    }

    /// <summary>
    /// Wraps one station's slots into a result with the given confidence. Every slot's plate id
    /// gets an Assigned outcome, including ids carried from history for plates that are not
    /// connected. Compatible plates without a slot get NoStation and are listed as unassigned.
    /// Position outcomes exist only for slots with a position, so open positions have no entry
    /// here. Slot ids are compared to plate ids exactly, case included.
    /// </summary>
    private static PlateDistributionResult BuildSingleStationResult(
        StationInput station,
        List<PlateSlotAssignment> slots,
        List<SensorPlateDeviceForcePlate> compatibleDevices,
        AutoAssignConfidence stationConfidence)
    {
        var assignedIds = new HashSet<string>(slots.Select(s => s.DeviceIdentifier));
        var deviceOutcomes = ImmutableDictionary.CreateBuilder<string, DeviceOutcome>();

        foreach (var slot in slots)
        {
            deviceOutcomes[slot.DeviceIdentifier] = new DeviceOutcome
            {
                DeviceId = slot.DeviceIdentifier,
                Reason = DeviceOutcomeReason.Assigned,
                AssignedStationId = station.StationId
            };
        }

        foreach (var id in compatibleDevices.Select(fp => fp.Identifier.ToStringId()).Where(id => !assignedIds.Contains(id)))
        {
            deviceOutcomes[id] = new DeviceOutcome
            {
                DeviceId = id,
                Reason = DeviceOutcomeReason.NoStation
            };
        }

        var positionOutcomes = slots
            .Where(s => s.LayoutPositionId.HasValue)
            .Select(s => new PositionOutcome
            {
                PositionId = s.LayoutPositionId!.Value,
                Reason = DeviceOutcomeReason.Assigned
            })
            .ToImmutableArray();

        return new PlateDistributionResult
        {
            StationAssignments = ImmutableDictionary.CreateRange(new[]
            {
                KeyValuePair.Create(station.StationId, new StationAssignment
                {
                    Slots = slots.ToImmutableArray(),
                    Confidence = stationConfidence,
                    PositionOutcomes = positionOutcomes
                })
            }),
            UnassignedDeviceIds = compatibleDevices
                .Select(fp => fp.Identifier.ToStringId())
                .Where(id => !assignedIds.Contains(id))
                .ToImmutableArray(),
            DeviceOutcomes = deviceOutcomes.ToImmutable()
        };
    }

    /// <summary>
    /// Result for several stations with a version that is not multi-force: no slots, every station
    /// NeedsAssignment with each position listed, and every compatible plate unassigned with reason
    /// NeedsAssignment.
    /// </summary>
    private static PlateDistributionResult AmbiguousSinglePlateResult(
        IReadOnlyList<StationInput> stations,
        List<SensorPlateDeviceForcePlate> compatibleDevices)
    {
        var deviceOutcomes = ImmutableDictionary.CreateBuilder<string, DeviceOutcome>();
        var stationAssignments = ImmutableDictionary.CreateBuilder<Guid, StationAssignment>();

        foreach (var station in stations)
        {
            stationAssignments[station.StationId] = new StationAssignment
            {
                Slots = ImmutableArray<PlateSlotAssignment>.Empty,
                Confidence = AutoAssignConfidence.NeedsAssignment,
                PositionOutcomes = station.Positions
                    .Select(p => new PositionOutcome
                    {
                        PositionId = p.LayoutDeviceId,
                        Reason = DeviceOutcomeReason.NeedsAssignment
                    })
                    .ToImmutableArray()
            };
        }

        foreach (var device in compatibleDevices)
        {
            var id = device.Identifier.ToStringId();
            deviceOutcomes[id] = new DeviceOutcome
            {
                DeviceId = id,
                Reason = DeviceOutcomeReason.NeedsAssignment
            };
        }

        var allDeviceIds = compatibleDevices
            .Select(fp => fp.Identifier.ToStringId())
            .ToImmutableArray();

        return new PlateDistributionResult
        {
            StationAssignments = stationAssignments.ToImmutable(),
            UnassignedDeviceIds = allDeviceIds,
            DeviceOutcomes = deviceOutcomes.ToImmutable()
        };
    }

    /// <summary>
    /// Adds pads to an ambiguous result without placing them: each pad gets a NeedsAssignment
    /// outcome and its id is appended to the unassigned list. Station entries are left as they are.
    /// </summary>
    private static PlateDistributionResult AmbiguousSinglePlateResultWithPps(
        PlateDistributionResult fpResult,
        IReadOnlyCollection<SensorPlateDevicePressurePad> pressurePads)
    {
        if (pressurePads.Count == 0)
        {
            return fpResult;
        }

        var deviceOutcomes = fpResult.DeviceOutcomes.ToBuilder();

        foreach (var pp in pressurePads)
        {
            var id = pp.Identifier.ToStringId();
            deviceOutcomes[id] = new DeviceOutcome
            {
                DeviceId = id,
                Reason = DeviceOutcomeReason.NeedsAssignment
            };
        }

        var ppIds = pressurePads.Select(pp => pp.Identifier.ToStringId()).ToImmutableArray();

        return fpResult with
        {
            UnassignedDeviceIds = fpResult.UnassignedDeviceIds.AddRange(ppIds),
            DeviceOutcomes = deviceOutcomes.ToImmutable()
        };
    }

    /// <summary>
    /// Result with nothing placed: plates get NoStation, and each station gets an empty
    /// NeedsAssignment entry listing all its positions. Pads, when given, are only added to the
    /// unassigned ids and get no outcome.
    /// </summary>
    private static PlateDistributionResult NoneResult(
        IReadOnlyList<StationInput> stations,
        IReadOnlyCollection<SensorPlateDeviceForcePlate> devices,
        IReadOnlyCollection<SensorPlateDevicePressurePad>? pressurePads = null)
    {
        var deviceOutcomes = devices.ToImmutableDictionary(
            d => d.Identifier.ToStringId(),
            d => new DeviceOutcome { DeviceId = d.Identifier.ToStringId(), Reason = DeviceOutcomeReason.NoStation });

        var stationAssignments = stations.ToImmutableDictionary(
            s => s.StationId,
            s => new StationAssignment
            {
                Slots = ImmutableArray<PlateSlotAssignment>.Empty,
                Confidence = AutoAssignConfidence.NeedsAssignment,
                PositionOutcomes = s.Positions
                    .Select(p => new PositionOutcome { PositionId = p.LayoutDeviceId, Reason = DeviceOutcomeReason.NeedsAssignment })
                    .ToImmutableArray()
            });

        var unassignedIds = devices.Select(d => d.Identifier.ToStringId()).ToList();
        if (pressurePads is not null && pressurePads.Count > 0)
        {
            unassignedIds.AddRange(pressurePads.Select(pp => pp.Identifier.ToStringId()));
        }

        return new PlateDistributionResult
        {
            StationAssignments = stationAssignments,
            UnassignedDeviceIds = ImmutableArray.ToImmutableArray(unassignedIds),
            DeviceOutcomes = deviceOutcomes
        };
    }

    /// <summary>
    /// Places leftover pads across stations by shape and tells the caller whether to run the
    /// fallback: false means declined, and true means handled even if no pad was placed. It
    /// declines when the version has no pads, no pad is left over, no leftover pad has a known
    /// shape, or, with no pad history anywhere, some pad's shape is unknown. Only pairs that every
    /// maximum matching uses are assigned, so interchangeable pads stay unassigned.
    /// </summary>
    private bool TryPropagateResidualPpByShape(
        IReadOnlyList<StationInput> stations,
        IReadOnlyCollection<SensorPlateDevicePressurePad> pressurePads,
        Dictionary<Guid, List<PlateSlotAssignment>> ppAssignments,
        HashSet<string> assignedPpIds,
        ISensorPlateVersion? version)
    {
        if (version != null && version.NumPressurePads == 0)
        {
            return false;
        }

        var effectiveCap = EffectivePpCap(version);
        var unassignedPpDevices = pressurePads.Where(pp => !assignedPpIds.Contains(pp.Identifier.ToStringId())).ToList();

        if (unassignedPpDevices.Count == 0)
        {
            return false;
        }

        var deviceShapes = unassignedPpDevices.Select(pp => (Device: pp, Shape: PressurePadIdentifierBodiTrak.TryGetSize(pp.Identifier))).ToList();

        if (deviceShapes.All(p => !p.Shape.HasValue))
        {
            return false;
        }

        // Open slots are listed station by station, in input order. A slot's index in this list is
        // the slot index the matching uses.
        var allOpenSlots = stations.SelectMany(s =>
        {
            var alreadyCount = ppAssignments.TryGetValue(s.StationId, out var existing) ? existing.Count : 0;
            var remaining = Math.Max(0, effectiveCap - alreadyCount);

            // The station's own pad positions are offered after those already taken, limited to
            // the remaining cap, and carry a shape.
            if (s.PpPositions.Count > 0)
            {
                // Skipping alreadyCount positions lines up with ResolvePpSlotPosition, which gave
                // the first slots the first station pad positions by index. Fewer positions than
                // the remaining cap means fewer slots are offered.
                return s.PpPositions.Skip(alreadyCount).Take(remaining).Select(pos =>
                    (StationId: s.StationId, PosId: (Guid?)pos.LayoutDeviceId, PosName: pos.Name, Shape: (Length2d?)pos.Size.Size));
            }

            // Without station pad positions, slots are indexed from alreadyCount. Their ids come
            // from the version layout, or are null beyond it, and their shape is unknown.
            return Enumerable.Range(alreadyCount, remaining).Select(slotIndex =>
            {
                var (resolvedId, resolvedName) = ResolvePpSlotPosition(s, version, slotIndex);
                return (StationId: s.StationId, PosId: resolvedId, PosName: resolvedName, Shape: (Length2d?)null);
            });
        }).ToList();

        // No open slot gives true, so the one-pad fallback is skipped as well.
        if (allOpenSlots.Count == 0)
        {
            return true;
        }

        // Without PP history on any station, every device must report a shape;
        // otherwise fall through to the single-device-single-slot heuristic.
        var anyStationHasPpHistory = ppAssignments.Values.Any(slots => slots.Count > 0);

        if (!anyStationHasPpHistory)
        {
            var anyNull = deviceShapes.Any(p => !p.Shape.HasValue);

            if (anyNull)
            {
                return false;
            }
        }

        var deviceCount = deviceShapes.Count;
        var slotCount = allOpenSlots.Count;

        // Indices into deviceShapes and allOpenSlots form the bipartite graph.
        var edges = new List<(int DeviceIdx, int SlotIdx)>();

        for (var di = 0; di < deviceCount; di++)
        {
            var deviceShape = deviceShapes[di].Shape;

            for (var si = 0; si < slotCount; si++)
            {
                var slotShape = allOpenSlots[si].Shape;

                // A pair is allowed when either shape is unknown or the shapes match up to a
                // 90-degree turn.
                if (!deviceShape.HasValue || !slotShape.HasValue || RotationInvariantMatchPp(deviceShape.Value, slotShape.Value))
                {
                    edges.Add((di, si));
                }
            }
        }

        var matching = PpBipartiteMatching(deviceCount, slotCount, edges);
        var matchCount = matching.Count;

        // No pair is possible; the method still returns true, so the fallback is not tried.
        if (matchCount == 0)
        {
            return true;
        }

        // A matched pair is forced when dropping its edge lowers the maximum matching size, since
        // then every maximum matching uses it. Example: pads A 400x600 and B 600x900 with slots
        // 600x400 and 900x600 have only the edges A–slot1 and B–slot2, so both are forced and
        // placed. With two pads of one shape and two slots of that shape, each edge can be swapped
        // out without loss, so neither pad is placed.
        foreach (var (di, si) in matching)
        {
            var edgesExcluding = edges.Where(e => e.DeviceIdx != di || e.SlotIdx != si).ToList();

            if (PpBipartiteMatching(deviceCount, slotCount, edgesExcluding).Count < matchCount)
            {
                var slot = allOpenSlots[si];
                var deviceId = deviceShapes[di].Device.Identifier.ToStringId();

                if (!assignedPpIds.Contains(deviceId))
                {
                    // Slots placed here are MassAssignment with Confirmed confidence. The matching
                    // lists pairs by slot index, so each station's new slots are appended in slot
                    // order.
                    ppAssignments[slot.StationId].Add(new PlateSlotAssignment(
                        deviceId,
                        slot.PosId,
                        slot.PosName,
                        PlateSlotSource.MassAssignment,
                        this._timeProvider.GetUtcNow().UtcDateTime,
                        AutoAssignConfidence.Confirmed,
                        IsPressurePad: true));
                    assignedPpIds.Add(deviceId);
                }
            }
        }

        return true;
    }

    /// <summary>
    /// Compares long side with long side and short side with short side, each strictly within 2 mm,
    /// so a pad matches a slot turned by 90 degrees. Example: 600x400 against 401x599 compares 600
    /// with 599 and 400 with 401, both 1 mm apart, so they match.
    /// </summary>
    private static bool RotationInvariantMatchPp(Length2d a, Length2d b)
    {
        var aLong = Math.Max(a.X.Millimeters, a.Y.Millimeters);
        var aShort = Math.Min(a.X.Millimeters, a.Y.Millimeters);
        var bLong = Math.Max(b.X.Millimeters, b.Y.Millimeters);
        var bShort = Math.Min(b.X.Millimeters, b.Y.Millimeters);

        return Math.Abs(aLong - bLong) < SizeToleranceMm && Math.Abs(aShort - bShort) < SizeToleranceMm;
    }

    /// <summary>
    /// Maximum bipartite matching by augmenting paths: each device in turn searches for a slot,
    /// moving earlier devices along an alternating path when that frees one. Edge indices must lie
    /// within the given counts. The cost is about devices times edges. Pairs are returned in slot
    /// index order.
    /// </summary>
    private static List<(int Device, int Slot)> PpBipartiteMatching(int deviceCount, int slotCount, List<(int Device, int Slot)> edges)
    {
        var adj = new List<int>[deviceCount];

        for (var i = 0; i < deviceCount; i++)
        {
            adj[i] = new List<int>();
        }

        foreach (var (di, si) in edges)
        {
            adj[di].Add(si);
        }

        var matchSlot = new int[slotCount];
        Array.Fill(matchSlot, -1);

        for (var di = 0; di < deviceCount; di++)
        {
            // Visited marks are reset for each device, so each search may revisit slots that
            // earlier searches tried.
            var visited = new bool[slotCount];
            PpMatchDfs(di, adj, matchSlot, visited);
        }

        // Reconstruct result pairs from matchSlot: matchSlot[slotIdx] = deviceIdx
        var result = new List<(int DeviceIdx, int SlotIdx)>();

        for (var si = 0; si < slotCount; si++)
        {
            if (matchSlot[si] >= 0)
            {
                result.Add((matchSlot[si], si));
            }
        }

        return result;
    }

    /// <summary>
    /// Tries each slot of device di at most once per search. A free slot is taken; a held slot is
    /// taken if its current device can move to another unvisited slot. Example: device 0 holds slot
    /// 0, device 1 fits only slot 0, and device 0 also fits slot 1, so device 0 moves to slot 1 and
    /// device 1 takes slot 0.
    /// </summary>
    private static bool PpMatchDfs(int di, List<int>[] adj, int[] matchSlot, bool[] visited)
    {
        foreach (var si in adj[di])
        {
            if (!visited[si])
            {
                visited[si] = true;

                if (matchSlot[si] == -1 || PpMatchDfs(matchSlot[si], adj, matchSlot, visited))
                {
                    matchSlot[si] = di;
                    return true;
                }
            }
        }

        return false;
    }

    /// <summary>
    /// Fallback for several stations. It acts only when exactly one pad is unplaced and exactly one
    /// station is below its cap, so there is no choice to make. The pad gets that station's next
    /// slot position by index, as MassAssignment with Confirmed confidence. Versions reporting zero
    /// pads are skipped, even though the cap treats them as 1.
    /// </summary>
    private void TryPropagateResidualPp(
        IReadOnlyList<StationInput> stations,
        IReadOnlyCollection<SensorPlateDevicePressurePad> pressurePads,
        Dictionary<Guid, List<PlateSlotAssignment>> ppAssignments,
        HashSet<string> assignedPpIds,
        ISensorPlateVersion? version)
    {
        if (version != null && version.NumPressurePads == 0)
        {
            return;
        }

        var effectiveCap = EffectivePpCap(version);
        var unassignedPpDevices = pressurePads.Where(pp => !assignedPpIds.Contains(pp.Identifier.ToStringId())).ToList();

        if (unassignedPpDevices.Count != 1)
        {
            return;
        }

        // Only stations with a pad list entry count as open; AssignPressurePadsToResult creates an
        // entry for each station before this runs.
        var openStations = stations.Where(s =>
            ppAssignments.TryGetValue(s.StationId, out var slots) && slots.Count < effectiveCap).ToList();

        if (openStations.Count != 1)
        {
            return;
        }

        var station = openStations[0];
        var ppDevice = unassignedPpDevices[0];
        var deviceId = ppDevice.Identifier.ToStringId();

        var stationSlots = ppAssignments[station.StationId];
        var (resolvedId, resolvedName) = ResolvePpSlotPosition(station, version, stationSlots.Count);

        stationSlots.Add(new PlateSlotAssignment(
            deviceId,
            resolvedId,
            resolvedName,
            PlateSlotSource.MassAssignment,
            this._timeProvider.GetUtcNow().UtcDateTime,
            AutoAssignConfidence.Confirmed,
            IsPressurePad: true));
        assignedPpIds.Add(deviceId);
    }

    /// <summary>
    /// Resolves (position id, name) for a PP slot: the station's PP positions by slot index first,
    /// then the version's PP layout position ids by slot index (without a name). When neither
    /// covers the slot index, no position is returned.
    /// </summary>
    private static (Guid? PositionId, string PositionName) ResolvePpSlotPosition(StationInput station, ISensorPlateVersion? version, int slotIndex)
    {
        if (slotIndex < 0)
        {
            return (null, string.Empty);
        }

        if (slotIndex < station.PpPositions.Count)
        {
            var prior = station.PpPositions[slotIndex];
            return (prior.LayoutDeviceId, prior.Name);
        }

        if (version == null!)
        {
            return (null, string.Empty);
        }

        var layoutIds = version.GetPressurePadLayoutPositionIds();

        if (slotIndex >= layoutIds.Count)
        {
            return (null, string.Empty);
        }

        return (layoutIds[slotIndex], string.Empty);
    }

    /// <summary>
    /// Pad slots allowed per station: the version's pad count when it is positive, otherwise 1,
    /// including when there is no version. Example: 2 pads give 2, and 0 gives 1.
    /// </summary>
    private static int EffectivePpCap(ISensorPlateVersion? version)
    {
        if (version is null)
        {
            return 1;
        }

        return version.NumPressurePads > 0 ? version.NumPressurePads : 1;
    }

    /// <summary>
    /// True if both dimensions match within tolerance.
    /// </summary>
    private static bool SizeMatchesWithTolerance(Length2d a, Length2d b)
    {
        return Math.Abs(a.X.Millimeters - b.X.Millimeters) < SizeToleranceMm
            && Math.Abs(a.Y.Millimeters - b.Y.Millimeters) < SizeToleranceMm;
    }

    /// <summary>
    /// Compares Length2d VOs with tolerance for deduplication.
    /// </summary>
    private sealed class Length2dApproxComparer : IEqualityComparer<Length2d>
    {
        public bool Equals(Length2d a, Length2d b)
        {
            return SizeMatchesWithTolerance(a, b);
        }

        public int GetHashCode(Length2d obj)
        {
            // Hashes the size on a grid of tolerance-wide cells per axis by dividing by 2 mm and
            // rounding; for example 600 x 400 mm lands in cells 300 and 200.
            var x = (int)Math.Round(obj.X.Millimeters / SizeToleranceMm);
            var y = (int)Math.Round(obj.Y.Millimeters / SizeToleranceMm);
            return HashCode.Combine(x, y);
        }
    }

    /// <summary>
    /// Recall outcome passed between the distribution paths: its kind, the slots of each recalled
    /// station keyed by station id, and the plate ids those slots use. Stations that were not
    /// recalled have no key.
    /// </summary>
    private sealed record RecallResult(
        RecallType Type,
        Dictionary<Guid, List<PlateSlotAssignment>> RecalledAssignments,
        HashSet<string> RecalledDeviceIds);

    /// <summary>
    /// Full means every station was recalled, Partial means at least one but not all, and None
    /// means no station was.
    /// </summary>
    private enum RecallType
    {
        Full,
        Partial,
        None
    }
}
