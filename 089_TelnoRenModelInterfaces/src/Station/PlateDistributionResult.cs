/*
 * Bundles a distribution across stations: assignments keyed by station id, device ids left over,
 * outcomes keyed by device id, and amplifier conflicts keyed by string.
 */
using System.Collections.Immutable;

namespace TelnoRen.Model.Interfaces.Station;

public sealed record PlateDistributionResult
{
    public required ImmutableDictionary<Guid, StationAssignment> StationAssignments { get; init; }
    public required ImmutableArray<string>                       UnassignedDeviceIds { get; init; }
    public required ImmutableDictionary<string, DeviceOutcome>   DeviceOutcomes      { get; init; }
    /// <summary>
    /// Not required and defaults to empty, so the Empty instance below can leave it out.
    /// </summary>
    public ImmutableDictionary<string, AmplifierConflict>        AmplifierConflicts { get; init; }
        = ImmutableDictionary<string, AmplifierConflict>.Empty;

    /// <summary>
    /// A shared instance with every collection empty, reusable because all its collections are
    /// immutable.
    /// </summary>
    public static PlateDistributionResult Empty { get; } = new()
    {
        StationAssignments  = ImmutableDictionary<Guid, StationAssignment>.Empty,
        UnassignedDeviceIds = ImmutableArray<string>.Empty,
        DeviceOutcomes      = ImmutableDictionary<string, DeviceOutcome>.Empty,
    };
}
