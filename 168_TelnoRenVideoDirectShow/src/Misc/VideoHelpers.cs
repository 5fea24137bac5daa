using System.Drawing;
using System.IO;

namespace TelnoRen.Video.DirectShow.Misc
{
    /// <summary>
    /// Still images taken from video files.
    /// </summary>
    public static class VideoHelpers
    {
        /// <summary>
        /// The first frame of the video file as a 24-bit bitmap (for a thumbnail). Throws when the
        /// file does not exist or its video cannot be decoded.
        /// </summary>
        public static Bitmap GenerateBitmap(FileInfo videoFile)
        {
            using (var generator = new VideoThumbnailGenerator(videoFile))
            {
                return generator.CaptureBitmap(0);
            }
        }

        /// <summary>
        /// The first frame of the video file at the given path; see GenerateBitmap(FileInfo).
        /// </summary>
        public static Bitmap GenerateBitmap(string videoFileName)
        {
            return GenerateBitmap(new FileInfo(videoFileName));
        }
    }
}
