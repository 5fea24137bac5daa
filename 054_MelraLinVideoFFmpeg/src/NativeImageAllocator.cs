/*
 * Allocates and copies native image buffers whose memory layout depends on the pixel format
 * family. Tensor planar, packed and unpacked Bayer, packed gray and high-bit-depth gray images get
 * one buffer with a computed stride. Every other format follows its FFmpeg pixel format
 * descriptor, getting one buffer per plane with aligned strides and heights padded to 32 rows.
 * GetRequiredSize and CanReuse let callers decide whether an existing image's memory can serve
 * another definition. CopyImage checks that both images match, then sends the copy to a per-family
 * routine or to the descriptor-driven ImageCopy, and each of these ends in row copies through
 * CopyPlane.
 */
namespace MelraLin.Video.FFmpeg;

using global::FFmpeg.AutoGen.Bindings.DllImport;
using MelraLin.MotionCatalyst.DomainModel;
using MelraLin.Utils.Extensions;
using MelraLin.Video.Core;
using MelraLin.Video.Core.Extensions;
using MelraLin.Video.FFmpeg.Interop;
using MelraLin.Video.Utilities;
using global::MotionCatalyst.Logging;
using TelnoRen.Utilities;
using System;
using System.Buffers;
using System.Collections.Generic;
using System.Drawing;
using System.Runtime.CompilerServices;
using System.Runtime.InteropServices;

/// <summary>
/// Serves both raw and compressed image allocation through two allocator interfaces. The only
/// instance state is the buffer allocator, so the static helpers and the copy routines depend only
/// on their arguments.
/// </summary>
public sealed unsafe class NativeImageAllocator 
    : INativeImageAllocator
    , IObjectAllocator<NativeImage, NativeImageDef>
    , INativeCompressedImageAllocator
    , IObjectAllocator<NativeCompressedImage, NativeCompressedImageDef>
{
    /// <summary>
    /// Buffer source for the instance Alloc overloads that take no allocator argument; the static
    /// allocation helpers receive their allocator as a parameter instead.
    /// </summary>
    private readonly INativeBufferAllocator _allocator;

    public NativeImageAllocator(INativeBufferAllocator? allocator = null)
    {
        // When the caller passes no allocator, a native-memory allocator built with 32 is created
        // here and used for every later instance allocation.
        _allocator = allocator ?? new AllocatorNativeMemory(32);
    }

    public bool CanReuse(NativeImageDef a, NativeImageDef b)
    {
        return CanReuse(a.Size, b.Size);
    }

    /// <summary>
    /// Tells whether memory laid out for size a can hold an image of size b. Identical sizes always
    /// match; otherwise pixel format and alignment must agree, and a must need at least as many
    /// bytes as b.
    /// </summary>
    public static bool CanReuse(NativeImageSize a, NativeImageSize b)
    {
        // same size
        if(EqualityComparer<NativeImageSize>.Default.Equals(a, b))
        {
            return true;
        }

        // different pixel format
        if(a.PixelFormat != b.PixelFormat)
        {
            return false;
        }

        // different align
        if(a.Align != b.Align)
        {
            return false;
        }

        // the bigger size can be reused by a smaller size
        var aSize = GetRequiredSize(a);
        var bSize = GetRequiredSize(b);

        // Example: same format and align, a is 1920x1080 and b is 1280x720, so a's byte count is
        // larger and true is returned; swapping them returns false.
        return aSize >= bSize;
    }

    /// <summary>
    /// Inlined because CopyPlane calls it once per row, and Unsafe.CopyBlock copies the raw bytes
    /// with no bounds or null checks, so callers validate pointers and lengths first.
    /// </summary>
    [MethodImpl(MethodImplOptions.AggressiveInlining)]
    public static void CopyMemory(void* destination, void* source, uint byteCount)
    {
        Unsafe.CopyBlock(destination, source, byteCount);
    }

    /// <summary>
    /// Byte count that the allocation routines reserve for a given size, used by CanReuse. Packed
    /// Bayer, packed gray and high-bit-depth gray use the same formula as their single-buffer Alloc
    /// helpers; every other format, including tensor and unpacked Bayer, goes to the FFmpeg-based
    /// buffer size for its format, width, height and alignment.
    /// </summary>
    public static int GetRequiredSize(NativeImageSize size)
    {
        if(size.PixelFormat.IsPackedBayerFormat())
        {
            int lineSize = size.PixelFormat.GetBayerLineSize(size.Size.Width);
            int height = size.Size.Height;
            // The row stride is rounded up to the requested alignment, while the row count is
            // always rounded up to 32, whatever alignment was requested.
            lineSize = libavutil.FFALIGN(lineSize, size.Align); // align to region alignment
            height = libavutil.FFALIGN(height, 32); // align to default alignment
            // The rounded rows are followed by 16 + 16 - 1 = 31 extra bytes of slack, matching the
            // length used when the buffer is actually allocated.
            return ((lineSize * height) + 16 + 16 - 1);
        }
        else if(size.PixelFormat.IsGrayPackedFormat())
        {
            int lineSize = size.PixelFormat.GetGrayLineSize(size.Size.Width);
            int height = size.Size.Height;
            lineSize = libavutil.FFALIGN(lineSize, size.Align); // align to region alignment
            height = libavutil.FFALIGN(height, 32); // align to default alignment
            return ((lineSize * height) + 16 + 16 - 1);
        }
        else if(size.PixelFormat.IsHighBitDepthGrayFormat())
        {
            // High-bit-depth gray always stores two bytes per pixel. Example: width 1920, height
            // 1080, align 32 gives stride 3840, 1088 rows and 3840 * 1088 + 31 = 4177951 bytes.
            int lineSize = size.Size.Width * 2;
            int height = size.Size.Height;
            lineSize = libavutil.FFALIGN(lineSize, size.Align); // align to region alignment
            height = libavutil.FFALIGN(height, 32); // align to default alignment
            return ((lineSize * height) + 16 + 16 - 1);
        }

        // The lookup key is a tuple of the FFmpeg pixel format, width, height and alignment.
        return libavutil.ImageGetBufferSizeMemoized((FFmpegPixelFormatHelper.GetFFmpegFormat(size.PixelFormat), size.Size.Width, size.Size.Height, size.Align));
    }

    public NativeImage Alloc(ImageMediaType mediaType, NativeImageSize size)
    {
        return Alloc(_allocator, mediaType, size);
    }

    public NativeImage Alloc(NativeImageDef v)
    {
        return Alloc(_allocator, v.MediaType, v.Size);
    }

    public NativeCompressedImage Alloc(NativeCompressedImageDef objectParameter)
    {
        // Compressed images get one flat buffer of the byte count carried in the definition, with
        // no stride or row padding.
        NativeBuffer nativeBuffer = ((IObjectAllocator<NativeBuffer, ulong>)_allocator).Alloc(objectParameter.Size.BufferSize);

        return new NativeCompressedImage(
            objectParameter.MediaType,
            nativeBuffer,
            objectParameter.Size.Size.Size,
            objectParameter.Size.Size.PixelFormat,
            objectParameter.Size.Size.Align);
    }

    /// <summary>
    /// Allocate the native image
    /// </summary>
    /// <param name="allocator">The buffer allocator</param>
    /// <param name="mediaType">The family of image</param>
    /// <param name="align">The alignment of the buffers</param>
    /// <returns>The image buffer</returns>
    public NativeImage Alloc(INativeBufferAllocator allocator, ImageMediaType mediaType, int align = 32)
    {
        ArgumentNullException.ThrowIfNull(allocator);
        ArgumentNullException.ThrowIfNull(mediaType);
        ArgumentNullException.ThrowIfNull(mediaType);

        // Builds the size from the media type and the requested alignment, then uses the same path
        // as callers that supply a full NativeImageSize.
        var nativeImageSize = new NativeImageSize(mediaType, align);
        return Alloc(allocator, mediaType, nativeImageSize);
    }

    /// <summary>
    /// Allocates a native image
    /// </summary>
    /// <param name="allocator">The native image allocator</param>
    /// <param name="mediaType">The image format of the native image</param>
    /// <param name="nativeImageSize">The size of the native image</param>
    public NativeImage Alloc(INativeBufferAllocator allocator, ImageMediaType mediaType, NativeImageSize nativeImageSize)
    {
        ArgumentNullException.ThrowIfNull(allocator);

        // The order of these checks matters: tensor formats are tested first, and packed Bayer
        // must come before the general Bayer test, because a packed Bayer format could also pass
        // that test.
        if(nativeImageSize.PixelFormat.IsTensorFormat())
        {
            return AllocTensorImage(mediaType, allocator, nativeImageSize);
        }
        else if(nativeImageSize.PixelFormat.IsPackedBayerFormat())
        {
            return AllocPackedBayerImage(mediaType, allocator, nativeImageSize);
        }
        else if(nativeImageSize.PixelFormat.IsBayerFormat())
        {
            return AllocUnpackedBayerImage(mediaType, allocator, nativeImageSize);
        }
        else if(nativeImageSize.PixelFormat.IsGrayPackedFormat())
        {
            return AllocPackedMonoImage(mediaType, allocator, nativeImageSize);
        }
        else if(nativeImageSize.PixelFormat.IsHighBitDepthGrayFormat())
        {
            return AllocHighBitDepthMonoImage(mediaType, allocator, nativeImageSize);
        }

        // Main image 
        var desc = libavutil.GetPixelFormatDescMemoized(FFmpegPixelFormatHelper.GetFFmpegFormat(nativeImageSize.PixelFormat));

        // Check size
        FFMpegHelper.ThrowExceptionForErr(ffmpeg.av_image_check_size((uint)nativeImageSize.Size.Width, (uint)nativeImageSize.Size.Height, 0, null), "av_image_check_size");

        // Holds up to four plane strides; a zero entry marks the first plane that does not exist.
        int4 lineSizes = default;
        {
            int align;
            // Doubles a trial alignment from 1 up to the requested one, asking FFmpeg for line
            // sizes at each rounded width and stopping once plane 0's stride is a multiple of the
            // requested alignment. Example for yuv420p, width 1000, align 32: trials 1 to 8 give
            // 1000, 16 gives 1008, and 32 gives 1024, which passes.
            for(align = 1; align <= nativeImageSize.Align; align += align)
            {
                FFMpegHelper.ThrowExceptionForErr(ffmpeg.av_image_fill_linesizes(ref lineSizes, FFmpegPixelFormatHelper.GetFFmpegFormat(nativeImageSize.PixelFormat), libavutil.FFALIGN(nativeImageSize.Size.Width, align)));

                // This bit test assumes Align is a power of two. If no trial passes, lineSizes
                // keeps the values from the last trial.
                if((lineSizes[0] & (nativeImageSize.Align - 1)) == 0)
                {
                    break;
                }
            }
        }

        // Every existing plane stride is then rounded up to the alignment; for the yuv420p example
        // above this gives strides of 1024, 512 and 512.
        for(uint i = 0; i < 4 && lineSizes[i] != 0; i++)
        {
            lineSizes[i] = libavutil.FFALIGN(lineSizes[i], nativeImageSize.Align);
        }


        var bufferMemory = new NativeBuffer[4];
        var numBuffers = 0;
        for(uint i = 0; i < 4 && lineSizes[i] != 0; i++)
        {
            // Rows are padded to a multiple of 32 for every plane before any chroma subsampling is
            // applied, so chroma heights come from the padded luma height.
            var h = libavutil.FFALIGN(nativeImageSize.Size.Height, 32);
            if(i == 1 || i == 2)
            {
                // Only planes 1 and 2 are treated as chroma and shrunk by the vertical subsampling
                // shift; plane 3 keeps the full padded height. Example: a height of 1080 pads to
                // 1088, and with a shift of 1 AV_CEIL_RSHIFT gives 544.
                h = libavutil.AV_CEIL_RSHIFT(h, desc.log2_chroma_h);
            }

            // Same 31 bytes of slack as the single-buffer formats, so the yuv420p example needs
            // 1024 * 1088 + 31 bytes for plane 0 and 512 * 544 + 31 for each chroma plane.
            var len = (lineSizes[i] * h) + 16 + 16 - 1;
            bufferMemory[i] = ((IObjectAllocator<NativeBuffer, ulong>)allocator).Alloc((ulong)len);

            numBuffers++;
        }

        // Palette formats get a second buffer of 1024 bytes for the palette, and the image is
        // forced to two buffers whatever the plane loop counted.
        if((desc.flags & ffmpeg.AV_PIX_FMT_FLAG_PAL) != 0)
        {
            bufferMemory[1] = ((IObjectAllocator<NativeBuffer, ulong>)allocator).Alloc(1024);
            numBuffers = 2;
        }

        // The buffer count selects the concrete image type; a count of zero, meaning FFmpeg
        // reported no plane with a nonzero stride, ends in the exception.
        NativeImage nativeImage = numBuffers switch
        {
            1 => new NativeImage1(mediaType, bufferMemory[0], lineSizes[0], nativeImageSize),
            2 => new NativeImage2(mediaType, bufferMemory[0], bufferMemory[1], lineSizes[0], lineSizes[1], nativeImageSize),
            3 => new NativeImage3(mediaType, bufferMemory[0], bufferMemory[1], bufferMemory[2], lineSizes[0], lineSizes[1], lineSizes[2], nativeImageSize),
            4 => new NativeImage4(mediaType, bufferMemory[0], bufferMemory[1], bufferMemory[2], bufferMemory[3], lineSizes[0], lineSizes[1], lineSizes[2], lineSizes[3], nativeImageSize),
            _ => throw new ArgumentException($"Unsupported number of buffers: {numBuffers}"),
        };

        return nativeImage;
    }

    /// <summary>
    /// Tensor formats hold three equal planes back to back in one buffer, with a stride of width
    /// times element size and no alignment or row padding. Any other format reaching this switch
    /// throws.
    /// </summary>
    private static NativeImage1 AllocTensorImage(ImageMediaType mediaType, INativeBufferAllocator allocator, NativeImageSize nativeImageSize)
    {
        switch(nativeImageSize.PixelFormat)
        {
            case ImagePixelFormatEnum.PixelFormatRgbFp16Planar:
                {
                    var itemSize = Marshal.SizeOf<Half>();
                    var lineSize = nativeImageSize.Size.Width * itemSize;
                    // Example: width 640, height 480, 16-bit half floats give a stride of 1280 and
                    // 1280 * 480 * 3 = 1843200 bytes.
                    var bufferSize = lineSize * nativeImageSize.Size.Height * 3;

                    return new NativeImage1(mediaType, allocator.Alloc((ulong)bufferSize), lineSize, nativeImageSize);
                }
            case ImagePixelFormatEnum.PixelFormatRgbFp32Planar:
                {
                    var itemSize = Marshal.SizeOf<float>();
                    var lineSize = nativeImageSize.Size.Width * itemSize;
                    var bufferSize = lineSize * nativeImageSize.Size.Height * 3;

                    return new NativeImage1(mediaType, allocator.Alloc((ulong)bufferSize), lineSize, nativeImageSize);
                }
            case ImagePixelFormatEnum.PixelFormatRgbU8Planar:
                {
                    var itemSize = Marshal.SizeOf<byte>();
                    var lineSize = nativeImageSize.Size.Width * itemSize;
                    var bufferSize = lineSize * nativeImageSize.Size.Height * 3;

                    return new NativeImage1(mediaType, allocator.Alloc((ulong)bufferSize), lineSize, nativeImageSize);
                }
            default:
                throw new ArgumentException(nameof(nativeImageSize.PixelFormat));
        }
    }

    /// <summary>
    /// The row byte width comes from the format's own Bayer line size rule rather than from FFmpeg,
    /// and rows are padded as in GetRequiredSize.
    /// </summary>
    private static NativeImage1 AllocPackedBayerImage(ImageMediaType mediaType, INativeBufferAllocator allocator, NativeImageSize nativeImageSize)
    {
        int lineSize = nativeImageSize.PixelFormat.GetBayerLineSize(nativeImageSize.Size.Width);
        int height = nativeImageSize.Size.Height;
        lineSize = libavutil.FFALIGN(lineSize, nativeImageSize.Align); // align to region alignment
        height = libavutil.FFALIGN(height, 32); // align to default alignment

        return new NativeImage1(mediaType, allocator.Alloc((ulong)((lineSize * height) + 16 + 16 - 1)), lineSize, nativeImageSize);
    }

    /// <summary>
    /// Unpacked Bayer uses the same layout rule as packed Bayer, but GetRequiredSize sends these
    /// formats to the FFmpeg-based size.
    /// </summary>
    private static NativeImage1 AllocUnpackedBayerImage(ImageMediaType mediaType, INativeBufferAllocator allocator, NativeImageSize nativeImageSize)
    {
        int lineSize = nativeImageSize.PixelFormat.GetBayerLineSize(nativeImageSize.Size.Width);
        int height = nativeImageSize.Size.Height;
        lineSize = libavutil.FFALIGN(lineSize, nativeImageSize.Align); // align to region alignment
        height = libavutil.FFALIGN(height, 32); // align to default alignment

        return new NativeImage1(mediaType, allocator.Alloc((ulong)((lineSize * height) + 16 + 16 - 1)), lineSize, nativeImageSize);
    }

    /// <summary>
    /// Packed gray follows the same single-buffer pattern, with the stride taken from the format's
    /// gray line size rule.
    /// </summary>
    private static NativeImage1 AllocPackedMonoImage(ImageMediaType mediaType, INativeBufferAllocator allocator, NativeImageSize nativeImageSize)
    {
        int lineSize = nativeImageSize.PixelFormat.GetGrayLineSize(nativeImageSize.Size.Width);
        int height = nativeImageSize.Size.Height;
        lineSize = libavutil.FFALIGN(lineSize, nativeImageSize.Align); // align to region alignment
        height = libavutil.FFALIGN(height, 32); // align to default alignment

        return new NativeImage1(mediaType, allocator.Alloc((ulong)((lineSize * height) + 16 + 16 - 1)), lineSize, nativeImageSize);
    }

    /// <summary>
    /// Two bytes per pixel, matching the high-bit-depth gray branch of GetRequiredSize.
    /// </summary>
    private static NativeImage1 AllocHighBitDepthMonoImage(ImageMediaType mediaType, INativeBufferAllocator allocator, NativeImageSize nativeImageSize)
    {
        int lineSize = nativeImageSize.Size.Width * 2;
        int height = nativeImageSize.Size.Height;
        lineSize = libavutil.FFALIGN(lineSize, nativeImageSize.Align); // align to region alignment
        height = libavutil.FFALIGN(height, 32); // align to default alignment

        return new NativeImage1(mediaType, allocator.Alloc((ulong)((lineSize * height) + 16 + 16 - 1)), lineSize, nativeImageSize);
    }

    public NativeCompressedImage Alloc(ImageMediaType mediaType, NativeCompressedImageSize size)
    {
        // Works like the definition-based compressed Alloc, but takes the media type and size as
        // separate arguments.
        var buffer = ((IObjectAllocator<NativeBuffer, ulong>)_allocator).Alloc(size.BufferSize);
        return new NativeCompressedImage(mediaType, buffer, size.Size.Size, size.Size.PixelFormat, size.Size.Align);
    }

    bool INativeImageAllocator.CanReuse(NativeImageDef a, NativeImageDef b)
    {
        return CanReuse(a, b);
    }

    public bool CanReuse(NativeCompressedImageDef a, NativeCompressedImageDef b)
    {
        // Reuse of compressed images is never allowed here; callers that ask will get
        // NotSupportedException.
        throw new NotSupportedException();
    }

    /// <summary>
    /// Copies pixel data between two images that have the same format and size. The copy path
    /// depends on the format family, and the first branch that matches decides the path.
    /// </summary>
    public void CopyImage(NativeImage srcImage, NativeImage dstImage)
    {
        ArgumentNullException.ThrowIfNull(srcImage);
        ArgumentNullException.ThrowIfNull(dstImage);

        var src = srcImage.MediaType;
        var dst = dstImage.MediaType;
        // The image format must match exactly, so this method never converts between formats; the
        // later checks on both sides only pick a copy routine for a format they share.
        if(!EqualityComparer<ImageFormat>.Default.Equals(src.ImageFormat, dst.ImageFormat))
        {
            throw new ArgumentException("Source and destination do not have same format");
        }

        if(src.Size != dst.Size)
        {
            throw new ArgumentException("Source and destination do not have same size");
        }

        // if both sides are compressed, we just do a buffer copy and we're done
        if(srcImage is NativeCompressedImage &&
            dstImage is NativeCompressedImage)
        {
            // Two compressed images are copied buffer by buffer at their full buffer lengths, with
            // no stride handling.
            CopyBuffers(srcImage, dstImage);
            return;
        }

        // if any side of the copy is tensor data, we do a tensor copy
        if(src.ImageFormat.PixelFormat.IsTensorFormat() ||
           dst.ImageFormat.PixelFormat.IsTensorFormat())
        {
            CopyTensorImage(srcImage, dstImage);
            return;
        }

        // if any side of the copy is packed bayer data, we do a custom copy
        if(src.ImageFormat.PixelFormat.IsPackedBayerFormat() ||
           dst.ImageFormat.PixelFormat.IsPackedBayerFormat())
        {
            CopyPackedBayerImage(srcImage, dstImage);
            return;
        }

        // if any side of the copy is high bit depth unpacked Bayer data, we do a high bit depth copy
        if(IsHighBitDepthUnpackedBayer(src.ImageFormat.PixelFormat) ||
           IsHighBitDepthUnpackedBayer(dst.ImageFormat.PixelFormat))
        {
            // High-bit-depth unpacked Bayer is checked before the gray branches, so these formats
            // are copied with the Bayer line size rule.
            CopyHighBitDepthBayerImage(srcImage, dstImage);
            return;
        }

        // if any side of the copy is packed mono data, we do a custom copy
        if(src.ImageFormat.PixelFormat.IsGrayPackedFormat() ||
           dst.ImageFormat.PixelFormat.IsGrayPackedFormat())
        {
            CopyPackedMonoImage(srcImage, dstImage);
            return;
        }

        // if any side of the copy is high bit depth gray data, we do a high bit depth copy
        if(src.ImageFormat.PixelFormat.IsHighBitDepthGrayFormat() ||
           dst.ImageFormat.PixelFormat.IsHighBitDepthGrayFormat())
        {
            CopyHighBitDepthMonoImage(srcImage, dstImage);
            return;
        }

        // The general path looks up the FFmpeg descriptor so that ImageCopy can work out how many
        // planes to copy and how many bytes of each row matter.
        var pixfmt = FFmpegPixelFormatHelper.GetFFmpegFormat(src.ImageFormat.PixelFormat);
        var desc = libavutil.GetPixelFormatDescMemoized(pixfmt);
        // The flip flag is the XOR of the two images' flip states: if exactly one image is
        // flipped, rows are copied in reverse order; if both or neither are, rows keep their
        // order.
        ImageCopy(dstImage,
            srcImage,
            pixfmt,
            &desc,
            src.Size.Width,
            src.Size.Height,
            src.IsFlipped ^ dst.IsFlipped);
    }

    /// <summary>
    /// Treats the three tensor planes as one block of 3 * height rows. The per-row width passed is
    /// the source stride, so the destination stride must be at least as large.
    /// </summary>
    private void CopyTensorImage(NativeImage srcImage, NativeImage dstImage)
    {
        // tensor has 1 buffer, we basically need the total size of the buffer
        var src = (byte*)(void*)srcImage[0];
        var dst = (byte*)(void*)dstImage[0];

        var planarLineWidth = srcImage.GetLineSize(0);
        var height = srcImage.Size.Size.Height * 3;            // three planes of equal height

        CopyPlane(dst, dstImage.GetLineSize(0), src, srcImage.GetLineSize(0), planarLineWidth, height);
    }

    /// <summary>
    /// Copies only the meaningful bytes of each row, so padding bytes past the row width in the
    /// destination are left as they are.
    /// </summary>
    private void CopyPackedBayerImage(NativeImage srcImage, NativeImage dstImage)
    {
        var lineSize = srcImage.Size.PixelFormat.GetBayerLineSize(srcImage.Size.Size.Width);
        var height = srcImage.Size.Size.Height;

        var src = (byte*)(void*)srcImage[0];
        var dst = (byte*)(void*)dstImage[0];

        CopyPlane(dst, dstImage.GetLineSize(0), src, srcImage.GetLineSize(0), lineSize, height);
    }

    /// <summary>
    /// Lists the 12-, 14- and 16-bit unpacked Bayer formats in all four colour orders.
    /// </summary>
    private static bool IsHighBitDepthUnpackedBayer(ImagePixelFormatEnum pixelFormat)
    {
        return pixelFormat is ImagePixelFormatEnum.PixelFormatBayerBggr16 or
            ImagePixelFormatEnum.PixelFormatBayerGbrg16 or
            ImagePixelFormatEnum.PixelFormatBayerGrbg16 or
            ImagePixelFormatEnum.PixelFormatBayerRggb16 or
            ImagePixelFormatEnum.PixelFormatBayerBggr14 or
            ImagePixelFormatEnum.PixelFormatBayerGbrg14 or
            ImagePixelFormatEnum.PixelFormatBayerGrbg14 or
            ImagePixelFormatEnum.PixelFormatBayerRggb14 or
            ImagePixelFormatEnum.PixelFormatBayerBggr12 or
            ImagePixelFormatEnum.PixelFormatBayerGbrg12 or
            ImagePixelFormatEnum.PixelFormatBayerGrbg12 or
            ImagePixelFormatEnum.PixelFormatBayerRggb12;
    }

    /// <summary>
    /// Same row copy as the packed Bayer case; the Bayer line size rule gives the bytes per row for
    /// these wider samples.
    /// </summary>
    private void CopyHighBitDepthBayerImage(NativeImage srcImage, NativeImage dstImage)
    {
        var lineSize = srcImage.Size.PixelFormat.GetBayerLineSize(srcImage.Size.Size.Width);
        var height = srcImage.Size.Size.Height;

        var src = (byte*)(void*)srcImage[0];
        var dst = (byte*)(void*)dstImage[0];

        CopyPlane(dst, dstImage.GetLineSize(0), src, srcImage.GetLineSize(0), lineSize, height);
    }

    /// <summary>
    /// Row width comes from the gray line size rule for the source's pixel format.
    /// </summary>
    private void CopyPackedMonoImage(NativeImage srcImage, NativeImage dstImage)
    {
        var lineSize = srcImage.Size.PixelFormat.GetGrayLineSize(srcImage.Size.Size.Width);
        var height = srcImage.Size.Size.Height;

        var src = (byte*)(void*)srcImage[0];
        var dst = (byte*)(void*)dstImage[0];

        CopyPlane(dst, dstImage.GetLineSize(0), src, srcImage.GetLineSize(0), lineSize, height);
    }

    /// <summary>
    /// Two bytes per pixel per row, copied row by row between the two strides.
    /// </summary>
    private void CopyHighBitDepthMonoImage(NativeImage srcImage, NativeImage dstImage)
    {
        var lineSize = srcImage.Size.Size.Width * 2;
        var height = srcImage.Size.Size.Height;

        var src = (byte*)(void*)srcImage[0];
        var dst = (byte*)(void*)dstImage[0];

        CopyPlane(dst, dstImage.GetLineSize(0), src, srcImage.GetLineSize(0), lineSize, height);
    }

    /// <summary>
    /// Bytes per row for one plane, given the largest pixel step on that plane and the component
    /// that has it. It returns an FFmpeg EINVAL error code for a negative width or when the product
    /// would overflow int.
    /// </summary>
    static int ImageGetLineSize(int width, int maxStep, int maxStepComp, ref AVPixFmtDescriptor desc)
    {
        if(width < 0)
        {
            return ffmpeg.AVERROR(ffmpeg.EINVAL);
        }

        // Horizontal chroma subsampling applies only when the widest component on the plane is
        // component 1 or 2.
        var shift = maxStepComp == 1 || maxStepComp == 2 ? desc.log2_chroma_w : 0;
        // Rounds the width up after subsampling; for example, width 1001 with log2_chroma_w of 1
        // gives 501.
        var width1 = (width + (1 << shift) - 1) >> shift;
        if(width1 != 0 && maxStep > int.MaxValue / width1)
        {
            // overflow
            return ffmpeg.AVERROR(ffmpeg.EINVAL);
        }

        var line = maxStep * width1;
        // For bitstream formats the step counts bits, so the result is converted to whole bytes
        // rounded up; for example, step 1 and width 100 give 13 bytes.
        if((desc.flags & ffmpeg.AV_PIX_FMT_FLAG_BITSTREAM) != 0)
        {
            line = (line + 7) >> 3;
        }

        return line;
    }

    /// <summary>
    /// Copies every buffer that the source has. A missing destination buffer or one smaller than
    /// its source buffer raises an exception carrying the index or both sizes, but by then any
    /// earlier buffers have already been copied.
    /// </summary>
    private void CopyBuffers(NativeImage srcImage, NativeImage dstImage)
    {
        if(srcImage.Length != dstImage.Length)
        {
            throw new ArgumentException();
        }

        // Source slots that are null are skipped, so the destination may hold extra buffers in
        // those slots.
        for(int i = 0; i < srcImage.Length; i++)
        {
            var srcImageBuffer = srcImage[i];
            if(srcImageBuffer is not null)
            {
                var dstImageBuffer = dstImage[i];
                if(dstImageBuffer is null)
                {
                    throw new InvalidOperationException("Destination image does not have a required buffer")
                        .AddData(i, nameof(i));
                }
                if(dstImageBuffer.Size < srcImageBuffer.Size)
                {
                    throw new InvalidOperationException("Destination image buffer is too small")
                        .AddData(dstImageBuffer.Size, "dstImageBuffer.Size")
                        .AddData(srcImageBuffer.Size, "srcImageBuffer.Size");
                }
                // Copies the whole source buffer, so a larger destination keeps its trailing
                // bytes.
                CopyMemory((void*)dstImageBuffer, (void*)srcImageBuffer, (uint)srcImageBuffer.Size);
            }
        }
    }

    /// <summary>
    /// Copies height rows of byteWidth bytes between two strided planes. A null pointer on either
    /// side makes this a silent no-op, while negative sizes or a stride shorter than the row width
    /// throw.
    /// </summary>
    private void CopyPlane(byte* dst, int dstLineSize, byte* src, int srcLineSize, int byteWidth, int height, bool isFlipped = false)
    {
        // Null pointer checks
        if(dst == null || src == null)
        {
            return;
        }

        // Validate buffer sizes before any operations
        if(byteWidth < 0 || height < 0)
        {
            throw new ArgumentException("byteWidth and height must be non-negative");
        }

        // Check if line sizes are sufficient
        if(Math.Abs(srcLineSize) < byteWidth)
        {
            throw new ArgumentException($"Source line size ({srcLineSize}) must be at least byteWidth ({byteWidth})");
        }

        if(Math.Abs(dstLineSize) < byteWidth)
        {
            throw new ArgumentException($"Destination line size ({dstLineSize}) must be at least byteWidth ({byteWidth})");
        }

        // If flipped, adjust source pointer to point to last line
        if(isFlipped)
        {
            // Calculate maximum possible offset in 64-bit arithmetic
            long offset = (long)srcLineSize * (height - 1);

            // Check for potential overflow before pointer arithmetic
            if(offset > int.MaxValue || offset < int.MinValue)
            {
                throw new OverflowException("Flipped source offset calculation overflow");
            }

            // With a flip, reading starts at the source's last row and the stride is negated, so
            // each step moves one row up. Example: stride 1024 and height 4 start 3072 bytes in.
            src += (int)offset;
            srcLineSize = -srcLineSize;
        }

        // If both lines are continuous, we can do a single copy
        if(dstLineSize == srcLineSize && dstLineSize == byteWidth && !isFlipped)
        {
            // Safely calculate total size with overflow check
            long totalSize = (long)byteWidth * height;
            // One block copy is used only when both strides equal the row width and there is no
            // flip, meaning the rows are packed with no gaps. The total must fit the uint byte
            // count that CopyMemory takes.
            if(totalSize > uint.MaxValue)
            {
                throw new OverflowException("Bulk copy size exceeds maximum safe value");
            }

            CopyMemory(dst, src, (uint)totalSize);
            return;
        }

        // Calculate buffer boundaries with overflow checks
        long maxSrcOffset = (long)Math.Abs(srcLineSize) * (height - 1) + byteWidth;
        long maxDstOffset = (long)Math.Abs(dstLineSize) * (height - 1) + byteWidth;

        if(maxSrcOffset > int.MaxValue || maxDstOffset > int.MaxValue)
        {
            throw new ArgumentException("Total buffer access size exceeds safe limits");
        }

        // Otherwise, handle line by line
        int h = height;
        // Strides may differ between source and destination, and each pointer advances by its own
        // stride after every row.
        while(h > 0)
        {
            CopyMemory(dst, src, (uint)byteWidth);

            // Advance pointers by line size (handles flipped case automatically due to negative linesize)
            dst += dstLineSize;
            src += srcLineSize;
            h--;
        }
    }

    /// <summary>
    /// Copies a general FFmpeg format plane by plane using its descriptor. Hardware-accelerated
    /// formats and a null descriptor are skipped without copying anything.
    /// </summary>
    private void ImageCopy(NativeImage dstImage, NativeImage srcImage, AVPixelFormat pixFmt, AVPixFmtDescriptor* desc, int width, int height, bool isFlipped = false)
    {
        if(desc == null || (desc->flags & ffmpeg.AV_PIX_FMT_FLAG_HWACCEL) != 0)
        {
            return;
        }

        if((desc->flags & ffmpeg.AV_PIX_FMT_FLAG_PAL) != 0)
        {
            // Palette formats copy width bytes per row for the index plane, and then copy the
            // 1024-byte palette held in buffer 1.
            CopyPlane((byte*)(void*)dstImage[0], dstImage.GetLineSize(0), (byte*)(void*)srcImage[0], srcImage.GetLineSize(0), width, height, isFlipped);

            if((desc->flags & ffmpeg.AV_PIX_FMT_FLAG_PAL) != 0 || (dstImage[1] is not null && srcImage[1] is not null))
            {
                CopyMemory((void*)dstImage[1], (void*)srcImage[1], 1024);
            }

            return;
        }

        /* Copy all planes with suitable linesize */
        int maxPlanes = 0;
        // The plane count is one more than the highest plane index any component uses; for
        // example, yuv420p's components sit on planes 0, 1 and 2, giving 3.
        for(int i = 0; i < desc->nb_components; i++)
        {
            maxPlanes = libavutil.FFMAX(maxPlanes, desc->comp[(uint)i].plane + 1);
        }

        for(int i = 0; i < maxPlanes; i++)
        {
            int planeHeight = height;
            // The bytes per row come from the descriptor, not from the image stride, so padding
            // past the visible width is not copied.
            int bWidth = ImageGetLineSize(pixFmt, width, i);

            // On a negative result the error is logged and the copy stops, leaving any planes
            // already copied in place.
            if(bWidth < 0)
            {
                Log.Video.Error("image_get_linesize failed, bWidth < 0");
                return;
            }


            // As in allocation, only planes 1 and 2 use the vertical chroma shift, and here it is
            // applied to the real height, not the padded one.
            if(i == 1 || i == 2)
            {
                planeHeight = libavutil.AV_CEIL_RSHIFT(height, desc->log2_chroma_h);
            }

            CopyPlane((byte*)(void*)dstImage[i], dstImage.GetLineSize(i), (byte*)(void*)srcImage[i], srcImage.GetLineSize(i), bWidth, planeHeight, isFlipped);
        }
    }

    /// <summary>
    /// For each of the descriptor's four components, records per plane the largest step and the
    /// index of the component that has it. It only raises entries, so both arrays are expected to
    /// start at zero.
    /// </summary>
    private void ImageFillMaxPixSteps(int* max_pixsteps, int* max_pixstep_comps, ref AVPixFmtDescriptor pixdesc)
    {
        for(uint i = 0; i < 4; i++)
        {
            AVComponentDescriptor comp = pixdesc.comp[i];
            if(comp.step > max_pixsteps[comp.plane])
            {
                max_pixsteps[comp.plane] = comp.step;
                if(max_pixstep_comps != null)
                {
                    max_pixstep_comps[comp.plane] = (int)i;
                }
            }
        }
    }

    /// <summary>
    /// Gets the row byte width for one plane of an FFmpeg format, returning an EINVAL code for
    /// hardware-accelerated formats.
    /// </summary>
    private int ImageGetLineSize(AVPixelFormat pixFmt, int width, int plane)
    {
        var desc = libavutil.GetPixelFormatDescMemoized(pixFmt);

        // Per-plane scratch arrays on the stack, filled by ImageFillMaxPixSteps and then indexed
        // by the requested plane.
        int* maxStep = stackalloc int[4];
        int* maxStepComp = stackalloc int[4];

        if((desc.flags & ffmpeg.AV_PIX_FMT_FLAG_HWACCEL) != 0)
        {
            return ffmpeg.AVERROR(ffmpeg.EINVAL);
        }
        else
        {
            ImageFillMaxPixSteps(maxStep, maxStepComp, ref desc);
        }

        return ImageGetLineSize(width, maxStep[plane], maxStepComp[plane], ref desc);
    }
}
