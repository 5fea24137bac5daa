/*
 * Hands a video clip's video file and thumbnail file to the registered IFileDeleteHelper to be
 * marked for deletion, rather than deleting them directly. Paths that are empty or no longer exist
 * are skipped.
 */
using MelraLin.MotionCatalyst.DomainModel.Entities.Videos;
using MelraLin.MotionCatalyst.Services.Files.Interfaces;
using Microsoft.Extensions.DependencyInjection;
using MotionCatalyst.Logging;

namespace MelraLin.MotionCatalyst.Services.Files;

public static class VideoClipFileExtensions
{
    public static async Task DeleteFilesAsync(this VideoClip videoClip, IServiceProvider? serviceProvider, CancellationToken cancellationToken = default)
    {
        try
        {
            // Without a provider there is nothing to resolve, so the method returns without
            // logging. GetRequiredService throws if the helper is not registered, and the catch
            // below logs that.
            if (serviceProvider is null) return;
            var fileDeleteHelper = serviceProvider.GetRequiredService<IFileDeleteHelper>();
            if (videoClip is null) return;
            // Cancellation is checked only once, before any file is marked. A cancellation
            // exception is caught and logged like any other error instead of reaching the caller.
            cancellationToken.ThrowIfCancellationRequested();

            if (!string.IsNullOrEmpty(videoClip.VideoFilePath))
            {
                var path = videoClip.VideoFilePath;
                if (File.Exists(path))
                {
                    await fileDeleteHelper.MarkFileForDeletionAsync(new FileInfo(path));
                    Log.General.Debug($"Marked video file for deletion: {path}");
                }
            }
            if (!string.IsNullOrEmpty(videoClip.ThumbnailFilePath))
            {
                var path = videoClip.ThumbnailFilePath;
                if (File.Exists(path))
                {
                    await fileDeleteHelper.MarkFileForDeletionAsync(new FileInfo(path));
                    Log.General.Debug($"Marked video file for deletion: {path}");
                }
            }
            await Task.CompletedTask;
        }
        catch (Exception ex)
        {
            Log.General.Error(ex, $"Error deleting files for video clip {videoClip?.Id}");
        }
    }
}
