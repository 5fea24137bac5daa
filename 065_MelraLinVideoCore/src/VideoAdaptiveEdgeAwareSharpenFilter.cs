/*
 * Holds edge-aware sharpening settings as init-only properties with defaults, so a with-expression
 * copy changes single values while the rest stay as set.
 */
using System.Numerics;

namespace MelraLin.Video.Core;

public sealed record VideoAdaptiveEdgeAwareSharpenFilter()
{
	public AdaptiveFilterMode FilterMode { get; init; } = AdaptiveFilterMode.AGF;

	public int Radius { get; init; } = 5;

	public float SigmaSpatial { get; init; } = 3.0f;

	public float SigmaRange { get; init; } = 0.08f;

	public float Epsilon { get; init; } = 1e-3f;

	public float EdgeAdapt { get; init; } = 1.5f;

	public float SlopeBoost { get; init; } = 0.2f;

	public float Strength { get; init; } = 1.0f;

	public float SaturationGuard { get; init; } = 0.15f;

	public float NoiseSigma { get; init; } = 0.01f;
}
