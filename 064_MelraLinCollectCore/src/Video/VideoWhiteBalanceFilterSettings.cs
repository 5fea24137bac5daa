using MelraLin.Video.Core;

namespace MelraLin.Collect.Core.Video;

/// <summary>
/// Settings container for white balance filter.
/// Provides configurable parameters for different white balance modes.
/// </summary>
public class VideoWhiteBalanceFilterSettings
{
    /// <summary>
    /// Initializes default white balance settings.
    /// </summary>
    public VideoWhiteBalanceFilterSettings()
    {
        // ResetToDefaults repeats each of these values, so a default changed here must be changed
        // there too.
        Mode = WhiteBalanceMode.WarmCool;
        GainR = 1.0f;
        GainG = 1.0f;
        GainB = 1.0f;
        Shoulder = 0.0f;
        Strength = 1.0f;
        
        // Robust-specific defaults
        MinkowskiP = 6;
        WhitePatchPercent = 0.10;
        
        // Auto-Sampling defaults
        AutoSamplingMode = WhiteBalanceAutoSamplingMode.Manual;
        AutoSamplingIntervalMs = 1000;
        
        // Adaptive defaults
        AdaptivePreset = WhiteBalanceAdaptivePreset.Ode;
        // With TintDuv at 0 the adaptive target lies on the blackbody locus at this Kelvin value.
        Kelvin = 6500f;
        TintDuv = 0.0f;
        UseBradford = true;
        LinearizeSRgb = true;
    }
    
    /// <summary>
    /// Whether the white balance filter is enabled.
    /// </summary>
    public bool Enabled { get; set; }
    
    /// <summary>
    /// Currently selected white balance mode.
    /// </summary>
    public WhiteBalanceMode Mode { get; set; }
    
    /// <summary>
    /// Red channel gain multiplier.
    /// </summary>
    public float GainR { get; set; }
    
    /// <summary>
    /// Green channel gain multiplier.
    /// </summary>
    public float GainG { get; set; }
    
    /// <summary>
    /// Blue channel gain multiplier.
    /// </summary>
    public float GainB { get; set; }
    
    /// <summary>
    /// Shoulder parameter for soft saturation roll-off.
    /// </summary>
    public float Shoulder { get; set; }
    
    /// <summary>
    /// Mix ratio between neutral gains and calibrated gains.
    /// </summary>
    public float Strength { get; set; }
    
    /// <summary>
    /// Minkowski norm exponent for robust mode.
    /// </summary>
    public int MinkowskiP { get; set; }
    
    /// <summary>
    /// Fraction of brightest pixels to sample in white patch approximation.
    /// </summary>
    public double WhitePatchPercent { get; set; }
    
    /// <summary>
    /// Current auto-sampling mode.
    /// </summary>
    public WhiteBalanceAutoSamplingMode AutoSamplingMode { get; set; }
    
    /// <summary>
    /// Interval in milliseconds between auto-sampling samples.
    /// </summary>
    public int AutoSamplingIntervalMs { get; set; }
    
    /// <summary>
    /// Currently selected adaptive preset.
    /// </summary>
    public WhiteBalanceAdaptivePreset AdaptivePreset { get; set; }
    
    /// <summary>
    /// Correlated Color Temperature in Kelvin for Adaptive mode.
    /// </summary>
    public float Kelvin { get; set; }
    
    /// <summary>
    /// Duv offset from blackbody locus for Adaptive mode.
    /// </summary>
    public float TintDuv { get; set; }
    
    /// <summary>
    /// Whether to use Bradford chromatic adaptation transform.
    /// </summary>
    public bool UseBradford { get; set; }
    
    /// <summary>
    /// Whether to linearize sRGB values before processing.
    /// </summary>
    public bool LinearizeSRgb { get; set; }
    
    /// <summary>
    /// Resets all settings to their default values.
    /// Preserves the Enabled state.
    /// </summary>
    public void ResetToDefaults()
    {
        // Every property except Enabled is reset, including the auto-sampling and adaptive
        // settings.
        Mode = WhiteBalanceMode.WarmCool;
        GainR = 1.0f;
        GainG = 1.0f;
        GainB = 1.0f;
        Shoulder = 0.0f;
        Strength = 1.0f;
        MinkowskiP = 6;
        WhitePatchPercent = 0.10;
        AutoSamplingMode = WhiteBalanceAutoSamplingMode.Manual;
        AutoSamplingIntervalMs = 1000;
        AdaptivePreset = WhiteBalanceAdaptivePreset.Ode;
        Kelvin = 6500f;
        TintDuv = 0.0f;
        UseBradford = true;
        LinearizeSRgb = true;
    }
}
