namespace MelraLin.Video.Core;
/// <summary>
/// White balance on the LINEAR light of your backbuffer -- which is why it slots in after the format
/// fix: correcting neutral before your looks' S-curves/highlight rolloffs is what makes hue pushes
/// stop going green/cyan (they're shifting by luma through a non-linear process; here the neutrals are
/// already on the same scale as everything downstream).
/// Per-channel gains are normalized so luma is invariant -- mode can shift hue, never exposure.
/// </summary>
/// <param name="Mode"> <para>AutoGrayWorld: gains normalize the scene's own average to gray.
///      Kills color cast only if the scene really averages gray -- fails massively on one-dominant-color
///      scenes (sports: the jersey IS the average).</para>
///      <para>AutoShadesOfGray</para>
///      <para>AutoMasked: average is restricted to a subject mask, so the jersey stops voting as gray --
///      the common sports case.</para>
///      <para>Manual: you set GainR/G/B and Kelvin directly (full authority). With a mask bound this is the best of both.</para>
///      <para>KelvinLocked: destination is a Planckian blackbody path -- warmth/coolness only, never
///      green/magenta. The safest auto for human subjects (faces live on it; green skin is the
///      forbidden hue) and for offline grading where subjects come under varied lighting.</para></param>
/// <param name="GainR">
/// Used when <see cref="Mode"/> is Manual.
/// Raw gains, before luma normalization. 1/1/1 = untouched.
/// </param>
/// <param name="Kelvin">
/// Used when <see cref="Mode"/> is Manual.
/// Manual/KelvinLocked target: 2000 candle-flame ... 6500 D65 ... 11000 shade.
/// </param>
/// <param name="TintDuv">Manual/KelvinLocked tint along the Planckian locus: +magenta / -green. Use sparingly and mask it if it takes effect</param>
/// <param name="MinkowskiP">
/// Illuminant estimator exponent. Minkowski family over Lab a*/b*: 1 = gray world (playing field's
/// green dominates the mean), 6 = the high-p zone that ignores most of the image's biggest
/// offender, infinity = white patch (channel maxima).
/// Ignored in Manual/AutoMasked-with-no-mask/KelvinLocked modes.
/// </param>
/// <param name="WhitePatchPercent">
/// Fraction of pixels (by Lab L) the estimator considers. 1.0 = all; 0.02-0.05 = brightest 2-5% --
/// keeps the pass on bright-but-not-blown pixels (specular highlights are usually the WRONG color
/// and drag the estimate). Defaults to 0.1.
/// </param>
/// <param name="UseBradford">
/// If we were correcting real camera RGB this would need to actually pick a preferred cone-response color matrix to shift colors TO. We're not.
/// </param>
/// <param name="LinearizeSRgb">
/// Use false for HDR/linear sources.
/// true if your source is sRGB-encoded and came in via the 8-bit passthrough fallback. The gains you
/// want are in LINEAR light, so the pass linearizes first and divides straight: exact for any power curve,
/// near-zero arithmetic, and perceptually superior to scaling in the gamma domain.
/// Leave false once your format fix is universal.
/// </param>
/// <param name="Strength">
/// One dial for everything: 0 = bypass, 1 = full.
/// The pass skips itself when gains resolve to ~1 -- but Automode costs a frame drain, so turn it off for live preview.
/// </param>
public sealed record VideoWhiteBalanceFilter
{
    /// <summary>
    /// Defaults: shades-of-gray auto mode, p = 6, the brightest 10% of pixels, sRGB input
    /// linearized, full strength; gains of 1/1/1 and 6500 K only matter in Manual or KelvinLocked
    /// modes.
    /// </summary>
    public VideoWhiteBalanceFilter()
    {
        Mode = WhiteBalanceMode.Auto_ShadesOfGray;
        GainR = 1;
        GainG = 1;
        GainB = 1;
        Kelvin = 6500;
        // Higher p weights the estimate toward the strongest values; 1 behaves as gray world, so 6
        // keeps one dominant color from setting the average.
        MinkowskiP = 6;
        // 0.1 is wider than the 2-5% range suggested for avoiding speculars, trading some
        // highlight sensitivity for a steadier estimate.
        WhitePatchPercent = .1f;
        UseBradford = true;
        // True assumes sRGB-encoded 8-bit input; HDR or already linear sources need false, or they
        // get linearized twice.
        LinearizeSRgb = true;
        // Strength 1 applies the full correction; 0 bypasses the pass entirely.
        Strength = 1;
    }
    public WhiteBalanceMode Mode { get; init; }
    public float GainR { get; init; }
    public float GainG { get; init; }
    public float GainB { get; init; }
    public float Kelvin { get; init; }
    /// <summary>
    /// Left at 0 by default, so no green/magenta shift unless set.
    /// </summary>
    public float TintDuv { get; init; }
    public int MinkowskiP { get; init; }
    public double WhitePatchPercent { get; init; }
    public bool UseBradford { get; init; }
    public bool LinearizeSRgb { get; init; }
    public float Strength { get; init; }
}
