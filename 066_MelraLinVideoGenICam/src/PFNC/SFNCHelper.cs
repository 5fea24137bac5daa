/*
 * Converts between SFNC pixel-format names and the core image pixel-format enum through one shared
 * lookup table. Parsing goes from name to SFNC enum to table entry, and the reverse lookup scans
 * the table for a matching value.
 */
namespace MelraLin.Video.GenICam.PFNC;

using MelraLin.Video.Core;
using System.Collections.Generic;

public static class SFNCHelper
{
    /// <summary>
    /// YUV422Packed and YUV422_Packed both map to the same core value, and formats missing here
    /// cannot be converted in either direction.
    /// </summary>
    public static readonly Dictionary<SFNC_PixelFormat, ImagePixelFormatEnum> PixelFormatMap = new()
    {
        // Bayer (8, 16-bit)
        [SFNC_PixelFormat.BayerRG8] = ImagePixelFormatEnum.BayerRG8,
        [SFNC_PixelFormat.BayerGR8] = ImagePixelFormatEnum.BayerGR8,
        [SFNC_PixelFormat.BayerGB8] = ImagePixelFormatEnum.BayerGB8,
        [SFNC_PixelFormat.BayerBG8] = ImagePixelFormatEnum.BayerBG8,

        [SFNC_PixelFormat.BayerRG16] = ImagePixelFormatEnum.BayerRG16,
        [SFNC_PixelFormat.BayerGR16] = ImagePixelFormatEnum.BayerGR16,
        [SFNC_PixelFormat.BayerGB16] = ImagePixelFormatEnum.BayerGB16,
        [SFNC_PixelFormat.BayerBG16] = ImagePixelFormatEnum.BayerBG16,

        // YUV (422)
        [SFNC_PixelFormat.YUV422Packed] = ImagePixelFormatEnum.YUV422Packed,
        [SFNC_PixelFormat.YUV422_Packed] = ImagePixelFormatEnum.YUV422Packed,
        [SFNC_PixelFormat.YUV422_YUYV_Packed] = ImagePixelFormatEnum.YUV422_YUYV_Packed,

        // RGB (Packed)
        [SFNC_PixelFormat.RGB8Packed] = ImagePixelFormatEnum.Rgb24,
        [SFNC_PixelFormat.BGR8Packed] = ImagePixelFormatEnum.Bgr24,
        [SFNC_PixelFormat.RGBA8Packed] = ImagePixelFormatEnum.Rgba32,
        [SFNC_PixelFormat.BGRA8Packed] = ImagePixelFormatEnum.Bgra32,

        // Monochrome
        [SFNC_PixelFormat.Mono8] = ImagePixelFormatEnum.Mono8,
    };

    /// <summary>
    /// A linear scan returns the first key with a matching value, or null if none matches. For
    /// YUV422Packed, which key comes back depends on the dictionary's enumeration order.
    /// </summary>
    public static SFNC_PixelFormat? ToSFNC(ImagePixelFormatEnum pixelFormat)
    {
        foreach (var kvp in PixelFormatMap)
        {
            if (kvp.Value == pixelFormat)
            {
                return kvp.Key;
            }
        }
        return null;
    }

    public static ImagePixelFormatEnum TryParse(string pixelFormat)
    {
        // Enum.TryParse is case-sensitive here and also accepts numeric strings. For example,
        // "Mono8" yields Mono8, while an unknown name or an unmapped SFNC value yields Undefined.
        if (System.Enum.TryParse<SFNC_PixelFormat>(pixelFormat, out SFNC_PixelFormat sfnc) && PixelFormatMap.TryGetValue(sfnc, out ImagePixelFormatEnum value))
        {
            return value;
        }
        else
        {
            return ImagePixelFormatEnum.Undefined;
        }
    }
}
