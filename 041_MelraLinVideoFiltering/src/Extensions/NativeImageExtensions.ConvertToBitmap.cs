using System.Drawing;
using MelraLin.Video.Core;
using MelraLin.Video.Windows;
using TelnoRen.Utilities.Ref;

namespace MelraLin.Video.Filtering.Extensions;

public static partial class NativeImageExtensions
{
    /// <summary>
    /// Consumes image. The frame is wrapped as a bitmap of its own pixel format without copying,
    /// then copied into a new bitmap of the requested format that owns its pixels, so the result
    /// outlives the frame.
    /// </summary>
    public static Ref<Bitmap> ConvertToBitmap(this Ref<NativeImage> image, System.Drawing.Imaging.PixelFormat bitmapPixelFormat)
    {
        var framePixelFormat = image.Value.MediaType.ImageFormat.PixelFormat.GetImagingBitmapPixel();
        using var mapped = VideoFrameExtensions.MapToBitmap(image, framePixelFormat);
        var bitmap = mapped.Value;

        return bitmap.Clone(new Rectangle(0, 0, bitmap.Width, bitmap.Height), bitmapPixelFormat).Own();
    }
}
