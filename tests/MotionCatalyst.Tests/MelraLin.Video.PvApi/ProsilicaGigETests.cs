/*
 * Tests the PvAPI helpers for Prosilica GigE cameras. These cover camera format to image pixel
 * format mapping, PvAPI error codes turned into VideoExceptionProsilicaGigE, and camera timestamps
 * built from a high and low half. The last test expects the native library loader to fail, and
 * checks that the connectivity service then reports no devices and makes no video source.
 */
using MelraLin.Collect.Core.Video;
using MelraLin.DomainModel.Video;
using MelraLin.Video.Core;
using MelraLin.Video.PvApi;
using MelraLin.Video.PvApi.Error;
using MelraLin.Video.PvApi.Interop;
using MotionCatalyst.Logging;
using Xunit;
using VideoErrorEnum = MelraLin.Video.Core.VideoErrorEnum;

namespace MotionCatalyst.Tests.Video.PvApi
{
    /// <summary>
    /// Prosilica GigE cameras (PvAPI): the camera formats mapped to image pixel formats, the PvAPI
    /// error codes turned into video exceptions, the camera timestamp, and the connectivity service
    /// when the camera library is not installed (no camera).
    /// </summary>
    public class ProsilicaGigETests
    {
        /// <summary>
        /// A static constructor, so the logger is set up once for the class rather than once per
        /// test.
        /// </summary>
        static ProsilicaGigETests()
        {
            // The services log through the Video logger, which the program sets up at start.
            Log.Init(new LoggingService(LoggingService.LogServiceType.Broker));
        }

        [Theory]
        [InlineData(tBayerPattern.eBayerRGGB, ImagePixelFormatEnum.Bayer8_RGGB)]
        [InlineData(tBayerPattern.eBayerGBRG, ImagePixelFormatEnum.Bayer8_GBRG)]
        [InlineData(tBayerPattern.eBayerGRBG, ImagePixelFormatEnum.Bayer8_GRBG)]
        [InlineData(tBayerPattern.eBayerBGGR, ImagePixelFormatEnum.Bayer8_BGGR)]
        public void Bayer8_frame_takes_its_pattern_from_the_frame_and_back(tBayerPattern pattern, ImagePixelFormatEnum expected)
        {
            // Only Format and BayerPattern are set. Each of the four patterns must map to its
            // image format and back.
            var frame = new tFrame { Format = tImageFormat.eFmtBayer8, BayerPattern = pattern };

            Assert.Equal(expected, frame.GetImagePixelFormat());
            Assert.Equal(pattern, expected.GetProsilicaBayerPixelFormat());
        }

        [Fact]
        public void Bayer16_and_plain_formats_map_to_their_image_formats()
        {
            // Bayer16 also takes its pattern from the frame, here GRBG.
            Assert.Equal(ImagePixelFormatEnum.Bayer16_GRBG,
                new tFrame { Format = tImageFormat.eFmtBayer16, BayerPattern = tBayerPattern.eBayerGRBG }.GetImagePixelFormat());
            Assert.Equal(ImagePixelFormatEnum.GRAY8, new tFrame { Format = tImageFormat.eFmtMono8 }.GetImagePixelFormat());
            Assert.Equal(ImagePixelFormatEnum.BGRA32, new tFrame { Format = tImageFormat.eFmtBgra32 }.GetImagePixelFormat());
            Assert.Equal(ImagePixelFormatEnum.UYVY422, new tFrame { Format = tImageFormat.eFmtYuv422 }.GetImagePixelFormat());
        }

        [Fact]
        public void Format_without_a_frame_assumes_RGGB_for_Bayer()
        {
            // With no frame there is no pattern, so both Bayer depths fall back to RGGB.
            Assert.Equal(ImagePixelFormatEnum.Bayer8_RGGB, tImageFormat.eFmtBayer8.GetImagePixelFormatApproximate());
            Assert.Equal(ImagePixelFormatEnum.Bayer16_RGGB, tImageFormat.eFmtBayer16.GetImagePixelFormatApproximate());
            Assert.Equal(ImagePixelFormatEnum.RGB24, tImageFormat.eFmtRgb24.GetImagePixelFormatApproximate());
        }

        [Fact]
        public void Rgb48_has_a_name_but_no_image_format()
        {
            Assert.Equal("Rgb48", tImageFormat.eFmtRgb48.GetName());
            // Rgb48 has a name, but the format lookup throws KeyNotFoundException.
            Assert.Throws<KeyNotFoundException>(() => new tFrame { Format = tImageFormat.eFmtRgb48 }.GetImagePixelFormat());
        }

        [Fact]
        public void Non_Bayer_format_has_no_Bayer_pattern()
        {
            // RGB24 has no Bayer pattern, so asking for one throws ArgumentOutOfRangeException.
            Assert.Throws<ArgumentOutOfRangeException>(() => ImagePixelFormatEnum.RGB24.GetProsilicaBayerPixelFormat());
        }

        [Fact]
        public void Success_code_throws_nothing_and_an_error_code_becomes_a_video_exception()
        {
            // The success code returns normally; the test would fail here if it threw.
            ProsilicaGigEError.ThrowExceptionForError(tErr.eErrSuccess, "Open");

            var ex = Assert.Throws<VideoExceptionProsilicaGigE>(
                () => ProsilicaGigEError.ThrowExceptionForError(VideoErrorEnum.CameraNotFound, tErr.eErrNotFound, "CameraOpen failed"));
            Assert.Equal(VideoErrorEnum.CameraNotFound, ex.ErrorType);
            Assert.Equal(tErr.eErrNotFound, ex.GigeError);
            // The message is the given context, a colon, then the code's name.
            Assert.Equal("CameraOpen failed: eErrNotFound", ex.Message);
            Assert.Contains("GigE Error: eErrNotFound", ex.ToString());
        }

        [Fact]
        public void Failed_command_names_the_command_and_carries_the_code()
        {
            // Success passes silently, as with ThrowExceptionForError.
            tErr.eErrSuccess.ThrowIfErrorCommand("AcquisitionStart");

            var ex = Assert.Throws<VideoExceptionProsilicaGigE>(() => tErr.eErrUnplugged.ThrowIfErrorCommand("AcquisitionStart"));
            Assert.Equal(tErr.eErrUnplugged, ex.GigeError);
            Assert.Contains("AcquisitionStart", ex.Message);
        }

        [Fact]
        public void Camera_time_joins_the_high_and_low_halves_at_the_camera_frequency()
        {
            // Hi = 1, Lo = 0 at 1 GHz is 2^32 ns.
            Assert.Equal(TimeSpan.FromTicks(42949672), ProsilicaUtils.ParseCameraTimeHiLo(1_000_000_000, 1, 0));
            // The low half is read as counts at the given frequency: 2500 counts at 1000 Hz is 2.5
            // s. In the first case, 2^32 ns is 42,949,672.96 ticks, and the fraction is dropped.
            Assert.Equal(TimeSpan.FromSeconds(2.5), ProsilicaUtils.ParseCameraTimeHiLo(1000, 0, 2500));
        }

        [Fact]
        public void Without_the_camera_library_the_service_finds_no_camera()
        {
            using var service = new HardwareSystemConnectivityServiceVideoProsilica(new HardwareSystemInitializerVideoProsilica());

            Assert.Equal(0, service.Devices.Count);
            Assert.Equal(new[] { VideoSourceTypeEnum.ProsilicaGigE }, service.Types);
            // Returns null both for a ProsilicaGigE identifier and for one of another type.
            Assert.Null(service.CreateVideoSource(new VideoSourceIdentifier("123456", VideoSourceTypeEnum.ProsilicaGigE)));
            Assert.Null(service.CreateVideoSource(new VideoSourceIdentifier("123456", VideoSourceTypeEnum.PointGrey)));
            // The loader reports failure, which matches the empty device list above.
            Assert.False(ProsilicaGigENativeLibLoader.Initialize());
        }
    }
}
