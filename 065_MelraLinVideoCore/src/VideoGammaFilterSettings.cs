/*
 * Settings bag for a gamma filter: a flag plus gamma and default values that both start at 1.
 */
namespace MelraLin.Video.Core
{
    public class VideoGammaFilterSettings
    {
        public VideoGammaFilterSettings()
        {
            Gamma = 1;
            DefaultValue = 1.0f;
        }

        public float DefaultValue { get; set; }
        public bool Enabled { get; set; }
        public float Gamma { get; set; }
    }
}
