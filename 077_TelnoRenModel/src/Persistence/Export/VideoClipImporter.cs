/*
 * Turns a loose video file into a new take stored in the student's session folder.
 * ImportVideoClipAsTakeAsync probes the file and builds a take holding one clip and a new session.
 * It copies the file into the session folder under a name that does not collide, then makes a
 * thumbnail and clears conflicting pending deletions. ImportJCVideoAsync and ImportV1VideoAsync
 * run it, then fill take fields from their own record types.
 */
#nullable enable
using System;
using System.IO;
using System.Linq;
using System.Threading.Tasks;
using MelraLin.DomainModel.Core;
using MelraLin.MotionCatalyst.Contexts.Interfaces;
using MelraLin.MotionCatalyst.Contexts.Interfaces.Persistence;
using MelraLin.MotionCatalyst.DomainModel;
using MelraLin.MotionCatalyst.DomainModel.Entities;
using MelraLin.MotionCatalyst.DomainModel.Entities.Forces;
using MelraLin.MotionCatalyst.DomainModel.Entities.Golf;
using MelraLin.MotionCatalyst.DomainModel.Entities.Sessions;
using MelraLin.MotionCatalyst.DomainModel.Entities.Students;
using MelraLin.MotionCatalyst.DomainModel.Entities.Takes;
using MelraLin.MotionCatalyst.DomainModel.Entities.Videos;
using MelraLin.MotionCatalyst.Services.Files.FileStorage;
using MelraLin.MotionCatalyst.Services.Files.Interfaces;
using IFileDeleteHelper = MelraLin.MotionCatalyst.Services.Files.Interfaces.IFileDeleteHelper;
using MelraLin.MotionCatalyst.Services.Files.Interfaces.FileStorage;
using MelraLin.Utils.Extensions;
using MotionCatalyst.Logging;
using TelnoRen.Model.Entities.Golf;
using TelnoRen.Model.Interfaces.Entities.Extensions;
using TelnoRen.Model.Interfaces.Services;
using TelnoRen.Model.Persistence.Export.JC;
using TelnoRen.Model.Persistence.Export.V1;
using TelnoRen.Utilities;

namespace TelnoRen.Model.Persistence.Export;

/// <summary>
/// Class to import video clips into Take objects as part of migrating users' previous analysis
/// </summary>
public sealed class VideoClipImporter
{
    /// <summary>
    /// Raised when video import progress changes. The double gets a value between zero and one
    /// to indicate progress.
    /// </summary>
    public event Action<double>? ImportProgressChanged;

    private readonly IFileDeleteHelper _fileDeleteHelper;

    private readonly IFileStorageService _fileStorageService;

    private readonly IVideoProbeService _videoProbeService;

    private readonly IThumbnailService _thumbnailService;

    public VideoClipImporter(IFileDeleteHelper fileDeleteHelper, IFileStorageService fileStorageService, IVideoProbeService videoProbeService, IThumbnailService thumbnailService)
    {
        _fileDeleteHelper = fileDeleteHelper ?? throw new ArgumentNullException(nameof(fileDeleteHelper));
        _fileStorageService = fileStorageService ?? throw new ArgumentNullException(nameof(fileStorageService));
        _videoProbeService = videoProbeService ?? throw new ArgumentNullException(nameof(videoProbeService));
        _thumbnailService = thumbnailService ?? throw new ArgumentNullException(nameof(thumbnailService));
    }

    public async Task<Take> ImportJCVideoAsync(JCVideo video, Student student, IUnitOfWork unitOfWork, SportEnum sportId)
    {
        var take = await ImportVideoClipAsTakeAsync(video.VideoClipFileName, TakeTypeEnum.Library, student,
            video.TabDate, sportId, video.CameraAngle).ConfigureAwait(false);

        // The first club whose name equals the JC club's name is used, or null if none matches;
        // the sport is then set to Golf whatever sportId was passed.
        if (take.Data.Videos.Count > 0)
        {
            var club = await unitOfWork.DoAsync(ctx =>
            {
                var clubs = ctx.GetAllClubs();
                return clubs.FirstOrDefault(c => c.Name == video.Club.Name);
            }).ConfigureAwait(false);
            take.Club = club;
            take.SportID = SportEnum.Golf;
        }

        take.Comment = video.Comment;

        return take;
    }

    public async Task<Take> ImportV1VideoAsync(V1Video video, Student student, SportEnum sportId)
    {
        // V1 videos become Session takes with no angle here; V1VideoHelper then sets angle,
        // timing, bookmarks, rating and comment.
        var take = await ImportVideoClipAsTakeAsync(video.Path, TakeTypeEnum.Session, student, video.TabDate, sportId).ConfigureAwait(false);

        await V1VideoHelper.PopulateTakePropertiesFromV1Video(take, video);

        return take;
    }

    /// <summary>
    /// Creates a new take and imports the given video into that take.
    /// </summary>
    /// <param name="sessionDate">If null, then will <see cref="FileSystemInfo.LastWriteTime"/> will be used</param>
    public async Task<Take> ImportVideoClipAsTakeAsync(string videoClipFilepath, TakeTypeEnum takeType, Student student, DateTime? sessionDate, SportEnum sportId,
        string angleName = "")
    {
        ArgumentNullException.ThrowIfNull(videoClipFilepath, nameof(videoClipFilepath));
        ArgumentNullException.ThrowIfNull(student, nameof(student));

        // Checked before probing, so a missing file surfaces as FileNotFoundException rather than
        // wrapped in TakeImportException.
        if (!File.Exists(videoClipFilepath))
        {
            throw new FileNotFoundException(videoClipFilepath);
        }

        var videoFileInfo = new FileInfo(videoClipFilepath);
        VideoProbeResult? videoProbeResult;
        try
        {
            // Any probe failure is wrapped with the source path; a null result is allowed and
            // leaves the clip's size and timing unset.
            videoProbeResult = await _videoProbeService.ProbeAsync(videoFileInfo).ConfigureAwait(false);
        }
        catch (Exception ex)
        {
            throw new TakeImportException("Unable to import video", videoClipFilepath, ex);
        }
        

        var hwData = new HardwareData
        {
            SensorPlate = new SensorPlateData
            {
                Version = 0
            }
        };


        var videoClip = new VideoClip
        {
            Angle = angleName,
            Name = videoFileInfo.Name,
            CcmAppliedDuringCapture = true
        };

        if (videoProbeResult != null)
        {
            videoClip.SizeWidth = videoProbeResult.Width;
            videoClip.SizeHeight = videoProbeResult.Height;
            videoClip.Duration = videoProbeResult.Duration;
            // Resolution is the length of one frame: at 25 fps, 10,000,000 ticks / 25 = 400,000
            // ticks, or 40 ms.
            videoClip.Resolution = TimeSpan.FromTicks((long)(TimeSpan.TicksPerSecond / videoProbeResult.FrameRate));
            videoClip.FrameRate = videoProbeResult.FrameRate;
            videoClip.TotalFrames = (int)(videoProbeResult.Duration.TotalSeconds * videoProbeResult.FrameRate);
        }
        hwData.Videos.Add(videoClip);


        // Create a new session/take for each video clip we encounter.
        var session = new SessionStudent
        {
            Date = sessionDate ?? videoFileInfo.LastWriteTime
        };

        var take = new Take
        {
            Data = hwData,
            Session = session,
            Date = session.Date,
            Type = takeType,
            SportID = sportId
        };

        // Determine where to put the video
        var truncatedStudentName =
            FileStorageService.TruncateFullStudentName(student.FullName);
        // The folder depends on truncated name, birth year and session date, so two imports for
        // the same student and date can share it, which is why the copy below avoids name clashes.
        var sessionDir = _fileStorageService.GetAndCreateStudentSessionFolder(truncatedStudentName,
            student.BirthYear, session.Date);

        // Copy the video file from the V1 library to the V2 library
        var copyHelper = new FileCopyHelper();
        // Handler exceptions are logged and swallowed so a failing subscriber cannot abort the
        // copy; the ref bool argument is left untouched.
        copyHelper.OnProgressChanged += (double percentage, ref bool _) =>
        {
            try
            {
                ImportProgressChanged?.Invoke(percentage);
            }
            catch (Exception ex)
            {
                Log.Video.Warn(ex, "The import progress update failed; the copy continues");
            }
        };
        var fileName = Path.GetFileNameWithoutExtension(videoFileInfo.Name);
        var fileExt = Path.GetExtension(videoFileInfo.Name);
        var destinationPath = sessionDir.GetFileInfo(videoFileInfo.Name).FullName;
        try
        {
            var suffix = 1;
            while (true)
            {
                try
                {
                    // A failure is treated as a name collision and retried only when it is an IO
                    // or access error, the helper created no destination, and a file exists at the
                    // path; any other failure goes to the outer catch.
                    copyHelper.CopyWithProgress(videoClipFilepath, destinationPath);
                    break;
                }
                catch (Exception e) when (e is IOException or UnauthorizedAccessException
                    && copyHelper.CreatedDestination is false && Path.Exists(destinationPath))
                {
                    // The name is already taken by an existing file; never overwrite it, try the next free name.
                }
                // Example: if clip.mp4 is taken, clip_1.mp4 then clip_2.mp4 are tried, each built
                // from the original name, so suffixes never stack.
                var destinationFileName = $"{fileName}_{suffix}{fileExt}";
                destinationPath = sessionDir.GetFileInfo(destinationFileName).FullName;
                suffix++;
            }
        }
        catch (Exception ex)
        {
            // Only a partial file left by the helper is marked for deletion, so an existing file
            // at a taken name is never touched; destinationPath is the last name tried.
            if (copyHelper.PartialCopyLeftBehind)
            {
                // ReSharper disable once MethodSupportsCancellation
                await _fileDeleteHelper.MarkFileForDeletionAsync(new FileInfo(destinationPath)).ConfigureAwait(false);
            }

            throw new TakeImportException("Unable to copy the video file", videoClipFilepath, ex);
        }

        // Set only after a successful copy, so the clip points at the library copy rather than the
        // source.
        videoClip.VideoFilePathAbsolute = destinationPath;

        await UpdateVideoClipThumbnailAsync(videoClip).ConfigureAwait(false);

        // Done last, once video and thumbnail paths are final, so pending deletions can be checked
        // against the session folder and the new clip.
        TakeImporter.RemoveConflictingPendingDeletions(_fileDeleteHelper, sessionDir, hwData);

        return take;
    }

    private async Task UpdateVideoClipThumbnailAsync(VideoClip clip)
    {
        try
        {
            // Any existing file at the default thumbnail path is deleted first, so a stale image
            // is not kept if creation fails.
            var thumbFile = new FileInfo(clip.GetDefaultThumbnailFileName());
                
            // Remove the old thumbnail
            if (thumbFile.Exists)
            {
                thumbFile.Delete();
            }

            if (string.IsNullOrEmpty(clip.VideoFilePathAbsolute))
            {
                return;
            }

            var vidFile = new FileInfo(clip.VideoFilePathAbsolute);
            Log.Video.Debug("Creating thumbnail of " + vidFile.FullName);
            await _thumbnailService.CreateThumbnailAsync(vidFile, thumbFile, 0.5, 1 / 3.0).ConfigureAwait(false);

            // Set only when creation completes; any exception skips this and is logged as a
            // warning, so the import still succeeds.
            clip.ThumbnailFilePathAbsolute = thumbFile.FullName;
        }
        catch (Exception ex)
        {
            Log.Video.Warn(ex, "Failed");
        }
    }
}
