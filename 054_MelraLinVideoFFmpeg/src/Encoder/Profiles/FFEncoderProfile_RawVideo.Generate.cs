using FFmpeg.AutoGen.Bindings.DllImport;
using MelraLin.Video.Core;

namespace MelraLin.Video.FFmpeg.Encoder.Profiles
{
    public static partial class FFEncoderProfile_RawVideo
    {
        /// <summary>
        /// Uncompressed video without audio, written to AVI (see the specification linked above);
        /// the codec tag is left to the muxer (LoadVideoProfile).
        /// </summary>
        private static FFEncoderOptions GenerateProfile()
        {
            return new FFEncoderOptions(AVCodecID.AV_CODEC_ID_RAWVIDEO)
            {
                MinimumFrameDimension = MinimumFrameDimension,
                LoadVideoProfile = LoadVideoProfile,
                RequiredContainerFormat = VideoFileContainerFormat.Avi,
            };
        }
    }
}
