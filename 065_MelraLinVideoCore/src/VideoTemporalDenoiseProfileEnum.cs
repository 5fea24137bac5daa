namespace MelraLin.Video.Core;

/// <summary>
/// Custom is last, after the presets.
/// </summary>
public enum VideoTemporalDenoiseProfileEnum
{
    Low,
    Balanced,
    Strong,
    Extreme,
    Custom,
    Soft,
    // Presets of the video filters' temporal denoiser (041): new ones, then aliases.
    Bitstep,
    Default,
    Gentle = Soft,
    Medium = Balanced,
}
