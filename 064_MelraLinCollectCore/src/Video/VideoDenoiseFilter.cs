/*
 * Carries tuning values for a denoise filter as an immutable record, with one shared preset
 * instance.
 */
namespace MelraLin.Collect.Core.Video;

public sealed record VideoDenoiseFilter {
	/// <summary>
	/// Shared preset values; a plain new instance instead has every float at zero and WindowRadius
	/// at 1.
	/// </summary>
	public static readonly VideoDenoiseFilter SaneDefaults = new VideoDenoiseFilter {
		NoiseLevel = 0.2f,
		LerpCoefficient = 0.8f,
		WeightThreshold = 0.05f,
		CounterThreshold = 0.05f,
		GaussianSigma = 2.0f,
		WindowRadius = 3
	};

	public float NoiseLevel { get; init; }
	public float LerpCoefficient { get; init; }
	public float WeightThreshold { get; init; }
	public float CounterThreshold { get; init; }
	public float GaussianSigma { get; init; }
	public int WindowRadius { get; init; } = 1;
}
