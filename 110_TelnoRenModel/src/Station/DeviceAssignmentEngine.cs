namespace TelnoRen.Model.Station;

using MelraLin.Collect.Core.SensorPlate.Versions;
using TelnoRen.Model.Interfaces.Station;

/// <summary>
/// Pure function: given the current saved assignments and the live device list, returns the list of
/// auto-assignments that should be written/updated. Does not persist anything.
/// </summary>
/// <remarks>
/// <para>
/// FP positions are visited in <see cref="IMultiForceSensorPlateVersion.ForcePlates"/> order.
/// </para>
/// </remarks>
public sealed class DeviceAssignmentEngine
{
    /// <summary>
    /// Computes FP assignments for positions that currently have no assigned device. A position is
    /// assigned only when exactly one connected device is not yet assigned.
    /// </summary>
    public static IReadOnlyList<AutoAssignment> ComputeForcePlateAutoAssignments(
        Guid stationId,
        IReadOnlyList<PlateSlotAssignment> currentSlots,
        IMultiForceSensorPlateVersion multiVersion,
        IReadOnlyCollection<string> allConnectedDeviceIds,
        IReadOnlyCollection<string> allAssignedDeviceIds)
    {
        var result = new List<AutoAssignment>();

        // Positions already present in currentSlots are skipped whether or not they hold a device.
        foreach (var pos in multiVersion.ForcePlates)
        {
            // Only assign unoccupied positions.
            var existing = currentSlots.FirstOrDefault(s => s.LayoutPositionId == pos.LayoutDeviceId);
            if (existing is not null)
            {
                continue;
            }

            // Candidates are recomputed per position against the growing assigned set: with one
            // free device the first empty position takes it and later positions find none; with
            // two free devices nothing is assigned at all.
            var candidates = allConnectedDeviceIds
                .Where(id => !allAssignedDeviceIds.Contains(id))
                .ToList();

            if (candidates.Count == 1)
            {
                result.Add(new AutoAssignment(stationId, candidates[0], pos.LayoutDeviceId));
                // A fresh set each time leaves the caller's collection unmodified.
                allAssignedDeviceIds = new HashSet<string>(allAssignedDeviceIds) { candidates[0] };
            }
        }

        return result;
    }

    /// <summary>
    /// Computes a PP slot assignment when PP slots remain unfilled and exactly one connected pad is
    /// not yet assigned. Returns an empty list otherwise.
    /// </summary>
    public static IReadOnlyList<AutoAssignment> ComputePressurePadAutoAssignments(
        Guid stationId,
        IReadOnlyList<PlateSlotAssignment> currentPpSlots,
        int ppPerStation,
        IReadOnlyCollection<string> allConnectedPpIds,
        IReadOnlyCollection<string> allAssignedPpIds)
    {
        // Zero pressure-pad slots means the station takes none, so no proposal is made.
        if (ppPerStation == 0)
        {
            return [];
        }

        // All PP slots are already filled.
        if (currentPpSlots.Count >= ppPerStation)
        {
            return [];
        }

        var candidates = allConnectedPpIds
            .Where(id => !allAssignedPpIds.Contains(id))
            .ToList();

        if (candidates.Count == 1)
        {
            // Pressure pads carry no layout position, so only the kind identifies the slot.
            return [new AutoAssignment(stationId, candidates[0], null, DeviceKind.PressurePad)];
        }

        return [];
    }

    public readonly record struct AutoAssignment(
        Guid StationId,
        string DeviceId,
        Guid? LayoutPositionId = null,
        DeviceKind Kind = DeviceKind.ForcePlate);
}
