/*
 * Holds the spatial sigma, intensity sigma and radius for bilateral denoising, with Enabled left
 * at its default false.
 */
namespace MelraLin.Collect.Core.Video;

public class VideoRawDenoiseBilateralFilterSettings
{
    public VideoRawDenoiseBilateralFilterSettings()
    {
        SpatialSigma = 1.5f;
        IntensitySigma = 0.3f;
        FilterRadius = 3;
    }

    public bool Enabled { get; set; }
    public float SpatialSigma { get; set; }
    public float IntensitySigma { get; set; }
    public float FilterRadius { get; set; }
}
