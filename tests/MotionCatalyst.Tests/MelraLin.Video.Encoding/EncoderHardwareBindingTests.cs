using FFmpeg.AutoGen;
using MelraLin.Video.Encoding;
using MelraLin.Video.FFmpeg.Encoder.Profiles;
using MelraLin.Video.Filtering;
using Xunit;

namespace MotionCatalyst.Tests.VideoEncoding
{
    /// <summary>
    /// Which GPU binding an encoder profile gets when its frames come from a CPU filter chain. The profiles are built
    /// without FFmpeg: no codec is looked up, and the encoder name is set on the options.
    /// </summary>
    public class EncoderHardwareBindingTests
    {
        private static FFEncoderOptions Profile(string videoCodecName)
        {
            var options = new FFEncoderOptions(AVCodecID.AV_CODEC_ID_NONE);
            typeof(FFEncoderOptions).GetProperty(nameof(FFEncoderOptions.VideoAvCodecName))!.SetValue(options, videoCodecName);
            return options;
        }

        [Theory]
        [InlineData("h264_nvenc", true, "OwnedAdapterDevice")]
        [InlineData("hevc_amf", true, "OwnedAdapterDevice")]
        [InlineData("h264_nvenc", false, "None")]
        [InlineData("libx264", true, "None")]
        [InlineData("h264_qsv", true, "None")]
        public void Only_nvenc_and_amf_bind_to_the_given_adapter(string codec, bool hasAdapter, string expected)
        {
            using var cpuChain = new VideoFilterChainPassthrough();

            Assert.Equal(expected, FFmpegEncoder.SelectHardwareContext(cpuChain, Profile(codec), hasAdapter).ToString());
        }
    }
}
