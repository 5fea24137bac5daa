/*
 * Runs the PointGrey driver code with the camera switch on. The test class constructor points the
 * static Log at the temp directory and sets the static GeneralSettings before each test. The tests
 * then check four things: Initialize returns false, a connectivity service lists no cameras, a
 * pixel conversion fails as a VideoException whose inner message names the initialisation routine,
 * and an fc2IPAddress keeps all four bytes when marshalled in and back out.
 */
using System;
using System.IO;
using System.Runtime.InteropServices;
using TelnoRen.Model.ProgramSettings.Program;
using TelnoRen.Services.Logging;
using TelnoRen.Video.Common;
using TelnoRen.Video.Interfaces;
using TelnoRen.Video.PointGrey;
using TelnoRen.Video.PointGrey.Interop;
using Xunit;
using VideoException = MelraLin.Video.Common.VideoException;

namespace MotionCatalyst.Tests.TelnoRenVideoPointGrey
{
    /// <summary>
    /// With the camera switch on but no FlyCapture2 library, no camera is found and conversions refuse
    /// before any SDK call.
    /// </summary>
    public class PointGreyNoCameraTests
    {
        /// <summary>
        /// xUnit builds a new instance for each test, so this runs before every test.
        /// </summary>
        public PointGreyNoCameraTests()
        {
            // The driver code logs through the static Log, which otherwise configures itself from the Windows registry.
            var dir = new DirectoryInfo(Path.GetTempPath());
            Log.Init(new LoggingService(LoggingService.LogServiceType.Debug, dir, dir));
            // GeneralSettings is static, so the switch stays on for later tests as well.
            PointGreyInitialize.GeneralSettings = new GeneralSettings { UsePointGreyCameras2 = true };
        }

        [Fact]
        public void Without_the_sdk_the_connectivity_service_finds_no_camera()
        {
            // A failed start is reported as false, not thrown.
            Assert.False(PointGreyInitialize.Initialize());

            using (var service = new PointGreyVideoSourceConnectivityService())
            {
                Assert.Empty(service.Cameras);
            }
        }

        [Fact]
        public void Conversion_without_the_sdk_fails_as_a_video_exception_naming_both_formats()
        {
            // A 4×4 Bayer frame with no image buffer; the destination is a null pointer of size
            // zero.
            var frame = new MediaSample { MediaType = new MediaType(VideoPixelFormat.Bayer8_RGGB, false, 4, 4) };

            var ex = Assert.Throws<VideoException>(() => PointGreyPixelConverter.Convert(frame, VideoPixelFormat.Bgr24, IntPtr.Zero, 0));

            Assert.Equal("Failed to convert from " + VideoPixelFormat.Bayer8_RGGB + " to " + VideoPixelFormat.Bgr24, ex.Message);
            // The inner exception's message is the name of the initialisation routine that the
            // conversion needs.
            Assert.Equal("PointGreyInitialize.Initialize", ex.InnerException.Message);
        }

        [Fact]
        public void A_camera_ip_address_with_a_zero_octet_keeps_all_four_octets_when_read_and_written_back()
        {
            var native = Marshal.AllocHGlobal(4);
            try
            {
                Marshal.Copy(new byte[] { 10, 0, 0, 1 }, 0, native, 4);
                var address = Marshal.PtrToStructure<fc2IPAddress>(native);
                // The buffer is zeroed before writing back, so the bytes compared afterwards can
                // only come from the structure.
                Marshal.Copy(new byte[4], 0, native, 4);
                // The buffer holds no structure to release first, so fDeleteOld is false.
                Marshal.StructureToPtr(address, native, false);
                var written = new byte[4];
                Marshal.Copy(native, written, 0, 4);
                Assert.Equal(new byte[] { 10, 0, 0, 1 }, written);
            }
            finally
            {
                // The unmanaged buffer is freed even when an assertion fails.
                Marshal.FreeHGlobal(native);
            }
        }
    }
}
