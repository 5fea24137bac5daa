namespace MelraLin.MotionCatalyst.DomainModel.Analysis.ShaftFitting.PelviRa;

/// <summary>
/// Lightweight (time, value) pair.
/// </summary>
public sealed record DataPointAggregation
{
    /// <summary>Sample time.</summary>
    public TimeSpan? Time { get; init; }

    /// <summary>Numeric value at that sample.</summary>
    public double? Value { get; init; }
}
