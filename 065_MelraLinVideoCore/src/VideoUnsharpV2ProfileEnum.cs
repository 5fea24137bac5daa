namespace MelraLin.Video.Core;

/// <summary>
/// All presets use one 5x5 blur; threshold, residual and Sobel gain rise toward Extreme.
/// </summary>
public enum VideoUnsharpV2ProfileEnum
{
    /// <summary>
    /// Single 5x5 blur, RangeTHR=3, Residual=6, SobelGain=1 (minimal artifacts).
    /// </summary>
    Light,

    /// <summary>
    /// Single 5x5 blur, RangeTHR=10, Residual=12, SobelGain=3 (balanced sharpening + artifact suppression).
    /// </summary>
    Normal,

    /// <summary>
    /// Single 5x5 blur, RangeTHR=10, Residual=24, SobelGain=5 (strong sharpening with artifact suppression).
    /// </summary>
    Strong,

    /// <summary>
    /// Single 5x5 blur, RangeTHR=14, Residual=40, SobelGain=7 (maximum sharpening with artifact suppression).
    /// </summary>
    Extreme,

    /// <summary>
    /// Custom adjustments beyond preset parameters.
    /// </summary>
    Custom
}
