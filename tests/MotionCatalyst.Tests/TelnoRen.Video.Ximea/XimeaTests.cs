using System;
using System.IO;
using TelnoRen.Services.Logging;
using TelnoRen.Video.Ximea;
using TelnoRen.Video.Ximea.Error;
using Xunit;

namespace MotionCatalyst.Tests.TelnoRenVideoXimea
{
    /// <summary>
    /// xiAPI status codes turned into exceptions, and what the camera code does without the XIMEA driver.
    /// </summary>
    public class XimeaTests
    {
        public XimeaTests()
        {
            // The driver code logs through the static Log, which otherwise configures itself from the Windows registry.
            var dir = new DirectoryInfo(Path.GetTempPath());
            Log.Init(new LoggingService(LoggingService.LogServiceType.Debug, dir, dir));
        }

        [Fact]
        public void Status_zero_passes_without_an_exception()
        {
            XimeaError.ThrowExceptionForError(0, "xiOpenDevice");
        }

        [Theory]
        [InlineData(10, "Error 10: xiOpenDevice: Timeout")]
        [InlineData(110, "Error 110: xiOpenDevice: No devices found")]
        // A code with no text of its own keeps the initial text, without the caller's label.
        [InlineData(37, "Error 37: No Error ocurred")]
        public void A_nonzero_status_throws_with_the_code_and_its_text(int status, string message)
        {
            var ex = Assert.Throws<ApplicationException>(() => XimeaError.ThrowExceptionForError(status, "xiOpenDevice"));

            Assert.Equal(message, ex.Message);
        }

        [Fact]
        public void Reading_a_parameter_without_the_driver_fails_as_an_invalid_handle()
        {
            int serial;
            var ex = Assert.Throws<ApplicationException>(() => xiApiHelpers.GetParam(IntPtr.Zero, "device_sn", out serial));

            Assert.Equal("Error 1: GetParam device_sn: Invalid handle", ex.Message);
        }

        [Fact]
        public void Without_the_driver_the_connectivity_service_finds_no_camera()
        {
            Assert.False(XimeaInitialize.Initialize());

            using (var service = new XimeaVideoSourceConnectivityService())
            {
                Assert.Empty(service.Cameras);
                service.Update();
                Assert.Empty(service.Cameras);
            }
        }
    }
}
