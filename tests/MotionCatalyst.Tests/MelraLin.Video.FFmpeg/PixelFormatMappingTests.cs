/*
 * Checks the extension methods that turn app pixel formats and resize algorithms into FFmpeg
 * values, and FFmpeg pixel formats back into app formats. The mapping table is walked in both
 * directions, and fixed pairs pin single formats, including the two GPU formats. The unsupported
 * cases are expected to throw, not to fall back to some other format. xUnit makes a new instance
 * for each test, so the constructor's logger set-up runs before every test.
 */
using FFmpeg.AutoGen;
using MelraLin.Video.Core;
using MelraLin.Video.FFmpeg;
using MelraLin.Video.FFmpeg.Filtering;
using MotionCatalyst.Logging;
using Xunit;

namespace MotionCatalyst.Tests.VideoFFmpeg
{
    /// <summary>
    /// Pixel formats and scaler flags handed to FFmpeg (filter graphs, encoders): each app format names one FFmpeg format
    /// and back, GPU and high-bit-depth formats take their own paths.
    /// </summary>
    public class PixelFormatMappingTests
    {
        public PixelFormatMappingTests()
        {
            // The helpers under test may log, so a logging service is in place before any mapping
            // call.
            Log.Init(new LoggingService(LoggingService.LogServiceType.Broker));
        }

        [Fact]
        public void EveryMappedFFmpegFormat_RoundTripsThroughItsAppFormat()
        {
            // The inverse table is built with ToDictionary: two FFmpeg formats on one app format would fail here.
            foreach (var (ffmpegFormat, appFormat) in FFmpegPixelFormatHelper.FFmpegFormatToImagePixelFormatMapping)
            {
                // Forward direction: the FFmpeg format must give back exactly the app format the
                // table lists for it.
                Assert.Equal(appFormat, ffmpegFormat.GetImagePixelFormat());
                // Reverse direction: the app format must lead back to the same FFmpeg format.
                Assert.Equal(ffmpegFormat, appFormat.GetFFmpegFormat());
            }
        }

        /// <summary>
        /// The two GPU app formats map to the software formats NV12 and BGR0. These are the same
        /// two that the D3D11 test below uses to tell the GPU formats apart.
        /// </summary>
        [Theory]
        [InlineData(ImagePixelFormatEnum.YUV420Planar, AVPixelFormat.AV_PIX_FMT_YUV420P)]
        [InlineData(ImagePixelFormatEnum.RGB15, AVPixelFormat.AV_PIX_FMT_RGB555LE)]
        [InlineData(ImagePixelFormatEnum.BayerGR12, AVPixelFormat.AV_PIX_FMT_BAYER_GRBG16LE)]
        [InlineData(ImagePixelFormatEnum.GPU_D3D11, AVPixelFormat.AV_PIX_FMT_NV12)]
        [InlineData(ImagePixelFormatEnum.GPU_D3D11Compatible, AVPixelFormat.AV_PIX_FMT_BGR0)]
        public void AppFormat_GivesItsFFmpegFormat(ImagePixelFormatEnum appFormat, AVPixelFormat expected)
        {
            Assert.Equal(expected, appFormat.GetFFmpegFormat());
        }

        [Theory]
        [InlineData(ImagePixelFormatEnum.Grayscale10)]
        [InlineData(ImagePixelFormatEnum.Grayscale12MSB)]
        public void HighBitDepthMono_IsNotSupported(ImagePixelFormatEnum appFormat)
        {
            // Neither gray format has an FFmpeg counterpart in the helper, so the call must throw
            // rather than pick a nearby format.
            Assert.Throws<NotSupportedException>(() => appFormat.GetFFmpegFormat());
        }

        [Fact]
        public void D3D11Frames_AreRecognisedByTheirSoftwareFormat()
        {
            // D3D11 is a hardware format, so the second argument, the frame's software format,
            // decides which GPU app format it is. NV12 gives GPU_D3D11, BGR0 gives
            // GPU_D3D11Compatible, and YUV420P matches neither and throws.
            Assert.Equal(ImagePixelFormatEnum.GPU_D3D11, AVPixelFormat.AV_PIX_FMT_D3D11.GetImagePixelFormat(AVPixelFormat.AV_PIX_FMT_NV12));
            Assert.Equal(ImagePixelFormatEnum.GPU_D3D11Compatible, AVPixelFormat.AV_PIX_FMT_D3D11.GetImagePixelFormat(AVPixelFormat.AV_PIX_FMT_BGR0));
            Assert.Throws<NotSupportedException>(() => AVPixelFormat.AV_PIX_FMT_D3D11.GetImagePixelFormat(AVPixelFormat.AV_PIX_FMT_YUV420P));
        }

        /// <summary>
        /// Each resize algorithm gives exactly one swscale flag; Spline is expected as the Lanczos
        /// flag.
        /// </summary>
        [Theory]
        [InlineData(ResizeAlgorithmEnum.NearestNeighbor, ffmpeg.SWS_POINT)]
        [InlineData(ResizeAlgorithmEnum.Bilinear, ffmpeg.SWS_BILINEAR)]
        [InlineData(ResizeAlgorithmEnum.Area, ffmpeg.SWS_AREA)]
        [InlineData(ResizeAlgorithmEnum.Spline, ffmpeg.SWS_LANCZOS)]
        public void ResizeAlgorithm_GivesTheScalerFlag(ResizeAlgorithmEnum algorithm, int expected)
        {
            Assert.Equal(expected, algorithm.ToFFmpegSWSFlags());
        }

        [Fact]
        public void ResizeAlgorithm_WithoutScalerFlag_IsRejected()
        {
            // LinearCV2 has no swscale flag, so asking for one must throw
            // ArgumentOutOfRangeException.
            Assert.Throws<ArgumentOutOfRangeException>(() => ResizeAlgorithmEnum.LinearCV2.ToFFmpegSWSFlags());
        }
    }
}
