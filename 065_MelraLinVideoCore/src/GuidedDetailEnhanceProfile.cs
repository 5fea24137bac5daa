namespace MelraLin.Video.Core;

/// <summary>
/// Radius, Eps and Detail all grow from Subtle to Maximum.
/// </summary>
public enum GuidedDetailEnhanceProfile
{
    /// <summary>
    /// Subtle: Radius 8, Eps 0.02, Detail 0.3
    /// </summary>
    Subtle,
    /// <summary>
    /// Medium: Radius 12, Eps 0.05, Detail 0.5
    /// </summary>
    Medium,
    /// <summary>
    /// Strong: Radius 16, Eps 0.1, Detail 0.7
    /// </summary>
    Strong,
    /// <summary>
    /// Maximum: Radius 20, Eps 0.15, Detail 0.9
    /// </summary>
    Maximum,
    /// <summary>
    /// Custom adjustments beyond preset parameters.
    /// </summary>
    Custom
}
