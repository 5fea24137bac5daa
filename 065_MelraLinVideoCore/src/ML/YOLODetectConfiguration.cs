namespace MelraLin.Video.Core.ML;

/// <summary>
/// Detection settings. Both thresholds are fractions, and each can be overridden per instance
/// through init.
/// </summary>
public sealed record YOLODetectConfiguration
{
    /// <summary>
    /// Threshold score, only predictions above this score will be returned
    /// </summary>
    public float ScoreThreshold { get; init; } = .1f;

    /// <summary>
    /// intersection over union, predictions overlapping this level are merged into one
    /// </summary>
    public float IoUThreshold { get; init; } = .6f;
}
