namespace TelnoRen.Video.FFmpeg.Interop.swscale
{
    public static partial class libswscale
    {
        /// <summary>
        /// Scaling context of libswscale. Its fields are private to the native library, so it is
        /// only ever handled through a pointer that sws_getContext / sws_getCachedContext return.
        /// </summary>
        public struct SwsContext
        {
        }
    }
}
