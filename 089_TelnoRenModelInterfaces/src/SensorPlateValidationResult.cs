using System.Collections.Immutable;
using MelraLin.Collect.Core;
using MelraLin.Collect.Core.SensorPlate.Versions;

namespace TelnoRen.Model.Interfaces;

/// <summary>
/// IsValid is true only when Issues is empty; Valid() builds that case without the caller supplying
/// an empty array.
/// </summary>
public sealed record SensorPlateValidationResult
{
    public required ISensorPlateVersion SelectedVersion { get; init; }          // who/what was chosen?
    public required ImmutableArray<ValidationIssue> Issues { get; init; }       // why does it fail?

    public bool IsValid => Issues.Length == 0;                             // derived, no need to cache

    /// <summary>Factory for the happy path to avoid constructing empty arrays manually.</summary>
    public static SensorPlateValidationResult Valid(ISensorPlateVersion version) => new()
    {
        SelectedVersion = version,
        Issues = []
    };
}
