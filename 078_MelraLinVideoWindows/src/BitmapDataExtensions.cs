/*
 * Derives the buffer byte count and the image size descriptor from locked bitmap data, translating
 * its drawing-library pixel format through the imaging format map.
 */
using System.Drawing.Imaging;
using MelraLin.Utils.Types;
using MelraLin.Video.Core;

namespace MelraLin.Video.Windows;

public static class BitmapDataExtensions
{
    public static uint GetBufferSize(this BitmapData bitmapData)
    {
        // Stride already counts row padding, so 100 rows with a 32-byte stride give 3200 bytes.
        return (uint)(bitmapData.Stride * bitmapData.Height);
    }

    public static NativeImageSize GetNativeImageSize(this BitmapData bitmapData)
    {
        var alignment = 4;
        return new NativeImageSize(new Size(bitmapData.Width, bitmapData.Height),
            bitmapData.PixelFormat.GetImagePixelFormatFromImagingPixelFormat(), alignment);
    }
}
