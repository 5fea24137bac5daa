/*
 * Connects FFmpeg AVFrame memory to NativeImage. Create wraps the frame's plane pointers and
 * buffer references without copying pixels, and picks a one- to four-plane image type from how
 * many data pointers are set. CreateSize derives width, height, pixel format and the row alignment
 * implied by the frame's stride. CopyFromAVFrame instead copies pixel rows from a frame into an
 * image that is already allocated, plane by plane.
 */
using FFmpeg.AutoGen.Bindings.DllImport;
using MelraLin.MotionCatalyst.DomainModel;
using MelraLin.Utils.Types;
using MelraLin.Video.Core;
using MelraLin.Video.FFmpeg.Interop;

namespace MelraLin.Video.FFmpeg;

public static class FFNativeImageAVFrame
{
    public static unsafe NativeImage Create(ImageMediaType mediaType, AVFrame* avFrame )
    {
        // Counts non-null entries in the frame's data pointer array. The switch then takes planes
        // 0 to count-1, so the set pointers are assumed to start at plane 0. A count of zero or
        // more than four throws.
        var realCount = NativeImageExtensions.CountNotNull(new Span<nint>(&avFrame->data, avFrame->data.Length));
        var size = CreateSize(avFrame);
        return realCount switch
        {
            1 =>
                new NativeImage1( 
                    mediaType,
                    CreateBuffer(avFrame, 0),
                    avFrame->linesize[0],
                    size
                ),
            2 =>
                new NativeImage2(
                    mediaType,
                    CreateBuffer(avFrame, 0),
                    CreateBuffer(avFrame, 1),
                    avFrame->linesize[0],
                    avFrame->linesize[1],
                    size
                ),
            3 =>
                new NativeImage3(
                    mediaType,
                    CreateBuffer(avFrame, 0),
                    CreateBuffer(avFrame, 1),
                    CreateBuffer(avFrame, 2),
                    avFrame->linesize[0],
                    avFrame->linesize[1],
                    avFrame->linesize[2],
                    size
                ),
            4 =>
                new NativeImage4(
                    mediaType,
                    CreateBuffer(avFrame, 0),
                    CreateBuffer(avFrame, 1),
                    CreateBuffer(avFrame, 2),
                    CreateBuffer(avFrame, 3),
                    avFrame->linesize[0],
                    avFrame->linesize[1],
                    avFrame->linesize[2],
                    avFrame->linesize[3],
                    size
                ),
            _ => throw new ArgumentOutOfRangeException(nameof(realCount)),
        };
    }

    private static unsafe NativeBufferAVRef CreateBuffer( AVFrame* outputFrame, uint i)
    {
        return new (outputFrame->buf[i], outputFrame->data[i]);
    }

    /// <summary>
    /// Returns the smallest power of two a at which the unpadded row length, rounded up to a
    /// multiple of a, equals the padded stride divided by a. Example: linesize 100, alignedLinesize
    /// 128 compares 100/128, 50/64, 25/32, 13/16, 7/8, then 4/4 at a = 32. Equal inputs return 1.
    /// alignedLinesize is expected to be at least linesize.
    /// </summary>
    public static int CalculateAlignment( int linesize, int alignedLinesize)
    {
        var a = 1;
        while( (linesize + a - 1)/a != alignedLinesize/a )
            a *= 2;
        return a;
    }

    private static unsafe NativeImageSize CreateSize( AVFrame* outputFrame )
    {
        // Unpadded byte width of plane 0 for this format and width; comparing it with the frame's
        // real stride recovers the alignment.
        var lineSize = libavutil.ImageGetLineSizeMemoized.Invoke(((AVPixelFormat)outputFrame->format, outputFrame->width, 0));
        var linesize = outputFrame->linesize[0];
        var align = CalculateAlignment( lineSize, linesize );
        var imagePixelFormatEnum = FFmpegPixelFormatHelper.GetImagePixelFormat((AVPixelFormat) outputFrame->format);
        return new NativeImageSize(new Size(outputFrame->width, outputFrame->height), imagePixelFormatEnum, align);
    }

    /// <summary>
    /// mediaType is not used; the result depends only on the frame.
    /// </summary>
    public static unsafe NativeImageSize CreateSize(ImageMediaType mediaType, AVFrame* outputFrame )
    {
        return CreateSize(outputFrame);
    }

    public static unsafe void CopyFromAVFrame(AVFrame* sourceFrame, NativeImage destImage)
    {
        var planes = NativeImageExtensions.CountNotNull(new Span<nint>(&sourceFrame->data, sourceFrame->data.Length));
        // Copies only the planes that both the frame and the image have.
        var maxPlane = (uint)Math.Min( planes , destImage.Length );
        for (var plane = 0u; plane < maxPlane; plane++)
        {
            var srcPtr = sourceFrame->data[plane];
            var dstBuffer = destImage.GetBuffer((int)plane);
            var dstPtr = (byte*)dstBuffer.DangerousGetHandle();
            var srcStride = sourceFrame->linesize[plane];
            var dstStride = destImage.GetLineSize((int)plane);
            // The row count comes from the destination image, not the frame.
            var height = destImage.Size.Size.Height;
            // Planes after the first are shortened by the format's vertical chroma shift, rounding
            // up: height 1081 with shift 1 gives -(-1081 >> 1) = 541. Without a descriptor the
            // full height is used.
            if (plane > 0 && planes > 1)
            {
                var descriptor = ffmpeg.av_pix_fmt_desc_get((AVPixelFormat)sourceFrame->format);
                if (descriptor != null)
                {
                    // vertical chroma subsampling approach
                    height = -(-height >> descriptor->log2_chroma_h);
                }
            }
            // Each row copies only the narrower of the two strides, so the two sides may differ in
            // padding.
            var copyBytes = Math.Min(srcStride, dstStride);
            for (var row = 0; row < height; row++)
            {
                Buffer.MemoryCopy(srcPtr + (row * srcStride), dstPtr + (row * dstStride), copyBytes, copyBytes);
            }
        }
    }
}  // EOC
