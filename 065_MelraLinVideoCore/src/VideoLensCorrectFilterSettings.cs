/*
 * Settings bag with three float coefficients and two flags, all starting at zero or false.
 */
namespace MelraLin.Video.Core
{
    public class VideoLensCorrectFilterSettings
    {
        public bool Enabled { get; set; }

        public float K1 { get; set; }
        public float K2 { get; set; }
        public float K3 { get; set; }
        public bool ShowGrid { get; set; }
    }
}
