/*
 * Holds the wavelet denoise options: scale count, threshold multiplier, whether thresholding is
 * soft, and edge preservation, with Enabled defaulting to false.
 */
namespace MelraLin.Collect.Core.Video;

public class VideoRawDenoiseWaveletFilterSettings
{
    public VideoRawDenoiseWaveletFilterSettings()
    {
        NumScales = 4;
        ThresholdMultiplier = 1;
        SoftThreshold = true;
        EdgePreservation = 0.7f;
    }

    public bool Enabled { get; set; }
    public int NumScales { get; set; }
    public float ThresholdMultiplier { get; set; }
    public bool SoftThreshold { get; set; }
    public float EdgePreservation { get; set; }
}
