/*
 * Holds the parameters of the second unsharp filter, organized as named profiles like the denoise
 * settings. ApplyProfile writes a preset's seven values. After deserialization, any drift from the
 * stored profile's preset turns Profile into Custom. Enabled and ShowEdges are never part of a
 * profile, so they survive both ApplyProfile and the check.
 */
using System;
using System.ComponentModel;
using System.Runtime.Serialization;
using MelraLin.Video.Core;

namespace MelraLin.Collect.Core.Video;

/// <summary>
/// Settings for the Unsharp V2 filter.
/// </summary>
public class VideoUnsharpV2FilterSettings
{
    /// <summary>
    /// The starting values equal the Balanced preset, so a newly created instance matches its own
    /// profile.
    /// </summary>
    public VideoUnsharpV2FilterSettings()
    {
        Sharpness = 1.0f;
        EdgeStop = 0.25f;
        HaloClamp = 0.30f;
        NoiseSigma = 0.01f;
        SaturationGuard = 0.05f;
        TapsX = 5;
        TapsY = 5;
        Profile = VideoUnsharpV2ProfileEnum.Balanced;
    }

    /// <summary>Whether the V2 filter is enabled.</summary>
    public bool Enabled { get; set; }

    /// <summary>
    /// Visualize edge detection weights for tuning.
    /// </summary>
    public bool ShowEdges { get; set; }

    /// <summary>
    /// Overall sharpening strength. Default 1.0.
    /// </summary>
    public float Sharpness { get; set; }

    /// <summary>
    /// Minimum edge weight. Default 0.25.
    /// </summary>
    public float EdgeStop { get; set; }

    /// <summary>
    /// Halo suppression strength. Default 0.3.
    /// </summary>
    public float HaloClamp { get; set; }

    /// <summary>
    /// Noise reduction threshold. Default 0.01.
    /// </summary>
    public float NoiseSigma { get; set; }

    /// <summary>
    /// Saturation/Texture protection. Default 0.05.
    /// </summary>
    public float SaturationGuard { get; set; }

    /// <summary>Horizontal tap size. Default 5.</summary>
    public int TapsX { get; set; }

    /// <summary>Vertical tap size. Default 5.</summary>
    public int TapsY { get; set; }

    /// <summary>
    /// Marks Balanced as the default for components that read DefaultValueAttribute.
    /// </summary>
    [DefaultValue(VideoUnsharpV2ProfileEnum.Balanced)]
    public VideoUnsharpV2ProfileEnum Profile { get; set; }

    /// <summary>
    /// Custom, or any unlisted value, leaves all fields unchanged. Every preset sets both tap
    /// counts to 5.
    /// </summary>
    public void ApplyProfile()
    {
        switch (Profile)
        {
            case VideoUnsharpV2ProfileEnum.Soft:
                Sharpness = 0.75f;
                EdgeStop = 0.32f;
                HaloClamp = 0.38f;
                NoiseSigma = 0.009f;
                SaturationGuard = 0.06f;
                TapsX = 5;
                TapsY = 5;
                break;

            case VideoUnsharpV2ProfileEnum.Balanced:
                Sharpness = 1.0f;
                EdgeStop = 0.25f;
                HaloClamp = 0.30f;
                NoiseSigma = 0.010f;
                SaturationGuard = 0.05f;
                TapsX = 5;
                TapsY = 5;
                break;

            case VideoUnsharpV2ProfileEnum.Crisp:
                Sharpness = 1.5f;
                EdgeStop = 0.21f;
                HaloClamp = 0.26f;
                NoiseSigma = 0.013f;
                SaturationGuard = 0.05f;
                TapsX = 5;
                TapsY = 5;
                break;

            case VideoUnsharpV2ProfileEnum.Extreme:
                Sharpness = 2.2f;
                EdgeStop = 0.45f;
                HaloClamp = 0.45f;
                NoiseSigma = 0.010f;
                SaturationGuard = 0.04f;
                TapsX = 5;
                TapsY = 5;
                break;
        }
    }

    /// <summary>
    /// Runs after deserialization by serializers that honor OnDeserializedAttribute. It keeps the
    /// Custom label, or applies it when the saved values no longer fit the named preset.
    /// </summary>
    [OnDeserialized]
    private void OnDeserialized(StreamingContext context)
    {
        if (Profile == VideoUnsharpV2ProfileEnum.Custom)
            return;

        // Only infer profile CUSTOM if values don't match the selected profile.
        if (!MatchesCurrentProfile())
        {
            Profile = VideoUnsharpV2ProfileEnum.Custom;
        }
    }

    /// <summary>
    /// Most floats must be within 0.01 of the preset, but NoiseSigma must be within 0.001, and the
    /// tap counts must be exactly 5. For example, Balanced loaded with NoiseSigma 0.012 differs by
    /// 0.002, so it becomes Custom, while Sharpness 1.005 still matches.
    /// </summary>
    private bool MatchesCurrentProfile()
    {
        var matches = Profile switch
        {
            VideoUnsharpV2ProfileEnum.Soft =>
                Math.Abs(Sharpness - 0.75f) < 0.01f &&
                Math.Abs(EdgeStop - 0.32f) < 0.01f &&
                Math.Abs(HaloClamp - 0.38f) < 0.01f &&
                Math.Abs(NoiseSigma - 0.009f) < 0.001f &&
                Math.Abs(SaturationGuard - 0.06f) < 0.01f &&
                TapsX == 5 && TapsY == 5,

            VideoUnsharpV2ProfileEnum.Balanced =>
                Math.Abs(Sharpness - 1.0f) < 0.01f &&
                Math.Abs(EdgeStop - 0.25f) < 0.01f &&
                Math.Abs(HaloClamp - 0.30f) < 0.01f &&
                Math.Abs(NoiseSigma - 0.010f) < 0.001f &&
                Math.Abs(SaturationGuard - 0.05f) < 0.01f &&
                TapsX == 5 && TapsY == 5,

            VideoUnsharpV2ProfileEnum.Crisp =>
                Math.Abs(Sharpness - 1.5f) < 0.01f &&
                Math.Abs(EdgeStop - 0.21f) < 0.01f &&
                Math.Abs(HaloClamp - 0.26f) < 0.01f &&
                Math.Abs(NoiseSigma - 0.013f) < 0.001f &&
                Math.Abs(SaturationGuard - 0.05f) < 0.01f &&
                TapsX == 5 && TapsY == 5,

            VideoUnsharpV2ProfileEnum.Extreme =>
                Math.Abs(Sharpness - 2.2f) < 0.01f &&
                Math.Abs(EdgeStop - 0.45f) < 0.01f &&
                Math.Abs(HaloClamp - 0.45f) < 0.01f &&
                Math.Abs(NoiseSigma - 0.010f) < 0.001f &&
                Math.Abs(SaturationGuard - 0.04f) < 0.01f &&
                TapsX == 5 && TapsY == 5,

            VideoUnsharpV2ProfileEnum.Custom => true,
            _ => false
        };
        return matches;
    }
    
    /// <summary>
    /// Enabled is preserved, ShowEdges is turned off, and the Balanced values are written again.
    /// </summary>
    public void ResetToDefaults()
    {
        Profile = VideoUnsharpV2ProfileEnum.Balanced;
        ShowEdges = false;
        ApplyProfile();
    }
}
