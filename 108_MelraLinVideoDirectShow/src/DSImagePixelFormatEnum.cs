namespace MelraLin.Video.DirectShow
{
    /// <summary> 
    /// pixel format 구분  
    /// </summary>
    public enum DSImagePixelFormatEnum
    {
        /// <summary>
        /// Explicit 0 marks a format that could not be matched; the other members are numbered in
        /// order of declaration, so inserting one shifts every later value.
        /// </summary>
        Unknown = 0,
        /// <summary>
        /// Members after this one take increasing values from 2 in order, so stored numbers depend
        /// on this order staying fixed.
        /// </summary>
        Huffyuv = 1,

        /// <summary> 
        /// Lagarith lossless codec
        /// </summary>
        Lagarith,

        /// <summary> 
        /// DVSD - DV
        /// </summary>
        DVSD,

        /// <summary> 
        /// Motion Jpeg
        /// </summary>
        MJPEG,

        /// <summary> 
        /// RGB 1 bit palettized
        /// </summary>
        RGB1,

        /// <summary> 
        /// RGB 4 bit palettized
        /// </summary>
        RGB4,

        /// <summary> 
        /// RGB 8 bit palettized
        /// </summary>
        RGB8,

        /// <summary> 
        /// GB 555 16 bits per pixel
        /// </summary>
        RGB16_555,

        /// <summary> 
        /// RGB 565 16 bits per pixel
        /// </summary>
        RGB16_565,

        /// <summary> 
        /// RGB 24 bits per pixel
        /// </summary>
        RGB24,

        /// <summary> 
        /// RGB 32 bits per pixel
        /// </summary>
        RGB32,

        /// <summary> 
        /// ARGB 32 bits per pixel
        /// </summary>
        ARGB32,

        /// <summary> 
        /// Format the same as MEDIASUBTYPE_YUV411 format
        /// </summary>
        Y41B,

        /// <summary> 
        /// Format the same as MEDIASUBTYPE_YUV422 format
        /// </summary>
        Y42B,

        /// <summary> 
        /// Format for planar YUV video.
        /// </summary>
        _422P,

        /// <summary> 
        /// Format for planar 4:2:2 video.
        /// </summary>
        P422,

        /// <summary> 
        /// YV12 format.In this format, 8 - bit pixels, arranged in even rows and columns, are followed immediately by one byte of V data, then one byte of U data.
        /// The width and height of the U and V data are half the luma width and height.Padded bytes that maintain DWORD alignment must be ignored.
        /// </summary>
        YV12,

        /// <summary> 
        /// 4:2:2 formats of planar Y, V, and U samples.
        /// </summary>
        YV16,

        /// <summary> 
        /// 4:4:4 formats of planar Y, V, and U samples.
        /// </summary>
        YV24,

        /// <summary> 
        /// I420 Four : two : zero(4 : 2 : 0) planar video format - same as KSDATAFORMAT_SUBTYPE_IYUV
        /// </summary>
        I420,

        /// <summary> 
        /// I420 Four : two : zero(4 : 2 : 0) planar video format - same as KSDATAFORMAT_SUBTYPE_I420
        /// </summary>
        IYUV,

        /// <summary> 
        /// Same as the Intel format.
        /// </summary>
        YUY2,

        /// <summary> 
        /// Same as the Conexant?format.
        /// </summary>
        V422,

        /// <summary> 
        /// Same as the Format name=YUNV.
        /// </summary>
        YUNV,

        /// <summary> 
        /// 16 bit packed U Y V Y 4 : 2 : 2 format.
        /// </summary>
        VYUY,

        /// <summary> 
        /// Same as YUY2 format - packed 4 : 2 : 2.
        /// </summary>
        YUVS,

        /// <summary> 
        /// Same as YUY2 
        /// Test for other apps maybe they use alias, the same as YUY2
        /// Packed 4:2:2 YCbYCr
        /// </summary>
        YUYV,

        /// <summary> 
        /// Same as YUY2 format - packed 4 : 2 : 2.
        /// </summary>
        YUV2,

        /// <summary> 
        /// Y41P: Packed 4:1:1 YCbYCr
        /// </summary>
        Y411,

        /// <summary> 
        /// Same as UYVY format - packed 4 : 2 : 2.
        /// </summary>
        UYVY,

        /// <summary> 
        /// Same as UYVY 
        /// Test for other apps maybe they use alias, the same as UYVY
        /// Packed 4:2:2 CbYCrY
        /// </summary>
        Y422,

        /// <summary> 
        /// Same as UYVY format - packed 4 : 2 : 2.
        /// </summary>
        UYNV,

        /// <summary> 
        /// Same as Format name=UYVY format - packed 4 : 2 : 2.
        /// </summary>
        UYNY,

        /// <summary> 
        /// HDYC Unadjusted UYVY 4 : 2 : 2 video format(line - doubled 1080i HDTV video adapter).
        /// </summary>
        HDYC,

        /// <summary> 
        /// NV12 Micro BT.601 YUV8 4 : 2 : 0
        /// </summary>
        NV12,

        /// <summary> 
        /// NV21 Micro BT.601 YUV8 4: 2: 0
        /// </summary>
        NV21,

        /// <summary> 
        /// Y800 monochrome format.This FOURCC code is the same as Y8.
        /// </summary>
        Y800,

        /// <summary> 
        /// Y8 monochrome format.This FOURCC code is the same as Y800.
        /// </summary>
        Y8,

        /// <summary> 
        /// Direct3D format operation Y16 is the same as DXGI_FORMAT_R16_UNORM
        /// </summary>
        Y16,

        /// <summary> 
        /// Greyscale
        /// </summary>
        GREY,

        /// <summary> 
        /// 8 bit palettized
        /// </summary>
        PAL8,

        /// <summary> 
        ///IMC1 uses the same memory layout as IMC3 except that the Cb and Cr planes are swapped.
        /// </summary>
        IMC1,

        /// <summary> 
        ///IMC2 layout differs from the standard IMC3 memory layout in that the lines of U and V samples are interleaved.
        /// </summary>
        IMC2,

        /// <summary> 
        ///IMC3 uses the same memory layout as IMC1.
        /// </summary>
        IMC3,

        /// <summary> 
        ///IMC4 uses the same memory layout as IMC2
        /// </summary>
        IMC4,

        /// <summary> 
        /// Distributed video format with Planar 4:1:0 with 8 - bit pixels
        /// </summary>
        YUV9,

        /// <summary> 
        /// Distributed video format with Planar 4:1:0 with 8 - bit pixels
        /// </summary>
        YVU9,

        /// <summary> 
        /// IF09 - Intermediate video format(for DVD decoder use only)
        /// </summary>
        IF09,

        /// <summary> 
        /// Indeo Package defines the Indeo 5.0 video compression method.It was defined by Ligos Corporation.
        /// </summary>  
        CLPL,

        /// <summary> 
        /// Indeo Package defines the Indeo 5.0 video compression method.It was defined by Ligos Corporation.
        /// </summary>
        CLJR,

        /// <summary> 
        /// Intel video format
        /// </summary>
        IUYV,

        /// <summary> 
        /// Intel video format and used with Conexant(Rockwell).
        /// </summary> 
        IY41,

        /// <summary> 
        /// Intel video format
        /// </summary>
        IYU1,

        /// <summary> 
        /// Intel video format
        /// </summary>
        IYU2,

        /// <summary> 
        /// Raw 4:2:2 Interlaced (CbYCrY sample order; DV) 
        /// </summary>
        UYVP,

        /// <summary> 
        /// Used by Truevision for capturing 16 bits video format.
        /// </summary>
        V655,

        /// <summary> 
        /// Raw 4:2:2 Interlaced (YCrYCb sample order; YUV411) 
        /// </summary>
        YVYU,

        /// <summary> 
        /// Y41P: Packed 4:1:1 YCbYCr
        /// </summary>
        Y41P,

        /// <summary> 
        /// YUV 4:1:1
        /// </summary>
        Y211,

        /// <summary> 
        /// SMPTE S221M-2003 Interlaced Video Phase 4 (repeated YUV 4:1:1; across YUY2) 
        /// </summary>
        Y41T,

        /// <summary> 
        /// SMPTE S221M-2003 Interlaced Video Phase 4 (repeated YUV 4:2:2; across UYVY) 
        /// </summary>
        Y42T,

        /// <summary> 
        /// YUV_P For new VMR video mixer:Render only 
        /// </summary> 
        YUVP,

        /// <summary> 
        /// RAW RGB data.Used only by internal WebCam capturing. 
        /// </summary>
        RAW0,

        /// <summary> 
        /// RAW RGB data.Used only by internal WebCam capturing. 
        /// </summary>
        RAW1,

        /// <summary> 
        ///Basler's Bayer format(BA81) is the same as DXGI_FORMAT_R8_UNORM.
        /// </summary>
        BA81,

        /// <summary> 
        /// GBRG Bayer 8-bit; 
        /// </summary>
        GBRG,

        /// <summary> 
        /// GRBG Bayer 8-bit; 
        /// </summary>
        GRBG,

        /// <summary> 
        /// RGGB Bayer 8-bit; 
        /// </summary>
        RGGB,

        /// <summary> 
        /// BGGR Bayer 8-bit; 
        /// </summary>
        BGGR,

        /// <summary> 
        /// GRCp Variant of Bayer GreenRed pattern; used by 1CGS cameras 
        /// </summary>
        GRCp,

        /// <summary> 
        /// RGCp Variant of Bayer RedGreen pattern; used by 1CGS cameras 
        /// </summary>
        RGCp,

        /// <summary> 
        /// GBCp Variant of Bayer GreenBlue pattern; used by 1CGS cameras 
        /// </summary>
        GBCp,

        /// <summary> 
        /// BGCp Variant of Bayer BlueGreen pattern; used by 1CGS cameras
        /// </summary>  
        BGCp,

        /// <summary> 
        /// 16 bit Bayer GreenRed pattern
        /// </summary> 
        GR16,

        /// <summary> 
        /// 16 bit Bayer RedGreen pattern
        /// </summary> 
        RG16,

        /// <summary> 
        /// 16 bit Bayer GreenBlue pattern 
        /// </summary> 
        GB16,

        /// <summary> 
        /// 16 bit Bayer BlueGreen pattern 
        /// </summary> 
        BG16,
    }
}
