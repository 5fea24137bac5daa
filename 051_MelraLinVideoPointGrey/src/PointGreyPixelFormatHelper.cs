/*
 * Converts between the program's ImagePixelFormatEnum and FlyCapture2 pixel and Bayer tile
 * formats. One table maps the non-Bayer formats and is searched in both directions. Two further
 * tables map 8-bit and 16-bit Bayer formats to tile layouts, and the RAW8 or RAW16 FlyCapture2
 * format picks which table is used. When a captured image is converted back, RAW8 and RAW16 frames
 * are decoded from their bayerFormat field, and every other format goes through the shared table.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using MelraLin.Video.Core;

namespace MelraLin.Video.PointGrey;

public static class PointGreyPixelFormatHelper
{
    /// <summary>
    /// Holds no RAW entries, so Bayer formats never come out of the reverse lookup and RAW frames
    /// must be handled before this table is consulted.
    /// </summary>
    private static readonly Dictionary<Interop.fc2PixelFormat, ImagePixelFormatEnum> PixelFormat_ImagePixelFormat =
        new()
        {
            //No bayer conversion here
            { Interop.fc2PixelFormat.FC2_PIXEL_FORMAT_MONO8, ImagePixelFormatEnum.Mono8 },
            { Interop.fc2PixelFormat.FC2_PIXEL_FORMAT_MONO16, ImagePixelFormatEnum.Mono16 },
            { Interop.fc2PixelFormat.FC2_PIXEL_FORMAT_RGB8, ImagePixelFormatEnum.Rgb24 },
            { Interop.fc2PixelFormat.FC2_PIXEL_FORMAT_BGR, ImagePixelFormatEnum.Bgr24 },
            { Interop.fc2PixelFormat.FC2_PIXEL_FORMAT_RGBU, ImagePixelFormatEnum.Rgb32 },
            { Interop.fc2PixelFormat.FC2_PIXEL_FORMAT_BGRU, ImagePixelFormatEnum.Bgr32 },
        };

    /// <summary>
    /// Used only when the FlyCapture2 format is RAW8; every key is an 8-bit Bayer format.
    /// </summary>
    private static readonly Dictionary<ImagePixelFormatEnum, Interop.fc2BayerTileFormat> BayerTileFormat8_ImagePixelFormat =
        new()
        {
            { ImagePixelFormatEnum.RggbBayer8, Interop.fc2BayerTileFormat.FC2_BT_RGGB },
            { ImagePixelFormatEnum.GrbgBayer8, Interop.fc2BayerTileFormat.FC2_BT_GRBG },
            { ImagePixelFormatEnum.GbrgBayer8, Interop.fc2BayerTileFormat.FC2_BT_GBRG },
            { ImagePixelFormatEnum.BggrBayer8, Interop.fc2BayerTileFormat.FC2_BT_BGGR },
        };

    /// <summary>
    /// Used only when the FlyCapture2 format is RAW16; every key is a 16-bit Bayer format.
    /// </summary>
    private static readonly Dictionary<ImagePixelFormatEnum, Interop.fc2BayerTileFormat> BayerTileFormat16_ImagePixelFormat =
    new()
    {
            { ImagePixelFormatEnum.RggbBayer16, Interop.fc2BayerTileFormat.FC2_BT_RGGB },
            { ImagePixelFormatEnum.GrbgBayer16, Interop.fc2BayerTileFormat.FC2_BT_GRBG },
            { ImagePixelFormatEnum.GbrgBayer16, Interop.fc2BayerTileFormat.FC2_BT_GBRG },
            { ImagePixelFormatEnum.BggrBayer16, Interop.fc2BayerTileFormat.FC2_BT_BGGR },
    };
    /// <summary>
    /// Does a linear reverse search by value. A format with no entry, such as any Bayer format,
    /// returns default(fc2PixelFormat), the enum's zero value, instead of throwing.
    /// </summary>
    public static Interop.fc2PixelFormat GetPointGreyPixelFormat(this ImagePixelFormatEnum format)
    {
        return PixelFormat_ImagePixelFormat.Where(p => p.Value == format).Select(p => p.Key).FirstOrDefault();
    }
    /// <summary>
    /// With RAW16 or RAW8, the indexer throws KeyNotFoundException unless the format is a Bayer
    /// format of the matching depth: RggbBayer8 with RAW16 throws, and Mono8 with RAW8 throws. Any
    /// other pixel format returns FC2_BT_NONE whatever the format argument is.
    /// </summary>
    public static Interop.fc2BayerTileFormat GetPointGreyBayerFormat(this ImagePixelFormatEnum format, Interop.fc2PixelFormat pixelFormat)
    {
        if (pixelFormat == Interop.fc2PixelFormat.FC2_PIXEL_FORMAT_RAW16)
        {
            return BayerTileFormat16_ImagePixelFormat[format];
        }
        else if (pixelFormat == Interop.fc2PixelFormat.FC2_PIXEL_FORMAT_RAW8)
        {
            return BayerTileFormat8_ImagePixelFormat[format];
        }
        return Interop.fc2BayerTileFormat.FC2_BT_NONE;
    }

    /// <summary>
    /// For example, a RAW8 frame with FC2_BT_GBRG gives GbrgBayer8, while a RAW8 or RAW16 frame
    /// with FC2_BT_NONE or any other tile throws ArgumentOutOfRangeException.
    /// </summary>
    public static ImagePixelFormatEnum GetPointGreyImagePixelFormat(this Interop.fc2Image frame)
    {
        //Special cases for bayer images
        if (frame.format == Interop.fc2PixelFormat.FC2_PIXEL_FORMAT_RAW8)
        {
            switch (frame.bayerFormat)
            {
                case Interop.fc2BayerTileFormat.FC2_BT_RGGB:
                    return ImagePixelFormatEnum.RggbBayer8;
                case Interop.fc2BayerTileFormat.FC2_BT_GRBG:
                    return ImagePixelFormatEnum.GrbgBayer8;
                case Interop.fc2BayerTileFormat.FC2_BT_GBRG:
                    return ImagePixelFormatEnum.GbrgBayer8;
                case Interop.fc2BayerTileFormat.FC2_BT_BGGR:
                    return ImagePixelFormatEnum.BggrBayer8;
                default:
                    throw new ArgumentOutOfRangeException();
            }
        }
        else if (frame.format == Interop.fc2PixelFormat.FC2_PIXEL_FORMAT_RAW16)
        {
            switch (frame.bayerFormat)
            {
                case Interop.fc2BayerTileFormat.FC2_BT_RGGB:
                    return ImagePixelFormatEnum.RggbBayer16;
                case Interop.fc2BayerTileFormat.FC2_BT_GRBG:
                    return ImagePixelFormatEnum.GrbgBayer16;
                case Interop.fc2BayerTileFormat.FC2_BT_GBRG:
                    return ImagePixelFormatEnum.GbrgBayer16;
                case Interop.fc2BayerTileFormat.FC2_BT_BGGR:
                    return ImagePixelFormatEnum.BggrBayer16;
                default:
                    throw new ArgumentOutOfRangeException();
            }
        }

        //Standard cases
        if (PixelFormat_ImagePixelFormat.TryGetValue(frame.format, out ImagePixelFormatEnum format))
        {
            return format;
        }

        // A non-RAW format missing from the table, such as another YUV or 12-bit format, ends up
        // here.
        throw new ArgumentException("Can not find the ImagePixelFormatExtensions for " + frame.format);
    }
}
