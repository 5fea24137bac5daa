using System;
using System.Runtime.InteropServices;
using TelnoRen.Video.Common;
using TelnoRen.Video.DirectShow.Definitions;
using TelnoRen.Video.DirectShow.Misc;
using TelnoRen.Video.Interfaces;
using Xunit;

namespace MotionCatalyst.Tests.TelnoRenVideoDirectShow
{
    /// <summary>
    /// A DirectShow failure reported to the user: the kind of error follows the HRESULT of the COM failure inside it, and an inner
    /// exception that knows its own kind wins.
    /// </summary>
    public class VideoExceptionDSTests
    {
        [Theory]
        [InlineData(unchecked((int)0x8007000E), VideoErrorEnum.OutOfMemory)]
        [InlineData(unchecked((int)0x800705AA), VideoErrorEnum.NotEnoughSystemResources)]
        [InlineData(unchecked((int)0x80004005), VideoErrorEnum.CouldNotConnectToVideoSource)]
        public void The_error_kind_follows_the_HRESULT_of_the_COM_failure(int hresult, VideoErrorEnum expected)
        {
            var exception = new VideoExceptionDS(VideoErrorEnum.CouldNotConnectToVideoSource, new COMException("graph failed", hresult));

            Assert.Equal(expected, exception.ErrorType);
            Assert.Equal(expected, new VideoError(exception).ErrorType);
        }

        [Fact]
        public void A_missing_filter_inside_is_reported_as_a_missing_filter()
        {
            var exception = new VideoExceptionDS("Could not build the graph", new MissingDShowFilterException(ScDsFilters.SC_Deinterlace));

            Assert.Equal(VideoErrorEnum.CouldNotFindADirectshowFilter, exception.ErrorType);
            Assert.Contains("SC_Deinterlace", exception.InnerException.Message);
        }
    }
}
