/*
 * Mutable settings bag for a denoise filter: an Enabled flag plus numeric tuning values that get
 * nonzero defaults.
 */
namespace MelraLin.Video.Core
{
    public class VideoDenoiseFilterSettings
    {
        /// <summary>
        /// Enabled is not assigned here, so a new instance starts with Enabled false and the listed
        /// defaults.
        /// </summary>
        public VideoDenoiseFilterSettings()
        {
            NoiseLevel = 0.15f;
            LerpCoefficient = 0.8f;
            WeightThreshold = 0.05f;
            CounterThreshold = 0.05f;
            GaussianSigma = 3;
            WindowRadius = 3;
        }

        public float CounterThreshold { get; set; }
        public bool Enabled { get; set; }
        public float GaussianSigma { get; set; }
        public float LerpCoefficient { get; set; }
        public float NoiseLevel { get; set; }
        public float WeightThreshold { get; set; }
        public int WindowRadius { get; set; }
    }
}
