/*
 * Checks the report VideoExceptionUEye.ToString builds from three constructor forms: a kind with
 * an inner exception and a code, a message with an inner exception, and a kind with a null inner
 * exception.
 */
using System;
using TelnoRen.Video.PointGrey.Error;
using Xunit;
using VideoErrorEnum = MelraLin.Video.Core.VideoErrorEnum;

namespace MotionCatalyst.Tests.TelnoRenVideo
{
    /// <summary>
    /// The uEye exception's report: error kind, message, the driver's code, and the inner exception indented under it.
    /// </summary>
    public class VideoExceptionUEyeTests
    {
        [Fact]
        public void The_report_names_the_kind_the_message_the_uEye_code_and_indents_the_inner_exception()
        {
            // A two-line message shows that every line of the inner exception is indented, with
            // each newline followed by a tab.
            var inner = new InvalidOperationException("line one\nline two");
            var ex = new VideoExceptionUEye(VideoErrorEnum.DeviceLost, inner, 160);

            var text = ex.ToString();

            // The error kind appears in parentheses right after the type name.
            Assert.StartsWith("VideoExceptionUEye(DeviceLost):", text);
            Assert.Contains("\n\tuEye Error: 160", text);
            Assert.Contains("\n\tInnerException: System.InvalidOperationException: line one\n\tline two", text);
            Assert.Equal(160, ex.Error);
        }

        [Theory]
        [InlineData(true)]
        [InlineData(false)]
        public void Without_a_code_the_report_shows_uEye_error_0_and_the_message_only_when_there_is_one(bool withMessage)
        {
            // The cast to Exception picks the overload that takes an inner exception; the
            // DeviceLost form has no message.
            var ex = withMessage ? new VideoExceptionUEye("camera gone", new Exception("x")) : new VideoExceptionUEye(VideoErrorEnum.DeviceLost, (Exception)null);

            var text = ex.ToString();

            // When no code is given, the report shows 0.
            Assert.Contains("\n\tuEye Error: 0", text);
            // The Message line appears only when the exception was built with a message.
            Assert.Equal(withMessage, text.Contains("\n\tMessage: camera gone"));
        }
    }
}
