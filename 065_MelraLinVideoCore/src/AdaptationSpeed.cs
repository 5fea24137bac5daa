namespace MelraLin.Video.Core;

/// <summary>
/// Listed from least to most adaptive; the documented interval scale and alpha rise with each step.
/// </summary>
public enum AdaptationSpeed
{
    /// <summary>
    /// Stable - minimal adaptation (0.5x intervals, 0.1 alpha)
    /// </summary>
    Stable,
    /// <summary>
    /// Slow - conservative adaptation (1.0x intervals, 0.15 alpha)
    /// </summary>
    Slow,
    /// <summary>
    /// Medium - balanced adaptation (2.0x intervals, 0.25 alpha)
    /// </summary>
    Medium,
    /// <summary>
    /// Fast - aggressive adaptation (3.0x intervals, 0.4 alpha)
    /// </summary>
    Fast
}
