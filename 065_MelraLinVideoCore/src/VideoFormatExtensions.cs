/*
 * Guesses a color space from a pixel format's enum name and, optionally, the frame dimensions.
 */
using MelraLin.MotionCatalyst.DomainModel.Video;
using MelraLin.Utils.Types;

namespace MelraLin.Video.Core
{
    public static class VideoFormatExtensions
    {
        public static ColorSpace GuessColorSpace(this VideoPixelFormatEnum pixelFormat)
        {
            return pixelFormat.IsRgb() ? ColorSpace.Rgb : ColorSpace.Unspecified;
        }

        private static bool IsRgb(this VideoPixelFormatEnum pixelFormat)
        {
            // Matching on the name text makes RGB24, ARGB32, BGRX32 and similar names count as
            // RGB.
            var str = pixelFormat.ToString().ToUpperInvariant();
            return str.Contains("RGB") || str.Contains("BGR");
        }

        public static ColorSpace GuessColorSpace(this VideoPixelFormatEnum pixelFormat, Size size)
        {
            if (pixelFormat.IsRgb())
                return ColorSpace.Rgb;
            // For example, 1280x720 yields Yuv709 and 640x480 falls through.
            if (size.Width > 1024 || size.Height >= 600)
                return ColorSpace.Yuv709;
            // Any non-RGB format that reaches this line has width ≤ 1024 and height < 600, so it
            // returns Yuv601.
            return size.Width <= 1024 || size.Height < 600 ? ColorSpace.Yuv601 : ColorSpace.Unspecified;
        }
    }
}
