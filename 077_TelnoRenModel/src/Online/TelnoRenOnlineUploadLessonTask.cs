/*
 * Uploads one lesson video to an online service as a cancellable task, then shares the new
 * recording with a list of users and reports progress through events. StartAsync and RetryAsync
 * both run CreateAndStartAsync. It makes a PNG thumbnail in the temp directory, probes the video
 * for its first video stream, builds clip and recording descriptions and runs an upload job.
 * Transfer reports flow from a Progress object through an estimation observable into OnProgressed,
 * which sets Progress and RemainingTime. A share that fails for one user is collected into the
 * completion message and does not fail the task.
 */
using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using System.Net;
using System.Threading;
using System.Threading.Tasks;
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

namespace TelnoRen.Model.Online;

public sealed class TelnoRenOnlineUploadLessonTask : ITask, IDisposable
{
    private const int GolfSportId = 1;
    /// <summary>
    /// Shared by every run and never replaced, so a cancellation also affects any later RetryAsync
    /// run; Dispose releases it.
    /// </summary>
    private readonly CancellationTokenSource _cancellationTokenSource = new();
    private readonly IApplicationPaths _applicationPaths;
    private readonly string _comment;
    private readonly ObvaNexRepository _obvaNexRepository;
    private readonly IEnumerable<UserProfileDto> _shareToUsers;
    private readonly string _title;
    private readonly FileInfo _videoFilePath;
    private bool _isIndeterminate;
    private int _progress;
    private bool _isDisposed;
    private TimeSpan _remainingTime;
    private long _totalSizeInBytes;

    public event Action<ITask, string, string> TaskFailed = (_, _, _) => { };
    public event Action<ITask> TaskCancelled = _ => { };
    public event Action<ITask, string> TaskCompleted = (_, _) => { };
    public event Action<int> ProgressChanged = _ => { };
    public event Action<ITask, string> StatusChanged = (_, _) => { };
    public event Action<bool> IsIndeterminateChanged = _ => { };
    public event Action<bool> CanCancelChanged = _ => { };
    public event Action<TimeSpan> TimeRemainingChanged = _ => { };
    public event Action<int> UploadSpeedChanged = _ => { };
    public event Action<long> TotalSizeChanged = _ => { };

    public TelnoRenOnlineUploadLessonTask(ObvaNexRepository obvaNexRepository, FileInfo videoFilePath,
        IApplicationPaths applicationPaths, string title, string comment, IEnumerable<UserProfileDto> shareToUsers)
    {
        IsIndeterminate = true;
        _obvaNexRepository = obvaNexRepository;
        _videoFilePath = videoFilePath;

        _applicationPaths = applicationPaths;
        // A null title falls back to the product name plus " Lesson"; an empty string is kept.
        _title = title ?? $"{ProductInformation.ProductName} Lesson";
        _comment = comment;
        _shareToUsers = shareToUsers;
        TaskName = "Lesson upload (" + title + ")";
        StatusChanged(this, "Uploading lesson");
    }


    public void Dispose()
    {
        // Repeated calls return here; the flag is set in finally, so it is set even if disposing
        // the token source throws.
        if (_isDisposed)
            return;

        try
        {
            _cancellationTokenSource.Dispose();
        }
        finally
        {
            _isDisposed = true;
        }
    }

    public int Progress
    {
        get => _progress;
        set
        {
            _progress = value;
            // Raised on every set, even when the value is unchanged, unlike IsIndeterminate and
            // TotalSizeInBytes.
            ProgressChanged?.Invoke(Progress);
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

    public int TransferSpeedInKilobytesPrSecond { get; private set; }
    public string TaskName { get; }
    public string Recipient { get; private set; }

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

    public bool HasIssue { get; private set; }
    public bool CanCancel => true;
    public bool CanPause => false;

    public long? TotalSizeInBytes
    {
        // A size of zero or less reads as null, meaning the size is not known.
        get => _totalSizeInBytes > 0
            ? _totalSizeInBytes
            : null;
        private set
        {
            // Null is stored as 0, and the event fires only for positive sizes, so a reset to
            // unknown raises nothing.
            var sizeValue = value ?? 0;
            if (_totalSizeInBytes != sizeValue)
            {
                _totalSizeInBytes = sizeValue;
                if (sizeValue > 0)
                    TotalSizeChanged?.Invoke(_totalSizeInBytes);
            }
        }
    }

    public TaskType Type => TaskType.OnlineUpload;

    public event Action TaskRetrying;

    public event Action<bool> CanPauseChanged;

    /// <summary>
    /// Reruns the whole pipeline, so a new thumbnail is made and a new recording is created on the
    /// server.
    /// </summary>
    public Task RetryAsync()
    {
        TaskRetrying?.Invoke();
        return CreateAndStartAsync();
    }

    public Task CancelAsync()
    {
        _cancellationTokenSource.Cancel();
        // Raised here whether or not a run is active; a run that then observes the token also
        // raises it from its own catch.
        TaskCancelled(this);
        return Task.CompletedTask;
    }

    public Task ResumeAsync()
    {
        return Task.CompletedTask;
    }

    public Task PauseAsync()
    {
        return Task.CompletedTask;
    }

    public Task StartAsync()
    {
        // The constructor already switched IsIndeterminate to true before anyone could subscribe,
        // so the current value is raised again here.
        IsIndeterminateChanged?.Invoke(IsIndeterminate);
        return CreateAndStartAsync();
    }

    private async Task CreateAndStartAsync()
    {
        IsIndeterminate = true;
        // When the file is missing, the previous size is left as it was.
        if (_videoFilePath != null && _videoFilePath.Exists)
            TotalSizeInBytes = _videoFilePath.Length;
        // A random name gives each run its own thumbnail file in the temp directory.
        var thumbNailFile = new FileInfo(Path.Combine(_applicationPaths.TempDir.FullName, Path.GetRandomFileName()+".png"));
        // Thumbnail creation and probing run before the try block, so their exceptions, including
        // cancellation, surface from the returned Task and raise no TaskFailed or TaskCancelled.
        using (var f = new FFThumbnailGenerator())
        {
            await f.CreateThumbnailAsync(_videoFilePath, thumbNailFile, 1.0,_cancellationTokenSource.Token);
        }

        var probeService = new FFmpegProbeService();

        var result = await probeService.CreateProbeJob(_videoFilePath).Start(null);

        // First throws when the probe finds no video stream; that also escapes the try block
        // below.
        var stream = result.Streams.First(a => a.Type == CodecType.Video);
        var size = _videoFilePath.Length;

        // FrameRate is truncated to int, so 29.97 becomes 29. The frame count uses the unrounded
        // rate and is then truncated: 2.5 seconds at 240 fps gives 600 frames.
        var videoClipInfo = new VideoClipInfoDto(
            0,
            0,
            0,
            InterlacedType.Progressive,
            null,
            VideoCodec.Other, // ProRes: 052's VideoCodec has no ProRes member
            MediaContainer.QuickTimeMov,
            stream.Width,
            stream.Height,
            (int)stream.FrameRate,
            null,
            null,
            null,
            CameraType.MachineVision, // 1080p240 camera: 052's CameraType has no such member, nearest class
            CameraHardwareInterface.USB3,
            CameraSoftwareInterface.None, // WinUSB: 052 has no such member; plain USB access, no camera driver layer
            duration: stream.Duration,
            numberOfFrames: (int)(stream.Duration.TotalSeconds * (double)stream.FrameRate),
            size,
            _videoFilePath.Name);

        var file = new VideoClipDtoHelper(new MelraLin.FileSystem.DiskFile(_videoFilePath.FullName),
            0,
            videoClipInfo);

        // Describes a single recording that carries the one clip, stamped with the local time.
        var recordingInfo = new PostRecordingDto(
            0,
            _title,
            _comment,
            DateTime.Now,
            Array.Empty<string>(),
            1,
            null,
            null,
            new[] { videoClipInfo },
            Handedness.Right,
            ClubType.Driver,
            RecordingCategory.Sports, // BallStriking: 052's RecordingCategory has no such member, nearest group
            null,
            (TimeSpan?)null);

        var progres = new Progress<IDataSendProgress>();
        // The subscription lives until the method returns, so late progress reports can still
        // arrive while the catch blocks run.
        var observer = progres.CreateTransferEstimationObservable();
        using var _ = observer.Subscribe(OnProgressed);

        try
        {
            var data = new FileInfo(thumbNailFile.FullName);
            var uploadJob = new RecordingUploadJob(_obvaNexRepository, recordingInfo, data, new List<VideoClipDtoHelper>() { (file) }, progres, null, _cancellationTokenSource.Token);
            var uploadResult = await uploadJob.RunAsync();

            // Sharing below starts only after the upload job has returned a recording id.
            var recordingId = uploadResult.CreateRecordingResult.RecordingId;
            var i = 0;
            var failedUsers = new List<UserProfileDto>();
            // With no users the loop is skipped, no division happens, and progress goes straight
            // to 100.
            foreach (var shareToUser in _shareToUsers)
            {
                try
                {
                    var createShareToUserRequest = new CreateRecordingShareRequestDto(
                        recordingId,
                        shareToUser.UserId,
                        _comment,
                        allowReShare: false); // the property's default; 052's constructor asks for it

                    await _obvaNexRepository.ShareRecording(createShareToUserRequest, _cancellationTokenSource.Token);
                    // The counter advances only after a successful share, because a throw skips
                    // this line. Example with 4 users: 10/4 = 2.5, so successive shares give 90,
                    // 92, 95 and 97 before the final 100. The sequence is enumerated again on each
                    // pass.
                    Progress = (int)(90 + 10.0 / _shareToUsers.Count() * i++);
                }
                catch (Exception)
                {
                    failedUsers.Add(shareToUser);
                }
            }

            Progress = 100;
            HasIssue = false;

            var info = String.Empty;
            if (failedUsers.Any())
            {
                // Names come from each profile's ToString.
                info = $"Failed to share to: {String.Join(",", failedUsers)}";
            }

            // The info text is empty when every share succeeded.
            TaskCompleted?.Invoke(this, info);
            Log.Model.Info("Success");
        }
        catch (ApiResponseException e)
        {
            HasIssue = true;
            // For an exhausted quota, the third argument carries the online address where storage
            // can be upgraded.
            if (e.ErrorDto.ErrorCode == ApiErrorCode.Forbidden_CreateRecordingFailed_QuotaExceeded)
                TaskFailed?.Invoke(this, "Upload failed. You have run out of storage space. To upgrade go to:", TelnoRenOnlineModel.OnlineURI.AbsoluteUri);
            else
                TaskFailed?.Invoke(this, "Upload failed", string.Empty);

            Log.Model.Error(e, "Failed");
        }
        catch (WebException e)
        {
            var info = "Unable to communicate with server. Please try again later";
            HasIssue = true;
            TaskFailed?.Invoke(this, info, string.Empty);
            Log.Model.Warn(e, "Failed");
        }
        catch (OperationCanceledException)
        {
            TaskCancelled?.Invoke(this);
            Log.Model.Info("Canceled task");
        }
        catch (Exception exc)
        {
            HasIssue = true;
            TaskFailed?.Invoke(this, "Upload failed", string.Empty);
            Log.Model.Error(exc, "Failed");
        }
    }

    private void OnProgressed(TransferEstimationData<IDataSendProgress> transferEstimationData)
    {
        // The check runs before the new value is stored. A first report of 0.3 sets Progress to 30
        // while still indeterminate, and only the next report clears the flag.
        if (Progress > 0 && IsIndeterminate)
        {
            IsIndeterminate = false;
        }

        // Treats the reported progress as a fraction, so 0.425 becomes 42.
        Progress = (int)(transferEstimationData.LastProgress.Progress() * 100);
        var time = transferEstimationData.TimeLeftEstimation;
        // Only the hour, minute and second components are kept. An estimate of 1 day 2 hours shows
        // as 2 hours, and fractions of a second are dropped.
        RemainingTime = new TimeSpan(time.Hours, time.Minutes, time.Seconds);
    }
}
