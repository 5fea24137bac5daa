/*
 * Pins the extension methods that convert between the program's pixel format and colour-filter
 * types and the FlyCapture2 interop enums, in both directions where a reverse lookup exists, and
 * checks the text report of VideoExceptionPointGrey. A whole fc2Image is mapped by
 * GetPointGreyVideoPixelFormat, which combines its format with its Bayer tile. Unmapped values are
 * handled differently in each direction: a program format with no SDK match gives
 * FC2_UNSPECIFIED_PIXEL_FORMAT, a tile outside the table throws ArgumentException, and an image
 * format outside the table gives the Unknown pixel format.
 */
using System;
using TelnoRen.Video.Interfaces;
using TelnoRen.Video.PointGrey;
using TelnoRen.Video.PointGrey.Error;
using TelnoRen.Video.PointGrey.Interop;
using Xunit;

namespace MotionCatalyst.Tests.TelnoRenVideoPointGrey
{
    /// <summary>
    /// The mapping between the FlyCapture2 pixel formats and Bayer tiles and the program's pixel formats,
    /// and the report of a FlyCapture2 error.
    /// </summary>
    public class PointGreyPixelFormatTests
    {
        /// <summary>
        /// Built anew on each access because of the expression body. Bayer8_RGGB maps to plain
        /// RAW8, so the SDK pixel format does not carry the Bayer layout; the layout travels
        /// separately as the tile.
        /// </summary>
        public static TheoryData<VideoPixelFormat, fc2PixelFormat> SdkFormats => new TheoryData<VideoPixelFormat, fc2PixelFormat>
        {
            { VideoPixelFormat.Bayer8_RGGB, fc2PixelFormat.FC2_PIXEL_FORMAT_RAW8 },
            { VideoPixelFormat.Gray16LE, fc2PixelFormat.FC2_PIXEL_FORMAT_MONO16 },
            { VideoPixelFormat.Rgb24, fc2PixelFormat.FC2_PIXEL_FORMAT_RGB8 },
            { VideoPixelFormat.Bgra32, fc2PixelFormat.FC2_PIXEL_FORMAT_BGRU },
            // A format the camera does not deliver maps to no SDK format rather than failing.
            { VideoPixelFormat.MJPEG, fc2PixelFormat.FC2_UNSPECIFIED_PIXEL_FORMAT },
        };

        [Theory]
        [MemberData(nameof(SdkFormats))]
        public void A_pixel_format_converts_to_the_sdk_format_of_its_layout(VideoPixelFormat format, fc2PixelFormat sdkFormat)
        {
            // The conversion is an extension method on VideoPixelFormat itself.
            Assert.Equal(sdkFormat, format.GetProsilicaPixelFormat());
        }

        [Theory]
        [InlineData(VideoColorFilterEnum.Bayer_GBRG, fc2BayerTileFormat.FC2_BT_GBRG)]
        [InlineData(VideoColorFilterEnum.None, fc2BayerTileFormat.FC2_BT_NONE)]
        public void Colour_filters_map_to_sdk_bayer_tiles_and_back(VideoColorFilterEnum filter, fc2BayerTileFormat tile)
        {
            Assert.Equal(tile, filter.GetProsilicaBayerFormat());
            // The reverse lookup must return the original filter, so the mapping is one to one for
            // these rows, None included.
            Assert.Equal(filter, tile.GetVideoColorFilter());
        }

        [Fact]
        public void An_sdk_tile_outside_the_table_has_no_colour_filter()
        {
            // Casting an integer outside the lookup table shows that the reverse lookup throws
            // rather than falling back to None.
            Assert.Throws<ArgumentException>(() => ((fc2BayerTileFormat)77).GetVideoColorFilter());
        }

        [Theory]
        [InlineData(fc2PixelFormat.FC2_PIXEL_FORMAT_RAW8, fc2BayerTileFormat.FC2_BT_BGGR, VideoPixelFormatEnum.Raw8, VideoColorFilterEnum.Bayer_BGGR)]
        [InlineData(fc2PixelFormat.FC2_PIXEL_FORMAT_MONO8, fc2BayerTileFormat.FC2_BT_NONE, VideoPixelFormatEnum.Gray8, VideoColorFilterEnum.None)]
        // YUV 4:1:1 is not in the table: the image gets the default pixel format and its tile is not read.
        [InlineData(fc2PixelFormat.FC2_PIXEL_FORMAT_411YUV8, (fc2BayerTileFormat)77, VideoPixelFormatEnum.Unknown, VideoColorFilterEnum.None)]
        public void An_sdk_image_gets_the_pixel_format_of_its_format_and_tile(fc2PixelFormat sdkFormat, fc2BayerTileFormat tile,
            VideoPixelFormatEnum pixelFormat, VideoColorFilterEnum filter)
        {
            // Only the format and the tile are set; every other field of the struct keeps its
            // default.
            var image = new fc2Image { format = sdkFormat, bayerFormat = tile };

            // The expected value is built by FromEnum from the pixel format and the filter
            // together, so both must match, e.g. RAW8 with FC2_BT_BGGR must give Raw8 carrying
            // Bayer_BGGR.
            Assert.Equal(VideoPixelFormat.FromEnum(pixelFormat, filter), image.GetPointGreyVideoPixelFormat());
        }

        [Fact]
        public void The_error_report_names_the_sdk_error_and_has_no_stack_trace_before_it_is_thrown()
        {
            // The exception is built but never thrown, so it has no stack trace; the assertions
            // below rely on that.
            var report = new VideoExceptionPointGrey(fc2Error.FC2_ERROR_NOT_CONNECTED, "camera gone").ToString();

            Assert.StartsWith("VideoExceptionPointGrey(", report);
            // Each field of the report starts on its own line after a newline and a tab.
            Assert.Contains("\n\tMessage: camera gone", report);
            Assert.Contains("\n\tFlyCapture2 Error: FC2_ERROR_NOT_CONNECTED", report);
            Assert.DoesNotContain("Stacktrace", report);
        }
    }
}
