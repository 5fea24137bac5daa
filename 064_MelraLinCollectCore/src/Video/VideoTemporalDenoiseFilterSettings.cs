/*
 * Holds the tunable parameters of a temporal denoise filter, grouped into named profiles.
 * ApplyProfile overwrites the six numeric values and the history flag with the selected profile's
 * preset. After deserialization, the values are checked against the stored profile, and Profile is
 * switched to Custom if any value is off by 0.01 or more. Enabled and DebugMode are never part of
 * a profile.
 */
using System;
using System.ComponentModel;
using System.Runtime.Serialization;
using MelraLin.Video.Core;

namespace MelraLin.Collect.Core.Video;

public class VideoTemporalDenoiseFilterSettings
{
    /// <summary>
    /// The starting values equal the Balanced preset, so a fresh instance already matches its
    /// profile. Enabled starts false.
    /// </summary>
    public VideoTemporalDenoiseFilterSettings()
    {
        Strength = 0.9f;
        SigmaMotion = 0.08f;
        MinBlend = 0.04f;
        MaxBlend = 0.8f;
        ClampK = 0.015f;
        EdgeStop = 0.24f;
        UseFilteredHistory = true;
        Profile = VideoTemporalDenoiseProfileEnum.Balanced;
    }

    public bool Enabled { get; set; }

    public float Strength { get; set; }

    public float SigmaMotion { get; set; }

    public float MinBlend { get; set; }

    public float MaxBlend { get; set; }

    public float ClampK { get; set; }

    public float EdgeStop { get; set; }

    public bool UseFilteredHistory { get; set; }

    public VideoTemporalDenoiseDebugModeEnum DebugMode { get; set; }

    [DefaultValue(VideoTemporalDenoiseProfileEnum.Balanced)]
    public VideoTemporalDenoiseProfileEnum Profile { get; set; }

    /// <summary>
    /// Custom, or any value not listed, leaves every field unchanged. Set Profile before calling
    /// this.
    /// </summary>
    public void ApplyProfile()
    {
        switch (Profile)
        {
            case VideoTemporalDenoiseProfileEnum.Soft:
                Strength = 0.7f;
                SigmaMotion = 0.1f;
                MinBlend = 0.0f;
                MaxBlend = 0.65f;
                ClampK = 0.0f;
                EdgeStop = 0.26f;
                UseFilteredHistory = true;
                break;

            case VideoTemporalDenoiseProfileEnum.Balanced:
                Strength = 0.9f;
                SigmaMotion = 0.08f;
                MinBlend = 0.04f;
                MaxBlend = 0.8f;
                ClampK = 0.015f;
                EdgeStop = 0.24f;
                UseFilteredHistory = true;
                break;

            case VideoTemporalDenoiseProfileEnum.Strong:
                Strength = 1.3f;
                SigmaMotion = 0.05f;
                MinBlend = 0.0f;
                MaxBlend = 0.88f;
                ClampK = 0.015f;
                EdgeStop = 0.2f;
                UseFilteredHistory = true;
                break;

            case VideoTemporalDenoiseProfileEnum.Extreme:
                Strength = 1.5f;
                SigmaMotion = 0.04f;
                MinBlend = 0.0f;
                MaxBlend = 0.92f;
                ClampK = 0.018f;
                EdgeStop = 0.18f;
                UseFilteredHistory = true;
                break;
        }
    }

    /// <summary>
    /// Runs after deserialization by serializers that honor OnDeserializedAttribute. It relabels a
    /// preset as Custom when its saved values have been edited.
    /// </summary>
    [OnDeserialized]
    private void OnDeserialized(StreamingContext context)
    {
        if (Profile == VideoTemporalDenoiseProfileEnum.Custom)
            return;

        // Only infer profile CUSTOM if values don't match the selected profile.
        if (!MatchesCurrentProfile())
        {
            Profile = VideoTemporalDenoiseProfileEnum.Custom;
        }
    }

    private bool MatchesCurrentProfile()
    {
        // Each float must be within 0.01 of the preset. For example, a Balanced profile loaded
        // with Strength 0.95 differs by 0.05, so it becomes Custom. Because the tolerance is
        // larger than ClampK's own preset values, ClampK 0.005 still matches Soft's 0.0.
        var matches = Profile switch
        {
            VideoTemporalDenoiseProfileEnum.Soft =>
                Math.Abs(Strength - 0.7f) < 0.01f &&
                Math.Abs(SigmaMotion - 0.1f) < 0.01f &&
                Math.Abs(MinBlend - 0.0f) < 0.01f &&
                Math.Abs(MaxBlend - 0.65f) < 0.01f &&
                Math.Abs(ClampK - 0.0f) < 0.01f &&
                Math.Abs(EdgeStop - 0.26f) < 0.01f &&
                UseFilteredHistory,

            VideoTemporalDenoiseProfileEnum.Balanced =>
                Math.Abs(Strength - 0.9f) < 0.01f &&
                Math.Abs(SigmaMotion - 0.08f) < 0.01f &&
                Math.Abs(MinBlend - 0.04f) < 0.01f &&
                Math.Abs(MaxBlend - 0.8f) < 0.01f &&
                Math.Abs(ClampK - 0.015f) < 0.01f &&
                Math.Abs(EdgeStop - 0.24f) < 0.01f &&
                UseFilteredHistory,

            VideoTemporalDenoiseProfileEnum.Strong =>
                Math.Abs(Strength - 1.3f) < 0.01f &&
                Math.Abs(SigmaMotion - 0.05f) < 0.01f &&
                Math.Abs(MinBlend - 0.0f) < 0.01f &&
                Math.Abs(MaxBlend - 0.88f) < 0.01f &&
                Math.Abs(ClampK - 0.015f) < 0.01f &&
                Math.Abs(EdgeStop - 0.2f) < 0.01f &&
                UseFilteredHistory,

            VideoTemporalDenoiseProfileEnum.Extreme =>
                Math.Abs(Strength - 1.5f) < 0.01f &&
                Math.Abs(SigmaMotion - 0.04f) < 0.01f &&
                Math.Abs(MinBlend - 0.0f) < 0.01f &&
                Math.Abs(MaxBlend - 0.92f) < 0.01f &&
                Math.Abs(ClampK - 0.018f) < 0.01f &&
                Math.Abs(EdgeStop - 0.18f) < 0.01f &&
                UseFilteredHistory,

            VideoTemporalDenoiseProfileEnum.Custom => true,
            _ => false
        };
        return matches;
    }
    
    /// <summary>
    /// Enabled is left as it was; DebugMode is cleared and the Balanced values are reapplied.
    /// </summary>
    public void ResetToDefaults()
    {
        Profile = VideoTemporalDenoiseProfileEnum.Balanced;
        DebugMode = VideoTemporalDenoiseDebugModeEnum.None;
        ApplyProfile();
    }
}
