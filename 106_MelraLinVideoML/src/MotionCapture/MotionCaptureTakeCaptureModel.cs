/*
 * Runs pose-based motion capture on each video clip of a take whose camera angle is allowed, and
 * stores the results on the take. ProcessMotionCapture builds one job per clip, each with its own
 * motion capture service. It runs all the jobs at once, merges their progress into an average and
 * their loading flags into one flag, and then saves each data file written as a new capture record
 * through the unit of work. Each job decodes the frames of its clip with an FFMS2 player, passes
 * them to its service and writes any non-empty result to a .pbuf file in the student session
 * folder.
 */
using System.Collections.Immutable;
using System.IO.Compression;
using System.Reactive;
using System.Reactive.Disposables;
using System.Reactive.Linq;
using System.Reactive.Subjects;
using MelraLin.Collect.Core.Video;
using MelraLin.MotionCatalyst.DomainModel.Analysis.DataVisuals.MotionCapture;
using MelraLin.MotionCatalyst.DomainModel.Entities.DataVisuals;
using MelraLin.MotionCatalyst.DomainModel.Entities.Videos;
using MelraLin.Video.Core;
using MelraLin.Video.Core.Playback;
using MelraLin.Video.FFMS2;
using MelraLin.Video.ML.Person;
using MelraLin.Video.ML.PersonPose;
using MelraLin.Video.ML.Pose;
using Microsoft.EntityFrameworkCore;
using MotionCatalyst.Logging;
using MotionCatalyst.Settings;
using Nito.Disposables;
using TelnoRen.Model.Interfaces.Wrappers;
using TelnoRen.Utilities.Ref;
using MelraLin.MotionCatalyst.Contexts.Interfaces;
using MelraLin.MotionCatalyst.Contexts.Interfaces.Persistence;
using MelraLin.MotionCatalyst.Services.Files.Interfaces;
using MelraLin.MotionCatalyst.Services.Files.Interfaces.FileStorage;
using MotionCaptureViz = MelraLin.MotionCatalyst.DomainModel.Entities.DataVisuals.MotionCapture;

namespace MelraLin.Video.ML.MotionCapture;

#nullable enable

public sealed class MotionCaptureTakeCaptureModel : IMotionCaptureTakeCaptureModel
{
    private readonly IMotionCaptureServiceFactory _motionCaptureServiceFactory;
    private readonly ISettingsModel _settingsModel;
    private readonly ITakeDataFilesService _takeDataFilesService;
    private readonly IFileStorageService _fileStorageService;
    private readonly IUnitOfWork _unitOfWork;
    private readonly IVideoPlayerFFMS2Factory _videoPlayerFactory;
    /// <summary>
    /// Starts as true, so subscribers see loading until the combined loading flag of the services
    /// first emits; after a call it keeps the last value pushed.
    /// </summary>
    private readonly BehaviorSubject<bool> _isLoading = new(true);
    private readonly BehaviorSubject<bool> _isProcessing = new(false);

    public MotionCaptureTakeCaptureModel(
        IMotionCaptureServiceFactory motionCaptureServiceFactory,
        ISettingsModel settingsModel,
        ITakeDataFilesService takeDataFilesService,
        IFileStorageService fileStorageService,
        IUnitOfWork unitOfWork,
        IVideoPlayerFFMS2Factory videoPlayerFactory)
    {
        _motionCaptureServiceFactory = motionCaptureServiceFactory;
        _settingsModel = settingsModel;
        _takeDataFilesService = takeDataFilesService;
        _fileStorageService = fileStorageService;
        _unitOfWork = unitOfWork;
        _videoPlayerFactory = videoPlayerFactory;
    }

    public IObservable<bool> IsLoading => _isLoading;

    public IObservable<bool> IsProcessing => _isProcessing;

    public async Task<bool> ProcessMotionCapture(
        ITakeWithData takeToProcess,
        PersonPoseDetectConfig detectConfig,
        IProgress<double> progress,
        CancellationToken ctsToken)
    {
        // Set before the try so that the finally block always clears it, on success, on a false
        // return, on cancellation or on an exception.
        _isProcessing.OnNext(true);
        try
        {
            var encodingModels = new List<MotionCaptureEncodingModel>();
            // encodingModels is filled as a side effect of the Select, so it is complete only once
            // ToList has run; the loading subscription below depends on that. Clips whose parsed
            // angle is not allowed get no job and no service. Each job gets a new service built
            // from the person detect model and batch size in settings, with the RTMPose_X_F32 pose
            // model.
            var videoJobs = await Task.Run(() => takeToProcess.Entity.Data.Videos
                .Where(clip => AllowedCameraAngles.Allowed((MelraLin.MotionCatalyst.DomainModel.Video.CameraAngleEnum)CameraAngleNameParseHelper.ParseCameraAngle(clip.Angle)))
                .Select(clip =>
                {
                    var motionService = _motionCaptureServiceFactory.CreateMotionCaptureService(
                        PersonDetectModelDefinition.FromEnum(_settingsModel.MotionCaptureSettings.PersonDetectModel),
                        PoseDetectModelDefinition.RTMPose_X_F32,
                        _settingsModel.MotionCaptureSettings.BatchSize);
                    encodingModels.Add(new MotionCaptureEncodingModel(motionService));
                    return new MotionCaptureVideoClipCaptureJob(takeToProcess, clip, motionService,
                        _takeDataFilesService, _fileStorageService, detectConfig, _videoPlayerFactory);
                })
                .ToList(), ctsToken).ConfigureAwait(false);

            // When no clip qualifies, the method returns false and nothing is saved.
            if (videoJobs == null || videoJobs.Count == 0)
                return false;

            // Disposing the composite at the end of the method disposes every job, and with it
            // each job's service and progress subject.
            using var jobDisposable = new CompositeDisposable(videoJobs);
            // CombineLatest emits the mean once every job has emitted, and each job's subject
            // starts at 0, so a value arrives at once; for example, jobs at 1.0, 0.5 and 0 report
            // 0.5.
            await using var processSub = videoJobs
                .Select(v => v.Progress)
                .CombineLatest(v => v.Average())
                .Subscribe(progress.Report)
                .ToAsyncDisposable();

            // The shared flag is true while any service still reports loading.
            await using var loadingSub = encodingModels.Select(v => v.IsLoading)
                .CombineLatest(v => v.Any(isLoading => isLoading))
                .Subscribe(isLoading => _isLoading.OnNext(isLoading))
                .ToAsyncDisposable();

            // All clips are processed at the same time; a job that throws makes the await throw.
            // The array holds one path or null per job, in job order.
            var resultsArr =
                await Task.Run(() => Task.WhenAll(videoJobs.Select(j => j.ProcessMotionCaptureForVideo(ctsToken))),
                    ctsToken).ConfigureAwait(false);

            // If every job returned null, nothing is persisted, yet the method still returns true.
            if (resultsArr.Any(path => path != null))
            {
                // Checked before the in-memory take and the database are changed, so a late
                // cancellation leaves both as they were.
                ctsToken.ThrowIfCancellationRequested();

                var newCaptures = new List<MotionCaptureViz>();
                foreach (var path in resultsArr.Where(path => path != null))
                {
                    var capture = new MotionCaptureViz
                    {
                        DataFilePathAbsolute = path!,
                        HardwareData = takeToProcess.Entity.Data
                    };
                    newCaptures.Add(capture);
                    // The in-memory take receives the new records too, so callers holding it see
                    // the captures without reloading.
                    takeToProcess.Entity.Data.MotionCaptures.Add(capture);
                }

                await _unitOfWork.DoAsync(
                    ctx =>
                    {
                        // A fresh tracked copy of the take is loaded by Id, with its captures and
                        // videos, and the changes are applied to it rather than to the caller's
                        // entity.
                        var trackedTake = ctx.Takes
                            .Include(t => t.Data)
                            .ThenInclude(d => d.MotionCaptures)
                            .Include(t => t.Data)
                            .ThenInclude(d => d.Videos)
                            .FirstOrDefault(t => t.Id == takeToProcess.Entity.Id);

                        var hw = trackedTake?.Data;
                        if (hw == null)
                        {
                            Log.Video.Warn(
                                "Mocap reprocess save skipped: Take {TakeId} not found or has no data",
                                takeToProcess.Entity.Id);
                            return;
                        }

                        // The collection is copied with ToList so that removing items does not
                        // change the collection being enumerated; every stored capture is dropped.
                        foreach (var existing in hw.MotionCaptures.ToList())
                            hw.MotionCaptures.Remove(existing);

                        foreach (var path in newCaptures)
                        {
                            // Only the records added above in this run, which have no Id yet, are
                            // copied onto the tracked take.
                            // Because of the removal above, earlier records are not kept.
                            if (path.Id == 0)
                                hw.MotionCaptures.Add(new MotionCaptureViz
                                {
                                    DataFilePathAbsolute = path!.DataFilePathAbsolute,
                                    HardwareData = hw,
                                });
                        }

                        // Copies the IsMotionCaptureEnabled flags that the jobs set on the
                        // in-memory clips onto the tracked clips, matched by Id; clips with no
                        // match are skipped.
                        foreach (var clip in takeToProcess.Entity.Data.Videos)
                        {
                            var trackedClip = hw.Videos.FirstOrDefault(v => v.Id == clip.Id);
                            if (trackedClip != null)
                                trackedClip.IsMotionCaptureEnabled = clip.IsMotionCaptureEnabled;
                        }
                    });
            }

            return true;
        }
        finally
        {
            _isProcessing.OnNext(false);
        }
    }

    /// <summary>
    /// Processes motion capture for a single video clip
    /// </summary>
    private sealed class MotionCaptureVideoClipCaptureJob : IDisposable
    {
        private readonly ITakeWithData _take;
        private readonly VideoClip _videoClip;
        private readonly IMotionCaptureService _motionCaptureService;
        private readonly ITakeDataFilesService _takeDataFilesService;
        private readonly IFileStorageService _fileStorageService;
        private readonly PersonPoseDetectConfig _detectConfig;
        private readonly IVideoPlayerFFMS2Factory _videoPlayerFactory;
        /// <summary>
        /// Starts at 0 and is fed by the service through ToProgress; it is disposed together with
        /// the job.
        /// </summary>
        private readonly BehaviorSubject<double> _progress = new(0);

        public MotionCaptureVideoClipCaptureJob(
            ITakeWithData take,
            VideoClip videoClip,
            IMotionCaptureService motionCaptureService,
            ITakeDataFilesService takeDataFilesService,
            IFileStorageService fileStorageService,
            PersonPoseDetectConfig detectConfig,
            IVideoPlayerFFMS2Factory videoPlayerFactory)
        {
            _take = take;
            _videoClip = videoClip;
            _motionCaptureService = motionCaptureService;
            _takeDataFilesService = takeDataFilesService;
            _fileStorageService = fileStorageService;
            _detectConfig = detectConfig;
            _videoPlayerFactory = videoPlayerFactory;
        }

        public IObservable<double> Progress => _progress;

        /// <summary>
        /// Returns null when no frames could be read or no keypoints were found; otherwise it
        /// returns the path of the written file.
        /// </summary>
        public async Task<string?> ProcessMotionCaptureForVideo(CancellationToken ct)
        {
            // The using releases this method's reference to the frame array once capture ends.
            using var videoFrames = GetVideoFramesFromClip(ct);
            if (!videoFrames.HasValue)
            {
                Log.Collect.Warn($"No video frames found for clip: {_videoClip.VideoFilePathAbsolute}");
                return null;
            }

            // The service gets its own shared reference to the frames, the clip's file name
            // without extension, the take date and the clip duration.
            var motionCaptureData = await _motionCaptureService.CaptureMotionDataForFrames(
                videoFrames.Value.Share(),
                Path.GetFileNameWithoutExtension(_videoClip.VideoFilePathAbsolute) ?? string.Empty,
                _take.Entity.Date,
                _videoClip.Duration,
                _progress.ToProgress(),
                _detectConfig,
                ct);

            if (motionCaptureData.Keypoints.Count == 0)
            {
                Log.Model.Debug($"Motion capture data is empty for {_videoClip.VideoFilePathAbsolute}.");
                return null;
            }

            var path = await WriteMotionCaptureDataFile(motionCaptureData, ct);
            // Sets the flag on the same VideoClip object held by the take, which
            // ProcessMotionCapture later copies to the database.
            _videoClip.IsMotionCaptureEnabled = true;
            return path;
        }

        private async Task<string> WriteMotionCaptureDataFile(
            MotionCaptureData motionCaptureData, CancellationToken ct)
        {
            var sessionDir = GetSessionDir();
            // The output file takes the video's base name with a .pbuf extension, so it lands in
            // the session folder next to other clips' data.
            var fileName = Path.GetFileNameWithoutExtension(_videoClip.VideoFilePathAbsolute) + ".pbuf";
            var fullFilePath = Path.Combine(sessionDir.FullName, fileName);

            await Task.Run(() => _takeDataFilesService.SaveMotionCaptureDataToFile(
                motionCaptureData,
                new FileInfo(fullFilePath)), ct);
            return fullFilePath;
        }

        DirectoryInfo GetSessionDir()
        {
            // C# concatenation treats null as empty, so a missing session or student yields a name
            // of a single space.
            var studentName = _take.Entity.Session?.Student?.FirstName + " " +
                              _take.Entity.Session?.Student?.LastName;
            // Without a session date, the current UTC time picks the folder.
            var sessionDate = _take.Entity.Session?.Date ?? DateTime.UtcNow;
            var sessionDir = _fileStorageService.GetAndCreateStudentSessionFolder(
                studentName,
                _take.Entity.Session?.Student?.BirthYear,
                sessionDate);
            return sessionDir;
        }

        /// <summary>
        /// Extracts video frames from the video clip using FFMS library
        /// </summary>
        private RefArray<IVideoFrame>? GetVideoFramesFromClip(CancellationToken ct)
        {
            // A blank path gives null, which the caller logs as no frames.
            if (string.IsNullOrWhiteSpace(_videoClip.VideoFilePathAbsolute))
            {
                return null;
            }

            using var player = _videoPlayerFactory.Create(new FileInfo(_videoClip.VideoFilePathAbsolute));
            // Load must run before FrameToTime is read; a null map means there is nothing to
            // iterate.
            player.Load(null, ct);
            if (player.FrameToTime == null)
                return null;

            // The array has one slot per frame entry; a slot stays unset when no frame is found at
            // its time. The using disposes this local reference after Share has produced the one
            // that is returned.
            using var result = new RefArray<IVideoFrame>(player.FrameToTime.Count);
            for (int i = 0; i < player.FrameToTime.Count; i++)
            {
                // Cancellation gives null instead of throwing, so the caller logs no frames and
                // returns null.
                if (ct.IsCancellationRequested)
                    return null;

                var frameTime = player.FrameToTime[i];
                // Each entry is a tick count, turned into a TimeSpan to fetch the nearest decoded
                // frame.
                var frame = player.GetFrameClosest(TimeSpan.FromTicks(frameTime));
                if (frame != null)
                {
                    result[i] = frame.Value;
                }
            }

            return result.Share();
        }

        /// <summary>
        /// Called through the CompositeDisposable in ProcessMotionCapture, after all jobs have
        /// finished or failed.
        /// </summary>
        public void Dispose()
        {
            _progress.Dispose();
            _motionCaptureService.Dispose();
        }
    }
}
