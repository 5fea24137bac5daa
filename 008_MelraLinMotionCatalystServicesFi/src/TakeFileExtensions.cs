/*
 * Collects the file paths stored for one take in its video clips and thumbnails, force, pressure
 * and motion-capture records, and launch-monitor ball and club trajectories, then hands each to a
 * delete helper that marks it for deletion. The database context, delete helper and file storage
 * service all come from the caller's service provider. Each query runs untracked and is turned
 * into a list before the merge. Any exception, including cancellation, is logged and swallowed, so
 * callers never see a failure.
 */
using MelraLin.MotionCatalyst.Contexts.Interfaces;
using MelraLin.MotionCatalyst.DomainModel.Entities.Takes;
using MelraLin.MotionCatalyst.Services.Files.Interfaces;
using MelraLin.MotionCatalyst.Services.Files.Interfaces.FileStorage;
using Microsoft.EntityFrameworkCore;
using Microsoft.Extensions.DependencyInjection;
using MotionCatalyst.Logging;

namespace MelraLin.MotionCatalyst.Services.Files;

/// <summary>
/// Extension methods for Take entities to perform file operations.
/// </summary>
public static class TakeFileExtensions
{
    /// <summary>
    /// Marks all files associated with this take for deletion.
    /// </summary>
    /// <param name="take">The take whose files should be deleted.</param>
    /// <param name="serviceProvider">The service provider to resolve file services.</param>
    /// <param name="cancellationToken">Cancellation token to cancel the operation.</param>
    /// <returns>A task representing the asynchronous delete operation.</returns>
    public static async Task DeleteFilesAsync(this Take take, IServiceProvider serviceProvider, CancellationToken cancellationToken = default)
    {
        // The catch below also receives the OperationCanceledException from the cancellation
        // checks, so a cancelled run ends with an error log rather than propagating.
        try
        {
            // A null provider returns silently, before the cancellation check runs.
            if (serviceProvider is null)
                return;
            cancellationToken.ThrowIfCancellationRequested();

            var scDbContext = serviceProvider.GetRequiredService<IScDbContext>();
            var fileDeleteHelper = serviceProvider.GetRequiredService<IFileDeleteHelper>();

            // The null-take check comes after resolving services, so a missing registration still
            // throws and is logged even when take is null.
            if (take is null)
                return;

            // A take with no session or student logs an empty name.
            Log.General.Info($"Delete files for take #{take.Id} ({take.Session?.Student?.FullName}).");

            // Query all file entities associated with this take using the database context
            var videoClips = scDbContext.VideoClips
                .AsNoTracking()
                .Where(x => x.HardwareData.Id == take.Id)
                .Select(v => new
                {
                    VideoFilePathAbsolute = v.VideoFilePath,
                    ThumbnailFilePathAbsolute = v.ThumbnailFilePath
                })
                .ToList();

            // The video paths come first, then the thumbnail paths, so two clips give four entries
            // before empty ones are filtered out.
            var videoClipsFilePaths = videoClips
                .Select(x => x.VideoFilePathAbsolute)
                .Concat(videoClips.Select(x => x.ThumbnailFilePathAbsolute));

            var forceDataFilePaths = scDbContext.ForceData
                .AsNoTracking()
                .Where(x => x.HardwareDataId == take.Id)
                .Select(x => x.FilePathAbsolute)
                .ToList();

            var pressureDataFilePaths = scDbContext.PressureData
                .AsNoTracking()
                .Where(x => x.HardwareDataId == take.Id)
                .Select(x => x.FilePathAbsolute)
                .ToList();

            var motionCaptureFilePaths = scDbContext.MotionCaptures
                .AsNoTracking()
                .Where(x => x.HardwareDataId == take.Id)
                .Select(x => x.DataFilePathAbsolute)
                .ToList();

            // Takes without Data or LaunchMonitor are excluded in the query, so the trajectory
            // paths below never dereference a missing record.
            var legacyTakeFilePaths = scDbContext.Takes
                .AsNoTracking()
                .Where(x => x.Id == take.Id && x.Data != null && x.Data.LaunchMonitor != null)
                .Select(x => new
                {
                    BallTrajectoryFilePathAbsolute = x.Data!.LaunchMonitor!.BallTrajectoryFilePath,
                    ClubTrajectoryFilePathAbsolute = x.Data!.LaunchMonitor!.ClubTrajectoryFilePath
                })
                .ToList();

            var legacyTakesFilePaths = legacyTakeFilePaths
                .Select(x => x.BallTrajectoryFilePathAbsolute)
                .Concat(legacyTakeFilePaths.Select(x => x.ClubTrajectoryFilePathAbsolute));

            // Null and empty paths are dropped, but duplicates are not, so a path recorded twice
            // is marked twice.
            var allFilePaths = videoClipsFilePaths
                .Concat(forceDataFilePaths)
                .Concat(pressureDataFilePaths)
                .Concat(motionCaptureFilePaths)
                .Concat(legacyTakesFilePaths)
                .Where(relPath => !string.IsNullOrEmpty(relPath))
                .Select(relativePath =>
                {
                    if (string.IsNullOrEmpty(relativePath))
                        return string.Empty;

                    // A rooted path passes through unchanged; only relative paths are resolved
                    // through file storage.
                    if (Path.IsPathRooted(relativePath))
                        return relativePath;

                    // Resolved per relative path, so a missing storage registration only throws
                    // when at least one relative path exists.
                    var fileStorage = serviceProvider.GetRequiredService<IFileStorageService>();
                    return fileStorage.GetFilePath(relativePath);
                })
                .ToList();

            // Mark each file for deletion using the file delete helper
            foreach (var filePath in allFilePaths)
            {
                // Checked before each file, so cancelling midway leaves the earlier files already
                // marked.
                cancellationToken.ThrowIfCancellationRequested();
                // Files are marked one at a time, and the token is not passed, so a single marking
                // call is not cancelled.
                await fileDeleteHelper.MarkFileForDeletionAsync(new FileInfo(filePath));
            }
        }
        catch (Exception error)
        {
            // take may still be null here, since service resolution can throw before the null
            // check.
            Log.General.Error(error, $"Error deleting files for take # {take?.Id}");
        }
    }
}
