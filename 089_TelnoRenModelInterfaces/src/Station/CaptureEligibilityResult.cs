using System.Collections.Immutable;

namespace TelnoRen.Model.Interfaces.Station;

/// <summary>
/// Result of a capture eligibility check: either eligible, or the reasons
/// capture is blocked.
/// </summary>
public sealed record CaptureEligibilityResult
{
    /// <summary>
    /// The record does not link this flag to BlockReasons, so callers that build one should keep
    /// them consistent.
    /// </summary>
    public required bool IsEligible { get; init; }

    public required ImmutableArray<CaptureBlockReason> BlockReasons { get; init; }

    /// <summary>
    /// A single shared instance that holds an empty, non-default reason array.
    /// </summary>
    public static CaptureEligibilityResult Eligible { get; } = new()
    {
        IsEligible = true,
        BlockReasons = ImmutableArray<CaptureBlockReason>.Empty,
    };
}
