using System.Linq;
using System.Reflection;
using System.Xml;
using MelraLin.Utils;
using TelnoRen.Utilities.Interop.Win32;
using TelnoRen.Video.DirectShow.GraphComponents.Encoder;
using Xunit;

namespace MotionCatalyst.Tests.TelnoRenVideoDirectShow
{
    /// <summary>
    /// The screen capture writes a Windows Media file through the profile shipped with the part: before rendering, the encoder
    /// fits the profile's video stream to the captured monitor and frame rate and drops the streams that are not recorded.
    /// The Windows Media calls around it need COM, so the adaptation is driven directly.
    /// </summary>
    public class ScreenCaptureProfileTests
    {
        private static DSEncoderWMF EncoderWithShippedProfile(RECT monitor, double framesPerSecond)
        {
            return new DSEncoderWMF
            {
                // The same lookup the screen capture graph makes.
                Profile = EmbeddedResourceUtils.GetResourceFileString(typeof(DSEncoderWMF).Assembly,
                                                                      "GraphComponents.Encoder.WMFProfiles.ScreenCapture.prx"),
                InputRect = monitor,
                OutputRect = monitor,
                FramesPerSecond = framesPerSecond
            };
        }

        private static XmlDocument Adapt(DSEncoderWMF encoder, bool enableVideo, bool enableAudio)
        {
            typeof(DSEncoderWMF).GetMethod("ModifyProfile", BindingFlags.Instance | BindingFlags.NonPublic)
                                .Invoke(encoder, new object[] { enableVideo, enableAudio });
            var doc = new XmlDocument();
            doc.LoadXml(encoder.Profile);
            return doc;
        }

        [Fact]
        public void The_video_stream_is_fitted_to_the_monitor_with_even_output_sizes_and_the_frame_time()
        {
            var encoder = EncoderWithShippedProfile(new RECT(0, 0, 1366, 767), 25);

            var header = (XmlElement)Adapt(encoder, true, true).SelectSingleNode("profile/streamconfig/wmmediatype/videoinfoheader");

            Assert.Equal("400000", header.GetAttribute("avgtimeperframe"));
            var source = (XmlElement)header.SelectSingleNode("rcsource");
            Assert.Equal(new[] { "0", "0", "1366", "767" }, new[] { "left", "top", "right", "bottom" }.Select(source.GetAttribute));
            var target = (XmlElement)header.SelectSingleNode("rctarget");
            Assert.Equal(new[] { "1366", "768" }, new[] { "right", "bottom" }.Select(target.GetAttribute));
            var bitmap = (XmlElement)header.SelectSingleNode("bitmapinfoheader");
            Assert.Equal(new[] { "1366", "768" }, new[] { "biwidth", "biheight" }.Select(bitmap.GetAttribute));
        }

        [Theory]
        [InlineData(true, 2)]
        [InlineData(false, 1)]
        public void The_audio_stream_is_kept_only_when_audio_is_recorded(bool enableAudio, int expectedStreams)
        {
            var encoder = EncoderWithShippedProfile(new RECT(0, 0, 1920, 1080), 15);

            var streams = Adapt(encoder, true, enableAudio).SelectNodes("profile/streamconfig");

            Assert.Equal(expectedStreams, streams.Count);
            // The video stream is always the last one left.
            Assert.NotNull(streams[streams.Count - 1].SelectSingleNode("wmmediatype/videoinfoheader"));
        }
    }
}
