/*
 * Checks two groups of video types with no camera involved: the aspect figures MediaType derives
 * from frame size and pixel shape, plus its deep copy, and the resize and delay settings of the
 * source-settings classes. The settings tests round-trip VideoSourceSettingsCommon through
 * XmlSerializer and drive ResizeHalf from both ends, first setting the flag and then replacing
 * ResizeSource directly, so each assertion depends on the assignments made before it.
 */
using System;
using System.IO;
using System.Xml.Serialization;
using TelnoRen.Video.Interfaces;
using Xunit;

namespace MotionCatalyst.Tests.TelnoRenVideoInterfaces
{
    public class MediaTypeTests
    {
        [Theory]
        // Square pixels need no correction; the image ratio is reduced by the gcd.
        [InlineData(1920, 1080, 1, 1, 16, 9, 1.0)]
        // PAL with 16:11 pixels is widened: (16/11) / (720/576).
        [InlineData(720, 576, 16, 11, 5, 4, 1.163636)]
        public void Image_aspect_ratio_and_width_correction(int width, int height, int parX, int parY, int expectedArX, int expectedArY, double expectedFactorX)
        {
            // Worked numbers: 1920x1080 reduced by the gcd 120 gives 16:9. For 720x576 the gcd 144
            // gives 5:4, and the X factor is 1.454545 / 1.25, which is about 1.163636.
            var mediaType = new MediaType(VideoPixelFormat.Bgr24, false, width, height, parX, parY);

            Assert.Equal(expectedArX, mediaType.ImageAspectRatioX);
            Assert.Equal(expectedArY, mediaType.ImageAspectRatioY);
            // The expected factor is rounded, so the check is to 5 decimal places only.
            Assert.Equal(expectedFactorX, mediaType.AspectRatioCorrectFactorX, 5);
            // The Y factor is 1 in both rows, so the correction only ever stretches the width
            // here.
            Assert.Equal(1.0, mediaType.AspectRatioCorrectFactorY);
        }

        [Fact]
        public void A_deep_copy_has_the_same_format_and_size()
        {
            var mediaType = new MediaType(VideoPixelFormat.Bayer8_RGGB, true, 640, 480);

            var copy = mediaType.DeepCopy();

            // NotSame proves the copy is a new object rather than the same reference returned.
            Assert.NotSame(mediaType, copy);
            Assert.Equal(mediaType.PixelFormat, copy.PixelFormat);
            // Size and the other fields are compared only through ToString, so this check covers
            // no more than what ToString prints.
            Assert.Equal(mediaType.ToString(), copy.ToString());
        }
    }

    public class VideoSettingsTests
    {
        [Fact]
        public void Video_delay_is_stored_as_an_xml_duration()
        {
            var serializer = new XmlSerializer(typeof(VideoSourceSettingsCommon));
            var writer = new StringWriter();
            serializer.Serialize(writer, new VideoSourceSettingsCommon { VideoDelay = TimeSpan.FromSeconds(1.5), InterlacedInputMode = VideoInterlacedMode.YesField2 });

            // The delay is written as an XML attribute in ISO 8601 duration form, so 1.5 s appears
            // as PT1.5S.
            Assert.Contains("VideoDelay=\"PT1.5S\"", writer.ToString());
            // Reads back the very text just written, so the test covers the round trip and not
            // only the writing.
            var read = (VideoSourceSettingsCommon)serializer.Deserialize(new StringReader(writer.ToString()));
            Assert.Equal(TimeSpan.FromSeconds(1.5), read.VideoDelay);
            Assert.Equal(VideoInterlacedMode.YesField2, read.InterlacedInputMode);
        }

        [Fact]
        public void Resize_half_is_an_exact_fifty_percent_source_resize()
        {
            var options = new VideoOptions { ResizeHalf = true };
            // Turning the flag on must produce a percentage resize of the source.
            Assert.Equal(VideoResizeSizeTypeEnum.Percentage, options.ResizeSource.VideoResizeSizeType);
            Assert.True(options.ResizeHalf);

            options.ResizeSource = new VideoResizeInfo { VideoResizeSizeType = VideoResizeSizeTypeEnum.Percentage, ResizeWidth = 0.5, ResizeHeight = 0.25 };
            // Width 0.5 but height 0.25 reads as not half, so the getter needs both dimensions at
            // 0.5.
            Assert.False(options.ResizeHalf);

            // Clearing it drops any resize, not only a half one.
            options.ResizeHalf = false;
            Assert.Equal(VideoResizeSizeTypeEnum.None, options.ResizeSource.VideoResizeSizeType);
        }

        [Fact]
        public void DirectShow_settings_resize_half_follows_the_same_rule()
        {
            var settings = new VideoSourceSettingsDirectShow();
            Assert.False(settings.ResizeHalf);
            // A fresh DirectShow settings object starts with no resize and a custom media type
            // index of -1.
            Assert.Equal(-1, settings.CustomMediaTypeIndex);

            settings.ResizeHalf = true;
            // Turning the flag on sets the width to 0.5, the same rule VideoOptions follows.
            Assert.Equal(0.5, settings.ResizeSource.ResizeWidth);
            Assert.True(settings.ResizeHalf);
        }
    }
}
