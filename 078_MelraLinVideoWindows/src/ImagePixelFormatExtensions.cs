/*
 * Translates between the pipeline's pixel format enum and the WPF media and System.Drawing pixel
 * formats through two fixed maps. Conversions into the pipeline enum index the map directly.
 * Conversions out of it search the map's values linearly, which is unambiguous because no value
 * repeats within either map. A pipeline value with no entry in the searched map falls through to a
 * KeyNotFoundException.
 */
using System.Collections.Generic;
using MelraLin.Utils.Extensions;
using System.Drawing.Imaging;

using MelraLin.Video.Core;
using PixelFormat = System.Drawing.Imaging.PixelFormat;

namespace MelraLin.Video.Windows;

public static class ImagePixelFormatExtensions
{
    /// <summary>
    /// The WPF media map has no entries for RGB16_555 or RGB16_565, so GetMediaPixelFormat throws
    /// for those.
    /// </summary>
    private static readonly System.Collections.Generic.Dictionary<System.Windows.Media.PixelFormat, ImagePixelFormatEnum> PixelFormatMapping = new()
    {
        {System.Windows.Media.PixelFormats.Bgr555, ImagePixelFormatEnum.BGR16_555},            
        {System.Windows.Media.PixelFormats.Bgr565, ImagePixelFormatEnum.BGR16_565},
        {System.Windows.Media.PixelFormats.Rgb24,  ImagePixelFormatEnum.RGB24},             
        {System.Windows.Media.PixelFormats.Bgr24, ImagePixelFormatEnum.BGR24},
        {System.Windows.Media.PixelFormats.Bgr32,  ImagePixelFormatEnum.BGRX32},   
        {System.Windows.Media.PixelFormats.Bgra32,  ImagePixelFormatEnum.BGRA32},   
    };
    
    /// <summary>
    /// Format24bppRgb and the 32bpp formats map to blue-first enum values because GDI+ stores those
    /// pixels blue byte first in memory. RGB24 has no entry here.
    /// </summary>
    private static readonly System.Collections.Generic.Dictionary<PixelFormat, ImagePixelFormatEnum> BitmapPixelFormatMapping =
        new()
        {
            {PixelFormat.Format16bppRgb555, ImagePixelFormatEnum.RGB16_555},
            {PixelFormat.Format16bppRgb565, ImagePixelFormatEnum.RGB16_565},
            {PixelFormat.Format24bppRgb, ImagePixelFormatEnum.BGR24},
            {PixelFormat.Format32bppRgb, ImagePixelFormatEnum.BGRX32},
            {PixelFormat.Format32bppArgb, ImagePixelFormatEnum.BGRA32},
        };
    
    public static System.Windows.Media.PixelFormat GetMediaPixelFormat(this ImagePixelFormatEnum pixelFormatEnum)
    {
        // Each pass compares one value, so for six entries a miss costs six comparisons before the
        // throw.
        foreach (var (key, value) in PixelFormatMapping)
        {
            if (value == pixelFormatEnum)
            {
                return key;
            }
        }

        throw new KeyNotFoundException("Unsupported pixel format").AddData(pixelFormatEnum, nameof(pixelFormatEnum));
    }
    
    /// <summary>
    /// Same reverse search over the drawing-library map; the BGR16 555 and 565 pipeline
    /// values have no entry here and throw.
    /// </summary>
    public static PixelFormat GetImagingBitmapPixel(this ImagePixelFormatEnum pixelFormatEnum)
    {
        foreach (var (key, value) in BitmapPixelFormatMapping)
        {
            if (value == pixelFormatEnum)
            {
                return key;
            }
        }

        throw new KeyNotFoundException("Unsupported pixel format").AddData(pixelFormatEnum, nameof(pixelFormatEnum));
    }
    
      
    public static ImagePixelFormatEnum GetImagePixelFormatFromImagingPixelFormat(this PixelFormat bitmapPixelFormat)
    {
        // Any format outside the five mapped keys, such as Format8bppIndexed, makes the indexer
        // throw KeyNotFoundException.
        return BitmapPixelFormatMapping[bitmapPixelFormat];
    }
}
