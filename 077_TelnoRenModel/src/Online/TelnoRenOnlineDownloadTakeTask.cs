/*
 * Downloads one online recording's video clips and data files into a temporary folder, then builds
 * a local take from them and saves it under the given student. CreateAndStartAsync gets download
 * info from the repository and sizes each file. It seeds one child progress per file, runs all
 * downloads in parallel and reports their combined progress through the task events. Once the
 * downloads finish, each video is renamed to the extension its media info reports. CreateTakeAsync
 * then moves the files into a new session folder and adds thumbnails, launch monitor values, data
 * files, bookmarks and club before storing the take. On cancellation or failure the recorded temp
 * files are deleted and TaskCancelled or TaskFailed is raised; RetryAsync reruns the whole flow.
 */
using System.Net;
using System.Net.Http;
using MelraLin.ObvaNex.Dto;
using MelraLin.ObvaNex.Dto.Enums;
using MelraLin.Video.MediaInfo;
using System.Reactive.Linq;

namespace TelnoRen.Model.Online;

using MelraLin.Collect.Core.LaunchMonitor;
using MelraLin.Common;
using MelraLin.DomainModel.Core;
using MelraLin.DomainModel.Session;
using MelraLin.DomainModel.Video;
using MelraLin.Job.CompositeJob;
using MelraLin.MotionCatalyst.Contexts.Interfaces.Persistence;
using MelraLin.MotionCatalyst.DomainModel.Entities;
using MelraLin.MotionCatalyst.DomainModel.Entities.DataVisuals;
using MelraLin.MotionCatalyst.DomainModel.Entities.Forces;
using MelraLin.MotionCatalyst.DomainModel.Entities.Golf;
using MelraLin.MotionCatalyst.DomainModel.Entities.LaunchMonitors;
using MelraLin.MotionCatalyst.DomainModel.Entities.Sessions;
using MelraLin.MotionCatalyst.DomainModel.Entities.Students;
using MelraLin.MotionCatalyst.DomainModel.Entities.Takes;
using MelraLin.MotionCatalyst.DomainModel.Entities.Videos;
using MelraLin.MotionCatalyst.Services.Files.FileStorage;
using MelraLin.MotionCatalyst.Services.Files.Interfaces;
using MelraLin.Networking;
using MelraLin.ObvaNex.Client;
using MelraLin.ObvaNex.Client.Repository;
using MelraLin.Utils.Extensions;
using TelnoRen.Installation.Info;
using TelnoRen.Model.Entities.Golf;
using TelnoRen.Model.Entities.Sessions;
using TelnoRen.Model.Entities.Takes;
using TelnoRen.Model.Interfaces;
using TelnoRen.Model.Interfaces.Entities.Extensions;
using TelnoRen.Model.Interfaces.FeatureFlags.Categories;
using TelnoRen.Utilities;
using LaunchMonitorData = MelraLin.MotionCatalyst.DomainModel.Entities.LaunchMonitors.LaunchMonitorData;
using StrokeData = MelraLin.MotionCatalyst.DomainModel.Entities.LaunchMonitors.StrokeData;
using LaunchData = MelraLin.MotionCatalyst.DomainModel.Entities.LaunchMonitors.LaunchData;

/// <summary>
/// Implements ITask for a single online recording. It holds task state that it surfaces through
/// change events, and one cancellation source shared by every download and by the final
/// cancellation check.
/// </summary>
public sealed class TelnoRenOnlineDownloadTakeTask : ITask
{
    private static MotionCatalyst.Logging.ISCLogger Log => MotionCatalyst.Logging.Log.Model;
    /// <summary>
    /// Shared by all instances and used only to ask for each data file's content length before
    /// downloading; the downloads themselves go through a separate client created on each run.
    /// </summary>
    private static readonly HttpClient HttpClient = new();
    private readonly IActiveStudentService _activeStudentService;
    private readonly IApplicationPaths _applicationPaths;
    /// <summary>
    /// One source for the task's lifetime; CancelAsync cancels it while a run is active, and
    /// Dispose disposes it.
    /// </summary>
    private readonly CancellationTokenSource _cancellationTokenSource = new();
    private readonly FileStorageService _fileStorageService;

    /// <summary>
    /// Parent progress sink handed to the collator; the transfer estimation observable is built
    /// from it, and its estimates reach DownloadProgressChanged.
    /// </summary>
    private readonly Progress<IDataReceiveProgress> _progressReporter;
    private readonly RecordingDto _recordingDto;
    private readonly IObvaNexRepository _obvaNexRepository;
    private readonly IUsersFlagsModel _usersFlagsModel;
    private readonly Student _student;
    /// <summary>
    /// Every temp path created during a run is added here before its download starts, so
    /// CleanupTempFiles can delete partial or finished downloads after a cancel or failure.
    /// </summary>
    private readonly List<string> _tempFilePaths = [];
    private readonly IUnitOfWork _unitOfWork;
    private readonly ITakeDataFilesService _takeDataFilesService;
    /// <summary>
    /// Backing fields; each matching property setter below raises its own change event.
    /// </summary>
    private bool _canCancel;
    private bool _canPause;
    private bool _isDisposed;
    private bool _isIndeterminate;
    private long _totalSizeInBytes;
    private int _progress;

    /// <summary>
    /// Repository, paths and recording are stored without null checks, and recordingDto is
    /// dereferenced for Id and Title right here. The task starts indeterminate, neither cancellable
    /// nor pausable; CanCancel only turns true after a failure.
    /// </summary>
    public TelnoRenOnlineDownloadTakeTask(
        IActiveStudentService activeStudentService,
        IObvaNexRepository obvaNexRepository,
        IApplicationPaths applicationPaths,
        RecordingDto recordingDto,
        ITakeDataFilesService takeDataFilesService,
        Student student,
        IUnitOfWork unitOfWork,
        IUsersFlagsModel usersFlagsModel)
    {
        _activeStudentService = activeStudentService ?? throw new ArgumentNullException(nameof(activeStudentService));
        _obvaNexRepository = obvaNexRepository;
        _applicationPaths = applicationPaths;
        _recordingDto = recordingDto;
        _unitOfWork = unitOfWork ?? throw new ArgumentNullException(nameof(unitOfWork));
        _takeDataFilesService = takeDataFilesService ?? throw new ArgumentNullException(nameof(takeDataFilesService));
        _student = student ?? throw new ArgumentNullException(nameof(student));
        _usersFlagsModel = usersFlagsModel  ?? throw new ArgumentNullException(nameof(usersFlagsModel));
                
        // The value flips from its default false, so the setter raises IsIndeterminateChanged, but
        // at this point only the no-op default handler can be attached.
        IsIndeterminate = true;
        Id = recordingDto.Id;
        CanCancel = false;
        CanPause = false;
        
        _progressReporter = new Progress<IDataReceiveProgress>();
        TaskName = $"Downloading recording ({recordingDto.Title})";
        StatusChanged?.Invoke(this, "Downloading recording");
        
        // Built from the same application paths; later it supplies the student session folder that
        // downloaded files are moved into.
        _fileStorageService = new FileStorageService(applicationPaths);
    }

    /// <summary>
    /// Each event starts with an empty handler, so raising it needs no subscriber; TaskRetrying has
    /// no default and is the only one that may be null.
    /// </summary>
    public event Action<ITask, string, string> TaskFailed = (_, _, _) => { };
    public event Action<ITask> TaskCancelled = a => { };
    public event Action<ITask, string> TaskCompleted = (_, _) => { };
    public event Action<int> ProgressChanged = _ => { };
    public event Action<ITask, string> StatusChanged = (_, _) => { };
    public event Action<bool> IsIndeterminateChanged = _ => { };
    public event Action<bool> CanCancelChanged = _ => { };
    public event Action<bool> CanPauseChanged = _ => { };
    public event Action<TimeSpan> TimeRemainingChanged = _ => { };
    public event Action<int> UploadSpeedChanged = _ => { };
    public event Action<long> TotalSizeChanged = _ => { };
    public event Action? TaskRetrying;

    /// <summary>
    /// A second call returns early. Only the cancellation source is released, and the disposed flag
    /// is set in finally so it is recorded even if Dispose throws.
    /// </summary>
    public void Dispose()
    {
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

    public int Id { get; }

    /// <summary>
    /// Unlike IsIndeterminate, this setter raises ProgressChanged on every assignment, even when
    /// the value is unchanged.
    /// </summary>
    public int Progress
    {
        get => _progress;
        set
        {
            _progress = value;
            ProgressChanged?.Invoke(Progress);
        }
    }

    public TimeSpan RemainingTime { get; private set; }

    public int TransferSpeedInKilobytesPrSecond { get; private set; }

    public string TaskName { get; }

    public string Recipient { get; private set; }

    /// <summary>
    /// Raises IsIndeterminateChanged only when the value actually changes, which is why StartAsync
    /// raises it once by hand.
    /// </summary>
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

    /// <summary>
    /// Set true by both failure handlers and cleared on success or retry; CancelAsync uses it to
    /// choose between raising TaskCancelled itself and cancelling the token.
    /// </summary>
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

    public TaskType Type => TaskType.OnlineDownload;
    
    /// <summary>
    /// Zero stands for unknown: the getter maps 0 to null and the setter stores null as 0.
    /// Assigning 500 stores it and raises TotalSizeChanged(500); assigning 500 again does nothing;
    /// assigning null stores 0 without an event, after which the getter returns null.
    /// </summary>
    public long? TotalSizeInBytes
    {
        get => _totalSizeInBytes > 0 ? _totalSizeInBytes : null;
        private set
        {
            var newValue = value ?? 0;
            if (_totalSizeInBytes == newValue) 
                return;
            
            _totalSizeInBytes = newValue;
            if (newValue > 0)
            {
                TotalSizeChanged?.Invoke(_totalSizeInBytes);
            }
        }
    }

    /// <summary>
    /// Clears the issue flag, notifies retry listeners, then runs the full flow again starting from
    /// the download info; the failed run's temp paths were already deleted and cleared by
    /// CleanupTempFiles.
    /// </summary>
    public Task RetryAsync()
    {
        HasIssue = false;
        TaskRetrying?.Invoke();
        return CreateAndStartAsync();
    }

    /// <summary>
    /// After a failure no download is running, so the task reports cancellation itself. Otherwise
    /// cancelling the token makes the running flow throw OperationCanceledException, whose handler
    /// deletes temp files and raises TaskCancelled.
    /// </summary>
    public Task CancelAsync()
    {
        if (HasIssue)
        {
            TaskCancelled?.Invoke(this);
        }
        else
        {
            _cancellationTokenSource.Cancel();
        }

        return Task.CompletedTask;
    }

    /// <summary>
    /// Pausing is not supported and CanPause stays false, so both calls complete without doing
    /// anything.
    /// </summary>
    public Task ResumeAsync()
    {
        return Task.CompletedTask;
    }

    public Task PauseAsync()
    {
        return Task.CompletedTask;
    }

    /// <summary>
    /// Re-raises the current indeterminate state so subscribers attached after construction receive
    /// it, because the setter fires only on a change.
    /// </summary>
    public Task StartAsync()
    {
        IsIndeterminateChanged?.Invoke(IsIndeterminate);
        return CreateAndStartAsync();
    }

    /// <summary>
    /// Runs the whole download and import. No download starts until every data file has been sized
    /// and every download planned, so the task leaves its indeterminate state with a known total.
    /// Exceptions are split into cancellation, WebException and everything else; all three delete
    /// recorded temp files, and the two failure paths set HasIssue and CanCancel so the task can be
    /// retried or dismissed.
    /// </summary>
    private async Task CreateAndStartAsync()
    {
        try
        {
            IsIndeterminate = true;

            // Video clip info comes from the repository, data file info from a freshly created API
            // client; both are fetched before the empty check below.
            var recordingDownloadInfo = await _obvaNexRepository.GetRecordingDownloadInfo(_recordingDto.Id);
            var dataFilesDownloadInfos = await _obvaNexRepository.CreateApiClient().GetDataFilesDownloadInfoForRecordingAsync(_recordingDto.Id);

            // A recording with no video clips ends here: the status is updated, but neither
            // TaskCompleted nor TaskFailed is raised, and nothing has been written to the temp
            // folder yet.
            if (recordingDownloadInfo.VideoClips.Count == 0)
            {
                StatusChanged?.Invoke(this, "No video clips in recording");
                return;
            }

            // Each file gets its own child progress from this collator; their reports are combined
            // into _progressReporter, each mapped through DataReceiveProgress.
            var jobProgressCollator = new JobProgressCollator<IDataReceiveProgress, IDataReceiveProgress>(_progressReporter, 
                                progress => new DataReceiveProgress(progress)
                            );
            var transferEstimationObservable = _progressReporter.CreateTransferEstimationObservable();

            var client = new FileDownloadServiceHttpClientWin32();
            // The subscription forwards transfer estimates to DownloadProgressChanged and is
            // disposed when the block ends, including when an exception leaves it.
            using (transferEstimationObservable.Subscribe(DownloadProgressChanged))
            {
                var downloadTasks = new List<Task>();
                var downloadInfos = new List<DownloadInfo>();
                var dataFilesDownloadPaths = new List<(DataFileType dataFileType, FileInfo fileInfo, string deviceId, string layoutDeviceId)>();

                long totalSize = 0;

                // Data files are planned first: each gets a checked temp path, a size query and a
                // child progress seeded with its expected size.
                foreach (var dataFileDownloadInfo in dataFilesDownloadInfos.Data)
                {
                    var downloadFilePath = GetTempDownloadFile(_applicationPaths.TempDir.FullName,
                        dataFileDownloadInfo.OriginalFileName);
                    _tempFilePaths.Add(downloadFilePath.FullName);
                    
                    // A size the server cannot report is logged and counted as zero, both in the
                    // total and in that file's initial progress.
                    var contentLength = await HttpClient.GetContentLength(new Uri(dataFileDownloadInfo.DownloadUrl), _cancellationTokenSource.Token);
                    if (!contentLength.HasValue)
                    {
                        Log.Warn($"Unable to get filesize for file at url");
                    }
                    else
                    {
                        totalSize += contentLength.Value;
                    }

                    // Each child progress first reports zero bytes received of its expected size,
                    // so its size is announced before its download begins.
                    var progress = jobProgressCollator.CreateProgress($"Download data file: {dataFileDownloadInfo.OriginalFileName}");
                    ((IProgress<IDataReceiveProgress>)progress).Report(new InitialDataReceiveProgress(contentLength ?? 0));
                    
                    var downloadInfo = new DownloadInfo(new Uri(dataFileDownloadInfo.DownloadUrl),
                        new FileInfo(downloadFilePath.FullName), [],
                        progress);
                    downloadInfos.Add(downloadInfo);

                    // The data file type and device ids travel with the temp path so
                    // CreateTakeAsync can attach the file to the right part of the take.
                    dataFilesDownloadPaths.Add((dataFileDownloadInfo.DataFileType, downloadFilePath,
                        dataFileDownloadInfo.DeviceId, dataFileDownloadInfo.LayoutDeviceId));
                }

                var downloadedFilePaths = new Dictionary<FileInfo, VideoClipAccessDto>();
                // Only the first downloadable video of each clip is fetched; a clip with none is
                // skipped and never appears in downloadedFilePaths.
                foreach (var videoClip in recordingDownloadInfo.VideoClips)
                {
                    var videoClipAccessDto = videoClip;
                    var videoFile = videoClipAccessDto.DownloadableVideos.FirstOrDefault();
                    if (videoFile != null)
                    {
                        var downloadUrl = videoFile.DownloadUrl;

                        // An empty original name is replaced with a random name, which still
                        // passes the temp path check.
                        var originalFileName = string.IsNullOrEmpty(videoClipAccessDto.OriginalFileName)
                            ? Path.GetRandomFileName()
                            : videoClipAccessDto.OriginalFileName;
                        var downloadFilePath = GetTempDownloadFile(_applicationPaths.TempDir.FullName, originalFileName);
                        _tempFilePaths.Add(downloadFilePath.FullName);

                        // Unlike data files, the video size is read from the download info instead
                        // of being asked of the server.
                        totalSize += videoFile.FileSizeBytes;
                        
                        var progress = jobProgressCollator.CreateProgress($"Download video clip: {videoClip.VideoClipId}");
                        ((IProgress<IDataReceiveProgress>)progress).Report(new InitialDataReceiveProgress(videoFile.FileSizeBytes));

                        var downloadInfo = new DownloadInfo(new Uri(downloadUrl),
                            new FileInfo(downloadFilePath.FullName), [],
                            progress);

                        downloadInfos.Add(downloadInfo);

                        // Maps each temp file to its clip so the clip id can later be matched
                        // against the recording's clip list.
                        downloadedFilePaths.Add(downloadFilePath, videoClip);
                    }
                }

                // Sizes are known now. A 2,000,000 byte data file plus a 48,000,000 byte video
                // give TotalSizeInBytes 50,000,000; if every size was unknown the total stays
                // unset.
                IsIndeterminate = false;

                if (totalSize > 0)
                {
                    TotalSizeInBytes = totalSize;
                }
                
                // All downloads start together, each with its own child progress and the shared
                // token; FileMode.Create overwrites any leftover file at the same temp path.
                downloadTasks.AddRange(downloadInfos.Select(downloadInfo => client.DownloadFileAsync(downloadInfo.Url,
                    downloadInfo.File, [], FileMode.Create, downloadInfo.Progress,
                    _cancellationTokenSource.Token)));

                // WhenAll waits for every download and rethrows if any failed. The check after it
                // sends a cancellation that arrived without an exception to the cancel handler
                // before any take is created.
                await Task.WhenAll(downloadTasks);
                _cancellationTokenSource.Token.ThrowIfCancellationRequested();

                // Check for mp4 in case not sent back correctly in send mode
                foreach (var kvp in downloadedFilePaths.ToDictionary(e => e.Key, e => e.Value))
                {
                    // Looping over a copy lets the body remove and re-add entries in
                    // downloadedFilePaths, which would throw if done while enumerating the
                    // dictionary itself.
                    var fileInfoWithoutExtension = kvp.Key;
                    
                    var mediaInfo = new MediaInfoHelper(fileInfoWithoutExtension);
                    // The extension read from the file's media info wins, and a null result keeps
                    // the current one; a temp file named clip that is detected as mp4 becomes
                    // clip.mp4.
                    var fileExtension = mediaInfo.GetFileExtension() ?? fileInfoWithoutExtension.Extension;

                    var newFile = new FileInfo(Path.ChangeExtension(fileInfoWithoutExtension.FullName, fileExtension));
                    // Refresh updates the new FileInfo's cached state once the file is at its new
                    // path.
                    fileInfoWithoutExtension.MoveToWithData(newFile);
                    newFile.Refresh();
                    
                    // The key is swapped so later steps see the renamed file, still paired with
                    // the same clip.
                    downloadedFilePaths.Remove(fileInfoWithoutExtension);
                    downloadedFilePaths.Add(newFile, kvp.Value);
                }

                await CreateTakeAsync(downloadedFilePaths, dataFilesDownloadPaths);
            }
            
            // Reached only after the take is saved; progress is set to 100 because the last
            // estimate is truncated and may sit below it.
            Progress = 100;
            HasIssue = false;
            TaskCompleted?.Invoke(this, "");
            Log.Info("Success");
        }
        catch (OperationCanceledException)
        {
            // Cancellation from the token, whether thrown by a download or by the explicit check,
            // lands here; no issue is flagged, so the task simply ends as cancelled.
            CleanupTempFiles();
            
            TaskCancelled?.Invoke(this);
            Log.Info("Canceled task");
        }
        catch (WebException e)
        {
            // Only WebException gets the server message; every other exception type falls to the
            // general handler below.
            CleanupTempFiles();
            
            var message =
                "Unable to communicate with server. Please try again later";
            HasIssue = true;
            CanCancel = true;
            TaskFailed?.Invoke(this, message, "");
            Log.Warn(e, "Failed");
        }
        catch (Exception e)
        {
            // Any other error, including ones thrown inside CreateTakeAsync after files were moved
            // out of temp, ends the task as failed and retryable.
            CleanupTempFiles();
            
            HasIssue = true;
            CanCancel = true;
            TaskFailed?.Invoke(this, "Download failed", "");
            Log.Error(e, "Failed");
        }
    }
    
    /// <summary>
    /// Builds a temp path from a server-supplied name and rejects names that resolve to the temp
    /// folder itself or outside it. With temp C:\Temp, a.mp4 gives relative a.mp4 and is accepted;
    /// ..\a.mp4 gives ..\a.mp4 and is rejected; an empty name gives . and is rejected; a rooted
    /// name on another drive stays rooted and is rejected. The InvalidOperationException thrown
    /// here fails the task.
    /// </summary>
    private static FileInfo GetTempDownloadFile(string tempDirPath, string fileName)
    {
        var baseDir = Path.GetFullPath(tempDirPath);
        var fullPath = Path.GetFullPath(Path.Combine(baseDir, fileName));
        var relativePath = Path.GetRelativePath(baseDir, fullPath);
        if (relativePath == "." || relativePath == ".." ||
            relativePath.StartsWith(".." + Path.DirectorySeparatorChar) ||
            Path.IsPathRooted(relativePath))
        {
            throw new InvalidOperationException($"Invalid file name for download: {fileName}");
        }

        return new FileInfo(fullPath);
    }

    /// <summary>
    /// Deletes each recorded temp file that still exists; a failure on one file is logged and the
    /// rest are still tried. The list is cleared afterwards so a retry starts empty.
    /// </summary>
    private void CleanupTempFiles()
    {
        foreach (var tempFilePath in _tempFilePaths)
        {
            try
            {
                if (File.Exists(tempFilePath))
                {
                    File.Delete(tempFilePath);
                }
            }
            catch (Exception e)
            {
                Log.Warn(e, $"Failed to clean up temp file: {tempFilePath}");
            }
        }

        _tempFilePaths.Clear();
    }

    /// <summary>
    /// Builds and stores the take. A new instruction session is created and flushed first, because
    /// its date names the session folder. Files are moved out of temp, not copied. Video problems
    /// such as an unmatched clip id or a thumbnail failure propagate and fail the task, while data
    /// file problems are only logged.
    /// </summary>
    private async Task CreateTakeAsync(Dictionary<FileInfo, VideoClipAccessDto> downloadedFilePaths,
        List<(DataFileType dataFileType, FileInfo fileInfo, string deviceId, string layoutDeviceId)> dataFiles)
    {
        // The sensor plate version falls back to 0 when the recording has none; OnlineID links the
        // take to the recording it came from.
        var take = new Take
        {
            Data = new HardwareData { SensorPlate = new SensorPlateData { Version = _recordingDto.SensorPlateVersion ?? 0 } },
            OnlineID = _recordingDto.Id
        };

        var studentSession = await _unitOfWork.DoAsync(db => db.CreateSessionForStudent(_student.Id,
            SessionTypeEnum.Instruction,
            date: null), SessionFlushAction.Flush).ConfigureAwait(false);
        
        // The session folder is built from the truncated student name, the birth year and the new
        // session's date.
        var sessionFolderName = FileStorageService.TruncateFullStudentName(_student.FullName);
        var sessionFolderPath = _fileStorageService.GetAndCreateStudentSessionFolder(sessionFolderName,
            _student.BirthYear, studentSession.Date);
        
        foreach (var downloadedFilePath in downloadedFilePaths)
        {
            // First throws InvalidOperationException when the recording lacks a clip with this id,
            // which fails the whole task.
            var videoClipInfoDto = _recordingDto.VideoClips.First(c =>
                c.Id == downloadedFilePath.Value.VideoClipId);
            // Camera brand and position become the clip's name and angle, and the path returned by
            // the move becomes its video path.
            var newVideoClip = new VideoClip
            {
                Name = videoClipInfoDto.CameraBrand,
                Angle = videoClipInfoDto.CameraPositionName,
                VideoFilePathAbsolute = MoveImportFileFromTempToSessionFolder(downloadedFilePath.Key,
                    sessionFolderPath.FullName)
            };
            
            var cameraType = videoClipInfoDto.CameraType;
            // A camera type whose name does not parse as a video source type yields Unknown
            // instead of an error.
            newVideoClip.SourceType = ConvertStringToVideoSourceTypeOrDefault(cameraType.ToString(), VideoSourceTypeEnum.Unknown); // Normal: 095's VideoSourceTypeEnum has no such member

            // The generator is disposed in finally, and only if it implements IDisposable.
            var ffThumbnailGenerator = new MelraLin.Video.FFmpeg.FFThumbnailGenerator();
            try
            {
                // The thumbnail path is assigned to the clip only after the thumbnail has been
                // created there.
                var thumbnailFilePathAbsolute = newVideoClip.GetDefaultThumbnailFileName(".jpg");
            
                await ffThumbnailGenerator.CreateThumbnailAsync(new FileInfo(newVideoClip.VideoFilePathAbsolute),
                    new FileInfo(thumbnailFilePathAbsolute), 1).ConfigureAwait(false);

                newVideoClip.ThumbnailFilePathAbsolute = thumbnailFilePathAbsolute;
            }
            finally
            {
                (ffThumbnailGenerator as IDisposable)?.Dispose();
            }
            
            take.Data.Videos.Add(newVideoClip);
        }

        // Launch monitor values are copied only when the recording has them; trajectories go to
        // separate files, while the stroke holds the single values.
        if (_recordingDto.LaunchMonitorData != null)
        {
            var launchMonitorData = new LaunchMonitorData();
            var stroke = new StrokeData();
            
            // Each trajectory list, when present, is copied point by point into domain points and
            // written by the take data service, keyed by student, session date and recording time;
            // only the returned file path is kept.
            if (_recordingDto.LaunchMonitorData.BallTrajectoryPoints is not null)
            {
                var trajectoryPoints = _recordingDto.LaunchMonitorData.BallTrajectoryPoints.Select(b => new BallTrajectoryPoint
                {
                    Time = b.Time,
                    X = b.X,
                    Y = b.Y,
                    Z = b.Z
                }).ToList();
                launchMonitorData.BallTrajectoryFilePathAbsolute =
                    _takeDataFilesService.SaveBallTrajectoryToFile(_student, studentSession.Date,
                        _recordingDto.RecordedDateTime,
                        trajectoryPoints);    
            }

            if (_recordingDto.LaunchMonitorData.ClubTrajectoryPoints is not null)
            {
                var trajectoryPoints = _recordingDto.LaunchMonitorData.ClubTrajectoryPoints.Select(c => new ClubTrajectoryPoint
                {
                    Offset = c.Offset,
                    Speed = c.Speed,
                    X = c.X,
                    Time = c.Time,
                    Y = c.Y,
                    Z = c.Z
                }).ToList();
                launchMonitorData.ClubTrajectoryFilePathAbsolute =
                    _takeDataFilesService.SaveClubTrajectoryToFile(_student, studentSession.Date,
                        _recordingDto.RecordedDateTime,
                        trajectoryPoints);    
            }
            
            var launchMonitorDataDto = _recordingDto.LaunchMonitorData;
            launchMonitorData.DeviceType = launchMonitorDataDto.DeviceType.ToDomainLaunchMonitorType();
            // The ??= lines create each landing block on the new stroke. Every nullable landing
            // value falls back to its default, so a missing carry becomes 0 and a missing Valid
            // becomes false.
            stroke.LandingFlatImpact ??= new LandingData();
            stroke.LandingFlatImpact.Carry = launchMonitorDataDto.LandingFlatImpactCarry ?? default;
            stroke.LandingFlatImpact.HorizontalAngle = launchMonitorDataDto.LandingFlatImpactHorizontalAngle ?? default;
            stroke.LandingFlatImpact.Side = launchMonitorDataDto.LandingFlatImpactSide ?? default;
            stroke.LandingFlatImpact.Speed = launchMonitorDataDto.LandingFlatImpactSpeed ?? default;
            stroke.LandingFlatImpact.Time = launchMonitorDataDto.LandingFlatImpactTime ?? default;
            stroke.LandingFlatImpact.Valid = launchMonitorDataDto.LandingFlatImpactValid ?? default;
            stroke.LandingFlatImpact.VerticalAngle = launchMonitorDataDto.LandingFlatImpactVerticalAngle ?? default;
            stroke.LandingLastMeasured ??= new LandingData();
            stroke.LandingLastMeasured.Carry = launchMonitorDataDto.LandingLastMeasuredCarry ?? default;
            stroke.LandingLastMeasured.HorizontalAngle = launchMonitorDataDto.LandingLastMeasuredHorizontalAngle ?? default;
            stroke.LandingLastMeasured.Side = launchMonitorDataDto.LandingLastMeasuredSide ?? default;
            stroke.LandingLastMeasured.Speed = launchMonitorDataDto.LandingLastMeasuredSpeed ?? default;
            stroke.LandingLastMeasured.Time = launchMonitorDataDto.LandingLastMeasuredTime ?? default;
            stroke.LandingLastMeasured.Valid = launchMonitorDataDto.LandingLastMeasuredValid ?? default;
            stroke.LandingLastMeasured.VerticalAngle = launchMonitorDataDto.LandingLastMeasuredVerticalAngle ?? default;
            stroke.LandingTotal ??= new LandingData();
            stroke.LandingTotal.Carry = launchMonitorDataDto.LandingTotalCarry ?? default;
            stroke.LandingTotal.HorizontalAngle = launchMonitorDataDto.LandingTotalHorizontalAngle ?? default;
            stroke.LandingTotal.Side = launchMonitorDataDto.LandingTotalSide ?? default;
            stroke.LandingTotal.Speed = launchMonitorDataDto.LandingTotalSpeed ?? default;
            stroke.LandingTotal.Time = launchMonitorDataDto.LandingTotalTime ?? default;
            stroke.LandingTotal.Valid = launchMonitorDataDto.LandingTotalValid ?? default;
            stroke.LandingTotal.VerticalAngle = launchMonitorDataDto.LandingTotalVerticalAngle ?? default;
            stroke.LaunchData ??= new LaunchData();
            
            // Launch values are copied as they come, with no defaults applied.
            stroke.LaunchData.AttackAngle = launchMonitorDataDto.AttackAngle;
            stroke.LaunchData.BallHorizontalAngle = launchMonitorDataDto.BallHorizontalAngle;
            stroke.LaunchData.BallSpeed = launchMonitorDataDto.BallSpeed;
            stroke.LaunchData.BallVerticalAngle = launchMonitorDataDto.BallVerticalAngle;
            stroke.LaunchData.ClubPath = launchMonitorDataDto.ClubPath;
            stroke.LaunchData.ClubSpeed = launchMonitorDataDto.ClubSpeed;
            stroke.LaunchData.DynamicLoft = launchMonitorDataDto.DynamicLoft;
            stroke.LaunchData.FaceAngle = launchMonitorDataDto.FaceAngle;
            stroke.LaunchData.SmashFactor = launchMonitorDataDto.SmashFactor;
            stroke.LaunchData.SpinAxisHorizontal = launchMonitorDataDto.SpinAxisHorizontal;
            stroke.LaunchData.SpinAxisVertical = launchMonitorDataDto.SpinAxisVertical;
            stroke.LaunchData.SpinRate = launchMonitorDataDto.SpinRate;
            stroke.LaunchData.SwingPlaneHorizontal = launchMonitorDataDto.SwingPlaneHorizontal;
            stroke.LaunchData.SwingPlaneVertical = launchMonitorDataDto.SwingPlaneVertical;
            stroke.LaunchData.SidespinMagnitude = launchMonitorDataDto.SidespinMagnitude;
            stroke.LaunchData.BackspinMagnitude = launchMonitorDataDto.BackspinMagnitude;
            stroke.LaunchData.DCOR = launchMonitorDataDto.DCOR;
            stroke.LaunchData.ImpactElevation = launchMonitorDataDto.ImpactElevation;
            launchMonitorData.StrokeData = stroke;
            
            take.Data.LaunchMonitor = launchMonitorData;
        }

        // Each data file is moved into the session folder and attached according to its type; any
        // other type is not attached to the take.
        foreach (var dataFileDownloadInfo in dataFiles)
        {
            switch (dataFileDownloadInfo.dataFileType)
            {
                case DataFileType.ForcePlate:
                    // Force plate and pressure files keep their downloaded names and carry both
                    // the device id and the layout device id.
                    var forcePlateData = new ForceData
                    {
                        ForcePlateId = dataFileDownloadInfo.deviceId,
                        LayoutDeviceId = dataFileDownloadInfo.layoutDeviceId,
                        FilePathAbsolute = MoveImportFileFromTempToSessionFolder(dataFileDownloadInfo.fileInfo,
                            sessionFolderPath.FullName)
                    };
                    take.Data.ForcePlates.Add(forcePlateData);
                    break;
                case DataFileType.Pressure:
                    var pressureData = new PressureData
                    {
                        PressurePadId = dataFileDownloadInfo.deviceId,
                        LayoutDeviceId = dataFileDownloadInfo.layoutDeviceId,
                        FilePathAbsolute = MoveImportFileFromTempToSessionFolder(dataFileDownloadInfo.fileInfo,
                            sessionFolderPath.FullName)
                    };
                    take.Data.PressurePads.Add(pressureData);
                    break;
                case DataFileType.MotionCapture:
                    // This is a pbuf data file from motion capture device - ensure .pbuf extension
                    try
                    {
                        // Only the extension changes, so capture.bin becomes capture.pbuf in the
                        // session folder.
                        var fileNameWithoutExtension = Path.GetFileNameWithoutExtension(dataFileDownloadInfo.fileInfo.Name);
                        var fileNameWithPbufExtension = fileNameWithoutExtension + ".pbuf";
                        
                        var movedFilePath = MoveImportFileFromTempToSessionFolder(dataFileDownloadInfo.fileInfo,
                            sessionFolderPath.FullName, fileNameWithPbufExtension);
                        
                        // A null path means the move failed; the capture is then left out of the
                        // take. Any exception in this case is logged and the loop continues with
                        // the next file.
                        if (!string.IsNullOrEmpty(movedFilePath))
                        {
                            var motionCapture = new MotionCapture
                            {
                                DataFilePathAbsolute = movedFilePath
                            };
                            take.Data.MotionCaptures.Add(motionCapture);
                        }
                        else
                        {
                            Log.Warn($"Failed to move motion capture file to session folder: {dataFileDownloadInfo.fileInfo.FullName}");
                        }
                    }
                    catch (Exception ex)
                    {
                        Log.Error(ex, $"Failed to process/move motion capture data file from {dataFileDownloadInfo.fileInfo.FullName}");
                    }
                    break;
            }
        }

        // Bookmarks are set only when both phases are found; the first bookmark of each phase is
        // the one used.
        if (_recordingDto.Bookmarks != null)
        {
            var toBegin = _recordingDto.Bookmarks.FirstOrDefault(b => b.SwingPhase == DtoSwingPhases.TakeAway); // ToBegin: 052's DtoSwingPhases has no such member; the take-away starts the swing
            var impact = _recordingDto.Bookmarks.FirstOrDefault(b => b.SwingPhase == DtoSwingPhases.FollowThrough); // Impact: 052's DtoSwingPhases has no such member; the follow-through starts at impact
            
            if (toBegin is not null && impact is not null)
            {
                // Three points: the begin start, then the impact start twice.
                var bookmarks = new TimeSpan?[] { toBegin.Start, impact.Start, impact.Start };
                var bookmarksFactory = Analysis.Bookmarks.BookmarksFactory.Create(take.Activity, bookmarks); // showReleaseImpact: false dropped, 110's Create has no such parameter (3-point preset)
                take.SetBookmarks(bookmarksFactory);
            }
        }

        take.Session = studentSession;
        // A missing sport id falls back to the enum's default value.
        take.SportID = (MelraLin.DomainModel.Core.SportEnum?) _recordingDto.SportId ?? default;

        // TryParse also accepts numeric strings; a string that does not parse leaves Club unset,
        // so Iron7 parses while 7iron does not.
        if (Enum.TryParse<ClubType>(_recordingDto.ClubType, out var clubType))
        {
            take.Club = MapSharedClubTypeToIClub(clubType);
        }
        
        // Saves the take under the active instructor. MaxUsers must have a value here; a null one
        // throws InvalidOperationException and fails the task.
        await _unitOfWork.DoAsync(db => db.AddNewTakeAndCreateStudentAndSessionIfNotFound(_activeStudentService.ActiveInstructorId, take, _usersFlagsModel.MaxUsers!.Value), SessionFlushAction.Flush).ConfigureAwait(false);
    }
    
    /// <summary>
    /// Loads every club and returns the first whose type matches, narrowing woods and irons by a
    /// digit in the club name; for Iron7 that is the first iron whose name contains 7. All four
    /// wedge types pick the first wedge, and no match returns null. A value outside the named
    /// cases, such as a numeric string parsed into an undefined ClubType, throws
    /// ArgumentOutOfRangeException.
    /// </summary>
    private Club MapSharedClubTypeToIClub(ClubType clubType)
    {
        var clubs = _unitOfWork.DoReadOnly(db => db.GetAllClubs()).Cast<Club>().ToList();
        
        switch (clubType)
        {
            case ClubType.Unknown:
                return clubs.FirstOrDefault(c => c.Type == ClubTypeEnum.Unknown);
            case ClubType.Driver: 
                return clubs.FirstOrDefault(c => c.Type == ClubTypeEnum.Driver);
            case ClubType.Wood3:
                return clubs.FirstOrDefault(c => c.Type == ClubTypeEnum.FairwayWood && c.Name.Contains('3'));
            case ClubType.Wood5:
                return clubs.FirstOrDefault(c => c.Type == ClubTypeEnum.FairwayWood && c.Name.Contains('5'));
            case ClubType.Iron1:
                return clubs.FirstOrDefault(c => c.Type == ClubTypeEnum.Iron && c.Name.Contains('1'));
            case ClubType.Iron2:
                return clubs.FirstOrDefault(c => c.Type == ClubTypeEnum.Iron && c.Name.Contains('2'));
            case ClubType.Iron3:
                return clubs.FirstOrDefault(c => c.Type == ClubTypeEnum.Iron && c.Name.Contains('3'));
            case ClubType.Iron4:
                return clubs.FirstOrDefault(c => c.Type == ClubTypeEnum.Iron && c.Name.Contains('4'));
            case ClubType.Iron5:
                return clubs.FirstOrDefault(c => c.Type == ClubTypeEnum.Iron && c.Name.Contains('5'));
            case ClubType.Iron6:
                return clubs.FirstOrDefault(c => c.Type == ClubTypeEnum.Iron && c.Name.Contains('6'));
            case ClubType.Iron7:
                return clubs.FirstOrDefault(c => c.Type == ClubTypeEnum.Iron && c.Name.Contains('7'));
            case ClubType.Iron8:
                return clubs.FirstOrDefault(c => c.Type == ClubTypeEnum.Iron && c.Name.Contains('8'));
            case ClubType.Iron9:
                return clubs.FirstOrDefault(c => c.Type == ClubTypeEnum.Iron && c.Name.Contains('9'));
            case ClubType.PitchWedge:
                return clubs.FirstOrDefault(c => c.Type == ClubTypeEnum.Wedge);
            case ClubType.GapWedge:
                return clubs.FirstOrDefault(c => c.Type == ClubTypeEnum.Wedge);
            case ClubType.SandWedge:
                return clubs.FirstOrDefault(c => c.Type == ClubTypeEnum.Wedge);
            case ClubType.LobWedge:
                return clubs.FirstOrDefault(c => c.Type == ClubTypeEnum.Wedge);
            case ClubType.Putter:
                return clubs.FirstOrDefault(c => c.Type == ClubTypeEnum.Putter);
            case ClubType.Other:
                return clubs.FirstOrDefault(c => c.Type == ClubTypeEnum.Other);
                
            default:
                throw new ArgumentOutOfRangeException(nameof(clubType), clubType, null);
        }
    }

    /// <summary>
    /// Moves a temp file into the session folder and returns its new absolute path, or null when a
    /// step fails; errors are logged rather than thrown. The name is the override when given,
    /// otherwise the source name. If that name is already taken, an eight character suffix from a
    /// new Guid is added, so a.pbuf might become a_3f9c12ab.pbuf.
    /// </summary>
    private static string MoveImportFileFromTempToSessionFolder(FileInfo sourceDataFullFilePath,
        string sessionFolderPath, string? overrideNewFileName = null)
    {
        var newFilename = sourceDataFullFilePath.Name;
        try
        {
            // Refresh updates the cached file state, and AssertExists checks that the downloaded
            // file is actually there before anything is moved.
            sourceDataFullFilePath.Refresh();
            sourceDataFullFilePath.AssertExists();

            var fileName = overrideNewFileName ?? newFilename;
            string filePathAbsolute;
            
            filePathAbsolute = Path.Combine(sessionFolderPath, fileName);

            if (File.Exists(filePathAbsolute))
            {
                fileName = Path.GetFileNameWithoutExtension(fileName) + "_" + Guid.NewGuid().ToString("N").Substring(0, 8) + Path.GetExtension(fileName);
            }

            filePathAbsolute = Path.Combine(sessionFolderPath, fileName);

            try
            {
                try
                {
                    // A file can still exist at the suffixed path only on a suffix collision; it
                    // is deleted before the move.
                    if (File.Exists(filePathAbsolute))
                    {
                        File.Delete(filePathAbsolute);    
                    }
                }
                catch (Exception ex)
                {
                    Log.Error(ex, "File existed, but could not delete it. Ignoring it");
                    return filePathAbsolute;
                }
                
                sourceDataFullFilePath.MoveToWithData(new FileInfo(filePathAbsolute));

                return filePathAbsolute;
            }
            catch (Exception ex)
            {
                Log.Error(ex, "Failed to move data file from temp folder to session folder");
            }
        }
        catch (Exception ex)
        {
            Log.Error(ex, "Import of data file failed");
        }
        
        return null;
    }
    
    /// <summary>
    /// Parses case-insensitively; null, empty or unmatched text returns the given default. Numeric
    /// text also parses, because Enum.TryParse accepts it.
    /// </summary>
    private VideoSourceTypeEnum ConvertStringToVideoSourceTypeOrDefault(string value, VideoSourceTypeEnum defaultValue)
    {
        if (string.IsNullOrEmpty(value))
        {
            return defaultValue;
        }

        if (!Enum.TryParse<VideoSourceTypeEnum>(value, ignoreCase: true, out var result))
        {
            return defaultValue;
        }

        return result;
    }

    /// <summary>
    /// Turns the combined estimate into task state: a fraction of 0.426 becomes Progress 42,
    /// because the cast truncates. Remaining time and speed in kilobytes are stored, then the time
    /// and status events are raised.
    /// </summary>
    private void DownloadProgressChanged(TransferEstimationData<IDataReceiveProgress> transferEstimationData)
    {
        Progress = (int)(transferEstimationData.LastProgress.Progress() * 100);
        RemainingTime = transferEstimationData.TimeLeftEstimation;
        TransferSpeedInKilobytesPrSecond = (int)transferEstimationData.Speed.TotalKiloBytes;
        
        TimeRemainingChanged?.Invoke(RemainingTime);
        StatusChanged?.Invoke(this, "Downloading");
        ProgressChanged?.Invoke(Progress);      
    }
    
    /// <summary>
    /// Sent once per file before its download starts: nothing received yet and only the expected
    /// total, which is 0 when the size is unknown.
    /// </summary>
    private struct InitialDataReceiveProgress(long fileSizeBytes) : IDataReceiveProgress
    {
        public long BytesReceived => 0;

        public long TotalBytesReceived => 0;

        public long TotalBytesExpectedToReceive { get; } = fileSizeBytes;
    }

    /// <summary>
    /// Bundles what one download needs; the downloader is called with these values only after every
    /// download has been planned.
    /// </summary>
    private readonly struct DownloadInfo(
        Uri url,
        FileInfo file,
        Dictionary<string, string> headers,
        IProgress<IDataReceiveProgress> progress)
    {
        public Uri Url { get; } = url;

        public FileInfo File { get; } = file;

        private Dictionary<string, string> Headers { get; } = headers;

        public IProgress<IDataReceiveProgress> Progress { get; } = progress;
    }
}
