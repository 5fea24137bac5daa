/*
 * Lists pixel format names; values count up from zero in declared order.
 */
namespace MelraLin.Video.GenICam.PFNC
{
    using System.Xml.Serialization;
    using System.Xml.Schema;
    
    public enum SFNC_PixelFormat
    {
        BayerRG8,
        BayerGR8,
        BayerGB8,
        BayerBG8,
        BayerRG16,
        BayerGR16,
        BayerGB16,
        BayerBG16,
        YUV422Packed,
        /// <summary>
        /// Distinct from YUV422Packed: the two names have different numeric values.
        /// </summary>
        YUV422_Packed,
        YUV422_YUYV_Packed,
        RGB8Packed,
        BGR8Packed,
        RGBA8Packed,
        BGRA8Packed,
        Mono8,
    }
}
