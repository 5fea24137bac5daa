/*
 * Describes one streaming variant: frame size, bitrate and the video and audio codecs.
 */
using MelraLin.ObvaNex.Dto.Enums;

namespace MelraLin.ObvaNex.Dto
{
    public class VideoStreamingGearDto
    {
        public VideoStreamingGearDto() { }

        /// <summary>
        /// Stores the five arguments as given; the empty constructor leaves sizes and bitrate at 0
        /// and AudioCodec at None.
        /// </summary>
        public VideoStreamingGearDto(int frameWidth, int frameHeight, int bitrate, VideoCodec videoCodec, AudioCodec audioCodec)
        {
            this.FrameWidth = frameWidth;
            this.FrameHeight = frameHeight;
            this.Bitrate = bitrate;
            this.VideoCodec = videoCodec;
            this.AudioCodec = audioCodec;
        }

        public int FrameWidth { get; set; }

        public int FrameHeight { get; set; }

        public int Bitrate { get; set; }

        public VideoCodec VideoCodec { get; set; }

        public AudioCodec AudioCodec { get; set; }
    }
}
