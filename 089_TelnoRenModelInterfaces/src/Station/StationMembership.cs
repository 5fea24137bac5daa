using System.Collections.Immutable;

namespace TelnoRen.Model.Interfaces.Station;

/// <summary>
/// The full mapping produced by <see cref="IStationMembershipService"/>:
/// which devices belong to which station, plus the unassigned and ambiguous
/// notes containers the operator still has to act on.
/// </summary>
/// <param name="StationToDeviceIds">
/// Device ids (canonical-lowercase) keyed by station <see cref="Guid"/>.
/// </param>
/// <param name="UnassignedDeviceIds">
/// Devices the admin hasn't dropped onto a station tile yet.
/// </param>
/// <param name="AmbiguousDeviceIds">
/// Devices whose membership resolved to multiple stations during the most
/// recent <c>Build()</c> — a data-integrity signal.
/// </param>
public sealed record StationMembership(
    ImmutableDictionary<Guid, ImmutableArray<string>> StationToDeviceIds,
    ImmutableArray<string> UnassignedDeviceIds,
    ImmutableArray<string> AmbiguousDeviceIds)
{
    /// <summary>
    /// Convenience accessor that never returns <c>null</c>. Returns an empty
    /// list for an unknown station id, so callers don't have to guard.
    /// </summary>
    public ImmutableArray<string> GetDeviceIds(Guid stationId) =>
        StationToDeviceIds.TryGetValue(stationId, out var ids)
            ? ids
            : ImmutableArray<string>.Empty;

    /// <summary>
    /// Shared instance for the no-stations case: no station keys and no unassigned or ambiguous
    /// devices. GetDeviceIds on it returns an empty array for every id. The arrays are
    /// ImmutableArray.Empty rather than default, so callers can enumerate them or read Length
    /// without hitting an uninitialized array.
    /// </summary>
    public static StationMembership Empty { get; } =
        new(ImmutableDictionary<Guid, ImmutableArray<string>>.Empty,
            ImmutableArray<string>.Empty,
            ImmutableArray<string>.Empty);
}
