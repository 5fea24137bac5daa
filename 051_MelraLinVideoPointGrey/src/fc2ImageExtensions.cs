/*
 * Adds IsBayerFormat to fc2Image, true only for RAW8, RAW12 and RAW16. HandleNewFrame uses it to
 * drop Bayer images that have no tile pattern.
 */
using MelraLin.Video.PointGrey.Interop;

namespace MelraLin.Video.PointGrey;

internal static class fc2ImageExtensions
{
    public static bool IsBayerFormat(this fc2Image img)
    {
        switch (img.format)
        {
            case fc2PixelFormat.FC2_PIXEL_FORMAT_RAW12:
            case fc2PixelFormat.FC2_PIXEL_FORMAT_RAW16:
            case fc2PixelFormat.FC2_PIXEL_FORMAT_RAW8:
                return true;
        }

        return false;
    }
}
