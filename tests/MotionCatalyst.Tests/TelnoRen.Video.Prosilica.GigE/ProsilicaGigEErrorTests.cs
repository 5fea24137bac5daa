/*
 * Checks ProsilicaGigEError.ThrowExceptionForError, which either returns or throws
 * VideoExceptionProsilicaGigE depending on the tErr code, and checks the text that exception's
 * ToString builds.
 */
using TelnoRen.Video.Prosilica.GigE.Error;
using TelnoRen.Video.Prosilica.GigE.Interop;
using Xunit;

namespace MotionCatalyst.Tests.TelnoRenVideoProsilicaGigE
{
    /// <summary>
    /// How driver error codes become exceptions and reports.
    /// </summary>
    public class ProsilicaGigEErrorTests
    {
        [Fact]
        public void Success_passes_without_an_exception()
        {
            // No assertion is needed: the test passes only if the success code returns without
            // throwing.
            ProsilicaGigEError.ThrowExceptionForError(tErr.eErrSuccess, "CaptureStart");
        }

        [Fact]
        public void A_failure_code_throws_with_the_code_and_the_callers_message()
        {
            var ex = Assert.Throws<VideoExceptionProsilicaGigE>(() => ProsilicaGigEError.ThrowExceptionForError(tErr.eErrNotFound, "CameraOpen"));

            Assert.Equal(tErr.eErrNotFound, ex.GigeError);
            // The message is the caller's label, a colon and a space, then the enum name of the
            // code.
            Assert.Equal("CameraOpen: eErrNotFound", ex.Message);
        }

        [Fact]
        public void The_report_names_the_driver_code_and_has_no_stack_trace_before_it_is_thrown()
        {
            // The exception is never thrown, so there is no stack trace for the report to include.
            var report = new VideoExceptionProsilicaGigE(tErr.eErrUnplugged, "camera gone").ToString();

            Assert.StartsWith("VideoExceptionProsilicaGigE(", report);
            // Every field line of the report begins with a newline and a tab.
            Assert.Contains("\n\tMessage: camera gone", report);
            Assert.Contains("\n\tGigE Error: eErrUnplugged", report);
            Assert.DoesNotContain("Stacktrace", report);
        }
    }
}
