using System;
using MelraLin.MotionCatalyst.DomainModel.Video;
using MelraLin.Video.FFMS2.Interop.FFMS2;

namespace MelraLin.Video.FFMS2;

public static class FFMS2Extensions
{
    #region Conversions

    /// <summary>
    /// Maps the native colour range to the domain enum; any value outside the three known ranges
    /// throws rather than guessing.
    /// </summary>
    public static ColorRange ToOurColorRange(this FFMS_ColorRanges ffmsColorSpaces)
    {
        switch (ffmsColorSpaces)
        {
            case FFMS_ColorRanges.FFMS_CR_UNSPECIFIED:
                return ColorRange.Unspecified;
            case FFMS_ColorRanges.FFMS_CR_MPEG:
                return ColorRange.Mpeg;
            case FFMS_ColorRanges.FFMS_CR_JPEG:
                return ColorRange.Jpeg;
            default:
                throw new ArgumentOutOfRangeException(nameof(ffmsColorSpaces));
        }
    }

    /// <summary>
    /// Every native colour space must have an explicit case here; a value added to the native enum
    /// without a mapping throws ArgumentOutOfRangeException.
    /// </summary>
    public static ColorSpace ToOurColorSpace(this FFMS_ColorSpaces ffmsColorSpaces)
    {
        switch (ffmsColorSpaces)
        {
            case FFMS_ColorSpaces.FFMS_CS_RGB:
                return ColorSpace.Srgb;
            case FFMS_ColorSpaces.FFMS_CS_BT709:
                return ColorSpace.Bt709;
            case FFMS_ColorSpaces.FFMS_CS_UNSPECIFIED:
                return ColorSpace.Unspecified;
            case FFMS_ColorSpaces.FFMS_CS_FCC:
                return ColorSpace.Fcc;
            case FFMS_ColorSpaces.FFMS_CS_BT470BG:
                return ColorSpace.Bt470Bg;
            case FFMS_ColorSpaces.FFMS_CS_SMPTE170M:
                return ColorSpace.Smpte170M;
            case FFMS_ColorSpaces.FFMS_CS_SMPTE240M:
                return ColorSpace.Smpte240M;
            case FFMS_ColorSpaces.FFMS_CS_YCOCG:
                return ColorSpace.YCoCg;
            case FFMS_ColorSpaces.FFMS_CS_BT2020_NCL:
                return ColorSpace.Bt2020Ncl;
            case FFMS_ColorSpaces.FFMS_CS_BT2020_CL:
                return ColorSpace.Bt2020Cl;
            default:
                throw new ArgumentOutOfRangeException(nameof(ffmsColorSpaces));
        }
    }

    #endregion
}
