/*
 * Carries local tone mapping parameters as plain mutable properties with no change notification.
 * The constructor seeds a balanced setup, and ResetToDefaults returns the tuning values to it
 * while leaving mode, preset, debug and multi-scale choices alone.
 */
using MelraLin.Video.Core;

namespace MelraLin.Collect.Core.Video;

public class VideoLocalToneMapFilterSettings
{
    public VideoLocalToneMapFilterSettings()
    {
        Preset = VideoLocalToneMapFilter.Preset.Balanced;
        Algorithm = VideoLocalToneMapFilter.Mode.BilateralRetinex;
        BaseRadiusPx = 48;
        Strength = 1;
        DetailContrast = 1;
        ShadowBoost = 0.3f;
        HighlightCompress = 0.3f;
        MidtonePivot = 0.5f;
        EdgeStop = 0.25f;
        MinLocalGain = 0.5f;
        MaxLocalGain = 2;
        OperateOnLuma = true;
        ChrominancePreserve = 1;
        LocalVsGlobalBalance = 1;
        DebugMode = VideoLocalToneMapDebugModeEnum.Off;
        Enabled = false;
        SecondaryRadiusPx = 96;
        MultiScaleMix = 0.5f;
        GuidedEpsilon = 0.01f;
        TemporalBlend = 0;
        NoiseFloor = 0.01f;
        // These Default values feed ResetToDefaults: setting DefaultBaseRadiusPx to 64, for
        // example, makes the next reset set BaseRadiusPx to 64 instead of 48. DefaultPreset is not
        // read here.
        DefaultPreset = VideoLocalToneMapFilter.Preset.Balanced;
        DefaultBaseRadiusPx = 48;
        DefaultStrength = 1;
    }

    public VideoLocalToneMapFilter.Preset Preset { get; set; }
    public VideoLocalToneMapFilter.Mode Algorithm { get; set; }
    public float BaseRadiusPx { get; set; }
    public float Strength { get; set; }
    public float DetailContrast { get; set; }
    public float ShadowBoost { get; set; }
    public float HighlightCompress { get; set; }
    public float MidtonePivot { get; set; }
    public float EdgeStop { get; set; }
    public float MinLocalGain { get; set; }
    public float MaxLocalGain { get; set; }
    public bool OperateOnLuma { get; set; }
    public float ChrominancePreserve { get; set; }
    public float LocalVsGlobalBalance { get; set; }
    public VideoLocalToneMapDebugModeEnum DebugMode { get; set; }
    public bool Enabled { get; set; }
    public float SecondaryRadiusPx { get; set; }
    public float MultiScaleMix { get; set; }
    public float GuidedEpsilon { get; set; }
    public float TemporalBlend { get; set; }
    public float NoiseFloor { get; set; }
    public VideoLocalToneMapFilter.Preset DefaultPreset { get; set; }
    public float DefaultBaseRadiusPx { get; set; }
    public float DefaultStrength { get; set; }

    /// <summary>
    /// Restores only these twelve tuning values; Preset, Algorithm, DebugMode, Enabled,
    /// SecondaryRadiusPx, MultiScaleMix, GuidedEpsilon, TemporalBlend and NoiseFloor keep their
    /// current values. The literals match those the constructor sets.
    /// </summary>
    public void ResetToDefaults()
    {
        BaseRadiusPx = DefaultBaseRadiusPx;
        Strength = DefaultStrength;
        DetailContrast = 1;
        ShadowBoost = 0.3f;
        HighlightCompress = 0.3f;
        MidtonePivot = 0.5f;
        EdgeStop = 0.25f;
        MinLocalGain = 0.5f;
        MaxLocalGain = 2;
        OperateOnLuma = true;
        ChrominancePreserve = 1;
        LocalVsGlobalBalance = 1;
    }
}
