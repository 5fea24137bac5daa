using MelraLin.Video.Core;

namespace MelraLin.Collect.Core.Video;

/// <summary>
/// Holds the current gamma settings and the values to restore when the effect is switched back on.
/// </summary>
public class VideoGammaFilterSettings
{
    public VideoGammaFilterSettings()
    {
        TransferMode = GammaTransferMode.Linear;
        // The current values and the defaults start out equal, so switching the effect on before
        // any edit changes nothing.
        Gamma = 1.6f;
        DefaultTransferMode = GammaTransferMode.Linear;
        DefaultValue = 1.6f;
    }
    
    public GammaTransferMode TransferMode { get; set; }
    
    /// <summary>
    /// Default gamma transfer function to restore when toggling the effect on.
    /// </summary>
    public GammaTransferMode DefaultTransferMode { get; set; }

    /// <summary>
    /// Default gamma value to restore when toggling the effect on.
    /// </summary>
    public float DefaultValue { get; set; }

    /// <summary>
    /// Gamma enable/disable (UI-specific, maps to GpuGraphLifecycleController GammaEnabled property).
    /// </summary>
    public bool Enabled { get; set; }
    
    /// <summary>
    /// Gamma value: 0.1-5.0. Controls gamma correction.
    /// </summary>
    public float Gamma { get; set; }

    /// <summary>
    /// Resets to default settings.
    /// </summary>
    public void ResetToDefaults()
    {
        // The restore defaults are reset along with the current values.
        TransferMode = GammaTransferMode.Linear;
        Gamma = 1.6f;
        DefaultTransferMode = GammaTransferMode.Linear;
        DefaultValue = 1.6f;
    }
}
