/*
 * Demosaics a raw Bayer frame into a caller-supplied BGR24 buffer using the native UniTransform
 * library. The frame's color filter is first mapped to a UniTransform Bayer pattern. Frames
 * without a pattern, and any target format other than Bgr24, are rejected, and every failure
 * surfaces as a VideoException naming both formats.
 */
using System;
using TelnoRen.Video.Common;
using TelnoRen.Video.Interfaces;
using TelnoRen.Video.Prosilica.GigE.Interop;
using VideoException = MelraLin.Video.Common.VideoException;

namespace TelnoRen.Video.Prosilica.GigE
{
    #region UniTransform

    public static class UniTransformPixelConverter
    {
        /// <summary>
        /// The native call takes width and height from the frame's media type and reads the frame's
        /// buffer pointer directly.
        /// </summary>
        public static void Convert(MediaSample videoFrame, VideoPixelFormat toFormat, IntPtr toBuffer,
                                   UInt32 toBufferSize)
        {
            try
            {
                var bayerFilter =
                    ProsilicaGigEPixelFormatHelper.GetUniTransformBayerPattern(
                        videoFrame.MediaType.PixelFormat.VideoColorFilter);
                // E_BP_NONE means the source has no mosaic to interpolate, so the native call is
                // never reached.
                if (bayerFilter == UniTransform.E_UNI_BAYER_PATTERN.E_BP_NONE)
                {
                    throw new Exception("Can't convert from a frame that does not have a bayer pattern");
                }
 
                if (toFormat == VideoPixelFormat.Bgr24)
                {
                    var ret = UniTransform.UIT_Raw8ToBGR(toBuffer, videoFrame.BufferPtr,
                                                         (uint)videoFrame.MediaType.Width,
                                                         (uint)videoFrame.MediaType.Height, (uint)bayerFilter);
                    // The native routine reports failure through a non-zero return code, which is
                    // kept in the message.
                    if (ret != 0)
                    {
                        throw new Exception("UIT_Raw8ToBGR failed: " + ret);
                    }
                }
                else
                {
                    throw new Exception("Can't convert to videopixelformat: " + toFormat);
                }
            }
            catch (Exception ex)
            {
                // Both the checks above and native failures end here, with the original exception
                // kept as the inner exception.
                throw new VideoException(String.Format("Failed to convert from {0} to {1}", videoFrame.MediaType.PixelFormat, toFormat), ex);
            }
        }

        #region private

        /// <summary>
        /// Maps the four Bayer orders one-to-one onto tBayerPattern values. Any other filter, such
        /// as none, throws ArgumentOutOfRangeException.
        /// </summary>
        private static tBayerPattern GetBayerPixelFormat(this VideoColorFilterEnum videoColorFilterEnum)
        {
            switch (videoColorFilterEnum)
            {
                case VideoColorFilterEnum.Bayer_BGGR:
                    return tBayerPattern.eBayerBGGR;
                case VideoColorFilterEnum.Bayer_GBRG:
                    return tBayerPattern.eBayerGBRG;
                case VideoColorFilterEnum.Bayer_GRBG:
                    return tBayerPattern.eBayerGRBG;
                case VideoColorFilterEnum.Bayer_RGGB:
                    return tBayerPattern.eBayerRGGB;
                default:
                    throw new ArgumentOutOfRangeException("Can not convert " + videoColorFilterEnum + " to dc1394color_filter_t");
            }
        }
        #endregion
    }
   
    #endregion
}
