namespace MelraLin.Collect.Core.Video;

/// <summary>
/// Holds saturation settings. A value of 1.2 is used both as the working value and as the value to
/// restore.
/// </summary>
public class VideoColorSaturationFilterSettings
{
    public VideoColorSaturationFilterSettings()
    {
        Saturation = 1.2f;
        DefaultSaturation = 1.2f
        ;
    }

    /// <summary>
    /// Default saturation value to restore when toggling the effect on.
    /// </summary>
    public float DefaultSaturation { get; set; }

    /// <summary>
    /// Saturation enable/disable (UI-specific, maps to GpuGraphLifecycleController SaturationEnabled property).
    /// </summary>
    public bool Enabled { get; set; }
    
    /// <summary>
    /// Saturation: 0.0-2.0. Controls color saturation adjustment.
    /// </summary>
    public float Saturation { get; set; }

    /// <summary>
    /// Resets to default settings.
    /// </summary>
    public void ResetToDefaults()
    {
        // Enabled is not reset.
        Saturation = 1.2f;
        DefaultSaturation = 1.2f
        ;
    }
}
