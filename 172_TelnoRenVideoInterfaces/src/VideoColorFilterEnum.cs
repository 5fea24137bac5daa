/*
 * Selects either no color filter or one of four Bayer mosaic orders, each named by its 2x2 color
 * pattern.
 */
namespace TelnoRen.Video.Interfaces
{
    public enum VideoColorFilterEnum
    {
        None,
        Bayer_RGGB,
        Bayer_GRBG,
        Bayer_GBRG,
        Bayer_BGGR
    }
}
