/*
 * Converts FFMS2 colour-range and colour-space enum values into the program's own ColorRange and
 * ColorSpace types. Each method is a one-to-one switch with no fallback, so an unmapped value
 * fails loudly instead of being reported as unspecified.
 */
using System;
using MelraLin.MotionCatalyst.DomainModel.Video;
using static MelraLin.Video.FFMS2.Interop.FFMS2;

namespace MelraLin.Video.FFMS2;

public static class FFMS2Extensions
{
    #region Conversions

    /// <summary>
    /// Only the three FFMS2 range values are mapped; any other number cast into FFMS_ColorRanges
    /// throws instead of becoming UNSPECIFIED.
    /// </summary>
    public static ColorRange ToOurColorRange(this FFMS_ColorRanges ffmsColorSpaces)
    {
        switch (ffmsColorSpaces)
        {
            case FFMS_ColorRanges.FFMS_CR_UNSPECIFIED:
                return ColorRange.UNSPECIFIED;
            case FFMS_ColorRanges.FFMS_CR_MPEG:
                return ColorRange.MPEG;
            case FFMS_ColorRanges.FFMS_CR_JPEG:
                return ColorRange.JPEG;
            default:
                throw new ArgumentOutOfRangeException(nameof(ffmsColorSpaces));
        }
    }

    /// <summary>
    /// Ten FFMS2 colour spaces are mapped, including UNSPECIFIED.
    /// </summary>
    public static ColorSpace ToOurColorSpace(this FFMS_ColorSpaces ffmsColorSpaces)
    {
        switch (ffmsColorSpaces)
        {
            case FFMS_ColorSpaces.FFMS_CS_RGB:
                return ColorSpace.RGB;
            case FFMS_ColorSpaces.FFMS_CS_BT709:
                return ColorSpace.Bt709;
            case FFMS_ColorSpaces.FFMS_CS_UNSPECIFIED:
                return ColorSpace.Unspecified;
            case FFMS_ColorSpaces.FFMS_CS_FCC:
                return ColorSpace.FCC;
            case FFMS_ColorSpaces.FFMS_CS_BT470BG:
                return ColorSpace.BT470BG;
            case FFMS_ColorSpaces.FFMS_CS_SMPTE170M:
                return ColorSpace.SMPTE170M;
            case FFMS_ColorSpaces.FFMS_CS_SMPTE240M:
                return ColorSpace.SMPTE240M;
            case FFMS_ColorSpaces.FFMS_CS_YCOCG:
                return ColorSpace.YCOCG;
            case FFMS_ColorSpaces.FFMS_CS_BT2020_NCL:
                return ColorSpace.BT2020_NCL;
            case FFMS_ColorSpaces.FFMS_CS_BT2020_CL:
                return ColorSpace.BT2020_CL;
            // A value with no case above throws, so supporting another space means adding both a
            // case here and a matching ColorSpace member.
            default:
                throw new ArgumentOutOfRangeException(nameof(ffmsColorSpaces));
        }
    }

    #endregion
}
