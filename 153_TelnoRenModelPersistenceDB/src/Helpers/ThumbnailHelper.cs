/*
 * Saves a JPEG thumbnail for a video clip and records its path on the clip, building the bitmap
 * from the clip's video file when none is supplied.
 */
using System;
using System.Drawing;
using System.Drawing.Imaging;
using System.IO;
using TelnoRen.Model.Persistence.DB.Entities;
using TelnoRen.Services.Logging;
using TelnoRen.Video.DirectShow.Misc;

namespace TelnoRen.Model.Persistence.DB.Helpers
{
    public static class ThumbnailHelper
    {
        public static void UpdateVideoClipThumbnail(VideoClip clip, string thumbFileNamePath, Bitmap image)
        {
            try
            {
                // Without an image, a bitmap is produced by VideoHelpers from the file at
                // VideoFilePath.
                if (image == null)
                {
                    image = VideoHelpers.GenerateBitmap(new FileInfo(clip.VideoFilePath));
                }
                // Any existing thumbnail at the target path is replaced.
                if (File.Exists(thumbFileNamePath))
                {
                    File.Delete(thumbFileNamePath);
                }
                using (var stream = new FileStream(thumbFileNamePath, FileMode.Create))
                {
                    var ep = new EncoderParameters(1);
                    ep.Param[0] = new EncoderParameter(Encoder.Quality, 95L);
                    var jgpEncoder = getEncoderInfo("image/jpeg");
                    image.Save(stream, jgpEncoder, ep);
                    stream.Close();
                }
                // Set only after the file was written, so on any failure the clip keeps its old
                // ThumbnailFilePath and the error is just logged.
                clip.ThumbnailFilePath = thumbFileNamePath;
            }
            catch (Exception ex)
            {
                Log.Model.Warn("Failed to create/save videoclip thumbnail: " + ex);
            }
        }

        public static void UpdateVideoClipThumbnail(VideoClip clip, string thumbFileNamePath)
        {
            UpdateVideoClipThumbnail(clip, thumbFileNamePath, null);
        }

        /// <summary>
        /// Returns the first installed encoder whose MIME type matches exactly, or null when none
        /// does.
        /// </summary>
        private static ImageCodecInfo getEncoderInfo(string mimeType)
        {
            var encoders = ImageCodecInfo.GetImageEncoders();
            for (int j = 0; j < encoders.Length; j++)
            {
                if (encoders[j].MimeType == mimeType)
                {
                    return encoders[j];
                }
            }
            return null;
        } 
    }
}
