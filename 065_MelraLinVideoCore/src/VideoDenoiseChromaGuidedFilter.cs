/*
 * Immutable tunables for chroma-guided denoising, starting at fixed defaults and changed through
 * object initializers or with expressions.
 */
namespace MelraLin.Video.Core;

/// <summary>
/// Tunables for the chroma-guided denoise filter.
/// </summary>
public sealed record VideoDenoiseChromaGuidedFilter
{
    public int Radius { get; init; } = 2;
    public float SigmaSpatial { get; init; } = 2f;
    public float SigmaRange { get; init; } = 0.08f;
    public float LumaAlpha { get; init; } = 0.25f;
    public float ChromaAlpha { get; init; } = 1f;
    public float EdgeStop { get; init; } = 0.2f;
}
