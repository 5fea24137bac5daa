namespace TelnoRen.Video.FFmpeg.Interop.ffmpeg.swscale
{
    public static partial class libswscale
    {
        /// <summary>
        /// Scaling context of libswscale. Its fields are private to the native library, so it is
        /// only ever handled through a pointer.
        /// </summary>
        public struct SwsContext
        {
        }
    }
}
