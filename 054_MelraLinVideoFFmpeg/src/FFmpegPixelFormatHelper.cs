/*
 * Translates between FFmpeg's AVPixelFormat and the program's ImagePixelFormatEnum in both
 * directions. One table maps FFmpeg formats to image formats, and a reversed copy built from it
 * serves lookups the other way. GetFFmpegFormat adds fixed answers for GPU and 10/12-bit Bayer
 * formats that the table does not hold. The two-argument GetImagePixelFormat recognises D3D11
 * hardware frames, and GetChromaAlignment reads chroma shifts from FFmpeg's own descriptor for any
 * format found in the reversed table.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using FFmpeg.AutoGen.Bindings.DllImport;
using MelraLin.Utils.Extensions;
using MelraLin.Video.Core;
using MotionCatalyst.Logging;

namespace MelraLin.Video.FFmpeg;

public static class FFmpegPixelFormatHelper
{
    /// <summary>
    /// Each image format may appear here only once, because the reversed dictionary is built with
    /// ToDictionary, which would throw during type initialisation on a repeated value. An entry
    /// added here becomes available in both directions.
    /// </summary>
    public static readonly Dictionary<AVPixelFormat, ImagePixelFormatEnum> FFmpegFormatToImagePixelFormatMapping = new()
    {
        [AVPixelFormat.AV_PIX_FMT_YUV420P] = ImagePixelFormatEnum.YUV420Planar,
        [AVPixelFormat.AV_PIX_FMT_YUYV422] = ImagePixelFormatEnum.YUY2,
        [AVPixelFormat.AV_PIX_FMT_RGB24] = ImagePixelFormatEnum.RGB24,
        [AVPixelFormat.AV_PIX_FMT_BGR24] = ImagePixelFormatEnum.BGR24,
        [AVPixelFormat.AV_PIX_FMT_YUV422P] = ImagePixelFormatEnum.YUV422Planar,
        [AVPixelFormat.AV_PIX_FMT_YUV444P] = ImagePixelFormatEnum.YUV444Planar,
        [AVPixelFormat.AV_PIX_FMT_YUV410P] = ImagePixelFormatEnum.YUV410,
        [AVPixelFormat.AV_PIX_FMT_YUV411P] = ImagePixelFormatEnum.YUV411,
        [AVPixelFormat.AV_PIX_FMT_GRAY8] = ImagePixelFormatEnum.Grayscale,
        [AVPixelFormat.AV_PIX_FMT_MONOWHITE] = ImagePixelFormatEnum.MonochromeWhite,
        [AVPixelFormat.AV_PIX_FMT_MONOBLACK] = ImagePixelFormatEnum.MonochromeBlack,
        [AVPixelFormat.AV_PIX_FMT_PAL8] = ImagePixelFormatEnum.Indexed8,
        [AVPixelFormat.AV_PIX_FMT_YUVJ411P] = ImagePixelFormatEnum.YUV411PJpeg,
        [AVPixelFormat.AV_PIX_FMT_YUVJ420P] = ImagePixelFormatEnum.YUV420PJpeg,
        [AVPixelFormat.AV_PIX_FMT_YUVJ422P] = ImagePixelFormatEnum.YUV422PJpeg,
        [AVPixelFormat.AV_PIX_FMT_YUVJ444P] = ImagePixelFormatEnum.YUV444PJpeg,
        [AVPixelFormat.AV_PIX_FMT_UYVY422] = ImagePixelFormatEnum.UYVY422,

        [AVPixelFormat.AV_PIX_FMT_UYYVYY411] = ImagePixelFormatEnum.UYYVYY411,
        [AVPixelFormat.AV_PIX_FMT_BGR8] = ImagePixelFormatEnum.BGR8,
        [AVPixelFormat.AV_PIX_FMT_BGR4] = ImagePixelFormatEnum.BGR4,
        [AVPixelFormat.AV_PIX_FMT_RGB8] = ImagePixelFormatEnum.RGB8,
        [AVPixelFormat.AV_PIX_FMT_RGB4] = ImagePixelFormatEnum.RGB4,
        [AVPixelFormat.AV_PIX_FMT_NV12] = ImagePixelFormatEnum.NV12,
        [AVPixelFormat.AV_PIX_FMT_NV21] = ImagePixelFormatEnum.NV21,
        [AVPixelFormat.AV_PIX_FMT_NV16] = ImagePixelFormatEnum.NV16,

        [AVPixelFormat.AV_PIX_FMT_ARGB] = ImagePixelFormatEnum.ARGB32,
        [AVPixelFormat.AV_PIX_FMT_RGBA] = ImagePixelFormatEnum.RGBA32,
        [AVPixelFormat.AV_PIX_FMT_ABGR] = ImagePixelFormatEnum.ABGR32,
        [AVPixelFormat.AV_PIX_FMT_BGRA] = ImagePixelFormatEnum.BGRA32,
        [AVPixelFormat.AV_PIX_FMT_GRAY16LE] = ImagePixelFormatEnum.Grayscale16,
        [AVPixelFormat.AV_PIX_FMT_YUV440P] = ImagePixelFormatEnum.YUV440,
        [AVPixelFormat.AV_PIX_FMT_YUVJ440P] = ImagePixelFormatEnum.YUV440PJpeg,
        [AVPixelFormat.AV_PIX_FMT_RGB565LE] = ImagePixelFormatEnum.RGB16,
        [AVPixelFormat.AV_PIX_FMT_RGB555LE] = ImagePixelFormatEnum.RGB15,
        [AVPixelFormat.AV_PIX_FMT_BGR565LE] = ImagePixelFormatEnum.BGR16,
        [AVPixelFormat.AV_PIX_FMT_BGR555LE] = ImagePixelFormatEnum.BGR15,
        [AVPixelFormat.AV_PIX_FMT_YUV420P10LE] = ImagePixelFormatEnum.YUV420P10,
        [AVPixelFormat.AV_PIX_FMT_YUV422P10LE] = ImagePixelFormatEnum.YUV422P10,
        [AVPixelFormat.AV_PIX_FMT_YUV444P10LE] = ImagePixelFormatEnum.YUV444P10,
        [AVPixelFormat.AV_PIX_FMT_0RGB] = ImagePixelFormatEnum.XRGB32,
        [AVPixelFormat.AV_PIX_FMT_RGB0] = ImagePixelFormatEnum.RGBX32,
        [AVPixelFormat.AV_PIX_FMT_0BGR] = ImagePixelFormatEnum.XBGR32,
        [AVPixelFormat.AV_PIX_FMT_BGR0] = ImagePixelFormatEnum.BGRX32,
        [AVPixelFormat.AV_PIX_FMT_BAYER_BGGR8] = ImagePixelFormatEnum.BayerBG8,
        [AVPixelFormat.AV_PIX_FMT_BAYER_GBRG8] = ImagePixelFormatEnum.BayerGB8,
        [AVPixelFormat.AV_PIX_FMT_BAYER_GRBG8] = ImagePixelFormatEnum.BayerGR8,
        [AVPixelFormat.AV_PIX_FMT_BAYER_RGGB8] = ImagePixelFormatEnum.BayerRG8,
        [AVPixelFormat.AV_PIX_FMT_BAYER_BGGR16LE] = ImagePixelFormatEnum.BayerBG16,
        [AVPixelFormat.AV_PIX_FMT_BAYER_GBRG16LE] = ImagePixelFormatEnum.BayerGB16,
        [AVPixelFormat.AV_PIX_FMT_BAYER_GRBG16LE] = ImagePixelFormatEnum.BayerGR16,
        [AVPixelFormat.AV_PIX_FMT_BAYER_RGGB16LE] = ImagePixelFormatEnum.BayerRG16,
    };

    /// <summary>
    /// Static initialisers run in text order, so this must stay declared after the table it reads.
    /// </summary>
    public static Dictionary<ImagePixelFormatEnum, AVPixelFormat> FFmpegFormatToImagePixelFormatMappingInverse { get; } =
        FFmpegFormatToImagePixelFormatMapping.ToDictionary(v => v.Value, v => v.Key);

    public static AVPixelFormat GetFFmpegFormat(this ImagePixelFormatEnum pixelFormat)
    {
        switch (pixelFormat)
        {
            // These two cases mirror the two-argument GetImagePixelFormat: GPU_D3D11 pairs with
            // NV12 and GPU_D3D11Compatible with BGR0 as the software format of a D3D11 frame.
            case ImagePixelFormatEnum.GPU_D3D11Compatible:
                return AVPixelFormat.AV_PIX_FMT_BGR0;
            case ImagePixelFormatEnum.GPU_D3D11:
                return AVPixelFormat.AV_PIX_FMT_NV12;

            // These mono depths have no table entry and are rejected here with a specific message
            // rather than through a failed lookup.
            case ImagePixelFormatEnum.Grayscale9:
            case ImagePixelFormatEnum.Grayscale10:
            case ImagePixelFormatEnum.Grayscale10MSB:
            case ImagePixelFormatEnum.Grayscale12MSB:
                throw new NotSupportedException($"FFmpeg encoding of {pixelFormat} is not yet supported. " +
                                                "High bit depth mono formats require proper FFmpeg GRAY10/12 format mapping.");

            // 10- and 12-bit Bayer samples go to the 16-bit little-endian Bayer format of the same
            // pattern, e.g. BayerRG12 becomes BAYER_RGGB16LE. Reversing that format yields
            // BayerRG16, not the original depth.
            case ImagePixelFormatEnum.BayerBG10:
            case ImagePixelFormatEnum.BayerBG12:
                return AVPixelFormat.AV_PIX_FMT_BAYER_BGGR16LE;
            case ImagePixelFormatEnum.BayerGB10:
            case ImagePixelFormatEnum.BayerGB12:
                return AVPixelFormat.AV_PIX_FMT_BAYER_GBRG16LE;
            case ImagePixelFormatEnum.BayerGR10:
            case ImagePixelFormatEnum.BayerGR12:
                return AVPixelFormat.AV_PIX_FMT_BAYER_GRBG16LE;
            case ImagePixelFormatEnum.BayerRG10:
            case ImagePixelFormatEnum.BayerRG12:
                return AVPixelFormat.AV_PIX_FMT_BAYER_RGGB16LE;

            // Any other format goes through the reversed table. A missing entry makes the indexer
            // throw KeyNotFoundException, which is logged and then rethrown with its stack trace
            // intact.
            default:
                try
                {
                    return FFmpegFormatToImagePixelFormatMappingInverse[pixelFormat];
                }
                catch (Exception)
                {
                    Log.Video.Error("failed to find mapping format for " + pixelFormat);
                    throw;
                }
        }
    }

    /// <summary>
    /// Strict lookup for software formats; hardware formats such as D3D11 are not in the table and
    /// throw NotSupportedException with the format attached as data.
    /// </summary>
    public static ImagePixelFormatEnum GetImagePixelFormat(this AVPixelFormat avPixelFormat)
    {
        if (FFmpegFormatToImagePixelFormatMapping.TryGetValue(avPixelFormat, out ImagePixelFormatEnum pixelFormat))
        {
            return pixelFormat;
        }
        
        throw new NotSupportedException("Pixel format not supported")
            .AddData(avPixelFormat, nameof(avPixelFormat));
    }
    
    /// <summary>
    /// A hardware frame is identified by its pair of formats. Only D3D11 with NV12 or BGR0 is
    /// recognised; every other pair, including D3D11 with another software format, throws with both
    /// values attached.
    /// </summary>
    public static ImagePixelFormatEnum GetImagePixelFormat(this AVPixelFormat hwPixelFormat, AVPixelFormat swPixelFormat)
    {
        if (hwPixelFormat == AVPixelFormat.AV_PIX_FMT_D3D11)
        {
            if (swPixelFormat == AVPixelFormat.AV_PIX_FMT_NV12)
            {
                return ImagePixelFormatEnum.GPU_D3D11;
            }
            else if (swPixelFormat == AVPixelFormat.AV_PIX_FMT_BGR0)
            {
                return ImagePixelFormatEnum.GPU_D3D11Compatible;
            }
        }
        
        throw new NotSupportedException("Pixel format not supported")
            .AddData(hwPixelFormat, nameof(hwPixelFormat))
            .AddData(swPixelFormat, nameof(swPixelFormat));
    }


    /// <summary>
    /// Determines the chroma subsampling alignment of a pixel format.
    /// </summary>
    /// <param name="pixelFormat">The <see cref="ImagePixelFormatEnum"/> to analyse.</param>
    /// <returns>
    /// A <see cref="ChromaAlignment"/> value describing the chroma subsampling layout,
    /// or <see cref="ChromaAlignment.Unknown"/> if the format has no FFmpeg mapping.
    /// </returns>
    public static unsafe ChromaAlignment GetChromaAlignment(this ImagePixelFormatEnum pixelFormat)
    {
        // Formats outside the reversed table, such as the GPU formats and 10/12-bit Bayer, never
        // reach the descriptor and end as Unknown.
        if (FFmpegFormatToImagePixelFormatMappingInverse.TryGetValue(pixelFormat, out var avPixelFormat))
        {
            var descriptor = ffmpeg.av_pix_fmt_desc_get(avPixelFormat);
            if (descriptor != null)
            {
                // The descriptor holds horizontal and vertical chroma shifts as log2 values; for
                // YUV420Planar, mapped to YUV420P, both are 1, so chroma planes are half width and
                // half height.
                return ChromaAlignment.FromLog2(descriptor->log2_chroma_w, descriptor->log2_chroma_h);
            }
        }

        // Also reached when FFmpeg returns no descriptor for the mapped format.
        return ChromaAlignment.Unknown;
    }

    /// <summary>
    /// Same lookup as the one-argument GetImagePixelFormat, but an unmapped format gives null
    /// instead of an exception.
    /// </summary>
    public static ImagePixelFormatEnum? TryGetImagePixelFormat(this AVPixelFormat pixelFormat)
    {
        return FFmpegFormatToImagePixelFormatMapping.TryGetValue(pixelFormat, out ImagePixelFormatEnum imagePixelFormat)
            ? imagePixelFormat
            : null;
    }
}
