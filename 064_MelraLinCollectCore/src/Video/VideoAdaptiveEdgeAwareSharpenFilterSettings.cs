/*
 * Holds the tuning values for an adaptive sharpen filter together with a Profile that labels which
 * preset they came from. The constructor writes the Standard preset directly, ApplyProfile copies
 * the preset chosen in Profile onto all ten tuning properties, and ResetToDefaults selects
 * Standard and then applies it. The properties are plain auto-properties, so editing one does not
 * change Profile; only OnDeserialized reconciles the label with the values. Each preset's numbers
 * are repeated in ApplyProfile and in both matching methods, and Standard's also in the
 * constructor, so every copy must agree.
 */
using System.ComponentModel;
using System.Runtime.Serialization;
using MelraLin.Video.Core;

namespace MelraLin.Collect.Core.Video;

/// <summary>
/// A high-end, content-adaptive "unsharp-style" sharpening filter
/// that boosts local detail (edges + texture) based on local contrast, 
/// while applying a protective mask so smooth areas don’t amplify noise.
/// </summary>
public class VideoAdaptiveEdgeAwareSharpenFilterSettings
{

#nullable disable
    /// <summary>
    /// Runs after a serializer that honours [OnDeserialized] has filled the properties. A Custom
    /// label is kept as it is; any other label is checked against the loaded values and, on
    /// mismatch, replaced by the preset that does match, or by Custom. Example: Profile Standard
    /// with Strength 1.0, EdgeAdapt 1.5 and the rest of Natural's values becomes Natural, while
    /// Standard values with Strength 1.3 match nothing and become Custom. The tuning values
    /// themselves are never changed here.
    /// </summary>
    [OnDeserialized]
    private void OnDeserialized(StreamingContext context)
    {
        // Validate profile on deserialization - if not custom, verify it matches
        if (Profile != AdaptiveEdgeAwareSharpenProfile.Custom)
        {
            // Strength differs by at least 0.2 between presets and is tested with a 0.01
            // tolerance, so loaded values can match at most one preset and the order of the checks
            // below does not change the outcome.
            if (!MatchesCurrentProfile())
            {
                // Profile values don't match the current property values
                // Determine which profile it actually matches, if any
                if (MatchesProfile(AdaptiveEdgeAwareSharpenProfile.Natural))
                {
                    Profile = AdaptiveEdgeAwareSharpenProfile.Natural;
                }
                else if (MatchesProfile(AdaptiveEdgeAwareSharpenProfile.Standard))
                {
                    Profile = AdaptiveEdgeAwareSharpenProfile.Standard;
                }
                else if (MatchesProfile(AdaptiveEdgeAwareSharpenProfile.Strong))
                {
                    Profile = AdaptiveEdgeAwareSharpenProfile.Strong;
                }
                else if (MatchesProfile(AdaptiveEdgeAwareSharpenProfile.Punchy))
                {
                    Profile = AdaptiveEdgeAwareSharpenProfile.Punchy;
                }
                else
                {
                    // No preset fits within tolerance, so the label falls back to Custom while the
                    // loaded values stay as they are.
                    Profile = AdaptiveEdgeAwareSharpenProfile.Custom;
                }
            }
        }
    }
#nullable restore

    /// <summary>
    /// Tests the current values against one preset's numbers whatever Profile says, which lets
    /// OnDeserialized find the preset the values really fit. FilterMode and Radius must be equal;
    /// most floats may differ by under 0.01, but NoiseSigma only by under 0.001 and Epsilon by
    /// under 0.000001, since a 0.01 tolerance would accept any Epsilon from 0 to 0.011. Example:
    /// Strength 1.205 still passes Standard because |1.205 - 1.2| = 0.005. Custom and any undefined
    /// enum value return false, so Custom is never reported as a match.
    /// </summary>
    private bool MatchesProfile(AdaptiveEdgeAwareSharpenProfile profileToCheck)
    {
        return profileToCheck switch
        {
            AdaptiveEdgeAwareSharpenProfile.Natural =>
                FilterMode == AdaptiveFilterMode.Gaussian &&
                Radius == 5 &&
                Math.Abs(SigmaSpatial - 3f) < 0.01f &&
                Math.Abs(SigmaRange - 0.08f) < 0.01f &&
                Math.Abs(Epsilon - 0.001f) < 0.000001f &&
                Math.Abs(EdgeAdapt - 1.5f) < 0.01f &&
                Math.Abs(SlopeBoost - 0.2f) < 0.01f &&
                Math.Abs(Strength - 1.0f) < 0.01f &&
                Math.Abs(SaturationGuard - 0.15f) < 0.01f &&
                Math.Abs(NoiseSigma - 0.01f) < 0.001f,

            AdaptiveEdgeAwareSharpenProfile.Standard =>
                FilterMode == AdaptiveFilterMode.Gaussian &&
                Radius == 5 &&
                Math.Abs(SigmaSpatial - 3f) < 0.01f &&
                Math.Abs(SigmaRange - 0.08f) < 0.01f &&
                Math.Abs(Epsilon - 0.001f) < 0.000001f &&
                Math.Abs(EdgeAdapt - 1.6f) < 0.01f &&
                Math.Abs(SlopeBoost - 0.22f) < 0.01f &&
                Math.Abs(Strength - 1.2f) < 0.01f &&
                Math.Abs(SaturationGuard - 0.16f) < 0.01f &&
                Math.Abs(NoiseSigma - 0.011f) < 0.001f,

            AdaptiveEdgeAwareSharpenProfile.Strong =>
                FilterMode == AdaptiveFilterMode.Gaussian &&
                Radius == 5 &&
                Math.Abs(SigmaSpatial - 3f) < 0.01f &&
                Math.Abs(SigmaRange - 0.08f) < 0.01f &&
                Math.Abs(Epsilon - 0.001f) < 0.000001f &&
                Math.Abs(EdgeAdapt - 1.8f) < 0.01f &&
                Math.Abs(SlopeBoost - 0.25f) < 0.01f &&
                Math.Abs(Strength - 1.4f) < 0.01f &&
                Math.Abs(SaturationGuard - 0.18f) < 0.01f &&
                Math.Abs(NoiseSigma - 0.012f) < 0.001f,

            AdaptiveEdgeAwareSharpenProfile.Punchy =>
                FilterMode == AdaptiveFilterMode.Gaussian &&
                Radius == 6 &&
                Math.Abs(SigmaSpatial - 3f) < 0.01f &&
                Math.Abs(SigmaRange - 0.08f) < 0.01f &&
                Math.Abs(Epsilon - 0.001f) < 0.000001f &&
                Math.Abs(EdgeAdapt - 2.0f) < 0.01f &&
                Math.Abs(SlopeBoost - 0.30f) < 0.01f &&
                Math.Abs(Strength - 2.0f) < 0.01f &&
                Math.Abs(SaturationGuard - 0.20f) < 0.01f &&
                Math.Abs(NoiseSigma - 0.015f) < 0.001f,

            _ => false
        };
    }

    /// <summary>
    /// Same per-preset test as MatchesProfile but keyed on the current Profile; here Custom returns
    /// true, so a Custom label always counts as consistent, and an undefined enum value returns
    /// false.
    /// </summary>
    private bool MatchesCurrentProfile()
    {
        return Profile switch
        {
            AdaptiveEdgeAwareSharpenProfile.Natural =>
                FilterMode == AdaptiveFilterMode.Gaussian &&
                Radius == 5 &&
                Math.Abs(SigmaSpatial - 3f) < 0.01f &&
                Math.Abs(SigmaRange - 0.08f) < 0.01f &&
                Math.Abs(Epsilon - 0.001f) < 0.000001f &&
                Math.Abs(EdgeAdapt - 1.5f) < 0.01f &&
                Math.Abs(SlopeBoost - 0.2f) < 0.01f &&
                Math.Abs(Strength - 1.0f) < 0.01f &&
                Math.Abs(SaturationGuard - 0.15f) < 0.01f &&
                Math.Abs(NoiseSigma - 0.01f) < 0.001f,

            AdaptiveEdgeAwareSharpenProfile.Standard =>
                FilterMode == AdaptiveFilterMode.Gaussian &&
                Radius == 5 &&
                Math.Abs(SigmaSpatial - 3f) < 0.01f &&
                Math.Abs(SigmaRange - 0.08f) < 0.01f &&
                Math.Abs(Epsilon - 0.001f) < 0.000001f &&
                Math.Abs(EdgeAdapt - 1.6f) < 0.01f &&
                Math.Abs(SlopeBoost - 0.22f) < 0.01f &&
                Math.Abs(Strength - 1.2f) < 0.01f &&
                Math.Abs(SaturationGuard - 0.16f) < 0.01f &&
                Math.Abs(NoiseSigma - 0.011f) < 0.001f,

            AdaptiveEdgeAwareSharpenProfile.Strong =>
                FilterMode == AdaptiveFilterMode.Gaussian &&
                Radius == 5 &&
                Math.Abs(SigmaSpatial - 3f) < 0.01f &&
                Math.Abs(SigmaRange - 0.08f) < 0.01f &&
                Math.Abs(Epsilon - 0.001f) < 0.000001f &&
                Math.Abs(EdgeAdapt - 1.8f) < 0.01f &&
                Math.Abs(SlopeBoost - 0.25f) < 0.01f &&
                Math.Abs(Strength - 1.4f) < 0.01f &&
                Math.Abs(SaturationGuard - 0.18f) < 0.01f &&
                Math.Abs(NoiseSigma - 0.012f) < 0.001f,

            AdaptiveEdgeAwareSharpenProfile.Punchy =>
                FilterMode == AdaptiveFilterMode.Gaussian &&
                Radius == 6 &&
                Math.Abs(SigmaSpatial - 3f) < 0.01f &&
                Math.Abs(SigmaRange - 0.08f) < 0.01f &&
                Math.Abs(Epsilon - 0.001f) < 0.000001f &&
                Math.Abs(EdgeAdapt - 2.0f) < 0.01f &&
                Math.Abs(SlopeBoost - 0.30f) < 0.01f &&
                Math.Abs(Strength - 2.0f) < 0.01f &&
                Math.Abs(SaturationGuard - 0.20f) < 0.01f &&
                Math.Abs(NoiseSigma - 0.015f) < 0.001f,

            AdaptiveEdgeAwareSharpenProfile.Custom =>
                true, // Custom profile matches anything

            _ => false
        };
    }
    /// <summary>
    /// Writes the Standard preset field by field rather than calling ApplyProfile; Enabled is left
    /// false, so a new instance is labelled Standard but switched off.
    /// </summary>
    public VideoAdaptiveEdgeAwareSharpenFilterSettings()
    {
        FilterMode = AdaptiveFilterMode.Gaussian;
        Radius = 5;
        SigmaSpatial = 3f;
        SigmaRange = 0.08f;
        Epsilon = 0.001f;
        EdgeAdapt = 1.6f;
        SlopeBoost = 0.22f;
        Strength = 1.2f;
        SaturationGuard = 0.16f;
        NoiseSigma = 0.011f;
        Profile = AdaptiveEdgeAwareSharpenProfile.Standard;
    }

    /// <summary>
    /// Filter enable/disable (UI-specific, maps to GpuGraphLifecycleController SharpenEnabled property).
    /// </summary>
    public bool Enabled { get; set; }

    /// <summary>
    /// Filter mode (Gaussian or Box) for the adaptive sharpen filter.
    /// </summary>
    public AdaptiveFilterMode FilterMode { get; set; }

    /// <summary>
    /// Kernel radius (2-8) for the adaptive sharpen filter.
    /// </summary>
    public int Radius { get; set; }

    /// <summary>
    /// Spatial Gaussian sigma (0.5-5.0) for spatial weighting.
    /// </summary>
    public float SigmaSpatial { get; set; }

    /// <summary>
    /// Range Gaussian sigma (0.02-0.30) for range weighting.
    /// </summary>
    public float SigmaRange { get; set; }

    /// <summary>
    /// Epsilon clamp (0.0002-0.01) for slope computation.
    /// </summary>
    public float Epsilon { get; set; }

    /// <summary>
    /// Edge adaptation (1.0-2.5) for edge-aware sharpening.
    /// </summary>
    public float EdgeAdapt { get; set; }

    /// <summary>
    /// Slope boost (0.05-0.60) for texture enhancement.
    /// </summary>
    public float SlopeBoost { get; set; }

    /// <summary>
    /// Adaptive sharpening strength multiplier. Higher values = stronger sharpening.
    /// </summary>
    public float Strength { get; set; }

    /// <summary>
    /// Saturation guard (0.05-0.40) to reduce saturated color sharpening.
    /// </summary>
    public float SaturationGuard { get; set; }

    /// <summary>
    /// Noise gating threshold (0.0-0.03) to reduce amplification in flat regions.
    /// </summary>
    public float NoiseSigma { get; set; }

    /// <summary>
    /// Predefined profile preset that populates all technical parameters.
    /// </summary>
    [DefaultValue(AdaptiveEdgeAwareSharpenProfile.Standard)]
    public AdaptiveEdgeAwareSharpenProfile Profile { get; set; }

    /// <summary>
    /// Applies the selected profile by setting all technical parameters to their predefined values.
    /// Only applies if Profile is not Custom.
    /// </summary>
    public void ApplyProfile()
    {
        // Overwrites every tuning property for the four named presets; Custom or an undefined
        // value leaves them all unchanged. Profile and Enabled are never touched, so with a named
        // Profile, calling this after hand edits discards those edits.
        switch (Profile)
        {
            case AdaptiveEdgeAwareSharpenProfile.Natural:
                FilterMode = AdaptiveFilterMode.Gaussian;
                Radius = 5;
                SigmaSpatial = 3f;
                SigmaRange = 0.08f;
                Epsilon = 0.001f;
                EdgeAdapt = 1.5f;
                SlopeBoost = 0.2f;
                Strength = 1.0f;
                SaturationGuard = 0.15f;
                NoiseSigma = 0.01f;
                break;
            case AdaptiveEdgeAwareSharpenProfile.Standard:
                FilterMode = AdaptiveFilterMode.Gaussian;
                Radius = 5;
                SigmaSpatial = 3f;
                SigmaRange = 0.08f;
                Epsilon = 0.001f;
                EdgeAdapt = 1.6f;
                SlopeBoost = 0.22f;
                Strength = 1.2f;
                SaturationGuard = 0.16f;
                NoiseSigma = 0.011f;
                break;
            case AdaptiveEdgeAwareSharpenProfile.Strong:
                FilterMode = AdaptiveFilterMode.Gaussian;
                Radius = 5;
                SigmaSpatial = 3f;
                SigmaRange = 0.08f;
                Epsilon = 0.001f;
                EdgeAdapt = 1.8f;
                SlopeBoost = 0.25f;
                Strength = 1.4f;
                SaturationGuard = 0.18f;
                NoiseSigma = 0.012f;
                break;
            // Punchy is the only preset with Radius 6; the other three share Radius 5 and differ
            // only in the last five values.
            case AdaptiveEdgeAwareSharpenProfile.Punchy:
                FilterMode = AdaptiveFilterMode.Gaussian;
                Radius = 6;
                SigmaSpatial = 3f;
                SigmaRange = 0.08f;
                Epsilon = 0.001f;
                EdgeAdapt = 2.0f;
                SlopeBoost = 0.30f;
                Strength = 2.0f;
                SaturationGuard = 0.20f;
                NoiseSigma = 0.015f;
                break;
            case AdaptiveEdgeAwareSharpenProfile.Custom:
                // Don't change values for Custom
                break;
        }
    }

    /// <summary>
    /// Resets the profile to Standard and applies it.
    /// </summary>
    public void ResetToDefaults()
    {
        // Profile is assigned first because ApplyProfile reads it to pick the values; Enabled
        // keeps its current state.
        Profile = AdaptiveEdgeAwareSharpenProfile.Standard;
        ApplyProfile();
    }
}
