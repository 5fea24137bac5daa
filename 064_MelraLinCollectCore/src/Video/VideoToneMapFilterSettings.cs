/*
 * Holds the settings of a tone-map filter together with a second set of Default properties.
 * ResetToDefaults restores mode, exposure, white point and highlight desaturation strength from
 * those Default properties, and restores the remaining values from fixed literals. Changing a
 * Default property therefore changes what a reset restores.
 */
using MelraLin.Video.Core;

using static MelraLin.Video.Core.VideoToneMapFilter;

namespace MelraLin.Collect.Core.Video;

public class VideoToneMapFilterSettings
{
    public VideoToneMapFilterSettings()
    {
        Preset = ToneMapPreset.Preset60fps;
        Mode = ToneMapMode.ACES;
        Exposure = 1.0f;
        WhitePoint = 4.0f;
        K = 1.0f;
        LumaPreserve = true;

        HighlightDesatStart = 0.88f;
        HighlightDesatStrength = 0.35f;
        HighlightCompress = 0f;

        ShadowBoost = 0f;
        GlobalContrast = 1f;
        GlobalPivot = 0.5f;

        // The Default properties start with the same values as the live ones.
        Enabled = false;
        
        // Default settings for ToneMapPreset
        DefaultPreset = ToneMapPreset.Preset60fps;
        
        // Default settings for ToneMapMode
        DefaultMode = ToneMapMode.ACES;
        DefaultExposure = 1.0f;
        DefaultWhitePoint = 4.0f;
        DefaultHighlightDesatStrength = 0.35f;
        
    }

    public ToneMapPreset Preset { get; set; }
    
    public ToneMapMode Mode { get; set; }

    public float Exposure { get; set; }

    public float WhitePoint { get; set; }
        
    public float K { get; set; }

    public bool LumaPreserve { get; set; }
    
    public float HighlightDesatStart { get; set; }
    public float HighlightDesatStrength { get; set; }

    public float HighlightCompress { get; set; }

    public float ShadowBoost { get; set; }

    public float GlobalContrast { get; set; }

    public float GlobalPivot { get; set; }
    
    public bool Enabled { get; set; }
    
    // Default settings for ToneMapPreset
    public ToneMapPreset DefaultPreset { get; set; }
    
    // Default settings for ToneMapMode
    public ToneMapMode DefaultMode { get; set; }
    public float DefaultExposure { get; set; }
    public float DefaultWhitePoint { get; set; }
    public float DefaultHighlightDesatStrength { get; set; }
    

    /// <summary>
    /// Preset and Enabled are not changed. K, LumaPreserve, HighlightDesatStart, HighlightCompress,
    /// ShadowBoost, GlobalContrast and GlobalPivot go back to the constructor's literals, not to
    /// any Default property.
    /// </summary>
    public void ResetToDefaults()
    {
        Mode = DefaultMode;
        Exposure = DefaultExposure;
        WhitePoint = DefaultWhitePoint;
        K = 1f;
        LumaPreserve = true;
        HighlightDesatStart = 0.88f;
        HighlightDesatStrength = DefaultHighlightDesatStrength;
        HighlightCompress = 0f;
        ShadowBoost = 0f;
        GlobalContrast = 1f;
        GlobalPivot = 0.5f;
    }
}
