/*
 * Converts a single-plane Bayer video frame into a packed RGB24 frame by describing both buffers
 * as dc1394 frame structs and calling the native debayer routine. The public overload unwraps two
 * frame references and disposes them when done. The private overload checks for nulls, pixel
 * formats and matching flip, then builds the source and destination descriptors and runs the
 * conversion. A helper maps each Bayer pixel format to its colour-filter layout. Any failure
 * during descriptor setup or conversion is rethrown as BayerFilterException carrying both media
 * types.
 */
using System;
using System.Linq.Expressions;
using MelraLin.Collect.Core.Video;
using MelraLin.Utils.Extensions;
using MelraLin.Utils.Utils;
using MelraLin.Video.Core.Extensions;
using BayerFilterInterop = MelraLin.Video.Filtering.Interop.BayerFilter;

namespace MelraLin.Video.Filtering
{
    public static class BayerFilter
    {
        /// <summary>
        /// Only this format is accepted as a destination; BayerToRgb24 also uses it to build its
        /// output media type and image size.
        /// </summary>
        public static VideoPixelFormatEnum OutputFormat => VideoPixelFormatEnum.RGB24;

        /// <summary>
        /// BayerToRgb24 passes this row alignment to NativeImageSize when it sizes pooled
        /// destination images.
        /// </summary>
        public static int OutputAlignment => 1;
        
        /// <summary>
        /// Consumes both references: the using blocks dispose them after conversion, and also when
        /// it throws.
        /// </summary>
        public static void BayerToRgb24(IRef<IVideoFrame> srcFrame, IRef<IVideoFrame> dstFrame, BayerFilterInterop.dc1394bayer_method_t method)
        {
            using (srcFrame)
            using (dstFrame)
                BayerToRgb24(srcFrame.Value.Image, srcFrame.Value.MediaType, dstFrame.Value.Image, dstFrame.Value.MediaType, method);
        }

        static void BayerToRgb24(
            INativeImage srcImage, VideoMediaType srcImageType, 
            INativeImage dstImage, VideoMediaType dstImageType, 
            BayerFilterInterop.dc1394bayer_method_t method
        )
        {
            // The null and format checks sit outside the try, so they surface as plain argument
            // exceptions rather than as BayerFilterException.
            if (srcImage == null)
                throw new ArgumentNullException(nameof(srcImage));
            if (dstImage == null)
                throw new ArgumentNullException(nameof(dstImage));

            if (!srcImageType.VideoFormat.PixelFormat.IsBayerFormat())
                throw new ArgumentException("can not convert from " + srcImageType.VideoFormat.PixelFormat);
            if (dstImageType.VideoFormat.PixelFormat != OutputFormat)
                throw new ArgumentException("can not convert to " + dstImageType.VideoFormat.PixelFormat);

            // The stride sign must agree, because both descriptors are given unsigned strides
            // taken straight from the line sizes.
            if (srcImageType.IsFlipped != dstImageType.IsFlipped)
                throw new ArgumentException("can not convert between samples of different stride sign (flipped or not)");

            try
            {
                // Both images are checked before their raw buffer handles are given to native
                // code.
                srcImage.AssertBuffersAlive();
                dstImage.AssertBuffersAlive();
                
                var depth = srcImageType.VideoFormat.PixelFormat.GetBayerBitsPerPixel();
                
                // Only plane 0 is used; both Bayer and RGB24 are single-plane layouts.
                var srcBuffer = srcImage.Buffers[0];
                var srcStride = srcImage.LineSizes[0];
                BayerFilterInterop.dc1394video_frame_t srcFrame = new BayerFilterInterop.dc1394video_frame_t
                {
                    allocated_image_bytes = srcBuffer.Size,
                    color_coding = BayerFilterInterop.dc1394color_coding_t.DC1394_COLOR_CODING_RAW8,
                    color_filter = srcImageType.VideoFormat.PixelFormat.GetDc1394BayerPixelFormat(),
                    data_depth = (uint)depth,
                    data_in_padding = BayerFilterInterop.dc1394bool_t.DC1394_FALSE,
                    image = srcBuffer.Handle,
                    image_bytes = (uint) srcBuffer.Size,
                    size = new[] {(uint) srcImageType.Size.Width, (uint) srcImageType.Size.Height},
                    stride = (uint) srcStride,
                    total_bytes = srcBuffer.Size
                };

                var dstBuffer = dstImage.Buffers[0];
                var dstStride = dstImage.LineSizes[0];
                BayerFilterInterop.dc1394video_frame_t dstFrame = new BayerFilterInterop.dc1394video_frame_t
                {
                    allocated_image_bytes = dstBuffer.Size,
                    color_coding = BayerFilterInterop.dc1394color_coding_t.DC1394_COLOR_CODING_RGB8,
                    data_depth = 24,
                    data_in_padding = BayerFilterInterop.dc1394bool_t.DC1394_FALSE,
                    image = dstBuffer.Handle,
                    image_bytes = (uint) dstBuffer.Size,
                    size = new[] {(uint) dstImageType.Size.Width, (uint) dstImageType.Size.Height},
                    stride = (uint) dstStride,
                    total_bytes = dstBuffer.Size
                };

                // A non-success native error code becomes a Dc1393Exception, which the catch below
                // then wraps.
                Dc1393Exception.ThrowIfErr(BayerFilterInterop.dc1394_debayer_frames(ref srcFrame, ref dstFrame, method));
            }
            catch (Exception err)
            {
                // Also wraps failures from AssertBuffersAlive and from the format mapping, so
                // callers see one exception type for every conversion-time error.
                throw new BayerFilterException("Failed to convert", err, srcImageType, dstImageType);
            }
        }

        /// <summary>
        /// Each colour-filter layout is reachable from two enum values, the 16-bit name and the
        /// 10/12-bit name. For example, RAW8GR16 and RAW8GR10GR12 both give GRBG. A format that
        /// passes IsBayerFormat but is not listed here throws inside the converter's try and is
        /// wrapped.
        /// </summary>
        static BayerFilterInterop.dc1394color_filter_t GetDc1394BayerPixelFormat(
            this VideoPixelFormatEnum videoPixelFormatEnum)
        {
            switch (videoPixelFormatEnum)
            {
                case VideoPixelFormatEnum.RAW8BG16:
                case VideoPixelFormatEnum.RAW8BG10BG12:
                    return BayerFilterInterop.dc1394color_filter_t.DC1394_COLOR_FILTER_BGGR;
                case VideoPixelFormatEnum.RAW8GB16:
                case VideoPixelFormatEnum.RAW8GB10GB12:
                    return BayerFilterInterop.dc1394color_filter_t.DC1394_COLOR_FILTER_GBRG;
                case VideoPixelFormatEnum.RAW8GR16:
                case VideoPixelFormatEnum.RAW8GR10GR12:
                    return BayerFilterInterop.dc1394color_filter_t.DC1394_COLOR_FILTER_GRBG;
                case VideoPixelFormatEnum.RAW8RG16:
                case VideoPixelFormatEnum.RAW8RG10RG12:
                    return BayerFilterInterop.dc1394color_filter_t.DC1394_COLOR_FILTER_RGGB;
                default:
                    throw new ArgumentOutOfRangeException("Can not convert " + videoPixelFormatEnum + " to dc1394color_filter_t");
            }
        }
    }

    /// <summary>
    /// Attaches both media types through AddVar, so the formats involved travel with the error.
    /// </summary>
    public class BayerFilterException : Exception
    {
        public BayerFilterException(string message, Exception exception, 
            VideoMediaType srcMediaType, VideoMediaType dstMediaType) : base(message, exception)
        {
            this.AddVar(()=>srcMediaType);
            this.AddVar(()=>dstMediaType);
        }
    }
}
