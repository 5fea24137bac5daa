namespace MelraLin.Video.Core;

/// <summary>
/// Radius, Eps and Detail all grow from Light to Heavy (values: VideoGuidedDetailEnhanceFilterSettings.ApplyProfile).
/// </summary>
public enum GuidedDetailEnhanceProfile
{
    /// <summary>
    /// Light preset.
    /// </summary>
    Light,
    /// <summary>
    /// Standard preset.
    /// </summary>
    Standard,
    /// <summary>
    /// Strong preset.
    /// </summary>
    Strong,
    /// <summary>
    /// Heavy preset.
    /// </summary>
    Heavy,
    /// <summary>
    /// Custom adjustments beyond preset parameters.
    /// </summary>
    Custom
}
