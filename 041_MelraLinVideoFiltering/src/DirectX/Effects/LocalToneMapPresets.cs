/*
 * Builds ready-made local tone-map filter settings for six named profiles, and maps a preset enum
 * value to the matching settings. Each call returns a new instance, so a caller may adjust it
 * without touching other users. The presets leave LocalVsGlobalBalance, OperateOnLuma, NoiseFloor,
 * LumaCoeffs and TemporalBlend at the filter type's own defaults.
 */
using MelraLin.Video.Core;

namespace MelraLin.Video.Filtering.DirectX.Effects;

public static class LocalToneMapPresets
{
    /// <summary>
    /// Shadow boost and highlight compression are equal at 0.35 around a 0.5 pivot.
    /// </summary>
    public static VideoLocalToneMapFilter Balanced() => new()
    {
        Profile = VideoLocalToneMapFilter.Preset.Balanced,
        BaseRadiusPx = 48f,
        Strength = 1.0f,
        DetailContrast = 1.0f,
        ShadowBoost = 0.35f,
        HighlightCompress = 0.35f,
        MidtonePivot = 0.5f,
        EdgeStop = 0.25f,
        MinLocalGain = 0.6f,
        MaxLocalGain = 1.8f,
        ChrominancePreserve = 1.0f
    };

    /// <summary>
    /// Shadow boost exceeds highlight compression, 0.55 against 0.2, and the pivot drops to 0.45.
    /// </summary>
    public static VideoLocalToneMapFilter ShadowLift() => new()
    {
        Profile = VideoLocalToneMapFilter.Preset.ShadowLift,
        BaseRadiusPx = 64f,
        Strength = 1.0f,
        DetailContrast = 1.0f,
        ShadowBoost = 0.55f,
        HighlightCompress = 0.2f,
        MidtonePivot = 0.45f,
        EdgeStop = 0.28f,
        MinLocalGain = 0.6f,
        MaxLocalGain = 1.7f,
        ChrominancePreserve = 1.0f
    };

    /// <summary>
    /// Mirrors ShadowLift: compression 0.55 over boost 0.2 and the pivot raised to 0.55, with a
    /// narrower gain range of 0.7 to 1.6.
    /// </summary>
    public static VideoLocalToneMapFilter HighlightProtect() => new()
    {
        Profile = VideoLocalToneMapFilter.Preset.HighlightProtect,
        BaseRadiusPx = 64f,
        Strength = 1.0f,
        DetailContrast = 0.9f,
        ShadowBoost = 0.2f,
        HighlightCompress = 0.55f,
        MidtonePivot = 0.55f,
        EdgeStop = 0.25f,
        MinLocalGain = 0.7f,
        MaxLocalGain = 1.6f,
        ChrominancePreserve = 1.0f
    };

    /// <summary>
    /// Smallest radius, widest gain range of 0.5 to 2.0, detail contrast above 1 and chrominance
    /// preservation below 1.
    /// </summary>
    public static VideoLocalToneMapFilter Strong() => new()
    {
        Profile = VideoLocalToneMapFilter.Preset.Strong,
        BaseRadiusPx = 32f,
        Strength = 1.0f,
        DetailContrast = 1.2f,
        ShadowBoost = 0.5f,
        HighlightCompress = 0.5f,
        MidtonePivot = 0.5f,
        EdgeStop = 0.3f,
        MinLocalGain = 0.5f,
        MaxLocalGain = 2.0f,
        ChrominancePreserve = 0.9f
    };

    /// <summary>
    /// Strength and detail contrast are lowered to 0.9, and the gain range narrows to 0.7 to 1.5.
    /// </summary>
    public static VideoLocalToneMapFilter TexturePreserve() => new()
    {
        Profile = VideoLocalToneMapFilter.Preset.TexturePreserve,
        BaseRadiusPx = 64f,
        Strength = 0.9f,
        DetailContrast = 0.9f,
        ShadowBoost = 0.25f,
        HighlightCompress = 0.25f,
        MidtonePivot = 0.5f,
        EdgeStop = 0.22f,
        MinLocalGain = 0.7f,
        MaxLocalGain = 1.5f,
        ChrominancePreserve = 1.0f
    };

    /// <summary>
    /// Largest radius, strength 0.8 and the narrowest gain range, 0.7 to 1.4.
    /// </summary>
    public static VideoLocalToneMapFilter Soft() => new()
    {
        Profile = VideoLocalToneMapFilter.Preset.Soft,
        BaseRadiusPx = 96f,
        Strength = 0.8f,
        DetailContrast = 0.8f,
        ShadowBoost = 0.2f,
        HighlightCompress = 0.2f,
        MidtonePivot = 0.5f,
        EdgeStop = 0.3f,
        MinLocalGain = 0.7f,
        MaxLocalGain = 1.4f,
        ChrominancePreserve = 1.0f
    };
}

public static class LocalToneMapPresetExtensions
{
    /// <summary>
    /// The discard arm catches values outside the six names, such as an integer cast to the enum,
    /// and returns Balanced.
    /// </summary>
    public static VideoLocalToneMapFilter ToFilter(this VideoLocalToneMapFilter.Preset preset) => preset switch
    {
        VideoLocalToneMapFilter.Preset.Balanced => LocalToneMapPresets.Balanced(),
        VideoLocalToneMapFilter.Preset.ShadowLift => LocalToneMapPresets.ShadowLift(),
        VideoLocalToneMapFilter.Preset.HighlightProtect => LocalToneMapPresets.HighlightProtect(),
        VideoLocalToneMapFilter.Preset.Strong => LocalToneMapPresets.Strong(),
        VideoLocalToneMapFilter.Preset.TexturePreserve => LocalToneMapPresets.TexturePreserve(),
        VideoLocalToneMapFilter.Preset.Soft => LocalToneMapPresets.Soft(),
        _ => LocalToneMapPresets.Balanced(),
    };
}
