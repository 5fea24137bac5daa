using MelraLin.Video.Core;
using MelraLin.Video.IDS;
using MelraLin.Video.IDS.Error;
using MotionCatalyst.Logging;
using Xunit;

namespace MotionCatalyst.Tests.Video.IDS
{
    /// <summary>
    /// IDS uEye cameras: driver return codes carried by the video exception (name tag, error type),
    /// and the initializer when the uEye driver is not installed (no camera).
    /// </summary>
    public class UEyeTests
    {
        static UEyeTests()
        {
            // The loader logs through the Video logger, which the program sets up at start.
            Log.Init(new LoggingService(LoggingService.LogServiceType.Broker));
        }

        [Theory]
        [InlineData(122, "IS_TIMED_OUT")]
        [InlineData(149, "uEye error 149")]
        public void Driver_code_is_kept_with_its_name(int code, string name)
        {
            var ex = new VideoExceptionUEye(VideoErrorEnum.CameraNotFound, code, "is_InitCamera failed");

            Assert.Equal(code, ex.Error);
            Assert.Equal(VideoErrorEnum.CameraNotFound, ex.ErrorType);
            Assert.Equal(name, ex.Data["SentryTag.UEyeError"]);
            Assert.Contains($"uEye Error: {code}", ex.ToString());
        }

        [Fact]
        public void Starter_firmware_error_is_reported_as_an_incompatible_camera()
        {
            var ex = new VideoExceptionUEye(VideoErrorEnum.CameraNotFound, 184, "is_InitCamera failed");

            Assert.Equal(VideoErrorEnum.VideoNotCompatible, ex.ErrorType);
            Assert.Equal("IS_STARTER_FW_UPLOAD_NEEDED", ex.Data["SentryTag.UEyeError"]);
        }

        [Fact]
        public void Without_the_uEye_driver_the_camera_system_does_not_initialize()
        {
            var initializer = new HardwareSystemInitializerVideoUEye();

            Assert.False(initializer.Initialize());
            Assert.False(UEyeNativeLibLoader.Initialize());
            Assert.Null(UEyeNativeLibLoader.API);
        }
    }
}
