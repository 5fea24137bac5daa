/*
 * Lists the supported video modes as an int-backed enum whose members take implicit consecutive
 * values from zero, so each member's position fixes its number.
 */
namespace MelraLin.Video.PointGrey.Interop
{
    /// <summary>
    /// Enumerates the different video modes that are supported.
    /// </summary>
    public enum fc2VideoMode
    {
        /// <summary>
        /// Has value 0, and each later member is one more than the one before, so inserting or
        /// reordering members shifts every value after it.
        /// </summary>
        FC2_VIDEOMODE_160x120YUV444,
        FC2_VIDEOMODE_320x240YUV422,
        FC2_VIDEOMODE_640x480YUV411,
        FC2_VIDEOMODE_640x480YUV422,
        FC2_VIDEOMODE_640x480RGB,
        FC2_VIDEOMODE_640x480Y8,
        FC2_VIDEOMODE_640x480Y16,
        FC2_VIDEOMODE_800x600YUV422,
        FC2_VIDEOMODE_800x600RGB,
        FC2_VIDEOMODE_800x600Y8,
        FC2_VIDEOMODE_800x600Y16,
        FC2_VIDEOMODE_1024x768YUV422,
        FC2_VIDEOMODE_1024x768RGB,
        FC2_VIDEOMODE_1024x768Y8,
        FC2_VIDEOMODE_1024x768Y16,
        FC2_VIDEOMODE_1280x960YUV422,
        FC2_VIDEOMODE_1280x960RGB,
        FC2_VIDEOMODE_1280x960Y8,
        FC2_VIDEOMODE_1280x960Y16,
        FC2_VIDEOMODE_1600x1200YUV422,
        FC2_VIDEOMODE_1600x1200RGB,
        FC2_VIDEOMODE_1600x1200Y8,
        FC2_VIDEOMODE_1600x1200Y16,
        FC2_VIDEOMODE_FORMAT7,
        /// <summary>
        /// Equals 24, the count of members above it, because it follows FORMAT7 at 23.
        /// </summary>
        FC2_NUM_VIDEOMODES,
        /// <summary>
        /// Set explicitly to int.MaxValue, the largest value an int-backed enum can hold.
        /// </summary>
        FC2_VIDEOMODE_FORCE_32BITS = 0x7fffffff
    }
}
