namespace TelnoRen.Video.Interfaces
{
    public enum VideoPixelFormatEnum
    {
        Unknown,

        /// <summary>24 bit BGR. </summary>
        RGB24,	// Format24bppRgb
        /// <summary>24 bit BGR. </summary>
        BGR24,	// Format24bppRgb
        /// <summary>32 bit BGRA. </summary>
        BGRA32,	// Format32bppArgb
        /// <summary>32 bit RGBA. </summary>
        RGBA32,	// Format32bppArgb
        /// <summary>32 bit ARGB. </summary>
        ARGB32,  // Format32bppPArgb
        /// <summary>32 bit ABGR. </summary>
        ABGR32,  // Format32bppPArgb
        /// <summary>
        /// These trailing notes give the closest GDI+ pixel format, which may differ from the exact
        /// layout.
        /// </summary>
        Gray8,     // Format16bppGrayScale
        Gray16LE,  // Format16bppGrayScale
        BGR16_555, // Format16bppRgb555
        BGR16_565, // Format16bppRgb565
        /// <summary>
        /// Raw formats are unprocessed sensor data, used with VideoColorFilterEnum for the Bayer
        /// pattern.
        /// </summary>
        Raw8,      // Format8bppIndexed
        Raw16,     // Format48bppRgb
        YUV411,    // YUV411
        YUV422,    // YUV422
        YUV444,    // YUV444
        UYVY422, // YUV422
        I420,
        IYUV,
        Y422,
        YV12,
        YV16,
        NV12,
        Y800,
        Y8,
        Y160,
        /// <summary>
        /// Values from here on are codec names, not pixel layouts.
        /// </summary>
        Huffyuv,
        Lagarith,
        DVSD,
        MJPEG,
        AYUV,
        IMC1,
        IMC2,
        IMC3,
        IMC4
    }
}
