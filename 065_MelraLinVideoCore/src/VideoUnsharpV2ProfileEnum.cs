namespace MelraLin.Video.Core;

/// <summary>
/// All presets use 5x5 taps; sharpness rises toward Extreme (values: VideoUnsharpV2FilterSettings.ApplyProfile).
/// </summary>
public enum VideoUnsharpV2ProfileEnum
{
    /// <summary>
    /// Light sharpening (Sharpness 0.75), minimal artifacts.
    /// </summary>
    Soft,

    /// <summary>
    /// Balanced sharpening (Sharpness 1.0) with artifact suppression.
    /// </summary>
    Balanced,

    /// <summary>
    /// Strong sharpening (Sharpness 1.5) with artifact suppression.
    /// </summary>
    Crisp,

    /// <summary>
    /// Maximum sharpening (Sharpness 2.2) with artifact suppression.
    /// </summary>
    Extreme,

    /// <summary>
    /// Custom adjustments beyond preset parameters.
    /// </summary>
    Custom
}
