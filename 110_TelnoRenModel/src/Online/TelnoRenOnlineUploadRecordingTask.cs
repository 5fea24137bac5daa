/*
 * Uploads one recorded take, with its video clips, data files, a thumbnail and golf-specific
 * metadata, as an online recording, then shares it with a list of users and reports progress, time
 * left, size and outcome through events. StartAsync and RetryAsync both run CreateAndStartAsync,
 * which builds the recording DTO and fills its clip list in SetupVideoClipsForUploadAsync. It then
 * creates the thumbnail, runs the upload job from the job factory and shares the result. Progress
 * covers 0 to 100: the upload job's reports drive it, and sharing then moves it from 90 to 100.
 * One CancellationTokenSource, owned here and released in Dispose, stops both the upload and the
 * sharing.
 */
using MelraLin.MotionCatalyst.DomainModel.Entities;
using MelraLin.ObvaNex.Client.Api;
using MelraLin.ObvaNex.Client.Api.Recording;
using MelraLin.ObvaNex.Client.Jobs;
using MelraLin.ObvaNex.Client.Repository;
using MelraLin.ObvaNex.Dto;
using MelraLin.ObvaNex.Dto.Enums;
using MelraLin.Video.FFmpeg;
using MelraLin.Video.FFmpeg.Utils;
using MelraLin.Networking;
using MelraLin.DomainModel.Core;
using MotionCatalyst.Logging;
using TelnoRen.Installation.Info;
using TelnoRen.Model.Interfaces;
using TelnoRen.Model.Interfaces.Analytics;
using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using System.Threading;
using System.Threading.Tasks;
using System.Runtime.CompilerServices;
using TelnoRen.Utilities.Extensions;
using BilateralPositionEnum = MelraLin.ObvaNex.Dto.Enums.BilateralPositionEnum;
using CameraHardwareInterface = MelraLin.ObvaNex.Dto.Enums.CameraHardwareInterface;
using CameraSoftwareInterface = MelraLin.ObvaNex.Dto.Enums.CameraSoftwareInterface;

namespace TelnoRen.Model.Online;

public sealed class TelnoRenOnlineUploadRecordingTask : ITask, IDisposable
{
    /// <summary>
    /// Passed as the sportId of every recording this task posts.
    /// </summary>
    private const int GolfSportId = 1;

    public int TransferSpeedInKilobytesPrSecond { get; private set; }

    /// <summary>
    /// Its token goes to the upload job and to every share call, so one Cancel stops both stages;
    /// Cancel after Dispose throws ObjectDisposedException.
    /// </summary>
    private readonly CancellationTokenSource _cancellationTokenSource = new();
    
    private readonly IEnumerable<UserProfileDto> _shareToUsers;
    private readonly ObvaNexRepository _obvaNexRepository;
    private readonly ObvaNexJobFactory _obvaNexJobFactory;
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
    private long _totalSizeInBytes;

    public string TaskName { get; }

    public TimeSpan RemainingTime
    {
        get => _remainingTime;
        private set
        {
            _remainingTime = value;
            TimeRemainingChanged?.Invoke(_remainingTime);
        }
    }

    public string Recipient { get; private set; }

    public bool CanCancel => true;

    public bool CanPause => false;

    public long? TotalSizeInBytes
    {
        // A zero total reads as null, meaning the size is not known yet.
        get => _totalSizeInBytes > 0 ? _totalSizeInBytes : null;
        private set
        {
            var newValue = value ?? 0;
            if (_totalSizeInBytes != newValue)
            {
                _totalSizeInBytes = newValue;

                // Setting null or zero stores 0 silently, so TotalSizeChanged only ever reports a
                // positive byte count.
                if (newValue > 0)
                {
                    TotalSizeChanged?.Invoke(_totalSizeInBytes);
                }
            }
        }
    }


    public bool HasIssue { get; private set; }
    public TaskType Type => TaskType.Online;

    public event Action TaskRetrying;

    /// <summary>
    /// Most events start with an empty delegate, so they can be raised without a null check;
    /// TaskRetrying has none, so it is raised through ?. only.
    /// </summary>
    public event Action<ITask, string, string> TaskFailed = delegate { };
    public event Action<ITask> TaskCancelled = delegate { };
    public event Action<ITask, string> TaskCompleted = delegate { };
    public event Action<int> ProgressChanged = delegate { };
    public event Action<ITask, string> StatusChanged = delegate { };
    public event Action<bool> IsIndeterminateChanged = delegate { };
    public event Action<bool> CanCancelChanged = delegate { };
    public event Action<bool> CanPauseChanged = delegate { };
    public event Action<TimeSpan> TimeRemainingChanged = delegate { };
    public event Action<int> UploadSpeedChanged = delegate { };
    public event Action<long> TotalSizeChanged = delegate { };
    /// <summary>
    /// Public and raised on every set, even when the value is unchanged, because the progress
    /// subscription writes it on every report.
    /// </summary>
    public int Progress { get => _progress; set { _progress = value; ProgressChanged?.Invoke(Progress); } }

    public bool IsIndeterminate
    {
        get => _isIndeterminate;
        private set
        {
            if (value != _isIndeterminate)
            {
                _isIndeterminate = value;
                IsIndeterminateChanged?.Invoke(_isIndeterminate);
            }
        }
    }

    public TelnoRenOnlineUploadRecordingTask(ObvaNexRepository obvaNexRepository, ObvaNexJobFactory obvaNexJobFactory, IApplicationPaths applicationPaths, string title, string comment, Handedness handedness,
        ClubType clubType, List<DataFileDto> dataFiles, IEnumerable<UserProfileDto> shareToUsers, MelraLin.MotionCatalyst.DomainModel.Entities.Student student, List<BallTrajectoryPointDto> ballTrajectoryData,
        List<ClubTrajectoryPointDto> clubTrajectoryData, List<SwingPhaseDto> golfSwingPhases, LaunchMonitorDataDto launchMonitorData, MelraLin.MotionCatalyst.DomainModel.Entities.Take take, ITakeStatsModel takeStatsModel, bool canShare)
    {
        // This raises IsIndeterminateChanged before anyone can subscribe; StartAsync raises it
        // again so listeners see the current value.
        IsIndeterminate = true;
        _obvaNexRepository = obvaNexRepository;
        _obvaNexJobFactory = obvaNexJobFactory;
        _applicationPaths = applicationPaths;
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
        // Built from the raw title argument, so a null title gives "Take upload ()" even though
        // _title falls back to a default.
        TaskName = "Take upload (" + title + ")";

        StatusChanged(this, "Uploading Take");
    }

    /// <summary>
    /// Adds one VideoClipInfoDto per take clip to postRecordingDto.VideoClips and returns helpers
    /// pairing each file with the same index, so the job can match files to clip entries.
    /// </summary>
    private async Task<List<VideoClipDtoHelper>> SetupVideoClipsForUploadAsync(PostRecordingDto postRecordingDto)
    {
        var ffmpegProbeService = new FFmpegProbeService();
        var videoClipHelper = new List<VideoClipDtoHelper>();
        var index = 0;
        foreach (var videoClip in _take.Data.Video)
        {
            var videoFile = new FileInfo(videoClip.VideoFilePath);
            // Probes the file only when duration or frame size is missing. Values written back to
            // the clip are kept, so a retry skips the probe.
            if (videoClip.Duration == TimeSpan.Zero || videoClip.SizeWidth == 0 || videoClip.SizeHeight == 0)
            {
                //Ensure video-metadata is set
                var videoInfo = await ffmpegProbeService.CreateProbeJob(videoFile).Start();
                // If the file has no video stream, the clip keeps its zero metadata and is still
                // posted.
                var stream = videoInfo.Streams.FirstOrDefault(x => x.Type == CodecType.Video);
                if (stream != null)
                {
                    videoClip.SizeWidth = stream.Width;
                    videoClip.SizeHeight = stream.Height;
                    videoClip.DurationTicks = stream.Duration.Ticks;
                    // This is the duration of one frame in ticks: one second divided by the frame
                    // rate, e.g. 30 fps gives 333333 ticks.
                    videoClip.ResolutionTicks = (long)(TimeSpan.TicksPerSecond / (double)stream.FrameRate);
                    videoClip.FrameRate = (float)stream.FrameRate;
                    // Truncated to whole frames: 2.5 s at 30 fps gives 75 frames.
                    videoClip.TotalFrames = (int)(stream.Duration.TotalSeconds * (float)stream.FrameRate);
                }
            }

            // The same index fills both the overall and the per-camera position, which treats
            // every clip as coming from its own camera.
            var videoInformation = new VideoClipInfoDto(
                index,// zero-based index of all video clips , mandatory
                index,// zero-based index of all video clips from same camera, mandatory
                0, // previous/next video, default is zero/no video, mandatory
                InterlacedType.Progressive, // default is progressive, mandatory
                null, //only needed for Analog video
                VideoCodec.H264, //assume H264 compression for now, mandatory
                MediaContainer.Mp4, //assume MP4 now, mandatory,
                videoClip.SizeWidth, //Video mandatory
                videoClip.SizeHeight, //Video mandatory
                videoClip.FrameRate, //Video mandatory
                null, //used for portrait/landscape
                null, //vendor id, id of webcam in case of USB, NIC adapter for network camera, unique for the computer only 1404 => 0x1404,
                videoClip.Name,
                CameraType.VideoClip,// video type. Mandatory
                CameraHardwareInterface.Localstorage, // Localstorage, mandatory
                CameraSoftwareInterface.Localstorage, //Localstorage, mandatory,
                videoClip.Duration, //mandatory
                videoClip.TotalFrames, //TotalFramesInVideo
                videoFile.Length, // FileSizeInBytes
                videoFile.Name,
                videoClip.Angle,
                isNtscFormat: null,
                isMirrored: null,
                computerId: null, //Not supported by SC
                filmingOrientation: VideoOrientation.Other, //portrait/landscape :-)
                filmingOrientationValue: null, //portrait/landscape :-)
                camFrequency: null, //if analog cables with a capture card, frequency.
                bilateralPosition: null //bilateral, i.e. dual video. left, right or null if non-bilateral
            );
            videoClipHelper.Add(new VideoClipDtoHelper(videoFile, index, videoInformation));
            postRecordingDto.VideoClips.Add(videoInformation);
            index++;
        }
        return videoClipHelper;
    }

    public Task RetryAsync()
    {
        // Reruns the whole pipeline, including size totals, a new thumbnail temp name and a fresh
        // upload job.
        TaskRetrying?.Invoke();
        return CreateAndStartAsync();
    }

    public Task CancelAsync()
    {
        // TaskCancelled is raised here right away. It does not wait for the running job to notice
        // the token.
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
        // Re-raises the constructor's indeterminate state for listeners that subscribed after
        // construction.
        IsIndeterminateChanged?.Invoke(IsIndeterminate);

        return CreateAndStartAsync();
    }

    public void Dispose()
    {
        // Dispose can be called more than once; only the first call disposes the token source.
        if (_isDisposed) return;

        try
        {
            _cancellationTokenSource.Dispose();
        }
        finally
        {
            _isDisposed = true;
        }
    }

    private async Task CreateAndStartAsync()
    {
        IsIndeterminate = true;
        // With no permission the task ends as failed at 100 percent, before any file is read or
        // sent.
        if (!_canShare)
        {
            HasIssue = true;
            Progress = 100;
            TaskFailed?.Invoke(this, "You do not have permission to upload this recording", string.Empty);
            return;
        }

        //Aux variables
        var totalSize = 0L;
        // Missing files add nothing, so the total only counts bytes that exist on disk. If nothing
        // exists, TotalSizeInBytes stays null.
        foreach (var videoClip in _take.Data.Video)
        {
            if (File.Exists(videoClip.VideoFilePath))
            {
                totalSize += new FileInfo(videoClip.VideoFilePath).Length;
            }
        }
        foreach (var dataFile in _dataFiles)
        {
            var file = dataFile.File;
            if (file != null && file.Exists)
            {
                totalSize += dataFile.File.Length;
            }
        }
        if (totalSize > 0)
        {
            TotalSizeInBytes = totalSize;
        }

        // A random name in the temp folder, so repeated or parallel runs do not write the same
        // thumbnail file.
        var thumbnailTempFile = new FileInfo(Path.Combine(_applicationPaths.TempDir.FullName, Path.GetRandomFileName() + ".png"));

        //Start upload
        var postRecordingDto = GetPostRecordingDto();
        // Probe, thumbnail and job-creation failures happen outside the try below, so they reach
        // the caller rather than TaskFailed.
        var takeVideoClipHelpers = await SetupVideoClipsForUploadAsync(postRecordingDto);
        var progress = new Progress<IDataSendProgress>();

        var progressObservable = progress.CreateTransferEstimationObservable();
        // The subscription is disposed when this method returns, so reports after completion or
        // failure no longer change Progress.
        using var _ = progressObservable.Subscribe(transferEstimationData =>
        {
            // This checks Progress before the new value is set. With reports of 0.0, 0.3 and 0.5,
            // the bar first leaves indeterminate mode on the 0.5 report, after 0.3 made Progress
            // 30.
            if (Progress > 0 && IsIndeterminate)
            {
                IsIndeterminate = false;
            }
            // The fraction is truncated to a whole percent: 0.456 gives 45.
            Progress = (int)(transferEstimationData.LastProgress.Progress() * 100d);
            var timeLeft = transferEstimationData.TimeLeftEstimation;
            // Keeps only hours, minutes and seconds, so any days part and fraction of a second are
            // dropped from the display.
            RemainingTime = new TimeSpan(timeLeft.Hours, timeLeft.Minutes, timeLeft.Seconds);
        });

        var thumbnailFile = await GetRecordingThumbnailFileAsync(thumbnailTempFile);

        var uploadJob = _obvaNexJobFactory.CreateUploadPublishRecordingJob(
            postRecordingDto,
            thumbnailFile,
            takeVideoClipHelpers,
            progress,
            _dataFiles,
            _cancellationTokenSource.Token
        );

        try
        {
            // Sharing starts only after the upload succeeds, and uses the recording id the server
            // returned.
            var result = await uploadJob.Start();
            await ShareUploadedRecordingAsync(result.CreateRecordingResult.RecordingId);
            Progress = 100;
            HasIssue = false;
            var onlineId = string.Empty;
            // Completion always reports an empty string as the online id.
            TaskCompleted?.Invoke(this, onlineId);
            _takeStatsModel.IncrementUploaded(_take.id);
            Log.Model.Info("Success");
        }
        catch (ApiResponseException e)
        {
            HasIssue = true;
            // Quota errors get their own message and a help link as the third argument, and are
            // logged as a warning rather than an error.
            if (e.ErrorDto.ErrorCode == ErrorCode.StorageQuotaExceeded)
            {
                TaskFailed?.Invoke(this, "Upload failed - storage quota exceeded.", "https://help.example/manage-online-storage");
                Log.Model.Warn(e, "Failed - storage quota exceeded");
                return;
            }
            TaskFailed?.Invoke(this, "Upload failed", string.Empty);
            Log.Model.Error(e, "Failed");
        }
        catch (System.Net.WebException e)
        {
            const string message = "Unable to communicate with server. Please try again later";
            HasIssue = true;
            TaskFailed?.Invoke(this, message, string.Empty);
            Log.Model.Warn(e, "Failed");
        }
        catch (OperationCanceledException)
        {
            TaskCancelled?.Invoke(this);
        }
        catch (Exception e)
        {
            HasIssue = true;
            TaskFailed?.Invoke(this, "Upload failed", string.Empty);
            Log.Model.Error(e, "Failed");
        }
    }

    /// <summary>
    /// Spreads the last 10 percent over the recipients. With 4 users, successful shares move
    /// Progress to 92, 95, 97 and 100.
    /// </summary>
    private async Task ShareUploadedRecordingAsync(int recordingId)
    {
        var uploadedRecordingOnlineId = recordingId;

        var currentItem = 0;
        // An empty list leaves Progress where the upload set it. The count passed to the stats
        // model is then zero.
        foreach (var profileDto in _shareToUsers)
        {
            try
            {
                var sharedRecording = new CreateRecordingShareRequestDto(uploadedRecordingOnlineId, profileDto.UserId,
                    _comment, false);
                await _obvaNexRepository.ShareRecording(sharedRecording, this._cancellationTokenSource.Token);
                const double uploadProgress = 90d;
                const double shareProgressTotal = 10d;
                var progress = shareProgressTotal / _shareToUsers.Count();
                Progress = (int)(uploadProgress + progress * (currentItem + 1));
                // The counter only advances after a successful share, so a failed share does not
                // move the progress bar.
                currentItem++;
            }
            catch (Exception ex)
            {
                // don't let a failed share to a single user bubble up to the user.
                // what can't be shared may not need/be able to be shared
                Log.Model.Error(ex, $"Failed to share recording {recordingId} to user {profileDto.UserId}");
            }
        }
        // Records the number of recipients, counting failed shares as well as successful ones.
        _takeStatsModel.IncrementShared(_take.id, _shareToUsers.Count());
    }

    private async Task<FileInfo> GetRecordingThumbnailFileAsync(FileInfo thumbnailTempFile)
    {
        // The generator is disposed before the FileInfo is returned.
        using (var generator = new FFThumbnailGenerator())
        {
            var videoClip = _take.Data.Video.FirstOrDefault();
            // With no clips, no thumbnail is written, and the returned FileInfo points at a file
            // that does not exist.
            if (videoClip is not null)
            {
                var videoFile = new FileInfo(videoClip.VideoFilePath);
                await generator.CreateThumbnailAsync(videoFile, thumbnailTempFile, 1);
            }
        }
        // A new FileInfo is built so its Exists and Length reflect the file the generator has just
        // written.
        return new FileInfo(thumbnailTempFile.FullName);
    }

    private PostRecordingDto GetPostRecordingDto()
    {
        return
            new(
                newRecordingId: 0,
                name: _title,
                note: _comment,
                recordingDate: DateTime.Now,
                tags: new List<string>(0),
                sportId: GolfSportId,
                rate: null,
                averageDistanceOrAverageSpeed: null,
                videoClips: new List<VideoClipInfoDto>(), //will be filled out later
                handedness: _handedness,
                clubType: _clubType,
                recordingCategory: RecordingCategory.Unknown,
                recordingStartTimeOfDay: null,
                recordingEndTimeOfDay: null,
                recordingSportId: SportEnum.Golf,
                recordingActivityId: ActivityEnum.Unknown
            )
            {
                StudentFirstName = _studentData?.FirstName,
                StudentLastName = _studentData?.LastName,
                StudentEmail = _studentData?.Email,
                BallTrajectoryData = _ballTrajectoryData,
                ClubTrajectoryData = _clubTrajectoryData,
                Bookmarks = _golfSwingPhases,
                LaunchMonitorDataDto = _launchMonitorData,
                MotionPlateVersion = _take.Data.SensorPlate.Version,
                Sports = _take.SportID
            };
    }
}
