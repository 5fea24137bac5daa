namespace MelraLin.MotionCatalyst.DomainModel.Video
{
    /// <summary>
    /// https://www.ffmpeg.org/doxygen/2.8/pixfmt_8h.html#ac54a275b0ee125a102180ceddc165e50
    /// </summary>
    public enum ColorSpace
    {
        /// <summary>
        /// Explicit values from 0 to 10. Keep them as numbered when mapping from ffprobe.
        /// </summary>
        RGB = 0, // order of coefficients is actually GBR, also IEC 61966-2-1 (sRGB)
        BT709 = 1, //also ITU - R BT1361 / IEC 61966 - 2 - 4 / SMPTE RP 177 Annex B
        /// <summary>
        /// UNSPECIFIED is 2, not 0, so default(ColorSpace) is RGB.
        /// </summary>
        UNSPECIFIED = 2,
        RESERVED = 3,
        FCC = 4, //FCC Title 47 Code of Federal Regulations 73.682 (a)(20)
        BT470BG = 5, // also ITU-R BT601-6 625 / ITU-R BT1358 625 / ITU-R BT1700 625 PAL & SECAM
        SMPTE170M = 6, //also ITU-R BT601 - 6 525/  ITU - R BT1358 525/ ITU - R BT1700 NTSC
        SMPTE240M = 7, //functionally identical to above
        YCOCG = 8, //Used by Dirac / VC-2 and H.264 FRext, see ITU - T SG16
        BT2020_NCL = 9, //ITU - R BT2020 non - constant luminance system
        BT2020_CL = 10, //ITU - R BT2020 constant luminance system

        // Other names the video code uses for the same values.
        Rgb = RGB,
        Unspecified = UNSPECIFIED,
        Yuv = UNSPECIFIED, // YUV with an unknown matrix
        BT_709 = BT709,
        Yuv709 = BT709,
        ITU709 = BT709,
        Bt709 = BT709,
        BT_601 = SMPTE170M,
        Yuv601 = SMPTE170M,
        Bt601 = SMPTE170M,
        // Names the video filters (041) use for the same values.
        AUTO = UNSPECIFIED,
        None = UNSPECIFIED,
        Unknown = UNSPECIFIED,
        BT601 = SMPTE170M,
        Smpte170m = SMPTE170M,
        Bt470Bg = BT470BG,
        BT2020 = BT2020_NCL,
        Bt2020 = BT2020_NCL,
        Ycgco = YCOCG,
        bt709 = BT709,
        Ghw_709 = BT709,
        Gbr = RGB, // RGB is stored in GBR coefficient order
        Bgr = RGB,
        Srgb = RGB,
        sRGB = RGB,
        GBR = RGB,
        NonWide = BT709, // standard (not wide) gamut
    }
}
