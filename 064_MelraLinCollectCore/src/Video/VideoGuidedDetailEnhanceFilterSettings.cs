using System.ComponentModel;
using System.Runtime.Serialization;
using MelraLin.Video.Core;

namespace MelraLin.Collect.Core.Video;

/// <summary>
/// A high-end, content-adaptive "unsharp-style" sharpening filter
/// that boosts local detail based on luma local contrast, 
/// while applying a protective mask so smooth areas don’t amplify noise.
/// Speciality is edge and small detail enhancement without a halo.
/// </summary>
public class VideoGuidedDetailEnhanceFilterSettings
{

#nullable disable
    /// <summary>
    /// A Custom profile is left as loaded. A named profile whose loaded values differ becomes
    /// Custom and keeps those values; it is never changed to another preset.
    /// </summary>
    [OnDeserialized]
    private void OnDeserialized(StreamingContext context)
    {
        // Validate profile on deserialization - if not custom, verify it matches
        if (Profile != GuidedDetailEnhanceProfile.Custom)
        {
            if (!MatchesCurrentProfile())
            {
                Profile = GuidedDetailEnhanceProfile.Custom;
            }
        }
    }
#nullable restore

    /// <summary>
    /// All presets share Radius 6, Epsilon 0.001 and SaturationGuard 0.15. Light and Standard
    /// differ only in Strength (0.8 against 1.0), and the 0.01 tolerance keeps them apart.
    /// </summary>
    private bool MatchesCurrentProfile()
    {
        return Profile switch
        {
            GuidedDetailEnhanceProfile.Light =>
                Math.Abs(Strength - 0.8f) < 0.01f &&
                Radius == 6 &&
                Math.Abs(Epsilon - 0.001f) < 0.000001f &&
                Math.Abs(SaturationGuard - 0.15f) < 0.01f &&
                Math.Abs(NoiseSigma - 0.01f) < 0.001f,

            GuidedDetailEnhanceProfile.Standard =>
                Math.Abs(Strength - 1.0f) < 0.01f &&
                Radius == 6 &&
                Math.Abs(Epsilon - 0.001f) < 0.000001f &&
                Math.Abs(SaturationGuard - 0.15f) < 0.01f &&
                Math.Abs(NoiseSigma - 0.01f) < 0.001f,

            GuidedDetailEnhanceProfile.Strong =>
                Math.Abs(Strength - 1.5f) < 0.01f &&
                Radius == 6 &&
                Math.Abs(Epsilon - 0.001f) < 0.000001f &&
                Math.Abs(SaturationGuard - 0.15f) < 0.01f &&
                Math.Abs(NoiseSigma - 0.012f) < 0.001f,

            GuidedDetailEnhanceProfile.Heavy =>
                Math.Abs(Strength - 2.0f) < 0.01f &&
                Radius == 6 &&
                Math.Abs(Epsilon - 0.001f) < 0.000001f &&
                Math.Abs(SaturationGuard - 0.15f) < 0.01f &&
                Math.Abs(NoiseSigma - 0.015f) < 0.001f,

            GuidedDetailEnhanceProfile.Custom =>
                true, // Custom profile matches anything

            _ => false
        };
    }
    /// <summary>
    /// Equal to the Standard preset, so a fresh instance passes MatchesCurrentProfile.
    /// </summary>
    public VideoGuidedDetailEnhanceFilterSettings()
    {
        Strength = 1f;
        Radius = 6;
        Epsilon = 0.001f;
        SaturationGuard = 0.15f;
        NoiseSigma = 0.01f;
        Profile = GuidedDetailEnhanceProfile.Standard;
    }

    /// <summary>
    /// Filter enable/disable (UI-specific, maps to GpuGraphLifecycleController GuidedDetailEnhanceEnabled property).
    /// </summary>
    public bool Enabled { get; set; }

    /// <summary>
    /// Overall enhancement strength (1.0-2.0).
    /// </summary>
    public float Strength { get; set; }

    /// <summary>
    /// Half-width of the sliding window (guided filter radius) (4-12).
    /// </summary>
    public int Radius { get; set; }

    /// <summary>
    /// Guided-filter smoothing/regularization (lower = sharper, higher = smoother baseline) (0.0002-0.005).
    /// </summary>
    public float Epsilon { get; set; }

    /// <summary>
    /// Saturation guard threshold (0.05-0.35).
    /// </summary>
    public float SaturationGuard { get; set; }

    /// <summary>
    /// Noise gating threshold (0.0-0.03).
    /// </summary>
    public float NoiseSigma { get; set; }

    /// <summary>
    /// Predefined profile preset that populates all technical parameters.
    /// </summary>
    [DefaultValue(GuidedDetailEnhanceProfile.Standard)]
    public GuidedDetailEnhanceProfile Profile { get; set; }

    /// <summary>
    /// Applies the selected profile by setting all technical parameters to their predefined values.
    /// Only applies if Profile is not Custom.
    /// </summary>
    public void ApplyProfile()
    {
        // Writes every field the match test checks. No setter re-validates, so direct edits never
        // change Profile until the next load.
        switch (Profile)
        {
            case GuidedDetailEnhanceProfile.Light:
                Strength = 0.8f;
                Radius = 6;
                Epsilon = 0.001f;
                SaturationGuard = 0.15f;
                NoiseSigma = 0.01f;
                break;
            case GuidedDetailEnhanceProfile.Standard:
                Strength = 1.0f;
                Radius = 6;
                Epsilon = 0.001f;
                SaturationGuard = 0.15f;
                NoiseSigma = 0.01f;
                break;
            case GuidedDetailEnhanceProfile.Strong:
                Strength = 1.5f;
                Radius = 6;
                Epsilon = 0.001f;
                SaturationGuard = 0.15f;
                NoiseSigma = 0.012f;
                break;
            case GuidedDetailEnhanceProfile.Heavy:
                Strength = 2.0f;
                Radius = 6;
                Epsilon = 0.001f;
                SaturationGuard = 0.15f;
                NoiseSigma = 0.015f;
                break;
            case GuidedDetailEnhanceProfile.Custom:
                // Don't change values for Custom
                break;
        }
    }

    /// <summary>
    /// Resets the profile to Standard and applies it.
    /// </summary>
    public void ResetToDefaults()
    {
        // Profile is set first because ApplyProfile reads it to choose the values.
        Profile = GuidedDetailEnhanceProfile.Standard;
        ApplyProfile();
    }
}
