/*
 * Allocates and copies NativeImage and NativeCompressedImage objects, laying out raw images in the
 * plane and stride form FFmpeg's image routines use. Alloc turns a NativeImageSize into per-plane
 * strides and buffers drawn from an INativeBufferAllocator, which is FFmpeg-backed by default.
 * CanReuse decides whether an image allocated for one definition has room for another. CopyImage
 * checks that format and size match, then copies compressed buffers byte for byte or raw planes
 * through av_image_copy.
 */
using System.Runtime.CompilerServices;
using MelraLin.MotionCatalyst.DomainModel;
using MelraLin.Utils.Extensions;
using FFmpeg.AutoGen.Bindings.DllImport;
using MelraLin.Video.FFmpeg.Interop;
using MelraLin.Video.FFmpeg.Utils;
using MelraLin.Utils.Types;
using MelraLin.Video.Core;
using TelnoRen.Utilities;
using TelnoRen.Utilities.Ref;
using Vanara.PInvoke;

namespace MelraLin.Video.FFmpeg;

public sealed class FFNativeImageAllocator : INativeImageAllocator, INativeCompressedImageAllocator
{
    private readonly INativeBufferAllocator _allocator;

    public FFNativeImageAllocator( INativeBufferAllocator? allocator = null )
    {
        _allocator = allocator ?? new AllocatorFFmpeg() ;
    }

    /// <summary>
    /// An image of size a can serve b when the two are equal, or when they share pixel format and
    /// alignment and a's FFmpeg buffer size is at least b's. Reuse is therefore one-way: a larger
    /// image can hold a smaller one, but not the reverse.
    /// </summary>
    public static bool CanReuse( NativeImageSize a, NativeImageSize b )
    {
        if (EqualityComparer<NativeImageSize>.Default.Equals(a, b))
        {
            return true;
        }

        if (a.PixelFormat != b.PixelFormat)
        {
            return false;
        }

        if (a.Align != b.Align)
        {
            return false;
        }

        var reqASIZE = GetRequiredSize(a);
        var reqBSIZE = GetRequiredSize(b);
        return reqASIZE >= reqBSIZE;
    }

    /// <summary>
    /// Total bytes for all planes at this width, height and alignment, as av_image_get_buffer_size
    /// reports through a memoized wrapper.
    /// </summary>
    public static int GetRequiredSize(NativeImageSize size )
    {
        return libavutil.ImageGetBufferSizeMemoized.Invoke((FFmpegPixelFormatHelper.GetFFmpegFormat(size.PixelFormat), size.Size.Width, size.Size.Height, size.Align));
    }

    ///<inheritdoc cref="IObjectAllocator{T},Alloc"/>
    public NativeImage Alloc( NativeImageDef v )
    {
        return Alloc(_allocator, v.MediaType, v.Size);
    }

    public NativeImage Alloc( ImageMediaType mediaType, NativeImageSize size )
    {
        return Alloc(_allocator, mediaType, size);
    }

    /// <summary>
    /// Both references are disposed after the copy, even if it throws, so the caller gives up both.
    /// </summary>
    public void CopyImage( Ref<NativeImage> srcImage, Ref<NativeImage> dstImage)
    {
        using (srcImage)
        using (dstImage)
        {
            CopyImage(srcImage.Value, dstImage.Value);
        }
    }
  
    /// <summary>
    /// Builds the size from the media type with the given alignment, 32 by default, and hands off
    /// to the size-based overload.
    /// </summary>
    public NativeImage Alloc( INativeBufferAllocator allocator, ImageMediaType mediaType, int align = 32 )
    {
        ArgumentNullException.ThrowIfNull(allocator);
        ArgumentNullException.ThrowIfNull(mediaType);
        ArgumentNullException.ThrowIfNull(mediaType);
        var size = new NativeImageSize(mediaType, align);
        return Alloc(allocator, mediaType, size);
    }

    public unsafe FFNativeImage Alloc( INativeBufferAllocator allocator, ImageMediaType mediaType, NativeImageSize nativeImageSize )
    {
        ArgumentNullException.ThrowIfNull(allocator);
        var format = nativeImageSize.PixelFormat;
        var ffmpegFormat = FFmpegPixelFormatHelper.GetFFmpegFormat(format);
        // Four plane strides filled by av_image_fill_linesizes. Unused planes stay 0, which the
        // loops below treat as the end of the plane list.
        int4 lineSizes = default;
        var descriptor = libavutil.GetPixelFormatDescMemoized.Invoke(ffmpegFormat);
        // Rejects dimensions that FFmpeg considers invalid before any memory is allocated.
        FFMpegHelper.ThrowExceptionForErr(ffmpeg.av_image_check_size((uint)nativeImageSize.Size.Width, (uint)nativeImageSize.Size.Height, 0, null), nameof(ffmpeg.av_image_check_size));
        var pixelFormat = FFmpegPixelFormatHelper.GetFFmpegFormat(nativeImageSize.PixelFormat);
        // Tries widths padded to 1, 2, 4 and more pixels until plane 0's stride is a multiple of
        // Align. Example: YUV420P, width 1000, Align 32: widths 1000 and 1008 give strides that
        // are not multiples of 32, while width 1024 gives strides 1024, 512, 512. The mask test
        // assumes Align is a power of two.
        for (int i = 1; i <= nativeImageSize.Align; i += i )
        {
            FFMpegHelper.ThrowExceptionForErr(ffmpeg.av_image_fill_linesizes(ref lineSizes, pixelFormat, libavutil.FFALIGN(nativeImageSize.Size.Width, i)  ));
            if (((int*)&lineSizes)[0] != 0 && (((int*)&lineSizes)[0] & (nativeImageSize.Align - 1)) == 0)
            {
                break;
            }
        }
        int* ls = (int*)&lineSizes;
        // Makes every used plane's stride a multiple of Align, not just plane 0's.
        for (uint i = 0; i < 4 && ls[i] != 0; i++)
        {
            ls[i] = libavutil.FFALIGN(ls[i], nativeImageSize.Align);
        }

        var buffers = new NativeBuffer[4];

        for (uint i = 0; i < 4 && ls[i] != 0; i++)
        {
            // Height is padded to a multiple of 32 rows, and planes 1 and 2 are then shifted down
            // by the chroma factor, rounding up. For height 1080 that gives 1088 rows for luma and
            // 544 for chroma, so with the strides above plane 0 gets 1024 × 1088 + 31 bytes.
            var h = libavutil.FFALIGN(nativeImageSize.Size.Height, 32);

            if (i == 1 || i == 2)
            {
                h = libavutil.AV_CEIL_RSHIFT(h, descriptor.log2_chroma_h);
            }

            // The added 16 + 16 - 1 bytes leave 31 bytes of slack past the last padded row.
            buffers[i] = allocator.Alloc((ulong)(ls[i] * h + 16 + 16 - 1));
        }

        // Palette formats get a 1024-byte buffer in slot 1, room for 256 four-byte palette
        // entries.
        if ((descriptor.flags & ffmpeg.AV_PIX_FMT_FLAG_PAL) != 0)
        {
            buffers[1] = allocator.Alloc((1024));
        }

        return new FFNativeImage(mediaType, buffers, new Span<int>(ls, 4), nativeImageSize);
    }

    public void CopyImage( IVideoFrame srcSample, IVideoFrame dstSample )
    {
        CopyImage(srcSample.Image, dstSample.Image);
    }

    /// <inheritdoc/>
    public bool CanReuse( NativeCompressedImageDef a, NativeCompressedImageDef b )
    {
        // Compressed reuse needs both a large enough byte buffer and a raw size that passes the
        // raw CanReuse test.
        return a.Size.BufferSize >= b.Size.BufferSize
               && CanReuse( a.Size.Size, b.Size.Size );
    }

    /// <summary>
    /// Rejects a mismatched image format or dimensions. Two compressed images are copied buffer by
    /// buffer; any other pair is copied plane by plane, using data pointers and strides derived for
    /// each side, including whether that side is flipped.
    /// </summary>
    public unsafe void CopyImage( NativeImage srcImage, NativeImage dstImage )
    {
        ArgumentNullException.ThrowIfNull(srcImage);
        ArgumentNullException.ThrowIfNull(dstImage);
        var srcMediaType = srcImage.MediaType;
        var dstMediaType = dstImage.MediaType;

        {
            if (!EqualityComparer<ImageFormat>.Default.Equals(srcMediaType.ImageFormat, dstMediaType.ImageFormat))
            {
                throw new ArgumentException("Source and destination do not have same format");
            }

            if (srcMediaType.Size != dstMediaType.Size)
            {
                throw new ArgumentException("Source and destination do not have same size");
            }

            if (srcImage is NativeCompressedImage && dstImage is NativeCompressedImage)
            {
                CopyBuffers(srcImage, dstImage);
                return;
            }
        }
        // Eight slots each, the size of an AVFrame's data and linesize arrays.
        Span<nint> srcData = stackalloc nint[8];
        Span<int> srcLineSize = stackalloc int[8];
        Span<nint> dstData = stackalloc nint[8];
        Span<int> dstLineSize = stackalloc int[8];
        var pixelFormat = FFmpegPixelFormatHelper.GetFFmpegFormat(srcMediaType.ImageFormat.PixelFormat);
        var descriptor = libavutil.GetPixelFormatDescMemoized.Invoke(pixelFormat);
        var planes = libavutil.GetPixelFormatPlanesMemoized.Invoke(pixelFormat);
        AVFrameWrapper.FillDataAndLineSizes(srcImage, pixelFormat, descriptor, planes, ref srcData, ref srcLineSize, srcMediaType.IsFlipped, false);
        AVFrameWrapper.FillDataAndLineSizes(dstImage, pixelFormat, descriptor, planes, ref dstData, ref dstLineSize, dstMediaType.IsFlipped, false);

        // Check minimum required spans (at least 4, or more if planes > 4)
        var requiredMinimum = Math.Max(4, planes);
        if (srcData.Length < requiredMinimum || srcLineSize.Length < requiredMinimum ||
            dstData.Length < requiredMinimum || dstLineSize.Length < requiredMinimum)
        {
            throw new ArgumentException($"Spans must have at least {requiredMinimum} elements for pixel format {pixelFormat} (planes: {planes})");
        }
        fixed (nint* srcDataPtr = &srcData.GetPinnableReference())
        fixed (int* ls = &srcLineSize.GetPinnableReference())
        fixed (nint* dstDataPtr = &dstData.GetPinnableReference())
        fixed (int* dt = &dstLineSize.GetPinnableReference())
        {
            // Width and height come from the source media type, which the checks above made equal
            // to the destination's.
            libavutil.av_image_copy((byte**)dstDataPtr, dt, (byte**)srcDataPtr, ls,
                FFmpegPixelFormatHelper.GetFFmpegFormat(srcMediaType.ImageFormat.PixelFormat), srcMediaType.Size.Width,
                srcMediaType.Size.Height);
        }
    }

    /// <summary>
    /// Byte-for-byte copy per buffer. Both images must have the same buffer count, and every
    /// non-null source buffer needs a destination buffer at the same index that is at least as
    /// large. Only the source's Size bytes are copied, and null source slots are skipped.
    /// </summary>
    private void CopyBuffers( NativeImage srcImageBuffers, NativeImage dstImageBuffers )
    {
        if (srcImageBuffers.Length != dstImageBuffers.Length)
        {
            throw new ArgumentException();
        }

        for (var i = 0; i < srcImageBuffers.Length; i++)
        {
            var srcImageBuffer = srcImageBuffers[i];
            if (srcImageBuffer != null)
            {
                var dstImageBuffer = dstImageBuffers[i];
                if (dstImageBuffer == null)
                {
                    throw new InvalidOperationException("Destination image does not have a required buffer")
                        .AddData(i);
                }

                if (dstImageBuffer.Size < srcImageBuffer.Size)
                {
                    throw new InvalidOperationException("Destination image buffer is too small")
                        .AddData(dstImageBuffer.Size, nameof(dstImageBuffer.Size))
                        .AddData(srcImageBuffer.Size, nameof(srcImageBuffer.Size));
                }

                // Size is cast to int, so one buffer copy is limited to the int range.
                Kernel32.RtlCopyMemory(dstImageBuffer, srcImageBuffer, (int)srcImageBuffer.Size);
            }
        }
    }

    ///<inheritdoc cref="IObjectAllocator{T},CanReuse"/>
    public bool CanReuse(NativeImageDef a, NativeImageDef b )
    {
        return CanReuse(a.Size, b.Size);
    }

    /// <summary>
    /// Explicit interface implementation that routes to the public overload above.
    /// </summary>
    bool INativeImageAllocator.CanReuse( NativeImageDef a, NativeImageDef b )
    {
        return this.CanReuse(a, b);
    }

    /// <inheritdoc/>
    public NativeCompressedImage Alloc( NativeCompressedImageDef v )
    {
        // A compressed image is one buffer of exactly BufferSize bytes from the configured
        // allocator.
        var buffer = _allocator.Alloc(v.Size.BufferSize);
        return new NativeCompressedImage(v, buffer);
    }
} // EOC
