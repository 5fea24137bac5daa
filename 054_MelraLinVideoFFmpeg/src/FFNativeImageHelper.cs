/*
 * Wraps a raw pixel buffer as a NativeImage. Bgr24 goes to a compressed-image wrapper, and other
 * formats are split into per-plane sub-buffers using FFmpeg's image layout functions.
 * FillDataAndLineSizes works out line sizes and plane pointers and checks plane sizes for int
 * overflow. For paletted formats other than PAL8, it replaces plane 1 with a copy of a generated
 * palette. Generated palettes live in a static per-format cache that CreatePalette fills and
 * ClearPaletteCache empties; ClearPaletteCache also runs at process exit.
 */
using System.Collections.Concurrent;
using System.Diagnostics.CodeAnalysis;
using FFmpeg.AutoGen.Bindings.DllImport;
using MelraLin.MotionCatalyst.DomainModel;
using MelraLin.Video.Core;
using MelraLin.Video.Core.Extensions;
using MelraLin.Video.FFmpeg.Interop;
using MotionCatalyst.Logging;
using Log = MotionCatalyst.Logging.Log;

namespace MelraLin.Video.FFmpeg;

public static class FFNativeImageHelper
{
    static FFNativeImageHelper()
    {
        // The handler is hooked up when the type is first initialised, so cached palettes are
        // disposed at exit whenever the cache could have been used.
        AppDomain.CurrentDomain.ProcessExit += OnProcessExit;
    }

    private static void OnProcessExit(object? sender, EventArgs e)
    {
        ClearPaletteCache();
    }

    public static NativeImage FromBuffer(NativeBuffer nativeBuffer, ImageMediaType mediaType,
        int align = 32)
    {
        // Passing swapUv as an explicit false makes the call bind to the overload that takes a
        // bool rather than back to this one.
        return FromBuffer(nativeBuffer, mediaType, false, align);
    }

    public static NativeImage FromBuffer(NativeBuffer nativeBuffer, ImageMediaType mediaType,
        bool swapUv = false, int align = 32)
    {
        if (mediaType.ImageFormat.PixelFormat == ImagePixelFormatEnum.Bgr24)
        {
            // Bgr24 skips plane splitting and keeps the caller's align, whereas the
            // NativeImageSize overload uses an align of 1.
            var nativeImageCompressed = new NativeCompressedImage(mediaType, nativeBuffer, mediaType.Size,
                mediaType.ImageFormat.PixelFormat, align);
            return nativeImageCompressed;
        }

        // NativeImageSize carries the pixel format, frame size and align that FillDataAndLineSizes
        // lays the planes out with.
        var nativeImageSize = new NativeImageSize(mediaType, align);
        var nativeImage = FromBuffer(nativeBuffer, mediaType, nativeImageSize, swapUv);
        return nativeImage;
    }

    public static NativeImage FromBuffer(NativeBuffer srcBuffer, ImageMediaType mediaType,
        NativeImageSize nativeImageSize, bool swapUv = false)
    {
        ArgumentNullException.ThrowIfNull((object)srcBuffer);
        if (nativeImageSize.PixelFormat == ImagePixelFormatEnum.Bgr24)
        {
            var nativeImageCompressed = new NativeCompressedImage(mediaType, srcBuffer, nativeImageSize.Size,
                nativeImageSize.PixelFormat, 1);
            return nativeImageCompressed;
        }

        FillDataAndLineSizes(srcBuffer, nativeImageSize, out var buffArray, out var linesArray);

        // The swap exchanges the second and third entries of buffArray, so the format must yield
        // at least three present planes or the indexing throws.
        if (swapUv)
        {
            (buffArray[2], buffArray[1]) = (buffArray[1], buffArray[2]);
        }

        var nativeFfMpegImage = new FFNativeImageBacked(mediaType, srcBuffer, buffArray, linesArray, nativeImageSize);

        return nativeFfMpegImage;
    }

    public static unsafe void FillDataAndLineSizes(NativeBuffer srcBuffer, NativeImageSize nativeImageSize,
        out NativeBuffer[] buffArray,
        out int[] linesArray)
    {
        var linesize = new int4();
        var data = new byte_ptr4();

        var ffmpegFormat = nativeImageSize.PixelFormat.GetFFmpegFormat();

        // Fills the bytes per row of every plane for this width; a negative FFmpeg result is
        // turned into an exception.
        FFMpegHelper.ThrowExceptionForErr(ffmpeg.av_image_fill_linesizes(ref linesize, ffmpegFormat,
            nativeImageSize.Size.Width));

        // Points each plane into srcBuffer at the offsets FFmpeg derives from the line sizes,
        // height and align.
        FFMpegHelper.ThrowExceptionForErr(
            ffmpeg.av_image_fill_arrays(ref data, ref linesize, (byte*)(void*)srcBuffer, ffmpegFormat,
                nativeImageSize.Size.Width, nativeImageSize.Size.Height, nativeImageSize.Align));

        AVPixFmtDescriptor imageDesc = libavutil.GetPixelFormatDescMemoized(ffmpegFormat);

        Span<int> bufSize = stackalloc int[4];

        // Calculate size of first plane with overflow check
        long plane0SizeLong = (long)linesize[0] * nativeImageSize.Size.Height;
        // The product is taken in long before narrowing; for example, a line size of 1920 times a
        // height of 1080 gives 2,073,600, well within range.
        if (plane0SizeLong > int.MaxValue)
            throw new InvalidDataException("Plane 0 size calculation overflow");
        bufSize[0] = (int)plane0SizeLong;

        var size = bufSize[0];

        Span<bool> hasPlane = stackalloc bool[4];
        // Marks each plane index that any of the four component descriptors refers to.
        for (uint i = 0; i < 4; i++)
            hasPlane[imageDesc.comp[i].plane] = true;

        // The loop stops at the first plane that no component uses, so later planes get no size.
        for (uint i = 1; i < 4 && hasPlane[(int)i]; i++)
        {
            // Only planes 1 and 2 use the chroma height, rounded up; for a height of 1081 with s =
            // 1, h = (1081 + 1) >> 1 = 541. Plane 3 keeps the full height.
            var s = (i == 1 || i == 2) ? imageDesc.log2_chroma_h : 0;
            var h = ((nativeImageSize.Size.Height) + ((1 << s) - 1)) >> s;

            //Line Size may be negative when mirroring, integer overflow can only occur on linesize > int.Max/Height
            if (linesize[i] > (int.MaxValue / h))
                throw new InvalidDataException();

            // Calculate plane size with overflow check
            long planeSizeLong = (long)h * linesize[i];
            if (planeSizeLong > int.MaxValue)
                throw new InvalidDataException("Size calculation overflow: plane size exceeds maximum");

            bufSize[(int)i] = (int)planeSizeLong;

            // Check total size overflow
            if (size > int.MaxValue - bufSize[(int)i])
                throw new InvalidDataException("Total size calculation overflow");

            size += bufSize[(int)i];
        }

        List<NativeBuffer> buffList = [];

        for (uint i = 0; i < 4; i++)
        {
            NativeBuffer? buff = null;
            // In paletted formats plane 1 holds the palette and not image data, so it is replaced
            // with a copy of a shared generated palette. PAL8 has no generated palette and keeps
            // its own, which the source buffer holds at data[1].
            if (i == 1 && imageDesc.IsPaletted() && ffmpegFormat != AVPixelFormat.AV_PIX_FMT_PAL8)
            {
                // The cached palette is owned by the cache, so the image receives its own
                // 1024-byte copy instead of a reference to it.
                var sharedPalette = CreatePalette(ffmpegFormat);
                buff = new FFmpegNativeBuffer(256 * 4);
                Buffer.MemoryCopy((void*)sharedPalette, (void*)buff, (long)buff.Size, (long)sharedPalette.Size);
                bufSize[1] = (int)buff.Size;
                data[1] = (byte*)(void*)buff;
            }
            else
            {
                // Planes whose pointer is null are not added, so buffArray holds only the present
                // planes, in plane order.
                var ptr = (IntPtr)data[i];
                if (ptr != IntPtr.Zero)
                {
                    // The sub-buffer starts at the plane pointer inside srcBuffer.
                    buff = srcBuffer.GetSubBuffer(ptr);
                }
            }

            if (buff is not null)
            {
                buffList.Add(buff);
            }
        }

        buffArray = buffList.ToArray();
        // linesArray always has four entries, including the line sizes of absent planes.
        linesArray = linesize.ToArray();
    }

    /// <summary>
    /// Cache for generated color palettes, keyed by pixel format.
    /// </summary>
    private static readonly ConcurrentDictionary<AVPixelFormat, NativeBuffer> PaletteCache = new();

    /// <summary>
    /// Creates or retrieves a cached color palette for paletted pixel formats.
    /// Caller does NOT own the returned buffer - it's owned by the static cache.
    /// </summary>
    /// <param name="ffPixelFormat">The FFmpeg pixel format needing a palette.</param>
    /// <returns>A NativeBuffer containing the palette data (1024 bytes).</returns>
    public static NativeBuffer CreatePalette(AVPixelFormat ffPixelFormat)
    {
        // On concurrent first calls for one format, GetOrAdd may run the factory more than once,
        // but it stores only one result.
        return PaletteCache.GetOrAdd(ffPixelFormat, static (format) =>
        {
            const int PALETTE_SIZE = 256 * 4;
            var palette = new FFmpegNativeBuffer(PALETTE_SIZE);
            var err = avpriv_set_systematic_pal2(palette, format);
            if (err < 0)
            {
                // The buffer is disposed before the throw, so an unsupported format leaves nothing
                // in the cache.
                palette.Dispose();
                FFMpegHelper.ThrowExceptionForErr(err);
            }
            return palette;
        });
    }

    /// <summary>
    /// Clears the palette cache. Call this when shutting down if you want to
    /// explicitly clean up cached palettes.
    /// </summary>
    public static void ClearPaletteCache()
    {
        // Taking a snapshot of the values before clearing lets each one be disposed individually;
        // a failing dispose is logged and does not stop the others.
        var palettes = PaletteCache.Values.ToArray();
        PaletteCache.Clear();
        foreach (var palette in palettes)
        {
            try
            {
                palette?.Dispose();
            }
            catch (Exception ex)
            {
                Log.Video.Error(ex, "Failed to dispose palette");
            }
        }
    }

    /// <summary>
    /// Fills 256 packed entries with alpha 0xFF in the top byte, then red, green and blue.
    /// </summary>
    private static unsafe int avpriv_set_systematic_pal2(NativeBuffer palBuffer, AVPixelFormat pix_fmt)
    {
        var palette = (uint*)(void*)palBuffer;
        for (var i = 0; i < 256; i++)
        {
            int r, g, b;

            switch (pix_fmt)
            {
                case AVPixelFormat.AV_PIX_FMT_RGB8:
                    // For i = 255 this gives r = 7*36 = 252, g = 7*36 = 252 and b = 3*85 = 255.
                    r = (i >> 5) * 36;
                    g = ((i >> 2) & 7) * 36;
                    b = (i & 3) * 85;
                    break;

                case AVPixelFormat.AV_PIX_FMT_BGR8:
                    b = (i >> 6) * 85;
                    g = ((i >> 3) & 7) * 36;
                    r = (i & 7) * 36;
                    break;

                case AVPixelFormat.AV_PIX_FMT_RGB4_BYTE:
                    // For i = 9 this gives r = 1*255 = 255, g = 0 and b = 255.
                    r = (i >> 3) * 255;
                    g = ((i >> 1) & 3) * 85;
                    b = (i & 1) * 255;
                    break;

                case AVPixelFormat.AV_PIX_FMT_BGR4_BYTE:
                    b = (i >> 3) * 255;
                    g = ((i >> 1) & 3) * 85;
                    r = (i & 1) * 255;
                    break;

                case AVPixelFormat.AV_PIX_FMT_GRAY8:
                    r = b = g = i;
                    break;

                default:
                    // Any other format returns AVERROR(22) on the first iteration and writes no
                    // entries.
                    return ffmpeg.AVERROR(22);
            }

            // For gray i = 128, r, g and b are each 0x80, so the entry becomes 0xFF808080.
            palette[i] = (uint)(b + (g << 8) + (r << 16) + (0xffU << 24));
        }

        return 0;
    }
}
