namespace MelraLin.Video.Core;

/// <param name="Sharpness">Sharpening strength (negative blurs: -1 = heavy blur. Recommoned range -1 -> 2)</param>
/// <param name="EdgeStop">Edge level where protection kicks in. (0.1-0.4 typical; lower on low-contrast/noisy footage)</param>
/// <param name="HaloClamp">Cap on the halo amount (how bright/dark the ring can get)</param>
/// <param name="NoiseSigma">Noise gate applied to the blurred base. (0.005-0.03; raise it if noise is popping)</param>
/// <param name="SaturationGuard">
/// Reduce sharpen in pixels with HIGH saturation (pure/vivid colors). Colored fabric like colored
/// jerseys is the algorithm's main enemy -- its luma edges mismatch the near-equal chroma edges
/// and its hue shifts, AND the previous frame's noise on the fabric freezes
/// into a persistent pattern (temporal-noise -> stuck noise). This rolls the sharpen off smoothly
/// at saturation >= threshold - width, so flat (low-sat) colors keep their full punch -- it targets
/// the problem pixels instead of crushing all "vibrancy". 0 disables; the default is 0.05,
/// 0.15-0.2 strongly desaturated. Ease it off (0 -> 0.05 -> 0.1...) to find the result you want.
/// </param>
/// <param name="TapsX">
/// How far (in half-pixel steps) the blur samples reach. 5 = 10px radius, 4 = 8px, 3 = 6px.
/// Smaller = thinner/tighter detail boosts (less cost, smaller, softer halos).
/// </param>
/// <param name="TapsY">
/// Vertical reach of the blur, in the same steps as TapsX. 1 = a single horizontal row -- vertical
/// clarity then comes from the neighboring frames. When both are large, consider thinning TapsX down
/// since you're paying for two directions.
/// </param>
/// <param name="ShowEdges">Shows the detected edges instead of the sharpened image.</param>
public sealed record VideoUnsharpV2Filter
{
    /// <summary>
    /// The defaults give full-strength sharpening with a 10px blur reach in both directions; the
    /// saturation guard is left on at its mildest useful setting.
    /// </summary>
    public VideoUnsharpV2Filter()
    {
        Sharpness = 1;
        EdgeStop = 0.25f;
        HaloClamp = 0.3f;
        NoiseSigma = 0.01f;
        SaturationGuard = 0.05f;
        // 5 half-pixel steps gives a 10px radius in each direction, the most costly of the
        // documented sizes.
        TapsX = 5;
        TapsY = 5;
    }
    public float Sharpness { get; init; }
    public float EdgeStop { get; init; }
    public float HaloClamp { get; init; }
    public float NoiseSigma { get; init; }
    public float SaturationGuard { get; init; }
    public int TapsX { get; init; }
    public int TapsY { get; init; }
	/// <summary>
	/// Off by default so the filter outputs the sharpened image rather than the edge map.
	/// </summary>
	public bool ShowEdges { get; init; } = false;

}
