/*
 * Builds a lazily created, shared h264_qsv options object. String parameters fix the profile, the
 * reference count, a 20-frame GOP and no B-frames. The LoadVideoProfile callback writes the
 * bitrate and quality fields straight into the native codec context. GenerateProfile is public and
 * returns a fresh instance on each call.
 */
using UnitsNet;
using UnitsNet.Units;
using FFmpeg.AutoGen.Bindings.DllImport;
using MelraLin.Video.Core;
using MelraLin.Utils.Types;

namespace MelraLin.Video.FFmpeg.Encoder.Profiles
{
    public static class FFEncoderProfile_H264_qsv
    {
        public static Size MinimumFrameDimension => new Size(164, 60);
        static readonly Lazy<FFEncoderOptions> _profileBalanced = new Lazy<FFEncoderOptions>(GenerateProfile);
        public static FFEncoderOptions Balanced => _profileBalanced.Value;

        public static unsafe FFEncoderOptions GenerateProfile()
        {
            return new FFEncoderOptions(VideoAvCodecName)
            {
                MinimumFrameDimension = MinimumFrameDimension,
                VideoCodecParameters = new Dictionary<string, string>()
                {
                    {"profile", "main" },
                    {"refs", "2" },
                    {"g", "20"}, //keyframe every 20 frames
                    {"bf", "0"}, //zero b-frames
                },
                LoadVideoProfile = codecContextWrapper =>
                {
                    // Checked before the native context pointer is dereferenced.
                    ArgumentNullException.ThrowIfNull(codecContextWrapper);
                    var value = codecContextWrapper.CodecContext;
                    // UnitsNet megabits are decimal, so bit_rate becomes 5,000,000 and rc_max_rate
                    // 15,000,000 bits per second.
                    value->bit_rate = (long)Information.FromMegabits(5).Bits;
                    value->rc_max_rate = (long)Information.FromMegabits(15).Bits;
                    value->global_quality = 25;

                }
            };
        }

        public static string VideoAvCodecName => "h264_qsv";

    }
}
