namespace MelraLin.Video.Core;

/// <summary>
/// Parameters for CFA raw denoising using the 2x2 Green channel as a high-SNR luma reference.
/// Strongly recommended: run this BEFORE AhdDemosaic / NearestDemosaic to preserve detail and
/// reduce demosaic artifacts (colored speckles, zipper along edges). Works in-place on a Float CFA
/// row supplied by CfaRowProbeElement. Radius is in full-raw pixels and is run at 2x subsampling internally.
/// </summary>
public sealed record VideoRawDenoiseGreenGuidedFilter
{
    /// <summary>
    /// Per the summary, this radius is in full-raw pixels and runs at 2x subsampling, so the
    /// default of 2 covers about 1 sample on the 2x2 grid.
    /// </summary>
    public int Radius { get; init; } = 2;
    public bool UseSigmaMap { get; init; } = false;

    /// <summary>Noise standard deviation estimate (in normalized pixel units). Standard BM3D-like value ~0.016 for 14-bit.</summary>
    public float NoiseSigma { get; init; } = 0.016f;
    /// <summary>Regularization scale: eps = EpsK * sigma^2.</summary>
    public float EpsK { get; init; } = 1.9f;
    /// <summary>Edge stop threshold on |luma - guide|; larger = more aggressive smoothing.</summary>
    public float EdgeThreshold { get; init; } = 0.3f;
    /// <summary>Weight of green as a luma reference in edge detection (1-3 typical).</summary>
    public float GreenWeight { get; init; } = 1.0f;
    /// <summary>How strongly to denoise the Green channel itself (0=off; R/B always denoised).</summary>
    public float GreenDenoise { get; init; } = 0.25f;
    /// <summary>0..1. How strongly to blend toward guided-filtered RB.</summary>
    public float StrengthRB { get; init; } = 1.0f;
    /// <summary>
    /// This is kept lower than StrengthRB (0.35 vs 1.0) so green, the high-SNR guide, is smoothed
    /// less than R and B.
    /// </summary>
    public float StrengthG { get; init; } = 0.35f;
    /// <summary>Bright pixels above this raw level are left alone.</summary>
    public float SaturationGuard { get; init; } = 0.05f;
    /// <summary>Whether to use color clip/white balance weights on edge confidence.</summary>
    public bool UseLumaGating { get; init; } = true;
    /// <summary>
    /// Because this is a record, two instances compare equal only when this profile and every other
    /// setting match.
    /// </summary>
    public DenoiseProfile Profile { get; init; } = DenoiseProfile.Balanced;
}
