using TelnoRen.Model.Interfaces.Entities.Extensions;
using MelraLin.MotionCatalyst.DomainModel.Entities.Videos;
using MotionCatalyst.Logging;
using MelraLin.Video.FFmpeg;

namespace TelnoRen.Model.Persistence.DB.Helpers
{
    /// <summary>
    /// Centralized FFmpeg thumbnail generation for the Model layer.
    /// Does not depend on UI code.
    /// </summary>
    public static class ThumbnailHelper
    {
        /// <summary>
        /// Generates or regenerates a thumbnail for a <see cref="VideoClip"/> if video exists.
        /// Deletes any existing thumbnail first to ensure fresh creation for old files.
        /// Uses FFThumbnailGenerator for FFmpeg-based thumbnail creation.
        /// </summary>
        public static async Task UpdateVideoClipThumbnailAsync(
            VideoClip clip,
            CancellationToken cancellationToken = default)
        {
            try
            {
                var thumbFullName = clip.GetDefaultThumbnailFileName(".jpg");
                var thumbFile = new FileInfo(thumbFullName);

                // Always delete existing thumbnail to force regeneration
                if (thumbFile.Exists)
                {
                    thumbFile.Delete();
                }

                // With no video path the old thumbnail is still gone and ThumbnailFilePathAbsolute
                // is left as it was, so the clip may point at a deleted file.
                if (string.IsNullOrEmpty(clip.VideoFilePathAbsolute))
                {
                    return;
                }

                var videoFile = new FileInfo(clip.VideoFilePathAbsolute);

                Log.Video.Debug($"Creating thumbnail of {videoFile.FullName}");

                // Create new thumbnail at 1/3 duration using FFmpeg
                using var generator = new FFThumbnailGenerator();

                // 1.0 / 3.0 picks the frame a third of the way in, e.g. 10 s into a 30 s clip.
                await generator
                    .CreateThumbnailAsync(videoFile, thumbFile, 1.0 / 3.0, cancellationToken)
                    .ConfigureAwait(false);

                // Set only after FFmpeg returns, so a failed or cancelled generation leaves the
                // previous path value in place.
                clip.ThumbnailFilePathAbsolute = thumbFile.FullName;
            }
            catch (Exception ex)
            {
                // Every failure, including cancellation and a locked thumbnail file, is logged and
                // swallowed; callers never see an exception.
                Log.Video.Warn(ex, "Failed");
            }
        }
    }
}
