/*
 * Immutable denoise parameters with defaults; callers override single values through initializers
 * or with expressions, keeping the rest.
 */
namespace MelraLin.Video.Core;

public sealed record VideoDenoiseFilter
{
    public float NoiseLevel { get; init; } = 0.2f;
    public float LerpCoefficient { get; init; } = 0.8f;
    public float WeightThreshold { get; init; } = 0.05f;
    public float CounterThreshold { get; init; } = 0.05f;
    public float GaussianSigma { get; init; } = 2f;
    public int WindowRadius { get; init; } = 3;
}
