/*
 * Feeds BayerFilter.BayerToRgb24 pairs of 4x4 frames in which each row breaks exactly one rule,
 * and expects a VideoException that wraps an ArgumentException. The accepted baseline is an
 * unflipped Bayer8_BGGR source with a buffer and an unflipped Rgb24 destination. A single
 * unmanaged buffer serves as both source and destination, which works only because every row is
 * rejected before the native call.
 */
using System;
using System.Runtime.InteropServices;
using MelraLin.Video.Common;
using TelnoRen.Video.Common;
using TelnoRen.Video.Interfaces;
using TelnoRen.Video.Utilities;
using Xunit;
using BayerMethod = TelnoRen.Video.Utilities.Interop.BayerFilter.dc1394bayer_method_t;

namespace MotionCatalyst.Tests.TelnoRenVideoUtilities
{
    /// <summary>
    /// The checks BayerToRgb24 makes before it hands the frames to the native debayer library.
    /// </summary>
    public class BayerFilterTests
    {
        private static MediaSample Sample(VideoPixelFormat format, bool flipped, IntPtr buffer)
        {
            // 4 x 4 x 3 is 48 bytes, enough for a 4x4 frame at three bytes per pixel.
            return new MediaSample
            {
                BufferPtr = buffer,
                BufferSize = 4 * 4 * 3,
                MediaType = new MediaType(format, flipped, 4, 4),
            };
        }

        [Theory]
        [InlineData("RGGB source")]
        [InlineData("Bgr24 destination")]
        [InlineData("no source buffer")]
        [InlineData("flipped destination")]
        public void Frames_it_cannot_convert_fail_with_a_video_exception_before_the_native_call(string fault)
        {
            IntPtr buffer = Marshal.AllocHGlobal(4 * 4 * 3);
            try
            {
                var src = Sample(fault == "RGGB source" ? VideoPixelFormat.Bayer8_RGGB : VideoPixelFormat.Bayer8_BGGR, false,
                                 fault == "no source buffer" ? IntPtr.Zero : buffer);
                // Only the destination is ever flipped; the source is always passed unflipped.
                var dst = Sample(fault == "Bgr24 destination" ? VideoPixelFormat.Bgr24 : VideoPixelFormat.Rgb24,
                                 fault == "flipped destination", buffer);

                var ex = Assert.Throws<VideoException>(() => BayerFilter.BayerToRgb24(src, dst, BayerMethod.DC1394_BAYER_METHOD_HQLINEAR));

                // IsType matches exactly, so the inner exception must be ArgumentException itself
                // and not a subclass.
                Assert.IsType<ArgumentException>(ex.InnerException);
                Assert.Contains("Failed to convert from", ex.Message);
            }
            finally
            {
                Marshal.FreeHGlobal(buffer);
            }
        }
    }
}
