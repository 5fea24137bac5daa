/*
 * Settings bag holding an Enabled flag and four integer luminance values with nonzero defaults.
 */
namespace MelraLin.Video.Core
{
    public class VideoShowEdgesFilterSettings
    {
        /// <summary>
        /// Enabled is not assigned here, so it starts false while A, R, G and B receive 255, 76,
        /// 150 and 28.
        /// </summary>
        public VideoShowEdgesFilterSettings()
        {
            LuminanceA = 255;
            LuminanceR = 76;
            LuminanceG = 150;
            LuminanceB = 28;
        }

        public bool Enabled { get; set; }

        public int LuminanceA { get; set; }
        public int LuminanceB { get; set; }
        public int LuminanceG { get; set; }
        public int LuminanceR { get; set; }
    }
}
