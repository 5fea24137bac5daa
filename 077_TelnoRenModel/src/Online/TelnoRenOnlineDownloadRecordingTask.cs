/*
 * Downloads one remote recording described by a DTO into a temporary file, then imports it locally
 * either as a lesson video with a thumbnail or as a take through a database import worker.
 * StartAsync and RetryAsync both run CreateAndStartAsync, which asks the repository for download
 * info, streams the first downloadable video of the first clip and reports through the task
 * events. Download progress fills 0 to 95 and import progress fills 95 to 100. A caught failure
 * sets HasIssue, which switches CancelAsync from signalling the shared token to raising
 * TaskCancelled at once.
 */
using System.Diagnostics.CodeAnalysis;
using System.Net;
using MelraLin.MotionCatalyst.Contexts.Interfaces.Persistence;
using MelraLin.MotionCatalyst.DomainModel.Entities.Students;
using MelraLin.Networking;
using MelraLin.ObvaNex.Client.Repository;
using MelraLin.ObvaNex.Dto;
using MelraLin.Video.FFmpeg;
using MotionCatalyst.Logging;
using TelnoRen.Installation.Info;
using TelnoRen.Model.DatabaseTools;
using TelnoRen.Model.Entities.Sessions;
using TelnoRen.Model.Interfaces;
using TelnoRen.Model.Interfaces.State;
using TelnoRen.Model.Persistence.DB;
using ITask = TelnoRen.Model.Interfaces.ITask;

namespace TelnoRen.Model.Online;

[SuppressMessage("ReSharper", "ClassNeverInstantiated.Global")]
public sealed class TelnoRenOnlineDownloadRecordingTask : ITask, IDisposable
{
    private readonly IApplicationPaths _applicationPaths;
    private readonly RecordingDto _recordingDto;
    private readonly Student? _student;
    private readonly IActiveStudentService _activeStudentService;
    private readonly PersistenceModel _persistenceModel;
    private readonly IObvaNexRepository _obvaNexRepository;
    /// <summary>
    /// Shared by every run of CreateAndStartAsync; a CancellationTokenSource cannot be reset once
    /// cancelled.
    /// </summary>
    private readonly CancellationTokenSource _cancellationTokenSource = new();
    private bool _isIndeterminate;
    private int _progress;
    private bool _canCancel;
    private bool _canPause;
    private bool _isDisposed;
    private readonly IUnitOfWork _unitOfWork;
    private readonly ISportActivityModel _sportActivityModel;

    /// <summary>
    /// The empty delegates let the task raise these events without a null check even when nobody
    /// subscribed.
    /// </summary>
    public event Action<ITask, string, string> TaskFailed = delegate { };
    public event Action<ITask> TaskCancelled = delegate { };
    public event Action<ITask, string> TaskCompleted = delegate { };
    public event Action<int> ProgressChanged = delegate { };
    public event Action<ITask, string> StatusChanged = delegate { };
    public event Action<bool> IsIndeterminateChanged = delegate { };
    public event Action<bool> CanCancelChanged = delegate { };
    public event Action<TimeSpan> TimeRemainingChanged = delegate { };
    public event Action<int> UploadSpeedChanged = delegate { };
    public event Action<long> TotalSizeChanged = delegate { };

    public TelnoRenOnlineDownloadRecordingTask(
        IActiveStudentService activeStudentService,
        PersistenceModel persistenceModel,
        IObvaNexRepository obvaNexRepository,
        IApplicationPaths applicationPaths,
        RecordingDto recordingDto,
        IUnitOfWork unitOfWork, ISportActivityModel sportActivityModel, Student? student = null)
    {
        _activeStudentService = activeStudentService;
        _persistenceModel = persistenceModel;
        _obvaNexRepository = obvaNexRepository;
        _applicationPaths = applicationPaths;
        _recordingDto = recordingDto;
        // Only these two dependencies are checked here, so a missing one throws
        // ArgumentNullException at construction rather than mid-download.
        _unitOfWork = unitOfWork ?? throw new ArgumentNullException(nameof(unitOfWork));
        _sportActivityModel = sportActivityModel ?? throw new ArgumentNullException(nameof(_sportActivityModel));

        _student = student;

        // These setters and StatusChanged fire during construction, before any subscriber can
        // attach, so only the empty delegates receive them.
        IsIndeterminate = true;
        Id = _recordingDto.Id;
        CanCancel = false;
        CanPause = false;
        TaskName = "Downloading recording (" + _recordingDto.Title + ")";
        StatusChanged(this, "Downloading recording");
    }

    public void Dispose()
    {
        // Repeated calls do nothing, and the finally block marks the task disposed even if
        // disposing the token source throws.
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

    public int Id { get; }

    public int Progress
    {
        get => _progress;
        set
        {
            _progress = value;
            // Unlike the other setters, this raises ProgressChanged on every assignment, even when
            // the value is unchanged.
            ProgressChanged?.Invoke(Progress);
        }
    }

    public TimeSpan RemainingTime { get; private set; }

    public int TransferSpeedInKilobytesPrSecond { get; private set; }

    public string TaskName { get; }

    public string? Recipient { get; private set; }

    public bool IsIndeterminate
    {
        get => _isIndeterminate;
        private set
        {
            if (value == _isIndeterminate) return;
            _isIndeterminate = value;
            IsIndeterminateChanged?.Invoke(_isIndeterminate);
        }
    }

    public bool HasIssue { get; private set; }

    public bool CanCancel
    {
        get => _canCancel;
        private set
        {
            _canCancel = value;
            CanCancelChanged?.Invoke(_canCancel);
        }
    }

    public bool CanPause
    {
        get => _canPause;
        private set
        {
            _canPause = value;
            CanPauseChanged?.Invoke(_canPause);
        }
    }

    public TaskType Type => TaskType.DownloadRecording;

    private long _totalSizeInBytes = 0;

    public long? TotalSizeInBytes
    {
        // Zero or negative means unknown and reads as null; the setter stores null as 0 and raises
        // TotalSizeChanged only when the value changes to a positive size.
        get => _totalSizeInBytes <= 0 ? null : _totalSizeInBytes;
        private set
        {
            var newValue = value ?? 0;
            if (_totalSizeInBytes == newValue) return;
            _totalSizeInBytes = newValue;
            if (newValue > 0)
                TotalSizeChanged?.Invoke(_totalSizeInBytes);
        }
    }

    public event Action? TaskRetrying;

    /// <summary>
    /// Clearing HasIssue before rerunning makes a CancelAsync during the retry signal the token
    /// again instead of reporting cancellation straight away.
    /// </summary>
    public Task RetryAsync()
    {
        TaskRetrying?.Invoke();
        HasIssue = false;
        return CreateAndStartAsync();
    }

    public Task CancelAsync()
    {
        // A failed run has already ended, so nothing would observe the token and the cancellation
        // is reported directly; otherwise the running download throws OperationCanceledException
        // and its handler raises TaskCancelled.
        if (HasIssue)
        {
            TaskCancelled(this);
        }
        else
        {
            _cancellationTokenSource.Cancel();
        }

        return Task.CompletedTask;
    }

    /// <summary>
    /// Pausing is not supported: both methods finish at once and CanPause is false from
    /// construction.
    /// </summary>
    public Task ResumeAsync()
    {
        return Task.CompletedTask;
    }

    public Task PauseAsync()
    {
        return Task.CompletedTask;
    }

    public event Action<bool>? CanPauseChanged;

    public Task StartAsync()
    {
        // The IsIndeterminate setter ignores unchanged values, so StartAsync re-raises the current
        // state for subscribers that attached after construction.
        IsIndeterminateChanged(IsIndeterminate);
        return CreateAndStartAsync();
    }

    private async Task CreateAndStartAsync()
    {
        try
        {
            IsIndeterminate = true;
            // Only the first clip and its first downloadable video are used; any others are
            // ignored.
            var recordingDownloadInfo = await _obvaNexRepository.GetRecordingDownloadInfo(_recordingDto.Id);
            var videoClip = recordingDownloadInfo.VideoClips.FirstOrDefault();
            if (videoClip == null)
            {
                // Both early returns raise neither TaskCompleted nor TaskFailed and leave the task
                // indeterminate.
                StatusChanged(this, "No video clips in recording");
                return;
            }

            var downloadableVideo = videoClip.DownloadableVideos.FirstOrDefault();
            if (downloadableVideo == null)
            {
                StatusChanged(this, "No downloadable videos in recording");
                return;
            }

            var url = downloadableVideo.DownloadUrl;
            // A random name in the temporary folder keeps concurrent downloads apart; the file is
            // created with FileMode.Create, so an existing file would be overwritten.
            var downloadFilePath = Path.Combine(_applicationPaths.TempDir.FullName, Path.GetRandomFileName());
            if (downloadableVideo.FileSizeBytes > 0)
            {
                TotalSizeInBytes = downloadableVideo.FileSizeBytes;
            }

            var fileDownloadService = new FileDownloadServiceHttpClientWin32(null, null);
            
            var progressReporter = new Progress<IDataReceiveProgress>(progress =>
            {
                // The download fills 95 percent of the bar; for example a fraction of 0.5 gives
                // 0.5 × 100 × 0.95 = 47.5, truncated to 47.
                Progress = (int)(progress.Progress() * 100 * 0.95);
            });

            IsIndeterminate = false;
            await fileDownloadService.DownloadFileAsync(new Uri(url), new FileInfo(downloadFilePath),
                new Dictionary<string, string>(),
                FileMode.Create, progressReporter, _cancellationTokenSource.Token);
            // Catches a cancellation that arrives after the download returns but before the import
            // starts.
            _cancellationTokenSource.Token.ThrowIfCancellationRequested();

            // The category is compared by its integer value, so the two enums must keep matching
            // numbers for live lessons to be filed as lessons rather than takes.
            // LiveLesson: 052's RecordingCategory is the category list itself; its lesson member is EducationalLesson.
            if ((int)_recordingDto.Category == ((int)MelraLin.ObvaNex.Dto.Enums.RecordingCategory.EducationalLesson))
            {
                await CreateLessonAsync(downloadFilePath, _recordingDto.RecordedDateTime);
            }
            else
            {
                await CreateTakeAsync(downloadFilePath);;
            }

            // Set explicitly because neither import path is guaranteed to report its final step as
            // 100.
            Progress = 100;
            HasIssue = false;
            TaskCompleted(this, string.Empty);
            Log.Model.Info("Success");
        }
        catch (OperationCanceledException)
        {
            // Also catches TaskCanceledException from the download; HasIssue stays false, so a
            // later CancelAsync would signal the token again.
            TaskCancelled(this);
            Log.Model.Info("Canceled task");
        }
        catch (WebException e)
        {
            // Must precede the general catch; network errors get a retry-later message and a
            // warning, while other errors are logged as errors.
            var message = "Unable to communicate with server. Please try again later";
            HasIssue = true;
            CanCancel = true;
            TaskFailed(this, message, string.Empty);
            Log.Model.Warn(e, "Failed");
        }
        catch (Exception e)
        {
            // CanCancel lets the user dismiss the failed task through CancelAsync, which then
            // raises TaskCancelled directly.
            HasIssue = true;
            CanCancel = true;
            TaskFailed(this, "Download failed", string.Empty);
            Log.Model.Error(e, "Failed");
        }
    }

    private async Task CreateTakeAsync(string downloadFilePath)
    {
        if (_student is not null)
        {
            // The student gets a session before the import runs, so the imported take has one to
            // join.
            await _unitOfWork.DoAsync(db => db.CreateSessionForStudent(_student.Id)).ConfigureAwait(false);
        }
        
        // Sport must have a value; otherwise reading Value throws InvalidOperationException,
        // reported as "Download failed". The worker is disposed when the method returns.
        using var worker = new DatabaseImportWorker(_persistenceModel, _unitOfWork, _activeStudentService.ActiveInstructorId, _student, _sportActivityModel.Sport!.Value, [downloadFilePath]);
        worker.ItemProgressChanged += d =>
        {
            // d is a fraction of the import; for example d = 0.4 gives 95 + 0.4 × 100 × 0.05 = 97,
            // and d = 1 gives 100.
            Progress = (int)(95 + (d * 100 * 0.05));
            Log.Model.Debug("ItemProgress: " + Progress);
        };

        await worker.RunAsync();
    }

    private async Task CreateLessonAsync(string downloadFilePath, DateTime creationDate)
    {
        // The name depends only on the product name and the recorded time, so downloading the same
        // recording again targets the same path, which is why an existing file is deleted first.
        var databaseItemFileName = $"{ProductInformation.ProductName} Lesson {_recordingDto.RecordedDateTime:yyyy-MM-dd hh-mm-ss-fff}.mp4";
        var destFileInfo = new FileInfo(Path.Combine(_applicationPaths.LessonsDir.FullName, databaseItemFileName));
        if (destFileInfo.Exists)
        {
            try
            {
                // A failed delete is only logged, but File.Move below then throws because the
                // destination still exists, and the run fails.
                destFileInfo.Delete();
            }
            catch (Exception e)
            {
                Log.Model.Warn(e, "Lesson video file already exists but was unable to delete it");
            }
        }

        File.Move(downloadFilePath, destFileInfo.FullName);
        
        // The thumbnail sits beside the video under the same name with a .jpg extension.
        var lessonThumbnail = new FileInfo(Path.ChangeExtension(destFileInfo.FullName, ".jpg"));
        if (lessonThumbnail.Exists)
        {
            try
            {
                lessonThumbnail.Delete();
            }
            catch (Exception e)
            {
                Log.Model.Warn(e, "Lesson thumbnail already exists but was unable to delete it");
            }
        }

        using (var thumbnailGenerator = new FFThumbnailGenerator())
        {
            await thumbnailGenerator.CreateThumbnailAsync(destFileInfo, lessonThumbnail, 1);
        }

        // The recorded time passed in as creationDate becomes the lesson's creation date; this
        // import runs synchronously on the task's thread.
        _persistenceModel.ImportLessonToDatabaseFromRecordingDto(_activeStudentService.ActiveInstructorId,
            _recordingDto,
            destFileInfo, lessonThumbnail, creationDate);
    }
}
