/*
 * Supplies one lazily created options object that pairs the FFV1 video encoder with FLAC audio and
 * sets a 64×64 minimum frame size.
 */
using FFmpeg.AutoGen.Bindings.DllImport;
using MelraLin.Video.Core;
using MelraLin.Utils.Types;

namespace MelraLin.Video.FFmpeg.Encoder.Profiles
{
    public static class FFEncoderProfile_Lossless
    {
        public static Size MinimumFrameDimension => new Size(64, 64);
        static readonly Lazy<FFEncoderOptions> _profile = new Lazy<FFEncoderOptions>(GenerateProfile);

        public static FFEncoderOptions Profile => _profile.Value;

        private static FFEncoderOptions GenerateProfile()
        {
            return new FFEncoderOptions(AVCodecID.AV_CODEC_ID_FFV1,
                audioCodecID: AVCodecID.AV_CODEC_ID_FLAC)
            {
                MinimumFrameDimension = MinimumFrameDimension,
                LoadVideoProfile = LoadVideoProfile,
            };
        }

        /// <summary>
        /// Leaves the codec context untouched, so the encoder keeps its defaults.
        /// </summary>
        public static void LoadVideoProfile(FFEncoderCodecContextVideo codecContextWrapper)
        {
           
        }
    }
}
