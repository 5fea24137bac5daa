/*
 * Uploads one recorded take and its data files to an online recording service, then shares the new
 * recording with a list of user profiles, reporting its state through events. StartAsync and
 * RetryAsync both run CreateAndStartAsync. That method checks the share permission and totals the
 * file sizes. It builds the recording description, probes videos that lack metadata, renders a
 * thumbnail from the first video and passes everything to a RecordingUploadJob. Upload progress
 * feeds Progress and RemainingTime, and sharing then moves Progress into the nineties before it is
 * set to 100. One cancellation token source is shared by the upload job, every share call and
 * CancelAsync, and Dispose releases it.
 */
using System.IO;
using System.Net;
using MelraLin.DomainModel.Core;
using MelraLin.MotionCatalyst.DomainModel.Entities.Students;
using MelraLin.MotionCatalyst.DomainModel.Entities.Takes;
using MelraLin.MotionCatalyst.DomainModel.Entities.Videos;
using MelraLin.Networking;
using MelraLin.ObvaNex.Client.Api;
using MelraLin.ObvaNex.Client.Repository;
using MelraLin.ObvaNex.Dto;
using MelraLin.ObvaNex.Dto.Enums;
using MelraLin.Video.FFmpeg;
using MelraLin.Video.FFmpeg.Utils;
using MotionCatalyst.Logging;
using TelnoRen.Installation.Info;
using TelnoRen.Model.Interfaces;
using TelnoRen.Model.Interfaces.Analytics;

namespace TelnoRen.Model.Online;

public sealed class TelnoRenOnlineUploadRecordingTask : ITask
{
    /// <summary>
    /// Passed as the sport identifier argument of the PostRecordingDto built by
    /// GetPostRecordingDto.
    /// </summary>
    private const int GolfSportId = 1;

    /// <summary>
    /// Created once per task and never replaced, so the first run and every retry observe the same
    /// token.
    /// </summary>
    private readonly CancellationTokenSource _cancellationTokenSource =
        new();

    private readonly IEnumerable<UserProfileDto> _shareToUsers;

    private readonly ObvaNexRepository _obvaNexRepository;

    private readonly IApplicationPaths _applicationPaths;

    private readonly string _title;

    private readonly string _comment;

    private bool _isIndeterminate;

    private int _progress;

    private readonly Handedness _handedness;

    private readonly ClubType _clubType;

    private readonly List<DataFileDto> _dataFiles;

    private readonly Student _studentData;

    private TimeSpan _remainingTime;

    private readonly List<BallTrajectoryPointDto> _ballTrajectoryData;

    private readonly List<ClubTrajectoryPointDto> _clubTrajectoryData;

    private readonly List<SwingPhaseDto> _golfSwingPhases;

    private readonly LaunchMonitorDataDto _launchMonitorData;

    private readonly Take _take;

    private bool _isDisposed;

    private readonly ITakeStatsModel _takeStatsModel;

    private readonly bool _canShare;

    /// <summary>
    /// Zero stands for an unknown size; TotalSizeInBytes maps it to null.
    /// </summary>
    private long _totalSizeInBytes;

    public int TransferSpeedInKilobytesPrSecond { get; private set; }

    public string TaskName { get; }
       
    public string Recipient { get; private set; }

    public bool HasIssue { get; private set; }

    public event Action TaskRetrying;

    /// <summary>
    /// Each event starts with an empty handler, so raising it with no subscribers does not throw;
    /// TaskRetrying has none and is raised only through the null-conditional call.
    /// </summary>
    public event Action<ITask, string, string> TaskFailed = (_, _, _) => { };

    public event Action<ITask> TaskCancelled = _ => { };

    public event Action<ITask, string> TaskCompleted = (_, _) => { };

    public event Action<int> ProgressChanged = _ => { };

    public event Action<ITask, string> StatusChanged = (_, _) => { };

    public event Action<bool> IsIndeterminateChanged = _ => { };

    public event Action<bool> CanCancelChanged = _ => { };

    public event Action<bool> CanPauseChanged = _ => { };

    public event Action<TimeSpan> TimeRemainingChanged = _ => { };

    public event Action<int> UploadSpeedChanged = _ => { };

    public event Action<long> TotalSizeChanged = _ => { }; 
       
    public TelnoRenOnlineUploadRecordingTask(
        ObvaNexRepository obvaNexRepository,
        IApplicationPaths applicationPaths,
        string title,
        string comment,
        Handedness handedness,
        ClubType clubType,
        List<DataFileDto> dataFiles,
        IEnumerable<UserProfileDto> shareToUsers,
        Student student,
        List<BallTrajectoryPointDto> ballTrajectoryData,
        List<ClubTrajectoryPointDto> clubTrajectoryData,
        List<SwingPhaseDto> golfSwingPhases,
        LaunchMonitorDataDto launchMonitorData,
        Take take,
        ITakeStatsModel takeStatsModel,
        bool canShare)
    {
        // The backing field starts false, so this flips it and raises IsIndeterminateChanged while
        // only the default handler is attached; StartAsync raises the current value again for
        // later subscribers.
        IsIndeterminate = true;
        _obvaNexRepository = obvaNexRepository;
        _applicationPaths = applicationPaths;
        // TaskName below uses the raw title, so a null title gives the name "Take upload ()" while
        // the recording itself is titled "TelnoRen Recording".
        _title = title ?? "TelnoRen Recording";
        _comment = comment;
        _handedness = handedness;
        _clubType = clubType;
        _dataFiles = dataFiles;
        _shareToUsers = shareToUsers;
        _studentData = student;
        _ballTrajectoryData = ballTrajectoryData;
        _clubTrajectoryData = clubTrajectoryData;
        _golfSwingPhases = golfSwingPhases;
        _launchMonitorData = launchMonitorData;
        _take = take;
        _takeStatsModel = takeStatsModel;
        _canShare = canShare;
        TaskName = "Take upload (" + title + ")";
        StatusChanged(this, "Uploading Take");
    }

    public void Dispose()
    {
        // A second Dispose call returns here, and the finally block marks the task disposed even
        // if releasing the token source throws.
        if (_isDisposed)
        {
            return;
        }

        try
        {
            _cancellationTokenSource.Dispose();
        }
        finally
        {
            _isDisposed = true;
        }
    }
           
    public TimeSpan RemainingTime
    {
        get => _remainingTime;
        private set
        {
            _remainingTime = value;

            TimeRemainingChanged?.Invoke(_remainingTime);
        }
    }

    public int Progress
    {
        get => _progress;
        // Unlike IsIndeterminate, this setter raises ProgressChanged on every assignment, even
        // when the value is unchanged.
        set
        {
            _progress = value;
            ProgressChanged?.Invoke(Progress);
        }
    }

    public bool CanCancel => true;

    public bool CanPause => false;

    public bool IsIndeterminate
    {
        get => _isIndeterminate;
        private set
        {
            if (value == _isIndeterminate)
            {
                return;
            }
            _isIndeterminate = value;
            IsIndeterminateChanged?.Invoke(_isIndeterminate);
        }
    }

    public long? TotalSizeInBytes
    {
        // Sizes of zero or less read as null. The setter stores null as 0 and raises
        // TotalSizeChanged only for a changed positive value: 0 then 5000 raises once with 5000,
        // while a later null resets to 0 silently.
        get => _totalSizeInBytes > 0 ? _totalSizeInBytes : null;
        private set
        {
            var newValue = value ?? 0;
            if (_totalSizeInBytes != newValue)
            {
                _totalSizeInBytes = newValue;
                if (newValue > 0)
                {
                    TotalSizeChanged?.Invoke(_totalSizeInBytes);
                }
            }
        }
    }

    public TaskType Type => TaskType.OnlineUpload;

    /// <summary>
    /// Reruns the whole pipeline, so the take's videos are checked and probed again and a new
    /// random thumbnail path is used.
    /// </summary>
    public Task RetryAsync()
    {
        TaskRetrying?.Invoke();
        return CreateAndStartAsync();
    }

    public Task CancelAsync()
    {
        // Subscribers are told at once, before the running upload or share call observes the
        // cancelled token.
        _cancellationTokenSource.Cancel();
        TaskCancelled(this);
        return Task.CompletedTask;
    }

    public Task ResumeAsync()
    {
        Log.Model.Warn("Attempted to resume a task that doesn't support pausing");
        return Task.CompletedTask;
    }

    public Task PauseAsync()
    {
        Log.Model.Warn("Attempted to pause a task that doesn't support pausing");
        return Task.CompletedTask;
    }

    public Task StartAsync()
    {
        // Re-raises the value set in the constructor, which fired before any subscriber could
        // attach.
        IsIndeterminateChanged?.Invoke(IsIndeterminate);
        return CreateAndStartAsync();
    }

    private async Task CreateAndStartAsync()
    {
        IsIndeterminate = true;

        // Without share permission nothing is sent: Progress jumps to 100 so the task reads as
        // finished, and it fails with no help link.
        if (!_canShare)
        {
            HasIssue = true;
            Progress = 100;
            TaskFailed?.Invoke(this, "You do not have permission to upload this recording", string.Empty);
            return;
        }

        // Calculate total file size
        var totalSize = 0L;
        // Videos whose files are missing add nothing to the total.
        foreach (var video in _take.Data.Videos)
        {
            if (File.Exists(video.VideoFilePathAbsolute))
            {
                totalSize += new FileInfo(video.VideoFilePathAbsolute).Length;
            }
        }

        foreach (var dataFile in _dataFiles)
        {
            var fileInfo = dataFile.File;
            if (fileInfo is not null && fileInfo.Exists)
            {
                totalSize += dataFile.File.Length;
            }
        }

        // When no file exists the total stays 0 and TotalSizeInBytes keeps whatever value it
        // already held.
        if (totalSize > 0)
        {
            TotalSizeInBytes = totalSize;
        }

        
        // Only a path in the temp folder; the file exists only if the thumbnail generator writes
        // it.
        var thumbnailTempFile = new FileInfo(
            Path.Combine(
                _applicationPaths.TempDir.FullName,
                Path.GetRandomFileName() + ".png"));

        try
        {
            // The DTO starts with an empty VideoClips list that SetupVideoClipsForUploadAsync
            // fills, so it must be built before the clips are set up.
            var postRecordingDto = GetPostRecordingDto();
            var takeVideoClipHelpers = await SetupVideoClipsForUploadAsync(postRecordingDto);

            var progress = new Progress<IDataSendProgress>();
            var progressObservable = progress.CreateTransferEstimationObservable();
            // The subscription is disposed when the try block ends, so progress reports stop after
            // the upload and sharing finish or fail.
            using var subscription = progressObservable.Subscribe(
                transferEstimationData =>
                {
                    // The check uses the previous Progress, so the first report with a nonzero
                    // fraction still shows as indeterminate and the switch happens on the next
                    // report.
                    if (Progress > 0 && IsIndeterminate)
                    {
                        IsIndeterminate = false;
                    }

                    // The fraction is truncated, so 0.456 becomes 45.
                    Progress = (int)(transferEstimationData.LastProgress.Progress() * 100);
                    var timeLeftEstimation = transferEstimationData.TimeLeftEstimation;
                    // Only hours, minutes and seconds are copied, so days and sub-second parts are
                    // dropped: 1 day 2 h 5 min becomes 2 h 5 min.
                    RemainingTime = new TimeSpan(timeLeftEstimation.Hours, timeLeftEstimation.Minutes, timeLeftEstimation.Seconds);
                });

            // If the take has no usable first video, this still returns a FileInfo for a thumbnail
            // file that was never written.
            var thumbnailFileInfo = await GetRecordingThumbnailFileAsync(thumbnailTempFile);

            var recordingUploadJob = new RecordingUploadJob(
                _obvaNexRepository,
                postRecordingDto,
                thumbnailFileInfo,
                takeVideoClipHelpers,
                progress,
                _dataFiles,
                _cancellationTokenSource.Token);

            var uploadJobResult = await recordingUploadJob.RunAsync();

            // Sharing starts only after the upload returned the new recording's id.
            await ShareUploadedRecordingAsync(uploadJobResult.CreateRecordingResult.RecordingId);

            Progress = 100;
            HasIssue = false;
            var occurredAtText = string.Empty;
            TaskCompleted?.Invoke(this, occurredAtText);
            // Upload statistics are counted only after TaskCompleted has been raised.
            _takeStatsModel.IncrementUploaded(_take.Id);
            Log.Model.Info("Success");
        }
        catch (ApiResponseException ex)
        {
            HasIssue = true;
            // Only a storage quota error gets a help link; every other API error gets a generic
            // message.
            if (ex.ErrorDto.ErrorCode == ApiErrorCode.Forbidden_CreateRecordingFailed_QuotaExceeded)
            {
                // Show link to web URI to support article about manage online storage
                TaskFailed?.Invoke(this, "Upload failed - storage quota exceeded.", "https://help.example/manage-online-storage");
                Log.Model.Warn(ex, "Failed - storage quota exceeded");
            }
            else
            {
                TaskFailed?.Invoke(this, "Upload failed", string.Empty);
                Log.Model.Error(ex, "Failed");
            }
        }
        catch (WebException ex)
        {
            var message = "Unable to communicate with server. Please try again later";
            HasIssue = true;
            TaskFailed?.Invoke(this, message, string.Empty);
            Log.Model.Warn(ex, "Failed");
        }
        catch (OperationCanceledException)
        {
            // Cancellation leaves HasIssue unchanged and raises no TaskFailed.
            TaskCancelled?.Invoke(this);
        }
        catch (Exception ex)
        {
            HasIssue = true;
            TaskFailed?.Invoke(this, "Upload failed", string.Empty);
            Log.Model.Error(ex, "Failed");
        }
    }

    private async Task ShareUploadedRecordingAsync(int recordingId)
    {
        var uploadedRecordingOnlineId = recordingId;

        var i = 0;
        var successCount = 0;
        // An exception while sharing with one user is logged, and the loop moves on to the next
        // profile.
        foreach (var profile in _shareToUsers)
        {
            try
            {
                var share = new CreateRecordingShareRequestDto(uploadedRecordingOnlineId, profile.UserId, _comment, false);
                await _obvaNexRepository.ShareRecording(share, _cancellationTokenSource.Token);
                successCount++;
                // The count is enumerated again for each share, and i grows only after a
                // successful share. With 4 users the shares give 92, 93, 94 and 95 (92.5 truncated
                // for the first), and the caller then sets 100.
                Progress = (int)(90 + (10d / _shareToUsers.Count()) + i++);
            }
            catch (Exception ex)
            {
                Log.Model.Error(ex, $"Failed to share recording {recordingId} to user {profile.UserId}");
            }
        }

        // With an empty share list or no successful share, no share statistics are recorded.
        if (successCount > 0)
        {
            _takeStatsModel.IncrementShared(_take.Id, successCount);
        }
    }

    private async Task<FileInfo> GetRecordingThumbnailFileAsync(
        FileInfo thumbnailTempFile)
    {
        // The generator is disposed when this method returns.
        using var generator = new FFThumbnailGenerator();
        // Only the first video of the take is used for the thumbnail; a missing or blank path
        // skips generation.
        var firstVideoClip = _take.Data.Videos.FirstOrDefault();
        if (!string.IsNullOrWhiteSpace(firstVideoClip?.VideoFilePathAbsolute))
        {
            var firstVideoClipAbsolute = new FileInfo(firstVideoClip.VideoFilePathAbsolute);
            await generator.CreateThumbnailAsync(firstVideoClipAbsolute, thumbnailTempFile);
        }

        // A fresh FileInfo is returned so its cached state reflects the file after generation
        // rather than before.
        return new FileInfo(thumbnailTempFile.FullName);
    }

    private async Task<List<VideoClipDtoHelper>> SetupVideoClipsForUploadAsync(PostRecordingDto postRecordingDto)
    {
        var probeService = new FFmpegProbeService(null);
        var result = new List<VideoClipDtoHelper>();

        // Counts only clips that are uploaded, so a skipped blank path leaves no gap: clips A,
        // blank, C get indices 0 and 1.
        var videoIndex = 0;
        foreach (var videoClip in _take.Data.Videos)
        {
            if (string.IsNullOrWhiteSpace(videoClip.VideoFilePathAbsolute))
                continue;

            var clip = new FileInfo(videoClip.VideoFilePathAbsolute);

            // The file is probed only when duration or frame size is missing, and the probed
            // values are written back into the take's own video objects.
            if (videoClip.Duration == TimeSpan.Zero || videoClip.SizeWidth == 0 || videoClip.SizeHeight == 0)
            {
                var videoInfo = await probeService.CreateProbeJob(clip).Start();
                // If the file has no video stream, the clip keeps its zero values and is uploaded
                // with them.
                var mainStream = videoInfo.Streams.FirstOrDefault(stream => stream.Type == CodecType.Video);
                    
                if (mainStream != null)
                {
                    videoClip.SizeWidth = mainStream.Width;
                    videoClip.SizeHeight = mainStream.Height;
                    videoClip.Duration = mainStream.Duration;
                    // Time per frame, e.g. a stream at 50 fps gives 1 s / 50 = 20 ms; the
                    // frame rate is cast to double so the division keeps the fraction.
                    videoClip.Resolution = TimeSpan.FromTicks((long)(TimeSpan.TicksPerSecond / (double)mainStream.FrameRate));
                    videoClip.FrameRate = (double)mainStream.FrameRate;
                    // Frames are duration times rate, truncated: 2.5 s at 60 fps gives 150.
                    videoClip.TotalFrames = (int)(mainStream.Duration.TotalSeconds * (double)mainStream.FrameRate);
                }
            }

            // Codec, container and interlacing are fixed values here. clip.Length reads the file
            // size and throws if the file is missing, which the general catch in
            // CreateAndStartAsync reports as "Upload failed".
            var infoDto = new VideoClipInfoDto(
                0,
                videoIndex,
                0,
                InterlacedType.Progressive,
                null,
                VideoCodec.Mpeg4Avc_H264,
                MediaContainer.Mpeg4Part14,
                videoClip.SizeWidth,
                videoClip.SizeHeight,
                videoClip.FrameRate,
                null,
                null,
                videoClip.Name,
                CameraType.Unknown,
                CameraHardwareInterface.Unknown, // DirectShow: a software route, 052's CameraHardwareInterface has no such member
                CameraSoftwareInterface.DirectShow,
                videoClip.Duration,
                videoClip.TotalFrames,
                clip.Length,
                clip.Name,
                videoClip.Angle,
                null,
                null,
                null,
                VideoOrientation.Unknown); // LandscapeNormal: 052's VideoOrientation has no such member

            // The helper and the DTO list share the same index and the same infoDto instance,
            // which ties each uploaded file to its metadata entry.
            result.Add(new VideoClipDtoHelper(new MelraLin.FileSystem.DiskFile(clip), videoIndex, infoDto));
            postRecordingDto.VideoClips.Add(infoDto);

            videoIndex++;
        }

        return result;
    }

    private PostRecordingDto GetPostRecordingDto()
    {
        // The recording time is the local DateTime.Now at the moment the DTO is built, so a retry
        // gets a new time; a null student leaves the student name and email null.
        return new PostRecordingDto(
            0,
            _title,
            _comment,
            DateTime.Now,
            Array.Empty<string>(),
            GolfSportId,
            null,
            null,
            new List<VideoClipInfoDto>(),
            _handedness,
            _clubType,
            RecordingCategory.Other,
            null,
            null)
            // 052's PostRecordingDto takes no sport/activity arguments; both were None here and the sport goes in Sports below.
        {
            StudentFirstName = _studentData?.FirstName,
            StudentLastName = _studentData?.LastName,
            StudentEmail = _studentData?.Email,
            BallTrajectoryData = _ballTrajectoryData,
            ClubTrajectoryData = _clubTrajectoryData,
            Bookmarks = _golfSwingPhases,
            LaunchMonitorDataDto = _launchMonitorData,
            MotionPlateVersion = _take.Data.SensorPlate?.Version,
            Sports = (MelraLin.ObvaNex.Dto.SportEnum)(int)_take.SportID // both sport lists keep the same stored numbers
        };
    }
}
