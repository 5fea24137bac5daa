/*
 * Regenerates a clip's thumbnail. It deletes any file at the clip's default thumbnail path, has
 * FFThumbnailGenerator write a new one from the clip's video, then stores the new file's full path
 * on the clip. Every exception, cancellation included, is logged as a warning and not rethrown.
 */
using System;
using System.IO;
using System.Threading;
using System.Threading.Tasks;
using MelraLin.MotionCatalyst.DomainModel.Entities;
using MelraLin.Video.FFmpeg;
using MotionCatalyst.Logging;

namespace TelnoRen.Model.Persistence.DB.Helpers;

public static class ThumbnailHelper {
    public static async Task UpdateVideoClipThumbnailAsync(VideoClip clip, CancellationToken cancellationToken = default) {
        try
        {
            var thumbFile = new FileInfo(clip.GetDefaultThumbnailFileName());
            if (thumbFile.Exists) thumbFile.Delete();

            var videoFile = new FileInfo(clip.VideoFilePath);


            Log.Video.Debug($"Creating thumbnail of {videoFile.FullName}");
            using var gen = new FFThumbnailGenerator();
            await gen.CreateThumbnailAsync(videoFile, thumbFile, cancellationToken: cancellationToken).ConfigureAwait(false);

            // Reached only after generation succeeds; if it fails, ThumbnailFilePath keeps its
            // previous value.
            clip.ThumbnailFilePath = thumbFile.FullName;
        }
        catch(Exception ex)
        {
            Log.Video.Warn(ex, "Failed");
        }
    }
}
