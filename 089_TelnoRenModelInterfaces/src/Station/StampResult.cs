using System.Collections.Immutable;


#nullable enable

namespace TelnoRen.Model.Interfaces.Station;

/// <summary>
/// Result of a stamping pass: the stamped slots with their marker position, plus the slot
/// names that were not stamped.
/// </summary>
public sealed record StampResult(
        IReadOnlyList<(string SlotName, Guid MarkerPositionId)> Stamped,
        IReadOnlyList<string> Unstamped);
