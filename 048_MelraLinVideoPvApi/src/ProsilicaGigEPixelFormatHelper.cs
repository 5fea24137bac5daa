/*
 * Converts between the camera API's image-format and Bayer-pattern enums and the core
 * ImagePixelFormatEnum. Three lookup tables back the conversions: one for non-Bayer formats and
 * one for each Bayer bit depth. A frame's Bayer format is resolved by combining its Format with
 * its BayerPattern, and the reverse direction searches a Bayer table by value. A lookup that
 * misses its table throws instead of returning a default.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using MelraLin.Video.Core;
using MelraLin.Video.PvApi.Interop;

namespace MelraLin.Video.PvApi;

public static class ProsilicaGigEPixelFormatHelper
{
    /// <summary>
    /// Holds only non-Bayer formats, and eFmtRgb48 is absent too, so indexing with eFmtBayer8,
    /// eFmtBayer16 or eFmtRgb48 throws KeyNotFoundException.
    /// </summary>
    private static readonly Dictionary<tImageFormat, ImagePixelFormatEnum> tImageFormat_ImagePixelFormat = new()
    {
        { tImageFormat.eFmtMono8, ImagePixelFormatEnum.ImagePixelFormatEnumMono8 },
        { tImageFormat.eFmtMono16, ImagePixelFormatEnum.ImagePixelFormatEnumMono16 },
        { tImageFormat.eFmtRgb24, ImagePixelFormatEnum.ImagePixelFormatEnumRgb24 },
        { tImageFormat.eFmtBgr24, ImagePixelFormatEnum.ImagePixelFormatEnumBgr24 },
        { tImageFormat.eFmtRgba32, ImagePixelFormatEnum.ImagePixelFormatEnumRgba32 },
        { tImageFormat.eFmtBgra32, ImagePixelFormatEnum.ImagePixelFormatEnumBgra32 },
        { tImageFormat.eFmtYuv411, ImagePixelFormatEnum.ImagePixelFormatEnumYuv411 },
        { tImageFormat.eFmtYuv422, ImagePixelFormatEnum.ImagePixelFormatEnumYuv422 },
        { tImageFormat.eFmtYuv444, ImagePixelFormatEnum.ImagePixelFormatEnumYuv444 }
    };

    /// <summary>
    /// Each Bayer table maps to distinct values, which lets GetProsilicaBayerPixelFormat reverse
    /// any value to exactly one pattern.
    /// </summary>
    private static readonly Dictionary<tBayerPattern, ImagePixelFormatEnum> tBayerPattern8_VideoColorFilter = new()
    {
        { tBayerPattern.eBayerRGGB, ImagePixelFormatEnum.ImagePixelFormatEnumBayerRGGB8 },
        { tBayerPattern.eBayerGBRG, ImagePixelFormatEnum.ImagePixelFormatEnumBayerGBRG8 },
        { tBayerPattern.eBayerGRBG, ImagePixelFormatEnum.ImagePixelFormatEnumBayerGRBG8 },
        { tBayerPattern.eBayerBGGR, ImagePixelFormatEnum.ImagePixelFormatEnumBayerBGGR8 }
    };

    private static readonly Dictionary<tBayerPattern, ImagePixelFormatEnum> tBayerPattern16_VideoColorFilter = new()
    {
        { tBayerPattern.eBayerRGGB, ImagePixelFormatEnum.ImagePixelFormatEnumBayerRGGB16 },
        { tBayerPattern.eBayerGBRG, ImagePixelFormatEnum.ImagePixelFormatEnumBayerGBRG16 },
        { tBayerPattern.eBayerGRBG, ImagePixelFormatEnum.ImagePixelFormatEnumBayerGRBG16 },
        { tBayerPattern.eBayerBGGR, ImagePixelFormatEnum.ImagePixelFormatEnumBayerBGGR16 }
    };

    /// <summary>
    /// Gives a short display name for each listed format, including Bayer and Rgb48, which have no
    /// pixel-format mapping. Any other value throws ArgumentOutOfRangeException.
    /// </summary>
    public static string GetName(this tImageFormat imageFormat)
    {
        return imageFormat switch
        {
            tImageFormat.eFmtMono8 => "Mono8",
            tImageFormat.eFmtMono16 => "Mono16",
            tImageFormat.eFmtBayer8 => "Bayer8",
            tImageFormat.eFmtBayer16 => "Bayer16",
            tImageFormat.eFmtRgb24 => "Rgb24",
            tImageFormat.eFmtRgb48 => "Rgb48",
            tImageFormat.eFmtYuv411 => "Yuv411",
            tImageFormat.eFmtYuv422 => "Yuv422",
            tImageFormat.eFmtYuv444 => "Yuv444",
            tImageFormat.eFmtBgr24 => "Bgr24",
            tImageFormat.eFmtRgba32 => "Rgba32",
            tImageFormat.eFmtBgra32 => "Bgra32",
            _ => throw new ArgumentOutOfRangeException("imageFormat: " + imageFormat)
        };
    }

    /// <summary>
    /// Bayer frames need both fields: for example, Format eFmtBayer16 with BayerPattern eBayerGBRG
    /// gives BayerGBRG16. Other formats ignore BayerPattern and go through the non-Bayer table.
    /// </summary>
    public static ImagePixelFormatEnum GetImagePixelFormat(this tFrame frame)
    {
        return frame.Format switch
        {
            tImageFormat.eFmtBayer8 => tBayerPattern8_VideoColorFilter[frame.BayerPattern],
            tImageFormat.eFmtBayer16 => tBayerPattern16_VideoColorFilter[frame.BayerPattern],
            _ => tImageFormat_ImagePixelFormat[frame.Format]
        };
    }

    /// <summary>
    /// For use when only the format is known and no frame supplies a Bayer pattern. Bayer formats
    /// are mapped to RGGB at their bit depth, whatever the sensor's real pattern.
    /// </summary>
    public static ImagePixelFormatEnum GetImagePixelFormatApproximate(this tImageFormat format)
    {
        return format switch
        {
            tImageFormat.eFmtBayer8 => ImagePixelFormatEnum.ImagePixelFormatEnumBayerRGGB8,
            tImageFormat.eFmtBayer16 => ImagePixelFormatEnum.ImagePixelFormatEnumBayerRGGB16,
            _ => tImageFormat_ImagePixelFormat[format]
        };
    }

    /// <summary>
    /// Reverses the Bayer tables: BayerGRBG16 selects the 16-bit table and returns eBayerGRBG. A
    /// non-Bayer pixel format falls out of the switch and throws ArgumentOutOfRangeException.
    /// </summary>
    public static tBayerPattern GetProsilicaBayerPixelFormat(this ImagePixelFormatEnum imagePixelFormatEnum)
    {
        switch (imagePixelFormatEnum)
        {
            case ImagePixelFormatEnum.ImagePixelFormatEnumBayerRGGB8:
            case ImagePixelFormatEnum.ImagePixelFormatEnumBayerGBRG8:
            case ImagePixelFormatEnum.ImagePixelFormatEnumBayerGRBG8:
            case ImagePixelFormatEnum.ImagePixelFormatEnumBayerBGGR8:
                return tBayerPattern8_VideoColorFilter
                    .First(a => a.Value == imagePixelFormatEnum).Key;

            case ImagePixelFormatEnum.ImagePixelFormatEnumBayerRGGB16:
            case ImagePixelFormatEnum.ImagePixelFormatEnumBayerGBRG16:
            case ImagePixelFormatEnum.ImagePixelFormatEnumBayerGRBG16:
            case ImagePixelFormatEnum.ImagePixelFormatEnumBayerBGGR16:
                return tBayerPattern16_VideoColorFilter
                    .First(a => a.Value == imagePixelFormatEnum).Key;
        }

        throw new ArgumentOutOfRangeException(nameof(imagePixelFormatEnum));
    }
}
