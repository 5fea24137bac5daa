/*
 * Exposes a lazily created raw-video options object with a 64×64 minimum frame size, along with a
 * video callback that clears the codec context's codec tag.
 */
using FFmpeg.AutoGen.Bindings.DllImport;
using MelraLin.Video.Core;
using MelraLin.Utils.Types;

namespace MelraLin.Video.FFmpeg.Encoder.Profiles
{
    public static partial class FFEncoderProfile_RawVideo
    {
        //https://softron.zendesk.com/hc/en-us/articles/213461306-AVI-files-specifications-compression-codecs-formats
        public static Size MinimumFrameDimension => new Size(64, 64);
        static readonly Lazy<FFEncoderOptions> _profile = new Lazy<FFEncoderOptions>(GenerateProfile);

        public static FFEncoderOptions Profile => _profile.Value;

        public static unsafe void LoadVideoProfile(FFEncoderCodecContextVideo codecContextWrapper)
        {
            var value = codecContextWrapper.CodecContext;
            // A zero codec_tag lets the muxer pick the container's own tag for the stream.
            value->codec_tag = 0;
        }
    }
}
