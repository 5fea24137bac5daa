namespace MelraLin.Video.Core;

/// <summary>
/// Apply "Guided Filter (gf)" enhancement of naturally occurring details in Video frame by video decoding pipeline
/// even low-light, dark, underexposed, noisy video stream.
/// Can be used in a sequence of filters.
/// Should be applied with high change that you didn't want effect.
/// Gives harmful effect on high resolution images/video frames.
/// See: https://www.ri.cmu.edu/pub_files/2013/6/GuidedFilter_pami_tip_v1-libre.pdf
/// </summary>
public sealed record VideoGuidedDetailEnhanceFilter
{
   /// <summary>Overall guidance intensity. Good range: 0.3 … 1.2</summary>
   public float Strength { get; init; } = 1.0f;

   /// <summary>Guided filter radius (pixels). Larger = smoother base/structure. Good range: 4.0 … 12.0</summary>
   public int Radius { get; init; } = 6;

   /// <summary>Edge protection (ε). Smaller = preserves edges more; larger = smoother. Good range: 0.0001 … 0.01</summary>
   public float Epsilon { get; init; } = 0.001f;

   /// <summary>Protects saturation from being driven to <c>[0,1]</c> gamut edges.
   /// Good range: 0.0 … 0.3 (typical 0.15)</summary>
   public float SaturationGuard { get; init; } = 0.15f;

   /// <summary>Simple soft-coring threshold that suppresses residual detail amplification on flat areas (noise).
   /// Good range: 0.002 … 0.03</summary>
   public float NoiseSigma { get; init; } = 0.01f;
}
