/*
 * Maps Bayer pixel formats to where the red sample sits in the 2×2 mosaic tile, in two forms: an
 * (x, y) offset and a numeric mode code. Both methods group the same four colour orders across
 * every bit depth and packing variant, so the bit layout never changes the answer; only the colour
 * order does. Their results agree case by case: mode 0 is (0,0), 1 is (1,1), 2 is (1,0) and 3 is
 * (0,1). Any format not listed, non-Bayer ones included, gets the RGGB answer in both.
 */
using System.Drawing;

namespace MelraLin.Video.Core;

public static class BayerPatternHelper
{
    /// <summary>
    /// Returns x as the column and y as the row of red within the tile, each 0 or 1; because the
    /// tile repeats, red also sits at every (x + 2i, y + 2j).
    /// </summary>
    public static PointF CalculateFirstRed(ImagePixelFormatEnum pixelFormat)
    {
        switch (pixelFormat)
        {
            // RGGB layout: R at (0,0), G at (1,0), G at (0,1), B at (1,1)
            case ImagePixelFormatEnum.Bayer8_RGGB:
            case ImagePixelFormatEnum.Bayer10_RGGB:
            case ImagePixelFormatEnum.Bayer10p_RGGB:
            case ImagePixelFormatEnum.Bayer10Packed_RGGB:
            case ImagePixelFormatEnum.Bayer12_RGGB:
            case ImagePixelFormatEnum.Bayer12p_RGGB:
            case ImagePixelFormatEnum.Bayer12Packed_RGGB:
            case ImagePixelFormatEnum.Bayer16_RGGB:
                return new PointF(0, 0);

            case ImagePixelFormatEnum.Bayer8_GRBG:
            case ImagePixelFormatEnum.Bayer10_GRBG:
            case ImagePixelFormatEnum.Bayer10p_GRBG:
            case ImagePixelFormatEnum.Bayer10Packed_GRBG:
            case ImagePixelFormatEnum.Bayer12_GRBG:
            case ImagePixelFormatEnum.Bayer12p_GRBG:
            case ImagePixelFormatEnum.Bayer12Packed_GRBG:
            case ImagePixelFormatEnum.Bayer16_GRBG:
                // In GRBG the first row reads G then R, so red is in column 1 of row 0.
                return new PointF(1, 0);

            case ImagePixelFormatEnum.Bayer8_GBRG:
            case ImagePixelFormatEnum.Bayer10_GBRG:
            case ImagePixelFormatEnum.Bayer10p_GBRG:
            case ImagePixelFormatEnum.Bayer10Packed_GBRG:
            case ImagePixelFormatEnum.Bayer12_GBRG:
            case ImagePixelFormatEnum.Bayer12p_GBRG:
            case ImagePixelFormatEnum.Bayer12Packed_GBRG:
            case ImagePixelFormatEnum.Bayer16_GBRG:
                // GBRG puts red at the start of the second row: column 0, row 1.
                return new PointF(0, 1);

            case ImagePixelFormatEnum.Bayer8_BGGR:
            case ImagePixelFormatEnum.Bayer10_BGGR:
            case ImagePixelFormatEnum.Bayer10p_BGGR:
            case ImagePixelFormatEnum.Bayer10Packed_BGGR:
            case ImagePixelFormatEnum.Bayer12_BGGR:
            case ImagePixelFormatEnum.Bayer12p_BGGR:
            case ImagePixelFormatEnum.Bayer12Packed_BGGR:
            case ImagePixelFormatEnum.Bayer16_BGGR:
                return new PointF(1, 1);

            // Unlisted formats get (0,0) with no exception, the same answer as RGGB.
            default:
                return new PointF(0, 0);
        }
    }

    /// <summary>
    /// The codes number the orders RGGB, BGGR, GRBG, GBRG as 0 to 3, which differs from the case
    /// order in CalculateFirstRed, so the two switches do not line up by position; for example,
    /// GRBG is mode 2 here but the second group there.
    /// </summary>
    public static uint GetBayerMode(ImagePixelFormatEnum pixelFormat)
    {
        switch (pixelFormat)
        {
            // Mode 0: RGGB (R at 0,0)
            case ImagePixelFormatEnum.Bayer8_RGGB:
            case ImagePixelFormatEnum.Bayer10_RGGB:
            case ImagePixelFormatEnum.Bayer10p_RGGB:
            case ImagePixelFormatEnum.Bayer10Packed_RGGB:
            case ImagePixelFormatEnum.Bayer12_RGGB:
            case ImagePixelFormatEnum.Bayer12p_RGGB:
            case ImagePixelFormatEnum.Bayer12Packed_RGGB:
            case ImagePixelFormatEnum.Bayer16_RGGB:
                return 0;

            // Mode 1: BGGR (R at 1,1)
            case ImagePixelFormatEnum.Bayer8_BGGR:
            case ImagePixelFormatEnum.Bayer10_BGGR:
            case ImagePixelFormatEnum.Bayer10p_BGGR:
            case ImagePixelFormatEnum.Bayer10Packed_BGGR:
            case ImagePixelFormatEnum.Bayer12_BGGR:
            case ImagePixelFormatEnum.Bayer12p_BGGR:
            case ImagePixelFormatEnum.Bayer12Packed_BGGR:
            case ImagePixelFormatEnum.Bayer16_BGGR:
                return 1;

            // Mode 2: GRBG (R at 1,0)
            case ImagePixelFormatEnum.Bayer8_GRBG:
            case ImagePixelFormatEnum.Bayer10_GRBG:
            case ImagePixelFormatEnum.Bayer10p_GRBG:
            case ImagePixelFormatEnum.Bayer10Packed_GRBG:
            case ImagePixelFormatEnum.Bayer12_GRBG:
            case ImagePixelFormatEnum.Bayer12p_GRBG:
            case ImagePixelFormatEnum.Bayer12Packed_GRBG:
            case ImagePixelFormatEnum.Bayer16_GRBG:
                return 2;

            // Mode 3: GBRG (R at 0,1)
            case ImagePixelFormatEnum.Bayer8_GBRG:
            case ImagePixelFormatEnum.Bayer10_GBRG:
            case ImagePixelFormatEnum.Bayer10p_GBRG:
            case ImagePixelFormatEnum.Bayer10Packed_GBRG:
            case ImagePixelFormatEnum.Bayer12_GBRG:
            case ImagePixelFormatEnum.Bayer12p_GBRG:
            case ImagePixelFormatEnum.Bayer12Packed_GBRG:
            case ImagePixelFormatEnum.Bayer16_GBRG:
                return 3;

            default:
                return 0; // Default to RGGB
        }
    }
}
