/*
 * Runs the Prosilica GigE code on a machine without the PvAPI driver and checks how each entry
 * point fails. xUnit builds a new instance for each test, so the constructor points the static Log
 * at a debug LoggingService in the temp folder before every test. Initialize must return false,
 * the connectivity service must stay empty before and after Update, the driver-based Bayer
 * interpolation must throw a plain Exception, and UniTransformPixelConverter.Convert must wrap its
 * own format checks in a VideoException.
 */
using System;
using System.IO;
using System.Runtime.InteropServices;
using TelnoRen.Services.Logging;
using TelnoRen.Video.Common;
using TelnoRen.Video.Interfaces;
using TelnoRen.Video.Prosilica.GigE;
using Xunit;
using VideoException = MelraLin.Video.Common.VideoException;

namespace MotionCatalyst.Tests.TelnoRenVideoProsilicaGigE
{
    /// <summary>
    /// Without the PvAPI driver no camera is found: initialization reports false, the connectivity service
    /// lists nothing, and the conversions refuse before any driver call.
    /// </summary>
    public class ProsilicaGigENoCameraTests
    {
        public ProsilicaGigENoCameraTests()
        {
            // The driver code logs through the static Log, which otherwise configures itself from the Windows registry.
            var dir = new DirectoryInfo(Path.GetTempPath());
            Log.Init(new LoggingService(LoggingService.LogServiceType.Debug, dir, dir));
        }

        private static MediaSample Frame(VideoPixelFormat format, IntPtr buffer)
        {
            // A 4x4 frame is 16 pixels, so the 16-byte buffer holds exactly one byte per pixel, as
            // 8-bit formats need; the caller may pass IntPtr.Zero as the buffer.
            return new MediaSample { BufferPtr = buffer, BufferSize = 16, BufferUsedSize = 16, MediaType = new MediaType(format, false, 4, 4) };
        }

        [Fact]
        public void Without_the_driver_the_connectivity_service_finds_no_camera()
        {
            // Initialize must already report false before any service is built.
            Assert.False(ProsilicaGigEInitialize.Initialize());

            using (var service = new ProsilicaGigEVideoSourceConnectivityService())
            {
                Assert.Empty(service.Cameras);
                // Update must not throw without the driver, and it still finds nothing.
                service.Update();
                Assert.Empty(service.Cameras);
            }
        }

        [Fact]
        public void Driver_colour_interpolation_refuses_without_the_driver()
        {
            // Assert.Throws matches the exact type, so the interpolation must throw Exception
            // itself and not a subclass.
            var ex = Assert.Throws<Exception>(() => ProsilicaGigEPixelConverter.ProsilicaColorInterpolateBayer8(
                Frame(VideoPixelFormat.Bayer8_RGGB, IntPtr.Zero), VideoPixelFormat.Rgb24, IntPtr.Zero, 0));

            // The message names the initialise step that was skipped, showing the refusal comes
            // before any driver call.
            Assert.Equal("ProsilicaGigEInitialize.Initialize", ex.Message);
        }

        [Theory]
        [InlineData("no bayer pattern", "does not have a bayer pattern")]
        [InlineData("not Bgr24", "Can't convert to videopixelformat")]
        public void Transform_conversion_rejects_frames_it_cannot_demosaic_as_a_video_exception(string fault, string reason)
        {
            // Unmanaged memory is freed in the finally block so it is released even when an
            // assertion fails.
            IntPtr buffer = Marshal.AllocHGlobal(16);
            try
            {
                // The baseline is a Bayer8_GRBG source converted to Bgr24; each row changes only
                // one side, a Gray8 source or an Rgb24 target.
                var frame = Frame(fault == "no bayer pattern" ? VideoPixelFormat.Gray8 : VideoPixelFormat.Bayer8_GRBG, buffer);
                var target = fault == "not Bgr24" ? VideoPixelFormat.Rgb24 : VideoPixelFormat.Bgr24;

                // The same buffer serves as source and destination, which is harmless only because
                // both rows are rejected before any pixel is written.
                var ex = Assert.Throws<VideoException>(() => UniTransformPixelConverter.Convert(frame, target, buffer, 16));

                Assert.StartsWith("Failed to convert from ", ex.Message);
                // The outer message is a generic prefix, and the specific reason is carried by
                // InnerException.
                Assert.Contains(reason, ex.InnerException.Message);
            }
            finally
            {
                Marshal.FreeHGlobal(buffer);
            }
        }
    }
}
