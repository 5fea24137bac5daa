/*
 * Wraps a video device's start scope as a motion-capture take source that works in three steps.
 * GatherDataAsync takes the frames for the take's time interval. SerializeDataAsync runs pose
 * detection on those frames and writes the keypoints to a temp file. SaveDataAsync moves that file
 * into the take's data location and records a MotionCapture entity. SerializeDataAsync expects the
 * TakeCaptureDataVideo made by the first step, and SaveDataAsync acts only on the file result of
 * the second. The capture duration comes from a parameters subscription that lives until Dispose.
 */
namespace TelnoRen.Model.Capture;

using MelraLin.Collect.Core.Video;
using MelraLin.DomainModel.Core;
using MelraLin.MotionCatalyst.DomainModel;
using MelraLin.MotionCatalyst.DomainModel.Entities;
using MelraLin.MotionCatalyst.DomainModel.Sports;
using MelraLin.MotionCatalyst.DomainModel.Video;
using MelraLin.Take.Export;
using MelraLin.Utils;
using MelraLin.Utils.Converters;
using MelraLin.Utils.Extensions;
using MelraLin.Utils.Types;
using MelraLin.Video.Core;
using MelraLin.Video.ML.Helpers;
using MelraLin.Video.ML.MotionCapture;
using MelraLin.Video.ML.PersonPose;
using MelraLin.Video.ML.PersonPose.DetectSkippingStrategies;
using MotionCatalyst.Logging;
using MotionCatalyst.Settings.Capture;
using MotionCatalyst.Settings.MotionDetection;
using TelnoRen.Model.Interfaces;
using TelnoRen.Model.Interfaces.Analysis.DataVisuals.MotionCapture;
using TelnoRen.Model.Interfaces.Capture;
using TelnoRen.Model.Interfaces.MotionDetect;
using TelnoRen.Model.Interfaces.Persistence.DB;
using TelnoRen.Model.Interfaces.Persistence.FileStorage;
using TelnoRen.Model.Persistence.FileStorage;
using TelnoRen.Utilities;
using TelnoRen.Utilities.Ref;
using System;
using System.Diagnostics;
using System.IO;
using System.Linq;
using System.Reactive.Linq;
using System.Threading;
using System.Threading.Tasks;

/// <summary>
/// One instance serves one video source for one take interval, fixed at construction.
/// </summary>
internal sealed class TakeCaptureSourceMotionCapture
: TakeCaptureSourceBase
{
    /// <summary>
    /// Holds the capture-parameters subscription so that Dispose can end it.
    /// </summary>
    private readonly DisposableGroup _cds = new([]);
    private readonly ICaptureSettings _captureSettings;
    private readonly DateTimeOffset _captureStart;
    private readonly ICaptureModelSourceVideo _source;
    private readonly TimeInterval _captureTimeInterval;
    private readonly IFileStorageService _fileStorageService;
    private readonly ITakeDataFilesService _takeDataFiles;
    private readonly IMotionCaptureService _motionCaptureService;
    private readonly IActiveStudentService _activeStudentService;
    private readonly PersonPoseDetectConfig _detectConfig;

    /// <summary>
    /// GatherDataAsync takes the scope from this reference, and Dispose disposes the reference
    /// itself.
    /// </summary>
    private Ref<IVideoDeviceStartScope> _startScope;
    /// <summary>
    /// Zero until CurrentCaptureParameters first emits; GatherDataAsync adds the capture timeout to
    /// it.
    /// </summary>
    private TimeSpan _captureDuration = TimeSpan.Zero;
    private bool _isDisposed;

    public TakeCaptureSourceMotionCapture(
        ICaptureModelSourceVideo source,
        Ref<IVideoDeviceStartScope> startScope,
        TimeInterval captureTimeInterval,
        IFileStorageService fileStorageService,
        ICaptureSettings captureSettings,
        IMotionCaptureSettingsModel motionCaptureSettingsModel,
        ITakeDataFilesService takeDataFiles,
        ICurrentCaptureParametersModel currentCaptureParametersModel,
        IMotionCaptureService motionCaptureService,
        ActivityEnum activity,
        IActiveStudentService activeStudentService
    )
    {
        // A default interval is rejected, with the parameter name used as the exception message.
        if (captureTimeInterval == default)
            throw new ArgumentException(nameof(captureTimeInterval));

        this._source = source;
        this._startScope = startScope;
        this._captureTimeInterval = captureTimeInterval;
        this._fileStorageService = fileStorageService;
        // Used only for the elapsed-seconds debug log in SaveDataAsync.
        this._captureStart = DateTimeOffset.Now;
        this._captureSettings = captureSettings;
        this._takeDataFiles = takeDataFiles;
        this._motionCaptureService = motionCaptureService;
        this._activeStudentService = activeStudentService;

        // Detection runs on every frame, and the person-selection strategy depends on the
        // activity. Both thresholds are read once here, so later settings changes do not reach
        // this instance.
        _detectConfig = new PersonPoseDetectConfig(
            new EveryFrameDetectionStrategy(),
            activity.ToSelectionStrategy(),
            motionCaptureSettingsModel.DetectionConfidenceThreshold.Value,
            motionCaptureSettingsModel.JointConfidenceThreshold.Value
        );

        // Keeps the newest capture duration in a field, so that a change arriving before
        // GatherDataAsync runs is still used.
        currentCaptureParametersModel.CurrentCaptureParameters
            .Subscribe(parameters =>
            {
                this._captureDuration = parameters.CaptureDuration;
            })
            .AddTo(_cds);

        // Emits the loading notice while the encoding models load and an empty string once they
        // have loaded.
        Info = source
            .MotionCaptureEncodingModel
            .IsLoading
            .Select(v => v
                ? "Motion Capture models are loading, please wait (up to 20 minutes...)"
                : string.Empty
            );
    }

    /// <summary>
    /// Also names this source in the empty-data log of SerializeDataAsync.
    /// </summary>
    public override string Identifier => $"Motion Capture {this._source.VideoDevice.VideoSource.ToStringId()}";

    public override IObservable<string> Info { get; }

    public override string Name => $"Motion Capture ({this._source.VideoDevice.VideoSource.AngleOrName})";

    public override string DetailedName => $"Motion Capture {this._source.VideoDevice.VideoSource.Name}";

    public override bool SupportsProgress => true;

    public override async Task<ITakeCaptureData> GatherDataAsync(IProgress<TimeSpan> gatherProgressDuration, IProgress<double> gatherProgress, CancellationToken cancellationToken)
    {
        using var linkedCts = CancellationTokenSource.CreateLinkedTokenSource(cancellationToken);

        try
        {
            var scope = this._startScope.Value;
            scope = Interlocked.Exchange(ref scope, null);

            // Without a scope there is nothing to request frames from, so the take fails with
            // FailedToGatherData.
            if (scope is null)
            {
                throw new TakeCaptureException(reason: TakeCaptureExceptionReasonEnum.FailedToGatherData);
            }

            if (scope.BufferPool is null)
            {
                throw new InvalidOperationException("StartScope.BufferSink was null");
            }

            // The scope is disposed when this block ends, whether the frame request succeeds or
            // throws.
            using (scope)
            {
                // The wait covers the whole capture plus a grace period, for example 10 s duration
                // + 5 s timeout = 15 s.
                var totalCaptureTime = this._captureDuration + this._captureSettings.VideoCaptureTimeout;

                // The result is disposed when the method returns, so the returned data is built
                // from result.Share() rather than from the result itself.
                using var result = await scope.RequestVideoFramesForInterval(
                    this._captureTimeInterval,
                    totalCaptureTime,
                    linkedCts,
                    gatherProgressDuration,
                    gatherProgress
                ).ConfigureAwait(false);

                return new TakeCaptureDataVideo(
                    this._captureTimeInterval,
                    result.Share(),
                    []
                );
            }
        }
        catch (VideoException ex) when (ex.ErrorType == VideoErrorEnum.VideoSourceOutOfData)
        {
            // Only three VideoException error types are turned into take failures; any other error
            // type passes through unchanged.
            throw new TakeCaptureException(
                reason: TakeCaptureExceptionReasonEnum.MissingDataAtStart,
                innerException: ex
            );
        }
        catch (VideoException ex) when (ex.ErrorType == VideoErrorEnum.VideoDecodingFailed)
        {
            throw new TakeCaptureException(
                reason: TakeCaptureExceptionReasonEnum.FailedToGatherData,
                innerException: ex
            );
        }
        catch (VideoException ex) when (ex.ErrorType == VideoErrorEnum.TriggerCallbackTimeoutOccurred)
        {
            throw new TakeCaptureException(
                reason: TakeCaptureExceptionReasonEnum.TriggerCallbackTimeout,
                innerException: ex
            );
        }
    }

    /// <summary>
    /// Runs on the thread pool: it moves the serialized file to its final path, then records it on
    /// the hardware data.
    /// </summary>
    public override Task SaveDataAsync(ITakeSerializedData serializedData, Func<TypedLock<HardwareData>> dataHolderWriteScope, IStudentInfo student, IStudentOrGroupSession session, DateTime captureDate, IProgress<double> progress, CancellationToken ct)
    {
        return Task.Run(() =>
        {
            // TakeSerializedDataEmpty, returned when no keypoints were found, ends here, so no
            // file or entity is made.
            if (serializedData is not TakeSerializedDataFile file)
            {
                return;
            }

            var tempFile = file.File;
            // The final path depends on the session date, the student, the capture date and the
            // video source.
            var targetFile = this._takeDataFiles.GetMotionCaptureDataFilePath(
                sessionDate: session.Date,
                studentInfo: student,
                date: captureDate,
                videoSource: this._source.VideoDevice.VideoSource
            );
            // The directory is created before the move so that the move has a target folder.
            targetFile.Directory.Create();

            tempFile
                .MoveToWithData(targetFile);

            // The entity is added while the write scope is held and is linked both ways to the
            // hardware data.
            using (var hardware = dataHolderWriteScope())
            {
                var motionCapture = new MotionCapture
                {
                    DataFilePath = targetFile.FullName,
                    HardwareData = hardware.Resource,
                };
                hardware.Resource.MotionCaptures.Add(motionCapture);
            }

            // Measures from construction, so the logged time covers gathering, serializing and
            // saving.
            Log.Model.Debug($"MotionCapture complete at {(DateTimeOffset.Now - this._captureStart).TotalSeconds:#0.0} seconds.");
        }, ct);
    }

    public override async Task<ITakeSerializedData> SerializeDataAsync(ITakeCaptureData capturedData, IProgress<double> progress, DateTime captureStart, CancellationToken ct)
    {
        using var cts = CancellationTokenSource.CreateLinkedTokenSource(ct);

        // Throws InvalidCastException for anything but the video data that GatherDataAsync
        // returns.
        var videoCaptureData = (TakeCaptureDataVideo)capturedData;

        var tempFile = new FileInfo(this._fileStorageService.GetNewTempFilePath());

        // The name comes from the active student, not from the student later passed to
        // SaveDataAsync, and a null FullName throws.
        var studentInfo = this._activeStudentService.ActiveStudent;
        ArgumentNullException.ThrowIfNull(studentInfo.FullName);
        var tempFilename = FileStorageService.GetVideoClipFileName(
            studentName: studentInfo.FullName,
            videoSource: this._source.VideoDevice.VideoSource,
            captureStart: captureStart
        );
        // Runs pose detection over the shared frames with the fixed detect config and reports
        // progress as it goes.
        var motionCaptureData = await this._motionCaptureService.CaptureMotionDataForFrames(
                videoCaptureData.VideoCaptureData.Value.VideoFrames.Share(),
                tempFilename,
                captureStart,
                videoCaptureData.Duration,
                progress,
                this._detectConfig,
                ct
            ).ConfigureAwait(false);

        // With no keypoints there is nothing to save, and SaveDataAsync skips the empty result.
        if (motionCaptureData.Keypoints.Count == 0)
        {
            Log.Model.Debug($"Motion capture data is empty for {Identifier}.");
            return new TakeSerializedDataEmpty();
        }

        // save to file in background thread
        return new TakeSerializedDataFile(
            await Task.Run(() =>
            {
                // The file returned by the save call becomes the temp file that SaveDataAsync
                // later moves.
                return this._takeDataFiles.SaveMotionCaptureDataToFile(motionCaptureData, tempFile);
            }, ct).ConfigureAwait(false)
        );
    }

    public override void Dispose()
    {
        // Repeated calls return here, so Dispose may be called more than once.
        if (this._isDisposed)
        {
            return;
        }

        try
        {
            // If disposing the scope reference throws, the subscription group is not disposed, but
            // the object is still marked disposed.
            this._startScope.Dispose();
            this._cds.Dispose();
        }
        finally
        {
            this._isDisposed = true;
        }
    }
}
