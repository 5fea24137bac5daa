/*
 * Mutable encoder settings: an encoding profile plus a custom quantizer triple selected by the
 * UseCustom flag.
 */
using MelraLin.MotionCatalyst.DomainModel.Video;

namespace MelraLin.Video.Core
{
    public class VideoEncoderSettings
    {
        /// <summary>
        /// The defaults keep CustomQmin 2 ≤ CustomQscale 6 ≤ CustomQmax 25. UseCustom stays false.
        /// </summary>
        public VideoEncoderSettings()
        {
            EncodingProfile = VideoEncodingProfileEnum.Balanced;
            CustomQscale = 6;
            CustomQmin = 2;
            CustomQmax = 25;
        }

        public int CustomQmax { get; set; }
        public int CustomQmin { get; set; }
        public int CustomQscale { get; set; }
        public VideoEncodingProfileEnum EncodingProfile { get; set; }
        public bool UseCustom { get; set; }
    }
}
