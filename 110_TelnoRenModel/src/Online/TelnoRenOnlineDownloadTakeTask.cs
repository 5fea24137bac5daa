/*
 * Downloads one online recording (its video clips and device data files) into the temp folder,
 * then imports them as a new take in the local database, reporting state through the task events a
 * task list observes. StartAsync and RetryAsync both run CreateAndStartAsync, which fetches
 * download info, registers each data file and each clip that has a downloadable video with a
 * progress collator feeding _progressReporter, downloads them concurrently, renames video files to
 * their detected extension and passes both path sets to CreateTakeAsync. CreateTakeAsync creates a
 * session, moves files into its folder, builds thumbnails, copies launch monitor values and
 * bookmarks, maps the club and saves the take. A failure sets HasIssue, after which CancelAsync
 * dismisses the task instead of signalling the token source.
 */
using System.Net;
using MelraLin.DomainModel.Core;
using MelraLin.DomainModel.Session;
using MelraLin.DomainModel.Video;
using MelraLin.Job.CompositeJob;
using MelraLin.MotionCatalyst.DomainModel.Entities;
using MelraLin.MotionCatalyst.DomainModel.Entities.LaunchMonitor;
using MelraLin.Networking;
using MelraLin.ObvaNex.Client.Repository;
using MelraLin.ObvaNex.Dto;
using MelraLin.Utils.Extensions;
using MelraLin.Video.FFmpeg;
using MelraLin.Video.MediaInfo;
using TelnoRen.Model.Analysis.Bookmarks;
using TelnoRen.Model.Interfaces;
using TelnoRen.Model.Interfaces.Entities.Extensions;
using TelnoRen.Model.Interfaces.FeatureFlags.Categories;
using TelnoRen.Model.Interfaces.Persistence.DB;
using TelnoRen.Model.Persistence.FileStorage;
using MotionCatalyst.Logging;
using TelnoRen.Utilities;
using ClubType = MelraLin.ObvaNex.Dto.Enums.ClubType;
using DataFileType = MelraLin.ObvaNex.Dto.Enums.DataFileType;

namespace TelnoRen.Model.Online;

/// <summary>
/// Background task that turns one RecordingDto into a local take; one instance serves one
/// recording, and a retry reruns the whole download on the same instance.
/// </summary>
public sealed class TelnoRenOnlineDownloadTakeTask : ITask, IDisposable {
    private readonly Installation.Info.IApplicationPaths _applicationPaths;
    private readonly RecordingDto _recordingDto;
    private readonly IStudentInfo _student;
    private readonly IActiveStudentService _activeStudentService;
    private readonly IObvaNexRepository _obvaNexRepository;
    /// <summary>
    /// Owned by this task and released in Dispose; CancelAsync signals it only while HasIssue is
    /// false.
    /// </summary>
    private readonly CancellationTokenSource _cancellationTokenSource = new();
    private readonly FileStorageService _fileStorageService;
    private readonly ITakeDataFilesService _takeDataFilesService;
    /// <summary>
    /// Sink for the combined per-file progress built in CreateAndStartAsync; its estimation
    /// observable drives DownloadProgressChanged.
    /// </summary>
    private readonly Progress<MelraLin.Networking.IDataReceiveProgress> _progressReporter;
    private readonly IDbRepository _repository;
    private readonly IUsersFlagsModel _usersFlagsModel;
    private bool _isIndeterminate;
    private int _progress;
    private bool _canCancel;
    private bool _canPause;
    /// <summary>
    /// Zero means the total is unknown; the TotalSizeInBytes property maps it to null.
    /// </summary>
    private long _totalSizeInBytes;

    private bool _isDisposed;

    /// <summary>
    /// Most dependencies are null-checked here, so a bad argument fails at construction rather than
    /// midway through a download; the task starts indeterminate and can be neither cancelled nor
    /// paused until a failure enables cancelling.
    /// </summary>
    public TelnoRenOnlineDownloadTakeTask(
        IActiveStudentService activeStudentService,
        IObvaNexRepository obvaNexRepository,
        Installation.Info.IApplicationPaths applicationPaths,
        RecordingDto recordingDto,
        ITakeDataFilesService takeDataFilesService,
        IStudentInfo student,
        IDbRepository repository,
        IUsersFlagsModel usersFlagsModel)
    {
        _activeStudentService = activeStudentService ?? throw new ArgumentNullException(nameof(activeStudentService));
        _obvaNexRepository = obvaNexRepository;
        _applicationPaths = applicationPaths;
        _recordingDto = recordingDto;
        _repository = repository ?? throw new ArgumentNullException(nameof(repository));
        _takeDataFilesService = takeDataFilesService ?? throw new ArgumentNullException(nameof(takeDataFilesService));
        _student = student ?? throw new ArgumentNullException(nameof(student));
        _usersFlagsModel = usersFlagsModel ?? throw new ArgumentNullException(nameof(usersFlagsModel));
        IsIndeterminate = true;
        Id = recordingDto.Id;
        CanCancel = false;
        CanPause = false;
        _progressReporter = new();
        // The title is fixed at construction, so a retry keeps the same name.
        TaskName = "Downloading recording (" + recordingDto.Title + ")";
        StatusChanged?.Invoke(this,"Downloading recording");
        // Built from the same application paths, so session folders sit under the installation's
        // storage layout.
        _fileStorageService = new FileStorageService(applicationPaths);
    }

    /// <summary>
    /// Safe to call more than once; the flag is set in finally so a throwing dispose is still not
    /// repeated.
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
    /// Raises ProgressChanged on every assignment, even when the value is unchanged.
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
    /// Raises IsIndeterminateChanged only on an actual change, so repeated assignments of the same
    /// value are silent.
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

    public TaskType Type => TaskType.DownloadTake;

    /// <summary>
    /// The getter hides a zero total as null and the setter stores null as zero. Example: after a
    /// total of 500, setting null stores 0, the getter returns null and no event fires, because
    /// TotalSizeChanged is raised only for positive totals.
    /// </summary>
    public long? TotalSizeInBytes
    {
        get => _totalSizeInBytes > 0 ? _totalSizeInBytes : null;
        private set
        {
            var newValue = value ?? 0;
            if (_totalSizeInBytes == newValue)
            {
                return;
            }

            _totalSizeInBytes = newValue;
            if (newValue > 0)
            {
                TotalSizeChanged?.Invoke(_totalSizeInBytes);
            }
        }
    }

    /// <summary>
    /// Unlike the events below it starts without a default handler, so it is null until someone
    /// subscribes and is invoked with a null check.
    /// </summary>
    public event Action TaskRetrying;
    /// <summary>
    /// Each of these events starts with an empty static handler, so invoking them never meets a
    /// null delegate unless every handler is removed.
    /// </summary>
    public event Action<ITask, string, string> TaskFailed = static (a,b,c)=>{};
    public event Action<ITask> TaskCancelled = static a => { };
    public event Action<ITask, string> TaskCompleted = static (a,b) => { };
    public event Action<int> ProgressChanged = static a => { };
    public event Action<ITask, string> StatusChanged = static (a,b) => { };
    public event Action<bool> IsIndeterminateChanged = static a => { };
    public event Action<bool> CanCancelChanged = static a => { };
    public event Action<bool> CanPauseChanged = static a => { };
    public event Action<TimeSpan> TimeRemainingChanged = static a => { };
    public event Action<int> UploadSpeedChanged = static a => { };
    public event Action<long> TotalSizeChanged = static a => { };

    /// <summary>
    /// Restarts from the beginning: download info is fetched again and every file is downloaded
    /// again with FileMode.Create, overwriting earlier temp files. HasIssue stays true until a run
    /// succeeds.
    /// </summary>
    public Task RetryAsync() {
        TaskRetrying?.Invoke();
        return CreateAndStartAsync();
    }

    /// <summary>
    /// After a failure nothing is running, so cancelling only tells listeners to drop the task;
    /// while a download runs it signals the token source instead.
    /// </summary>
    public Task CancelAsync() {
        if (HasIssue) {
            TaskCancelled?.Invoke(this);
        } else {
            _cancellationTokenSource.Cancel();
        }

        return Task.CompletedTask;
    }

    public Task ResumeAsync() {
        return Task.CompletedTask;
    }

    public Task PauseAsync() {
        return Task.CompletedTask;
    }

    /// <summary>
    /// Re-raises the current indeterminate state first, because the property setter fires only on
    /// change and listeners attached after construction would otherwise miss the initial true.
    /// </summary>
    public Task StartAsync() {
        IsIndeterminateChanged?.Invoke(IsIndeterminate);
        return CreateAndStartAsync();
    }

    /// <summary>
    /// Runs the whole download and import; every exception is caught here and turned into a
    /// cancelled or failed event, so the returned task does not fault for errors raised inside this
    /// try block.
    /// </summary>
    private async Task CreateAndStartAsync() {
        try {
            // Indeterminate until the file sizes are known, which matters again on a retry where
            // it was cleared.
            IsIndeterminate = true;

            var recordingDownloadInfo = await _obvaNexRepository.GetRecordingDownloadInfo(_recordingDto.Id);
            var dataDownloadInfos = await _obvaNexRepository.CreateApiClient().GetDataFilesDownloadInfoForRecordingAsync(_recordingDto.Id);

            // A recording without clips ends here without completed, failed or cancelled events,
            // and its data files are not downloaded either.
            if (recordingDownloadInfo.VideoClips.Count == 0) {
                StatusChanged?.Invoke(this,"No video clips in recording");
                return;
            }
            
            // Combines the per-file progress reports into one report on _progressReporter,
            // wrapping each in DataReceiveProgress.
            var jobProgressCollator = new JobProgressCollator<IDataReceiveProgress, IDataReceiveProgress>(
                _progressReporter, progress => new DataReceiveProgress(progress));

            // The subscription lasts until the using block ends, so progress updates stop before
            // the take is created and Progress is set to 100.
            using (_progressReporter.CreateTransferEstimationObservable().Subscribe(DownloadProgressChanged)) {
                var client = new FileDownloadServiceHttpClientWin32();

                var downloadTasks = new List<Task>();

                // temporary file path to be used for the DownloadInfo downloaded file
                var dataFilesDownloadPaths = new List<(DataFileType, FileInfo, string deviceId, string layoutDeviceId)>();

                var downloadInfos = new List<DownloadInfo>();

                // try to get files size for data files
                long totalSize = 0;
                foreach (var dataFileDownloadInfo in dataDownloadInfos.Data)
                {
                    // Each file lands in the temp folder under the bare name from ToLocalFileName,
                    // so a server name carrying directory parts cannot place it elsewhere.
                    var downloadFilePath = new FileInfo(System.IO.Path.Combine(_applicationPaths.TempDir.FullName, ToLocalFileName(dataFileDownloadInfo.OriginalFileName)));
                    // Sizes are queried one file at a time before any download starts; a missing
                    // size only logs a warning and counts as zero toward the total.
                    var fileSize = await HttpClient.GetContentLength(new Uri(dataFileDownloadInfo.DownloadUrl));
                    if (fileSize == null)
                    {
                        Log.Model.Warn("Unable to get filesize for file at url");
                    }else
                    {
                        totalSize += fileSize.Value;
                    }
                    var innerProgress = jobProgressCollator.CreateProgress($"Download data file: {dataFileDownloadInfo.OriginalFileName}");
                    // Announces the expected size with nothing received yet, so the collator knows
                    // this file's share before bytes arrive; an unknown size is announced as 0.
                    innerProgress.Report(new InitialDataReceiveProgress(fileSize ?? 0));
                    var downloadInfo = new DownloadInfo(new Uri(dataFileDownloadInfo.DownloadUrl), new FileInfo(downloadFilePath.FullName), new(), innerProgress);
                    downloadInfos.Add(downloadInfo);
                    // Remembers type, temp path and device ids in download order so
                    // CreateTakeAsync can file each one under the right device.
                    dataFilesDownloadPaths.Add((
                        dataFileDownloadInfo.DataFileType,
                        downloadFilePath,
                        dataFileDownloadInfo.DeviceId,
                        dataFileDownloadInfo.LayoutDeviceId));
                }

                // Add the downloaded file paths as key
                // value is the video clip data that can be used to associate with the downloaded files
                var downloadedFilePaths = new Dictionary<FileInfo, VideoClipAccessDto>();

                // try to get files size for video clips
                foreach (var videoClipWithVideo in recordingDownloadInfo.VideoClips) {
                    // Only the first downloadable video of a clip is fetched; a clip without one
                    // is skipped and ends up neither downloaded nor in the take.
                    var video = videoClipWithVideo.DownloadableVideos.FirstOrDefault();
                    if (video is not null) {
                        var uri = video.DownloadUrl;
                        var originalFileName = ToLocalFileName(videoClipWithVideo.OriginalFileName);
                        var downloadFilePath = new FileInfo(System.IO.Path.Combine(_applicationPaths.TempDir.FullName, originalFileName));
                        // Video sizes come from the recording info itself, so no extra request is
                        // needed for them.
                        totalSize += video.FileSizeBytes;

                        var innerProgress = jobProgressCollator.CreateProgress($"Download video clip: {videoClipWithVideo.VideoClipId}");
                        innerProgress.Report(new InitialDataReceiveProgress(video.FileSizeBytes));
                        var downloadInfo = new DownloadInfo(new Uri(uri), new FileInfo(downloadFilePath.FullName), new(), innerProgress);
                        downloadInfos.Add(downloadInfo);
                        // Keys are FileInfo objects, which compare by reference, so two clips with
                        // the same file name do not collide as keys here.
                        downloadedFilePaths.Add(downloadFilePath, videoClipWithVideo);
                    }
                }
                
                // Sizes are now as known as they will be; switching to determinate lets the bar
                // show percentages.
                IsIndeterminate = false;

                if (totalSize > 0) {
                    // Left unset when every size was unknown, so TotalSizeInBytes stays null.
                    TotalSizeInBytes = totalSize;
                }
                
                // All downloads start at once on one client; each reports to its own inner
                // progress from the collator.
                downloadTasks.AddRange(downloadInfos.Select(downloadInfo => client.DownloadFileAsync(downloadInfo.Url, downloadInfo.File, new(), FileMode.Create, downloadInfo.Progress)));

                // If any download throws, WhenAll rethrows after all finish and the catch blocks
                // below handle it, so no take is created.
                await Task.WhenAll(downloadTasks);

                // Iterates over a copy because the loop removes and adds keys, and changing a
                // Dictionary while enumerating it throws InvalidOperationException.
                foreach (var x in downloadedFilePaths.ToDictionary(e => e.Key, e => e.Value))
                {
                    // video clips are downloaded as random file names, we'll need to rename the file with proper extension to be able to open with VLC
                    var fileInfo = x.Key;
                    // Uses the extension MediaInfo detects from the content and falls back to the
                    // file's current extension; Path.ChangeExtension accepts it with or without a
                    // leading dot.
                    var fileExtension = new MediaInfoHelper(fileInfo).GetFileExtension()??fileInfo.Extension;
                    var targetFile = new FileInfo(System.IO.Path.ChangeExtension(fileInfo.FullName, fileExtension));
                    fileInfo.MoveToWithData(targetFile);
                    // Refresh makes the new FileInfo read the moved file's state rather than what
                    // it cached before the move.
                    targetFile.Refresh();
                    
                    // replace extension
                    downloadedFilePaths.Remove(fileInfo);
                    downloadedFilePaths.Add(targetFile, x.Value);
                }
                
                // Receives the renamed video paths, each still tied to its clip DTO, plus the data
                // file list built above.
                await CreateTakeAsync(downloadedFilePaths, dataFilesDownloadPaths);
            }

            // Reached only after the import succeeds; a retry that gets here clears HasIssue.
            Progress = 100;
            HasIssue = false;
            TaskCompleted?.Invoke(this, string.Empty);

            Log.Model.Info("Success");
        } catch (OperationCanceledException) {
            TaskCancelled?.Invoke(this);
            Log.Model.Info("Canceled task");
        } catch (WebException wex) {
            const string message = "Unable to communicate with server. Please try again later";
            HasIssue = true;
            CanCancel = true;
            TaskFailed?.Invoke(this, message, string.Empty);
            Log.Model.Warn(wex, "Failed");

        } catch (Exception ex) {
            HasIssue = true;
            CanCancel = true;
            TaskFailed?.Invoke(this, "Download failed", string.Empty);
            Log.Model.Error(ex, "Failed");
        }
    }

    /// <summary>
    /// Builds the take from downloaded files and recording metadata, then saves it through the
    /// repository. Files are moved into the new session folder as they are attached, so a failure
    /// partway leaves earlier files moved and no take saved.
    /// </summary>
    private async Task CreateTakeAsync(
        Dictionary<FileInfo, VideoClipAccessDto> downloadedFilePaths,
        List<(DataFileType, FileInfo, string, string layoutDeviceId)> dataFiles 
        ) {
        // A missing sensor plate version is stored as 0.
        var hardwareData = new HardwareData {
            SensorPlate = new() {
                Version = _recordingDto.SensorPlateVersion ?? 0
            }
        };

        Take take = new(hardwareData) {
            OnlineID = _recordingDto.Id,
        };
        // A new training session is created for every downloaded recording; its date also names
        // the session folder and the trajectory files.
        var currentSession = await _repository.DoAsync(
            db => db.CreateSessionForStudent(_student.id, SessionTypeEnum.Training)
        ).ConfigureAwait(false);
        DirectoryInfo currentSessionFolder =
            _fileStorageService.GetAndCreateStudentSessionFolder(
                FileStorageService.TruncateFullStudentName(_student.FullName), 
                _student.BirthYear,
                currentSession.Date
                );
        foreach (var downloadedFilePath in downloadedFilePaths) {
            // First throws when the clip id is not in the recording DTO, which aborts the import.
            var videoClip = _recordingDto.VideoClips.First(c => c.Id == downloadedFilePath.Value.VideoClipId);
            // SourceType goes through string parsing; interpolating CameraType turns null into an
            // empty string, which falls back to Unknown.
            var video = new VideoClip {
                Name = videoClip.CameraBrand,
                Angle = videoClip.CameraPositionName,
                SourceType = ConvertStringToVideoSourceTypeOrDefault($"{videoClip.CameraType}", VideoSourceTypeEnum.Unknown),
                VideoFilePath = MoveImportFileFromTempToSessionFolder(downloadedFilePath.Key, currentSessionFolder.FullName)
            };

            using FFThumbnailGenerator ffThumbnail = new();
            // The thumbnail is written next to whatever path GetDefaultThumbnailFileName derives
            // for the video, after VideoFilePath has been set.
            string thumbnailPath = video.GetDefaultThumbnailFileName();

            await ffThumbnail.CreateThumbnailAsync(
                new(video.VideoFilePath),
                new(thumbnailPath),
                1).ConfigureAwait(false);
            video.ThumbnailFilePath = thumbnailPath;
            
            hardwareData.Video.Add(video);
        }

        // Launch monitor values are copied only when the recording has them; otherwise the take
        // has no launch monitor block.
        if (_recordingDto.LaunchMonitorData != null) {
            LaunchMonitorData launchMonitorData = new();
            DBStrokeData dataStroke = new();
            if (_recordingDto.LaunchMonitorData.BallTrajectoryPoints != null) {
                var ballPoints = _recordingDto.LaunchMonitorData.BallTrajectoryPoints
                    .Select(b =>
                        new MelraLin.Collect.Core.LaunchMonitor.BallTrajectoryPoint() {
                            Time = b.Time,
                            X = b.X,
                            Y = b.Y,
                            Z = b.Z
                        }
                    ).ToList();

                // Trajectory points are written to files by the data files service and only the
                // resulting paths are stored on the take.
                launchMonitorData.BallTrajectoryFilePath =
                    _takeDataFilesService.SaveBallTrajectoryToFile(
                        _student, currentSession.Date, _recordingDto.RecordedDateTime, ballPoints);
            }

            if(_recordingDto.LaunchMonitorData.ClubTrajectoryPoints != null)
            {
                var clubPoints = _recordingDto.LaunchMonitorData.ClubTrajectoryPoints
                    .Select(c =>
                        new MelraLin.Collect.Core.LaunchMonitor.ClubTrajectoryPoint() {
                            Offset = c.Offset,
                            Speed = c.Speed,
                            X = c.X,
                            Time = c.Time,
                            Y = c.Y,
                            Z = c.Z
                        }
                    )
                    .ToList();
                
                launchMonitorData.ClubTrajectoryFilePath =
                    _takeDataFilesService.SaveClubTrajectoryToFile(
                        _student, currentSession.Date, _recordingDto.RecordedDateTime, clubPoints);
            }
            
            var lmd = _recordingDto.LaunchMonitorData;
            launchMonitorData.DeviceType = lmd.DeviceType;
            // Missing landing values become 0, and missing validity flags become false, so an
            // absent value reads as an invalid landing rather than a missing one.
            dataStroke.LandingFlatImpact.Carry = lmd.LandingFlatImpactCarry ?? 0;
            dataStroke.LandingFlatImpact.HorizontalAngle = lmd.LandingFlatImpactHorizontalAngle ?? 0;
            dataStroke.LandingFlatImpact.Side = lmd.LandingFlatImpactSide ?? 0;
            dataStroke.LandingFlatImpact.Speed = lmd.LandingFlatImpactSpeed ?? 0;
            dataStroke.LandingFlatImpact.Time = lmd.LandingFlatImpactTime ?? 0;
            dataStroke.LandingFlatImpact.Valid = lmd.LandingFlatImpactValid ?? false;
            dataStroke.LandingFlatImpact.VerticalAngle = lmd.LandingFlatImpactVerticalAngle ?? 0;
            dataStroke.LandingLastMeasured.Carry = lmd.LandingLastMeasuredCarry ?? 0;
            dataStroke.LandingLastMeasured.HorizontalAngle = lmd.LandingLastMeasuredHorizontalAngle ?? 0;
            dataStroke.LandingLastMeasured.Side = lmd.LandingLastMeasuredSide ?? 0;
            dataStroke.LandingLastMeasured.Speed = lmd.LandingLastMeasuredSpeed ?? 0;
            dataStroke.LandingLastMeasured.Time = lmd.LandingLastMeasuredTime ?? 0;
            dataStroke.LandingLastMeasured.Valid = lmd.LandingLastMeasuredValid ?? false;
            dataStroke.LandingLastMeasured.VerticalAngle = lmd.LandingLastMeasuredVerticalAngle ?? 0;
            dataStroke.LandingTotal.Carry = lmd.LandingTotalCarry ?? 0;
            dataStroke.LandingTotal.HorizontalAngle = lmd.LandingTotalHorizontalAngle ?? 0;
            dataStroke.LandingTotal.Side = lmd.LandingTotalSide ?? 0;
            dataStroke.LandingTotal.Speed = lmd.LandingTotalSpeed ?? 0;
            dataStroke.LandingTotal.Time = lmd.LandingTotalTime ?? 0;
            dataStroke.LandingTotal.Valid = lmd.LandingTotalValid ?? false;
            dataStroke.LandingTotal.VerticalAngle = lmd.LandingTotalVerticalAngle ?? 0;
            // Launch values are copied as they are, without defaults.
            dataStroke.LaunchData.AttackAngle = lmd.AttackAngle;
            dataStroke.LaunchData.BallHorizontalAngle = lmd.BallHorizontalAngle;
            dataStroke.LaunchData.BallSpeed = lmd.BallSpeed;
            dataStroke.LaunchData.BallVerticalAngle = lmd.BallVerticalAngle;
            dataStroke.LaunchData.ClubPath = lmd.ClubPath;
            dataStroke.LaunchData.ClubSpeed = lmd.ClubSpeed;
            dataStroke.LaunchData.DynamicLoft = lmd.DynamicLoft;
            dataStroke.LaunchData.FaceAngle = lmd.FaceAngle;
            dataStroke.LaunchData.SmashFactor = lmd.SmashFactor;
            dataStroke.LaunchData.SpinAxisHorizontal = lmd.SpinAxisHorizontal;
            dataStroke.LaunchData.SpinAxisVertical = lmd.SpinAxisVertical;
            dataStroke.LaunchData.SpinRate = lmd.SpinRate;
            dataStroke.LaunchData.SwingPlaneHorizontal = lmd.SwingPlaneHorizontal;
            dataStroke.LaunchData.SwingPlaneVertical = lmd.SwingPlaneVertical;
            dataStroke.LaunchData.SidespinMagnitude = lmd.SidespinMagnitude;
            dataStroke.LaunchData.BackspinMagnitude = lmd.BackspinMagnitude;
            dataStroke.LaunchData.DCOR = lmd.DCOR;
            dataStroke.LaunchData.ImpactElevation = lmd.ImpactElevation;
            launchMonitorData.StrokeData = dataStroke;
            hardwareData.LaunchMonitor = launchMonitorData;
        }
        
        // Data files are filed by type; any type not named here is skipped and its temp file stays
        // where it is.
        foreach ((DataFileType type, FileInfo fileInfo, string deviceId, string layoutDeviceId) in dataFiles) {
            switch (type) {
                case DataFileType.ForceData:
                    hardwareData.ForcePlates.Add(new ForceData() {
                        ForcePlateId = deviceId,
                        LayoutDeviceId = layoutDeviceId,
                        FilePath = MoveImportFileFromTempToSessionFolder(fileInfo, currentSessionFolder.FullName)
                    });
                    break;
                case DataFileType.PressureData:
                    hardwareData.PressurePads.Add(new PressureData() {
                        PressurePadId = deviceId,
                        LayoutDeviceId = layoutDeviceId,
                        FilePath = MoveImportFileFromTempToSessionFolder(fileInfo, currentSessionFolder.FullName)
                    });
                    break;
                case DataFileType.Vicon:
                    try {
                        // add pbuf so we can associate motion capture with take
                        string pbufFileName = $"{Path.GetFileNameWithoutExtension(fileInfo.Name)}.pbuf";
                        var movedMotionCaptureDataFilePath = MoveImportFileFromTempToSessionFolder(fileInfo, currentSessionFolder.FullName, overrideNewFileName: pbufFileName);

                        // A failed move returns null, so the motion capture is left out rather
                        // than pointing at a missing file.
                        if (!string.IsNullOrEmpty(movedMotionCaptureDataFilePath)) {
                            hardwareData.MotionCaptures.Add(new MotionCapture() {
                                DataFilePath = movedMotionCaptureDataFilePath
                            });
                        } else {
                            Log.Model.Warn($"Failed to move motion capture file to session folder: {fileInfo.FullName}");
                        }
                    } catch (Exception ex) {
                        Log.Model.Error(ex, $"Failed to process/move motion capture data file from {fileInfo.FullName}");
                    }

                    break;
            }
        }

        // add swing phases to take
        var sportId = _recordingDto.SportId ?? 0;
        // A missing sport id becomes 0 before the cast, so the take gets whatever SportEnum value
        // 0 is.
        var sportEnum = (SportEnum)sportId;
        
        if(_recordingDto.Bookmarks is not null)
        {
            // Only the first Address and first Impact bookmarks are used, and bookmarks are set
            // only when both exist.
            var address = _recordingDto.Bookmarks.FirstOrDefault(b => b.SwingPhase is DtoSwingPhases.Address);
            var impact = _recordingDto.Bookmarks.FirstOrDefault(b => b.SwingPhase is DtoSwingPhases.Impact);
            if (address is not null && impact is not null) {
                // Passes three start times, the address start and then the impact start twice.
                take.SetBookmarks(BookmarksFactory.Create(take.Activity, new TimeSpan?[] {
                    address.Start,
                    impact.Start,
                    impact.Start
                }, false));
            }
        }

        take.Session = currentSession;
        take.SportID = sportEnum;

        // Parsing is case-sensitive; a null or unrecognised club name leaves the take's club
        // unset.
        if (Enum.TryParse<ClubType>(_recordingDto.ClubType, out var clubType)) {
            take.Club = MapSharedClubTypeToIClub(clubType);
        }

        // Saving is the last step, so any earlier exception means no take is stored while moved
        // files stay in the session folder.
        await _repository.DoAsync(
            db => db.AddNewTakeAndCreateStudentAndSessionIfNotFound(
                _activeStudentService.ActiveInstructorId,
                take,
                _usersFlagsModel.MaxUsers.Value)
        ).ConfigureAwait(false);
    }

    /// <summary>
    /// Reads every club from the database on each call and picks the first one whose type, and for
    /// numbered clubs a digit in the name, matches. Example: TPGraphite27 selects the first
    /// MIF_Iron club whose name contains '7'. No match yields null; a ClubType not listed throws
    /// ArgumentOutOfRangeException, which fails the whole download.
    /// </summary>
    private Club MapSharedClubTypeToIClub(ClubType clubType) {
        var clubs = _repository
            .DoReadOnly(static db => db.GetAllClubs())
            .Cast<Club>()
            .ToList();

        return clubType switch {
            ClubType.AndersonClassic => clubs.FirstOrDefault(c => c.Type == ClubTypeEnum.MIF_Legacy),
            ClubType.AndersonMMS => clubs.FirstOrDefault(c => c.Type == ClubTypeEnum.Anderson),
            ClubType.AndersonMMSComp3 => clubs.FirstOrDefault(c => c.Type == ClubTypeEnum.MIF_Wood && c.Name.Contains('3')),
            ClubType.AndersonMMSComp5 => clubs.FirstOrDefault(c => c.Type == ClubTypeEnum.MIF_Wood && c.Name.Contains('5')),
            ClubType.TPGraphite21 => clubs.FirstOrDefault(c => c.Type == ClubTypeEnum.MIF_Iron && c.Name.Contains('1')),
            ClubType.TPGraphite22 => clubs.FirstOrDefault(c => c.Type == ClubTypeEnum.MIF_Iron && c.Name.Contains('2')),
            ClubType.TPGraphite23 => clubs.FirstOrDefault(c => c.Type == ClubTypeEnum.MIF_Iron && c.Name.Contains('3')),
            ClubType.TPGraphite24 => clubs.FirstOrDefault(c => c.Type == ClubTypeEnum.MIF_Iron && c.Name.Contains('4')),
            ClubType.TPGraphite25 => clubs.FirstOrDefault(c => c.Type == ClubTypeEnum.MIF_Iron && c.Name.Contains('5')),
            ClubType.TPGraphite26 => clubs.FirstOrDefault(c => c.Type == ClubTypeEnum.MIF_Iron && c.Name.Contains('6')),
            ClubType.TPGraphite27 => clubs.FirstOrDefault(c => c.Type == ClubTypeEnum.MIF_Iron && c.Name.Contains('7')),
            ClubType.TPGraphite28 => clubs.FirstOrDefault(c => c.Type == ClubTypeEnum.MIF_Iron && c.Name.Contains('8')),
            ClubType.TPGraphite29 => clubs.FirstOrDefault(c => c.Type == ClubTypeEnum.MIF_Iron && c.Name.Contains('9')),
            ClubType.TitleistGT_Woods => clubs.FirstOrDefault(c => c.Type == ClubTypeEnum.MIF_GT_Woods),
            ClubType.TitleistGT2_Woods => clubs.FirstOrDefault(c => c.Type == ClubTypeEnum.MIF_GT_Woods),
            ClubType.TitleistGT3_Woods => clubs.FirstOrDefault(c => c.Type == ClubTypeEnum.MIF_GT_Woods),
            ClubType.TitleistGT4_Woods => clubs.FirstOrDefault(c => c.Type == ClubTypeEnum.MIF_GT_Woods),
            ClubType.TitleistGT_Irons => clubs.FirstOrDefault(c => c.Type == ClubTypeEnum.MIF_GT_Irons),
            ClubType.BreakingElevation => clubs.FirstOrDefault(c => c.Type == ClubTypeEnum.MIF_BreakingElevation),
            _ => throw new ArgumentOutOfRangeException(nameof(clubType), clubType, null),
        };
    }

    /// <summary>
    /// Moves one temp file into the session folder and returns its new path, or null when the move
    /// fails; every error is logged rather than thrown.
    /// </summary>
    private static string MoveImportFileFromTempToSessionFolder(FileInfo sourceDataFullFilePath, string sessionFolderPath, string overrideNewFileName = null) {
        var fileName = sourceDataFullFilePath.Name;
        try {
            sourceDataFullFilePath.Refresh();
            // AssertExists runs inside the outer try, so a missing source is logged and the method
            // returns null.
            sourceDataFullFilePath.AssertExists();
            var newFileName = overrideNewFileName ?? fileName;
            var newFileNameWithSessionFolder = Path.Combine(sessionFolderPath, newFileName);
            var targetFile = new FileInfo(newFileNameWithSessionFolder);

            // add a random number to file name if an old session with the same start timestamp exists
            if (File.Exists(targetFile.FullName)) {
                newFileName = Path.GetFileNameWithoutExtension(newFileName) +
                              Random.Shared.Next(10000) + Path.GetExtension(newFileName);
                newFileNameWithSessionFolder = Path.Combine(sessionFolderPath, newFileName);
                targetFile = new(newFileNameWithSessionFolder);
            }

            try {
                // Clears the suffixed name only if it is taken too; if that delete fails the path
                // is returned without the file being moved.
                if (File.Exists(targetFile.FullName)) {
                    File.Delete(targetFile.FullName);
                }
            } catch (Exception ex) {
                Log.Model.Error(ex, "File existed, but could not delete it. Ignoring it");
                return targetFile.FullName;
            }

            try {
                // Returns the target path only after the move succeeds; a failed move falls
                // through to return null.
                sourceDataFullFilePath.MoveToWithData(targetFile);
                return targetFile.FullName;
            } catch (Exception ex) {
                Log.Model.Error(ex, "Failed to move data file from temp folder to session folder");
            }
        } catch (Exception ex) {
            Log.Model.Error(ex, "Import of data file failed");
        }

        return null;
    }

    /// <summary>
    /// Path.GetFileName drops any directory part, so "a/b/c.csv" gives "c.csv". Null or empty
    /// input, "." and ".." get a random name from Path.GetRandomFileName instead.
    /// </summary>
    private static string ToLocalFileName(string originalFileName) {
        var fileName = Path.GetFileName(originalFileName);
        return string.IsNullOrEmpty(fileName) || fileName == "." || fileName == ".."
            ? Path.GetRandomFileName()
            : fileName;
    }

    /// <summary>
    /// Parses case-insensitively; Enum.TryParse also accepts numeric strings, so "3" yields value 3
    /// even if no member has it.
    /// </summary>
    private VideoSourceTypeEnum ConvertStringToVideoSourceTypeOrDefault(string value, VideoSourceTypeEnum defaultValue) {
        if (string.IsNullOrEmpty(value)) {
            return defaultValue;
        }

        if (!Enum.TryParse<VideoSourceTypeEnum>(value, true, out var parsed)) {
            return defaultValue;
        }

        return parsed;
    }

    /// <summary>
    /// Maps an estimation update onto the task's properties. The progress is scaled by 100 and
    /// truncated by the int cast, so a fraction of 0.437 becomes 43; speed is likewise truncated to
    /// whole kilobytes per second.
    /// </summary>
    private void DownloadProgressChanged(TransferEstimationData<IDataReceiveProgress> transferEstimationData) {
        Progress = (int)(transferEstimationData.LastProgress.Progress() * 100);
        RemainingTime = transferEstimationData.TimeLeftEstimation;
        TransferSpeedInKilobytesPrSecond = (int)transferEstimationData.Speed.TotalKiloBytes;
        TimeRemainingChanged?.Invoke(RemainingTime);
        StatusChanged?.Invoke(this,"Downloading");
        ProgressChanged?.Invoke(Progress);
    }

    /// <summary>
    /// Shared by all instances and used only for the content length lookups made before
    /// downloading.
    /// </summary>
    private static readonly HttpClient HttpClient = new();

    /// <summary>
    /// First report per file: it carries the expected total with zero bytes received, so the
    /// collator can weigh files before transfer starts.
    /// </summary>
    private struct InitialDataReceiveProgress : IDataReceiveProgress
    {
        public InitialDataReceiveProgress(long fileSizeBytes)
            => TotalBytesExpectedToReceive = fileSizeBytes;
        public long BytesReceived => 0;

        public long TotalBytesReceived => 0;

        public long TotalBytesExpectedToReceive { get; }
    }

    /// <summary>
    /// Bundles what each download needs (source URL, target file, headers and the file's own
    /// progress sink) so all downloads can be started in one pass.
    /// </summary>
    private struct DownloadInfo
    {
        public DownloadInfo(
            Uri url,
            FileInfo file,
            Dictionary<string, string> headers,
            IProgress<MelraLin.Networking.IDataReceiveProgress> progress)
        {
            Url = url;
            File = file;
            Headers = headers;
            Progress = progress;
        }

        public Uri Url { get; }
        public FileInfo File { get; }
        private Dictionary<string, string> Headers { get; }
        public IProgress<IDataReceiveProgress> Progress { get; }
    }

}
