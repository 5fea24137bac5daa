/*
 * Tests pin down how Spinnaker camera pixel formats map to image pixel formats and back, how many
 * bytes per pixel each format is sized at, and what the service does without the runtime. Both the
 * "p" and the "Packed" camera names map to one image format, and the reverse mapping returns the
 * "Packed" name.
 */
using MelraLin.Collect.Core.Video;
using MelraLin.DomainModel.Video;
using MelraLin.Video.Core;
using MelraLin.Video.Spinnaker;
using MotionCatalyst.Logging;
using SpinnakerNET;
using Xunit;

namespace MotionCatalyst.Tests.Video.Spinnaker
{
    /// <summary>
    /// FLIR Spinnaker cameras: camera pixel formats mapped to image pixel formats and back (the "p"
    /// names read as the packed formats), bytes per pixel for buffer sizing, and the connectivity
    /// service when the Spinnaker runtime is not installed (no camera).
    /// </summary>
    public class SpinnakerTests
    {
        /// <summary>
        /// A static constructor runs once, before the first test, so logging is ready before the
        /// services are created.
        /// </summary>
        static SpinnakerTests()
        {
            // The services log through the Video logger, which the program sets up at start.
            Log.Init(new LoggingService(LoggingService.LogServiceType.Broker));
        }

        /// <summary>
        /// Mono12p and Mono12Packed both give GRAY12Packed, and BayerGB10p gives
        /// Bayer10Packed_GBRG.
        /// </summary>
        [Theory]
        [InlineData(PixelFormatEnums.Mono8, ImagePixelFormatEnum.GRAY8)]
        [InlineData(PixelFormatEnums.Mono12p, ImagePixelFormatEnum.GRAY12Packed)]
        [InlineData(PixelFormatEnums.Mono12Packed, ImagePixelFormatEnum.GRAY12Packed)]
        [InlineData(PixelFormatEnums.BayerRG8, ImagePixelFormatEnum.Bayer8_RGGB)]
        [InlineData(PixelFormatEnums.BayerGB10p, ImagePixelFormatEnum.Bayer10Packed_GBRG)]
        [InlineData(PixelFormatEnums.RGB8Packed, ImagePixelFormatEnum.RGB24)]
        public void Camera_pixel_format_maps_to_image_pixel_format(PixelFormatEnums cameraFormat, ImagePixelFormatEnum expected)
        {
            Assert.Equal(expected, SpinnakerPixelFormatUtils.GetNativePixelFormat(cameraFormat));
        }

        [Fact]
        public void Packed_formats_map_back_to_the_packed_names()
        {
            // A round trip from BayerGB10p returns BayerGB10Packed, not the "p" name it started
            // from.
            Assert.Equal(PixelFormatEnums.BayerGB10Packed, SpinnakerPixelFormatUtils.GetSpinnakerPixelFormat(SpinnakerPixelFormatUtils.GetNativePixelFormat(PixelFormatEnums.BayerGB10p)));
            Assert.Equal(PixelFormatEnums.Mono8, SpinnakerPixelFormatUtils.GetSpinnakerPixelFormat(ImagePixelFormatEnum.GRAY8));
        }

        [Fact]
        public void Unmapped_camera_format_is_refused()
        {
            // BGR8 has no image pixel format and throws ArgumentOutOfRangeException, even though
            // it still has a byte size below.
            Assert.Throws<ArgumentOutOfRangeException>(() => SpinnakerPixelFormatUtils.GetNativePixelFormat(PixelFormatEnums.BGR8));
        }

        /// <summary>
        /// A 12-bit packed Bayer pixel is 1.5 bytes and counts as 2, while RGBa8 counts as 4.
        /// </summary>
        [Theory]
        [InlineData(PixelFormatEnums.Mono8, 1UL)]
        [InlineData(PixelFormatEnums.BayerRG12p, 2UL)]
        [InlineData(PixelFormatEnums.BGR8, 3UL)]
        [InlineData(PixelFormatEnums.RGBa8, 4UL)]
        public void Bytes_per_pixel_follow_the_format(PixelFormatEnums format, ulong expected)
        {
            Assert.Equal(expected, SpinnakerPixelFormatUtils.GetBytesPerPixel(format));
        }

        [Fact]
        public void Without_the_Spinnaker_runtime_the_service_finds_no_camera()
        {
            var initializer = new HardwareSystemInitializerVideoSpinnaker();
            using var service = new HardwareSystemConnectivityServiceVideoSpinnaker(initializer);

            // The initializer is still not initialized after the service is built over it.
            Assert.False(initializer.Initialized);
            Assert.Equal(0, service.Devices.Count);
            // Even an identifier of the Spinnaker type gives null when no camera was found.
            Assert.Null(service.CreateVideoSource(new VideoSourceIdentifier("12345678", VideoSourceTypeEnum.Spinnaker)));
        }
    }
}
