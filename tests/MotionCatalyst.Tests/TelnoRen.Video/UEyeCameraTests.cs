/*
 * Runs UEyeCamera with no uEye driver installed. NewCamera builds it from a VideoSourceUEye, a
 * null second argument and Log.Video, which is why the constructor sets up the static Log first.
 * OpenCamera must throw VideoExceptionUEye with a nonzero code and leave the camera closed with
 * handle 0. While closed, ExitCamera, GetError and GetFrameRateRange return 1 and leave their ref
 * arguments unchanged. UEyeError.ThrowExceptionForError treats 0 as success and throws on any
 * other code.
 */
using System;
using System.IO;
using TelnoRen.Services.Logging;
using TelnoRen.Video.IDS;
using TelnoRen.Video.IDS.Error;
using TelnoRen.Video.Interfaces;
using TelnoRen.Video.PointGrey.Error;
using Xunit;

namespace MotionCatalyst.Tests.TelnoRenVideo
{
    /// <summary>
    /// The older uEye camera of TelnoRen.Video: what it does without a camera (no uEye driver here), and how SDK return
    /// codes become exceptions.
    /// </summary>
    public class UEyeCameraTests
    {
        public UEyeCameraTests()
        {
            var dir = new DirectoryInfo(Path.GetTempPath());
            Log.Init(new LoggingService(LoggingService.LogServiceType.Debug, dir, dir));
        }

        private static UEyeCamera NewCamera() =>
            new UEyeCamera(new VideoSourceUEye("4002812345", "UI-1220LE"), null, Log.Video);

        [Fact]
        public void Opening_without_a_driver_fails_with_the_sdk_return_code_and_leaves_the_camera_closed()
        {
            var camera = NewCamera();

            var ex = Assert.Throws<VideoExceptionUEye>(() => camera.OpenCamera());

            // Only a nonzero code is required; the exact value is not pinned.
            Assert.NotEqual(0, ex.Error);
            Assert.False(camera.IsOpen());
            Assert.Equal(0u, camera.Handle);
        }

        [Fact]
        public void A_closed_camera_answers_1_without_asking_the_sdk_and_leaves_the_out_values_alone()
        {
            var camera = NewCamera();
            int err = 7;
            // The ref values are preset so that any write to them would show up in the checks
            // below.
            double min = 5, max = 6, inc = 7;

            Assert.Equal(1, camera.ExitCamera());
            Assert.Equal(1, camera.GetError(ref err, IntPtr.Zero));
            Assert.Equal(1, camera.GetFrameRateRange(ref min, ref max, ref inc));

            Assert.Equal(7, err);
            Assert.Equal((5d, 6d, 7d), (min, max, inc));
        }

        [Fact]
        public void Return_code_0_is_success_and_any_other_code_throws_carrying_that_code()
        {
            var camera = NewCamera();

            UEyeError.ThrowExceptionForError(camera, 0);
            // The code given is carried unchanged on the exception's Error property.
            var ex = Assert.Throws<VideoExceptionUEye>(() => UEyeError.ThrowExceptionForError(camera, 125));

            Assert.Equal(125, ex.Error);
        }
    }
}
