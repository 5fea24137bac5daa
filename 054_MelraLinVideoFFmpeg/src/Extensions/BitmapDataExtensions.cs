/*
 * Builds a size descriptor for a locked GDI+ bitmap region so the imaging layer can treat it as a
 * native video image.
 */
using MelraLin.Collect.Core.Video;
using MelraLin.Utils.Logging;
using MelraLin.Utils.Types;
using MelraLin.Video.FFmpeg.Utility;
using MelraLin.Video.MediaInfo;
using System.Drawing.Imaging;

namespace MelraLin.Video.FFmpeg.Extensions;

public static class BitmapDataExtensions
{
    public static NativeImageSize GetNativeImageSize(this BitmapData bitmapData)
    {
        // Row alignment in bytes, passed into the size descriptor with the dimensions and the
        // converted pixel format.
        const int alignment = 4;
        var size = new NativeImageSize(new Size(bitmapData.Width, bitmapData.Height), bitmapData.PixelFormat.GetVideoPixelFormatFromImagingPixelFormat(), alignment);

        return size;
    }
}
