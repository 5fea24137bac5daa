/*
 * Holds six denoise parameters with no presets or validation. The constructor and ResetToDefaults
 * assign the same values (NoiseLevel 0.15, LerpCoefficient 0.8, both thresholds 0.05,
 * GaussianSigma 3, WindowRadius 3), so a changed default must be made in both; neither touches
 * Enabled.
 */
namespace MelraLin.Collect.Core.Video;

public class VideoDenoiseFilterSettings
{
    public VideoDenoiseFilterSettings()
    {
        NoiseLevel = 0.15f;
        LerpCoefficient = 0.8f;
        WeightThreshold = 0.05f;
        CounterThreshold = 0.05f;
        GaussianSigma = 3f;
        WindowRadius = 3;
    }

    public float CounterThreshold { get; set; }
    
    /// <summary>
    /// Filter enable/disable (UI-specific, maps to GpuGraphLifecycleController DenoiseEnabled property).
    /// </summary>
    public bool Enabled { get; set; }

    public float GaussianSigma { get; set; }

    public float LerpCoefficient { get; set; }

    public float NoiseLevel { get; set; }

    public float WeightThreshold { get; set; }

    public int WindowRadius { get; set; }
    
    /// <summary>
    /// Resets to default settings.
    /// </summary>
    public void ResetToDefaults()
    {
        NoiseLevel = 0.15f;
        LerpCoefficient = 0.8f;
        WeightThreshold = 0.05f;
        CounterThreshold = 0.05f;
        GaussianSigma = 3f;
        WindowRadius = 3;
    }
}
