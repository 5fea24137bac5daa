namespace MelraLin.Video.Core;

/// <summary>
/// Demosaic choices; the default is defined below.
/// </summary>
public enum DemosaicAlgorithmEnum
{
    MHC,
    VNG,
    AHD,
    RCD,
    RCD_VNG,
    DLMMSE,
    MG,
    DDFAPD,
    Bilinear,
    RCDVNG = RCD_VNG, // name the video filters (041) use
    DirectionalGreenGuidedLMMSE = DLMMSE, // (041) directional LMMSE, green channel guided
}

public static class DemosaicAlgorithmDefaults
{
    /// <summary>
    /// RCD is the demosaic used when no choice is made.
    /// </summary>
    public const DemosaicAlgorithmEnum Default = DemosaicAlgorithmEnum.RCD;
}
