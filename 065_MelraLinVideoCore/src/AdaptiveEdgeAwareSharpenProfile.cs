namespace MelraLin.Video.Core;

/// <summary>
/// Preset values are set by VideoAdaptiveEdgeAwareSharpenFilterSettings.ApplyProfile; Custom means none of them apply.
/// </summary>
public enum AdaptiveEdgeAwareSharpenProfile
{
    /// <summary>
    /// Subtle sharpening (Radius 5, EdgeAdapt 1.5, Strength 1.0).
    /// </summary>
    Natural,

    /// <summary>
    /// Balanced sharpening (Radius 5, EdgeAdapt 1.6, Strength 1.2).
    /// </summary>
    Standard,

    /// <summary>
    /// Strong sharpening (Radius 5, EdgeAdapt 1.8, Strength 1.4).
    /// </summary>
    Strong,

    /// <summary>
    /// Maximum sharpening (Radius 6, EdgeAdapt 2.0, Strength 2.0).
    /// </summary>
    Punchy,

    /// <summary>
    /// Custom adjustments beyond preset parameters.
    /// </summary>
    Custom
}
