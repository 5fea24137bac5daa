using System;
using TelnoRen.Video.Common;
using TelnoRen.Video.Interfaces;
using Xunit;

namespace MotionCatalyst.Tests.TelnoRenVideoCommon
{
    /// <summary>
    /// A streamer reports a failure to its owner as new VideoError(exception): the kind comes from the exception.
    /// </summary>
    public class VideoErrorTests
    {
        private sealed class TypedException : Exception, TelnoRen.Video.Interfaces.IVideoErrorType
        {
            public TypedException(VideoErrorEnum errorType) { ErrorType = errorType; }
            public VideoErrorEnum ErrorType { get; }
        }

        /// <summary>
        /// The camera exceptions of the current generation keep their reason's name in Data["ErrorType"].
        /// </summary>
        private static Exception WithReasonName(string name)
        {
            var e = new Exception("camera failed");
            e.Data["ErrorType"] = name;
            return e;
        }

        [Theory]
        [InlineData("typed", VideoErrorEnum.DeviceLost)]
        [InlineData("CouldNotConnectToVideoSource", VideoErrorEnum.CouldNotConnectToVideoSource)]
        [InlineData("CameraNotFound", VideoErrorEnum.Unknown)]
        [InlineData("plain", VideoErrorEnum.Unknown)]
        public void The_error_kind_is_taken_from_the_exception(string source, VideoErrorEnum expected)
        {
            Exception exception = source == "typed" ? new TypedException(VideoErrorEnum.DeviceLost)
                : source == "plain" ? new InvalidOperationException("no")
                : WithReasonName(source);

            var error = new VideoError(exception);

            Assert.Equal(expected, error.ErrorType);
            Assert.Same(exception, error.Exception);
        }
    }
}
