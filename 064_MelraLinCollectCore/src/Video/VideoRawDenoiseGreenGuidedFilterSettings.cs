/*
 * Holds green-guided denoise parameters that are normally set as a group from a named profile
 * rather than one by one. The constructor fills in the same values the Medium profile produces,
 * ApplyProfile overwrites the tuning fields from the current Profile, and ResetToDefaults picks
 * Medium and applies it. Enabled is not touched by either method.
 */
using MelraLin.Video.Core;

namespace MelraLin.Collect.Core.Video;

public class VideoRawDenoiseGreenGuidedFilterSettings
{
    public VideoRawDenoiseGreenGuidedFilterSettings()
    {
        Radius = 2;
        UseSigmaMap = false;
        NoiseSigma = 0.016f;
        EpsK = 1.9f;
        EdgeThreshold = 0.3f;
        GreenWeight = 1;
        GreenDenoise = 0.25f;
        StrengthRB = 1;
        StrengthG = 0.35f;
        SaturationGuard = 0.05f;
        Profile = DenoiseProfile.Medium;
    }

    public bool Enabled { get; set; }
    public int Radius { get; set; }
    public bool UseSigmaMap { get; set; }
    public float NoiseSigma { get; set; }
    public float EpsK { get; set; }
    public float EdgeThreshold { get; set; }
    public float GreenWeight { get; set; }
    public float GreenDenoise { get; set; }
    public float StrengthRB { get; set; }
    public float StrengthG { get; set; }
    public float SaturationGuard { get; set; }
    public bool UseLumaGating { get; set; }
    public DenoiseProfile Profile { get; set; }

    /// <summary>
    /// Reads Profile and assigns all eleven tuning properties from it, so values set by hand are
    /// lost; a Profile value outside the four cases leaves everything unchanged.
    /// </summary>
    public void ApplyProfile()
    {
        switch (Profile)
        {
            case DenoiseProfile.Light:
                Radius = 1;
                UseSigmaMap = false;
                NoiseSigma = 0.008f;
                EpsK = 1.6f;
                EdgeThreshold = 0.24f;
                GreenWeight = 0.9f;
                GreenDenoise = 0;
                StrengthRB = 0.75f;
                StrengthG = 0.1f;
                SaturationGuard = 0.05f;
                UseLumaGating = false;
                break;

            case DenoiseProfile.Medium:
                Radius = 2;
                UseSigmaMap = false;
                NoiseSigma = 0.016f;
                EpsK = 1.9f;
                EdgeThreshold = 0.3f;
                GreenWeight = 1;
                GreenDenoise = 0.25f;
                StrengthRB = 1;
                StrengthG = 0.35f;
                SaturationGuard = 0.05f;
                UseLumaGating = false;
                break;

            case DenoiseProfile.High:
                Radius = 3;
                UseSigmaMap = true;
                NoiseSigma = 0.028f;
                EpsK = 2;
                EdgeThreshold = 0.36f;
                GreenWeight = 1.2f;
                GreenDenoise = 0.35f;
                StrengthRB = 1.2f;
                StrengthG = 0.4f;
                SaturationGuard = 0.06f;
                UseLumaGating = false;
                break;

            // Safe is the only profile that turns on UseLumaGating and sets StrengthG to 0, and it
            // has the lowest StrengthRB (0.5).
            case DenoiseProfile.Safe:
                Radius = 1;
                UseSigmaMap = true;
                NoiseSigma = 0.01f;
                EpsK = 1.6f;
                EdgeThreshold = 0.2f;
                GreenWeight = 1;
                GreenDenoise = 0;
                StrengthRB = 0.5f;
                StrengthG = 0;
                SaturationGuard = 0.05f;
                UseLumaGating = true;
                break;
        }
    }

    /// <summary>
    /// Profile must be set before ApplyProfile runs, because the switch reads it; calling
    /// ApplyProfile first would reapply whatever profile was current.
    /// </summary>
    public void ResetToDefaults()
    {
        Profile = DenoiseProfile.Medium;
        ApplyProfile();
    }
}
