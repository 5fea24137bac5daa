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
}
