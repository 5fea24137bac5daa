/*
 * Tests pin down how FlyCapture2 image formats map to image pixel formats and back, how unmapped
 * combinations fail, and what the connectivity service does when the camera library is missing.
 * For raw formats, the Bayer tile decides the colour layout and the raw bit depth decides 8 or 16
 * bits. Non-raw formats are paired with FC2_BT_NONE. The reverse mapping needs the target camera
 * format before it picks a tile.
 */
using MelraLin.Collect.Core.Video;
using MelraLin.DomainModel.Video;
using MelraLin.Video.Core;
using MelraLin.Video.PointGrey;
using MelraLin.Video.PointGrey.Interop;
using MotionCatalyst.Logging;
using Xunit;

namespace MotionCatalyst.Tests.Video.PointGrey
{
    /// <summary>
    /// Point Grey cameras (FlyCapture2): camera pixel formats and Bayer tiles mapped to image pixel
    /// formats and back, and the connectivity service when the camera library is not installed.
    /// </summary>
    public class PointGreyTests
    {
        /// <summary>
        /// A static constructor runs once, before the first test, so logging is ready before the
        /// services are created.
        /// </summary>
        static PointGreyTests()
        {
            // The services log through the Video logger, which the program sets up at start.
            Log.Init(new LoggingService(LoggingService.LogServiceType.Broker));
        }

        /// <summary>
        /// RAW8 with RGGB gives Bayer8_RGGB and RAW16 with GBRG gives Bayer16_GBRG. Mono and colour
        /// formats map directly, and BGRU maps to BGRX32.
        /// </summary>
        [Theory]
        [InlineData(fc2PixelFormat.FC2_PIXEL_FORMAT_RAW8, fc2BayerTileFormat.FC2_BT_RGGB, ImagePixelFormatEnum.Bayer8_RGGB)]
        [InlineData(fc2PixelFormat.FC2_PIXEL_FORMAT_RAW8, fc2BayerTileFormat.FC2_BT_BGGR, ImagePixelFormatEnum.Bayer8_BGGR)]
        [InlineData(fc2PixelFormat.FC2_PIXEL_FORMAT_RAW16, fc2BayerTileFormat.FC2_BT_GBRG, ImagePixelFormatEnum.Bayer16_GBRG)]
        [InlineData(fc2PixelFormat.FC2_PIXEL_FORMAT_MONO8, fc2BayerTileFormat.FC2_BT_NONE, ImagePixelFormatEnum.GRAY8)]
        [InlineData(fc2PixelFormat.FC2_PIXEL_FORMAT_RGB8, fc2BayerTileFormat.FC2_BT_NONE, ImagePixelFormatEnum.RGB24)]
        [InlineData(fc2PixelFormat.FC2_PIXEL_FORMAT_BGR, fc2BayerTileFormat.FC2_BT_NONE, ImagePixelFormatEnum.BGR24)]
        [InlineData(fc2PixelFormat.FC2_PIXEL_FORMAT_BGRU, fc2BayerTileFormat.FC2_BT_NONE, ImagePixelFormatEnum.BGRX32)]
        public void Camera_image_format_maps_to_image_pixel_format(fc2PixelFormat format, fc2BayerTileFormat tile, ImagePixelFormatEnum expected)
        {
            // The image carries only a format and a tile; no pixel data is needed for the mapping.
            var image = new fc2Image { format = format, bayerFormat = tile };

            Assert.Equal(expected, image.GetPointGreyImagePixelFormat());
        }

        [Fact]
        public void Raw_image_without_a_tile_pattern_and_unmapped_formats_throw()
        {
            // A raw format with no tile throws ArgumentOutOfRangeException, because there is no
            // Bayer layout to choose.
            Assert.Throws<ArgumentOutOfRangeException>(() =>
                new fc2Image { format = fc2PixelFormat.FC2_PIXEL_FORMAT_RAW8, bayerFormat = fc2BayerTileFormat.FC2_BT_NONE }.GetPointGreyImagePixelFormat());
            // A format with no mapping, such as 411YUV8, throws ArgumentException instead.
            Assert.Throws<ArgumentException>(() =>
                new fc2Image { format = fc2PixelFormat.FC2_PIXEL_FORMAT_411YUV8 }.GetPointGreyImagePixelFormat());
        }

        [Fact]
        public void Image_pixel_format_maps_back_to_the_camera_format_and_tile()
        {
            Assert.Equal(fc2PixelFormat.FC2_PIXEL_FORMAT_RGB8, ImagePixelFormatEnum.RGB24.GetPointGreyPixelFormat());
            // GRAY16LE maps to MONO16.
            Assert.Equal(fc2PixelFormat.FC2_PIXEL_FORMAT_MONO16, ImagePixelFormatEnum.GRAY16LE.GetPointGreyPixelFormat());
            // For RAW8, Bayer8_GRBG gives the GRBG tile.
            Assert.Equal(fc2BayerTileFormat.FC2_BT_GRBG,
                ImagePixelFormatEnum.Bayer8_GRBG.GetPointGreyBayerFormat(fc2PixelFormat.FC2_PIXEL_FORMAT_RAW8));
            // For a non-raw target such as MONO8, the tile is FC2_BT_NONE whatever the image
            // format is.
            Assert.Equal(fc2BayerTileFormat.FC2_BT_NONE,
                ImagePixelFormatEnum.Bayer8_GRBG.GetPointGreyBayerFormat(fc2PixelFormat.FC2_PIXEL_FORMAT_MONO8));
            // A 16-bit tile asked for an 8-bit raw format is not in the 8-bit table.
            Assert.Throws<KeyNotFoundException>(() =>
                ImagePixelFormatEnum.Bayer16_GRBG.GetPointGreyBayerFormat(fc2PixelFormat.FC2_PIXEL_FORMAT_RAW8));
        }

        [Fact]
        public void Without_the_camera_library_the_service_finds_no_camera()
        {
            // The service is built over a fresh initializer and is disposed at the end of the
            // test.
            using var service = new HardwareSystemConnectivityServiceVideoPointGrey(new HardwareSystemInitializerVideoPointGrey());

            Assert.Equal(0, service.Devices.Count);
            Assert.Equal(new[] { VideoSourceTypeEnum.PointGrey }, service.Types);
            // A serial-number identifier of another camera type gives null.
            Assert.Null(service.CreateVideoSource(new VideoSourceIdentifier("12345678", VideoSourceTypeEnum.ProsilicaGigE)));
            // An identifier that is no serial number is refused before the camera library is asked.
            Assert.Null(service.CreateVideoSource(new VideoSourceIdentifier("cam-1", VideoSourceTypeEnum.PointGrey)));
            // The loader reports failure, which is consistent with the empty device list.
            Assert.False(PointGreyNativeLibLoader.Initialize());
        }
    }
}
