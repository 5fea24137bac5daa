using System.Text.Json.Serialization;

using MelraLin.DomainModel.Core;

namespace MelraLin.MotionCatalyst.DomainModel.Analysis.KeyMetrics;

/// <summary>
/// Defines value ranges for a metric including validation bounds and target zones.
/// </summary>
public sealed record ValueRange
{
    /// <summary>
    /// Minimum valid value in the metric's display unit.
    /// Values below this are invalid.
    /// </summary>
    public double? ValidMin { get; init; }

    /// <summary>
    /// Maximum valid value in the metric's display unit.
    /// Values above this are invalid.
    /// </summary>
    public double? ValidMax { get; init; }

    /// <summary>
    /// Minimum target value in the metric's display unit.
    /// Values below this are outside the optimal range.
    /// </summary>
    public double? TargetMin { get; init; }

    /// <summary>
    /// Maximum target value in the metric's display unit.
    /// Values above this are outside the optimal range.
    /// </summary>
    public double? TargetMax { get; init; }

    /// <summary>
    /// Activities this range applies to.
    /// </summary>
    public IReadOnlyList< ActivityEnum> Activities { get; init; } = [];
}
