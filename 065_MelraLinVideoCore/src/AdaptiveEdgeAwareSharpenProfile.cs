namespace MelraLin.Video.Core;

/// <summary>
/// Preset numbers are given in each member comment; Custom means none of them apply.
/// </summary>
public enum AdaptiveEdgeAwareSharpenProfile
{
    /// <summary>
    /// Subtle halo control (Alpha 100, Strength 5, Threshold 110, Border 0).
    /// </summary>
    Light,

    /// <summary>
    /// Balanced sharpening (Alpha 92, Strength 24, Threshold 120, Border 2).
    /// </summary>
    Medium,

    /// <summary>
    /// Aggressive sharpening with halo control (Alpha 95, Strength 48, Threshold 160, Border 10).
    /// </summary>
    Strong,

    /// <summary>
    /// Maximum bounded enhancement (Alpha 100, Strength 64, Threshold 180, Border 0).
    /// </summary>
    Maximum,

    /// <summary>
    /// Custom adjustments beyond preset parameters.
    /// </summary>
    Custom
}
