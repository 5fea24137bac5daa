using System.Drawing.Imaging;

namespace TelnoRen.Video.Interfaces
{
    /// <summary>
    /// The GDI+ pixel format closest to a video pixel format, as the notes on VideoPixelFormatEnum
    /// give them.
    /// </summary>
    public static class VideoPixelFormatBitmapExtensions
    {
        /// <summary>
        /// The GDI+ pixel format a bitmap of frames in this format uses; Undefined for formats GDI+
        /// has none for (YUV and compressed formats).
        /// </summary>
        public static PixelFormat GetBitmapPixelFormat(this VideoPixelFormat pixelFormat)
        {
            switch (pixelFormat.PixelFormat)
            {
                case VideoPixelFormatEnum.RGB24:
                case VideoPixelFormatEnum.BGR24:
                    return PixelFormat.Format24bppRgb;
                case VideoPixelFormatEnum.BGRA32:
                case VideoPixelFormatEnum.RGBA32:
                    return PixelFormat.Format32bppArgb;
                case VideoPixelFormatEnum.ARGB32:
                case VideoPixelFormatEnum.ABGR32:
                    return PixelFormat.Format32bppPArgb;
                case VideoPixelFormatEnum.Gray8:
                case VideoPixelFormatEnum.Gray16LE:
                    return PixelFormat.Format16bppGrayScale;
                case VideoPixelFormatEnum.BGR16_555:
                    return PixelFormat.Format16bppRgb555;
                case VideoPixelFormatEnum.BGR16_565:
                    return PixelFormat.Format16bppRgb565;
                case VideoPixelFormatEnum.Raw8:
                    return PixelFormat.Format8bppIndexed;
                case VideoPixelFormatEnum.Raw16:
                    return PixelFormat.Format48bppRgb;
                default:
                    return PixelFormat.Undefined;
            }
        }
    }
}
