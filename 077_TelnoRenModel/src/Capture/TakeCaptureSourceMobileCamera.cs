/*
 * Captures a take from a mobile camera and turns it into serialized data that points at a video
 * file received from the phone. GatherDataAsync takes one of two paths. When the start scope has a
 * frame buffer pool, it pulls frames locally for the capture window and returns them along with a
 * file transfer task that is still pending. Otherwise it triggers capture on the device and waits
 * for the whole file transfer. SerializeDataAsync then turns either result into
 * MobileCameraSerializedData, awaiting the pending transfer on the buffered path. A transfer
 * timeout, a reported failure or a missing path gives data with no file instead of an exception,
 * but cancelling the caller's token during a transfer wait still throws.
 */
using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using System.Reactive.Subjects;
using System.Threading;
using System.Threading.Tasks;
using MelraLin.MotionCatalyst.DomainModel;
using MelraLin.MotionCatalyst.DomainModel.Entities;
using MelraLin.MotionCatalyst.DomainModel.Entities.Sessions;
using MelraLin.MotionCatalyst.DomainModel.Entities.Students;
using MelraLin.MotionCatalyst.DomainModel.Entities.Videos;
using MelraLin.MotionCatalyst.Services.Files.Interfaces.FileStorage;
using MelraLin.TimeLine;
using MelraLin.Utils;
using MelraLin.Utils.Types;
using MelraLin.Video.Core;
using MelraLin.Video.FFmpeg.Utils;
using MelraLin.Video.MobileCamera.Models;
using MelraLin.Video.MobileCamera.Protocol;
using MelraLin.Video.MobileCamera;
using MotionCatalyst.Logging;
using TelnoRen.Model.Interfaces;
using TelnoRen.Utilities.Ref;
using MelraLin.Collect.Core.Video;
using System.Reactive.Linq;

namespace TelnoRen.Model.Capture;

public sealed partial class TakeCaptureSourceMobileCamera : ITakeDataCaptureSource, IDisposable
{
    private readonly MobileDevice _device;
    private readonly MobileCameraService _service;
    private readonly IFileStorageService _fileStorageService;
    private readonly TimeInterval _captureTimeInterval;
    private readonly TimeSpan _captureTriggerTime;
    /// <summary>
    /// Optional; GatherDataAsync uses the local buffer path only when this ref's value exposes a
    /// non-null BufferPool.
    /// </summary>
    private readonly Ref<IVideoDeviceStartScope>? _startScope;
    /// <summary>
    /// Sinks that receive preview frames during playback of buffered captures; passed unchanged
    /// into MobileCameraCaptureDataHybrid.
    /// </summary>
    private readonly IReadOnlyList<IVideoSink> _sinksEncoding;
    /// <summary>
    /// Status text for the UI. BehaviorSubject replays the latest message to each new subscriber,
    /// so late subscribers still see the current state. It is disposed in Dispose, after which no
    /// further status can be pushed.
    /// </summary>
    private readonly BehaviorSubject<string> _info = new("Waiting for mobile camera...");
    private bool _isDisposed;

    /// <summary>
    /// The set comes from the platform, so which characters SanitizeFileName replaces depends on
    /// the operating system.
    /// </summary>
    private static readonly char[] InvalidFileNameChars = Path.GetInvalidFileNameChars();

      public TakeCaptureSourceMobileCamera(
        MobileDevice device,
        MobileCameraService service,
        IFileStorageService fileStorageService,
        TimeInterval captureTimeInterval,
        TimeSpan captureTriggerTime,
        Ref<IVideoDeviceStartScope>? startScope,
        IReadOnlyList<IVideoSink> sinksEncoding)
    {
        _device = device ?? throw new ArgumentNullException(nameof(device));
        _service = service ?? throw new ArgumentNullException(nameof(service));
        _fileStorageService = fileStorageService ?? throw new ArgumentNullException(nameof(fileStorageService));
        _captureTimeInterval = captureTimeInterval;
        _captureTriggerTime = captureTriggerTime;
        _startScope = startScope;
        _sinksEncoding = sinksEncoding;
    }

    public bool SupportsProgress => true;
    public string Name => _device.DeviceName;
    public string DetailedName => $"Mobile Camera: {_device.DeviceName}";
    public string Identifier => _device.DeviceId;
    /// <summary>
    /// AsObservable hides the subject, so consumers can read status updates but cannot push their
    /// own.
    /// </summary>
    public IObservable<string> Info => _info.AsObservable();

    public async Task<ITakeCaptureData> GatherDataAsync(
        IProgress<TimeSpan> gatherProgressDuration,
        IProgress<double> gatherProgress,
        CancellationToken cancellationToken)
    {
        Log.Video.Info($"GatherDataAsync started for {_device.DeviceName}");

        // Android path: we control the stream, so use local buffer (frame-accurate, progress feedback).
        if (_startScope?.Value is { BufferPool: not null })
            return await GatherFromLocalBufferAsync(gatherProgressDuration, gatherProgress, cancellationToken);

        // iOS path: the phone controls the stream, so wait for the file transfer.
        return await GatherFromiOSFileTransferAsync(gatherProgressDuration, gatherProgress, cancellationToken);
    }

    private async Task<ITakeCaptureData> GatherFromLocalBufferAsync(
        IProgress<TimeSpan>? gatherProgressDuration,
        IProgress<double>? gatherProgress,
        CancellationToken cancellationToken)
    {
        var startTime = DateTime.UtcNow;
        // A zero or negative planned duration falls back to a 6 second window, matching the
        // default in GatherFromiOSFileTransferAsync.
        var captureTime = _captureTimeInterval.Duration > TimeSpan.Zero
            ? _captureTimeInterval.Duration
            : TimeSpan.FromSeconds(6);

          // RunContinuationsAsynchronously keeps code that awaits this task from running inline
          // inside the service's event-raising thread. The result is the completed transfer, or
          // null when the phone reported a failure.
          var iOSFileTransferTcs = new TaskCompletionSource<FileTransferCompleteEventArgs?>(TaskCreationOptions.RunContinuationsAsynchronously);
          FileTransferFailedEventArgs? transferFailure = null;
          EventHandler<FileTransferCompleteEventArgs>? fileTransferHandler = null;
          EventHandler<FileTransferFailedEventArgs>? fileTransferFailedHandler = null;

        // Subscribe to receive iOS file transfer if it comes (optional, may not be needed for local buffer).
        // The transfer may complete in-flight while we're writing or capturing, so we don't dispose
        // the subscription but let it be disposed when the capture object is disposed.
          fileTransferHandler = (sender, e) =>
          {
              if (e.DeviceId == _device.DeviceId)
              {
                  Log.Video.Info($"iOS file transfer complete: {e.FilePath}");
                  iOSFileTransferTcs.TrySetResult(e);
              }
          };
          // Subscribes before any frames are drained, so a transfer that finishes during capture
          // still completes the task instead of being missed.
          _service.FileTransferComplete += fileTransferHandler;

          fileTransferFailedHandler = (sender, e) =>
          {
              if (e.DeviceId == _device.DeviceId)
              {
                  Log.Video.Warn($"iOS reported transfer failure ({e.Code}) for {_device.DeviceName}: {e.Message}");
                  // Only the first failure is kept. Later failures for the same device leave
                  // transferFailure unchanged, and TrySetResult ignores repeat signals too.
                  Interlocked.CompareExchange(ref transferFailure, e, null);
                  iOSFileTransferTcs.TrySetResult(null);
              }
          };
          _service.FileTransferFailed += fileTransferFailedHandler;

          // Detaches both handlers. On success, ownership passes to MobileCameraCaptureDataHybrid,
          // which calls this from its Dispose. Every early exit in this method calls it directly.
          void UnsubscribeFileTransfer()
          {
              _service.FileTransferComplete -= fileTransferHandler;
              _service.FileTransferFailed -= fileTransferFailedHandler;
          }

        Ref<IVideoFramesForInterval>? localFrames = null;
        string? iOSFilePath = null;

        {
            // Repeats the caller's pattern check so the matched start scope is bound to `start`
            // for the drain loop.
            if (_startScope?.Value is { BufferPool: not null } start)
            {
                // Wait for the capture window to elapse while draining buffered frames.
                var remaining = captureTime;
                var frames = new List<Ref<IVideoFrame>>();
                var maxFrameDrainTime = TimeSpan.FromMilliseconds(50);

                try
                {
                    // If the token is cancelled, the loop simply stops, and the frames gathered so
                    // far are still used below.
                    while (remaining > TimeSpan.Zero && !cancellationToken.IsCancellationRequested)
                    {
                        // Pulls in chunks of at most 500 ms. With a 6 s window and pulls taking
                        // exactly 500 ms, that is twelve pulls; a final remainder of, say, 300 ms
                        // is requested as a 300 ms chunk.
                        var chunkDuration = remaining.TotalMilliseconds > 500 ? TimeSpan.FromMilliseconds(500) : remaining;

                        var drainStart = DateTime.UtcNow;
                        var capturedFrames = await start.BufferPool.GetFramesFromLastPullAsync(
                            chunkDuration,
                            cancellationToken);

                        var drainEnd = DateTime.UtcNow;
                        var drainElapsed = drainEnd - drainStart;

                        // Only logs; a pull slower than 50 ms never ends the loop early.
                        if (drainElapsed > maxFrameDrainTime)
                        {
                            Log.Video.Warn($"Frame drain took {drainElapsed.TotalMilliseconds:F1}ms (expected ~{chunkDuration.TotalMilliseconds:F1}ms) - mobile device may lag behind due to network latency");
                        }

                        if (capturedFrames != null && capturedFrames.VideoFrames.Count > 0)
                        {
                            // Each frame is Share()d into the local list, and only these list
                            // entries are disposed on failure or handed to VideoFramesUnknown.
                            frames.AddRange(capturedFrames.VideoFrames.Select(f => f.Share()));
                        }

                        // The window shrinks by the measured wall-clock time, not by the requested
                        // chunk, so slow pulls shorten the total. For example, 6000 ms minus a 520
                        // ms pull leaves 5480 ms.
                        remaining -= drainElapsed;
                    }
                }
                catch
                {
                    // On any exception, the references gathered so far are released and the
                    // handlers are detached before rethrowing, so nothing leaks from a failed
                    // drain.
                    foreach (var frame in frames)
                        frame.Dispose();
                    UnsubscribeFileTransfer();
                    throw;
                }

                if (frames.Count > 0)
                {
                    // Wraps all drained frames in one frame set under a fresh id. The resulting
                    // Ref is owned by the hybrid capture data and released in its Dispose.
                    localFrames = new VideoFramesUnknown(frames, Guid.NewGuid()).Share();
                    Log.Video.Info($"Drained {frames.Count} local frames for {_device.DeviceName}");
                }
                else
                {
                    Log.Video.Warn($"No local frames available for {_device.DeviceName} - device may not be streaming");
                }
            }
        }

        if (localFrames == null)
        {
            // With no local frames, this path unsubscribes and hands over completely to the
            // transfer path, which subscribes again and triggers a capture on the device.
            UnsubscribeFileTransfer();
            return await GatherFromiOSFileTransferAsync(gatherProgressDuration, gatherProgress, cancellationToken);
        }

        // Returns while the transfer is usually still pending. SerializeHybridDataAsync awaits
        // iOSFileTransferTask later, and the transferFailure lambda reads the captured local at
        // that time, so failures reported after this return are still seen.
        return new MobileCameraCaptureDataHybrid(
            localFrames,
            iOSFileTransferTask: iOSFileTransferTcs.Task,
            sinks: _sinksEncoding,
            captureTimeInterval: _captureTimeInterval,
            unsubscribeFileTransfer: UnsubscribeFileTransfer,
            transferFailure: () => transferFailure);
    }

    private async Task<ITakeCaptureData> GatherFromiOSFileTransferAsync(
        IProgress<TimeSpan>? gatherProgressDuration,
        IProgress<double>? gatherProgress,
        CancellationToken cancellationToken)
    {
        Log.Video.Info($"Waiting for iOS mobile camera file transfer from {_device.DeviceName}...");

        var startTime = DateTime.UtcNow;
        var captureTime = _captureTimeInterval.Duration > TimeSpan.Zero
            ? _captureTimeInterval.Duration
            : TimeSpan.FromSeconds(6); // Default 6 second recording

        // Subscribe to file transfer events for our device.
        var fileTransferTcs = new TaskCompletionSource<FileTransferCompleteEventArgs?>(TaskCreationOptions.RunContinuationsAsynchronously);
        EventHandler<FileTransferCompleteEventArgs>? fileTransferHandler = null;
        EventHandler<FileTransferFailedEventArgs>? fileTransferFailedHandler = null;
        EventHandler<FileTransferProgressEventArgs>? progressHandler = null;

        fileTransferHandler = (sender, e) =>
        {
            if (e.DeviceId == _device.DeviceId)
            {
                Log.Video.Info($"File transfer complete: {e.FilePath}");
                fileTransferTcs.TrySetResult(e);
            }
        };

        fileTransferFailedHandler = (sender, e) =>
        {
            if (e.DeviceId == _device.DeviceId)
            {
                Log.Video.Warn($"iOS reported transfer failure ({e.Code}) for {_device.DeviceName}: {e.Message}");
                // A failure completes the wait with null instead of faulting the task, so the
                // caller handles it as a regular "no video" case.
                fileTransferTcs.TrySetResult(null);
            }
        };

        _service.FileTransferComplete += fileTransferHandler;
        _service.FileTransferFailed += fileTransferFailedHandler;
        progressHandler = (sender, e) =>
        {
            if (e.DeviceId == _device.DeviceId)
            {
                // Progress arrives as a fraction; 0.42 becomes "Receiving video: 42%".
                _info.OnNext($"Receiving video: {e.Progress * 100:F0}%");
            }
        };
        _service.FileTransferProgress += progressHandler;

        // Pushes the reason to the log and status, reports progress as finished, and returns
        // capture data with a null path. SerializeDataAsync later turns that into serialized data
        // whose HasData is false.
        ITakeCaptureData ContinueWithoutVideo(string reason)
        {
            SerializeWithoutVideo(reason, gatherProgress);
            return new MobileCameraCaptureData(captureTime, null);
        }

        try
        {
            // Trigger capture on the device if connected
            if (_device.IsConnected)
            {
                // The label is chosen only by whether IosVersion is set; any device without it is
                // called Android.
                _info.OnNext($"Triggering atomic capture to {(_device.IosVersion != null ? "iOS" : "Android")}...");
                // Capture is triggered only for a connected device. A disconnected device still
                // gets the full wait below and usually ends in the timeout branch.
                _service.TriggerCaptureNow(_device.DeviceId);
            }

            // Wait for the new atomic capture video to be ready:
            // the full recording time first, then the file transfer.
            _info.OnNext($"Waiting for recording to complete ({captureTime.TotalSeconds}s) and file transfer...");

            // Timeout: recording time plus a fixed allowance for the upload.
            const int hybridRemainingSeconds = 90;
            // For the default 6 s window, the wait is 6 + 90 = 96 seconds.
            var transferTimeout = captureTime + TimeSpan.FromSeconds(hybridRemainingSeconds);

            using var transferCts = CancellationTokenSource.CreateLinkedTokenSource(cancellationToken);
            transferCts.CancelAfter(transferTimeout);

            Log.Video.Info($"Waiting for file transfer with timeout {transferTimeout.TotalSeconds:F1}s (Capture: {captureTime.TotalSeconds:F1}s + Remaining: {hybridRemainingSeconds}s)");

            FileTransferCompleteEventArgs? transferResult;
            try
            {
                // The linked token fires on either the caller's cancellation or the timeout. The
                // filter below swallows only the timeout, so caller cancellation propagates as
                // OperationCanceledException.
                transferResult = await fileTransferTcs.Task.WaitAsync(transferCts.Token).ConfigureAwait(false);
            }
            catch (OperationCanceledException) when (!cancellationToken.IsCancellationRequested)
            {
                Log.Video.Warn($"File transfer timeout after {transferTimeout.TotalSeconds:F1}s (Capture: {captureTime.TotalSeconds:F1}s + Remaining: {hybridRemainingSeconds}s) - device may be lagging due to network latency");
                return ContinueWithoutVideo($"no file arrived within {transferTimeout.TotalSeconds:F0} seconds");
            }

            if (transferResult == null)
            {
                return ContinueWithoutVideo("the phone reported a transfer failure");
            }

            // A reported completion with no path is treated like a failure; the file name is only
            // used in the message.
            if (string.IsNullOrEmpty(transferResult.FilePath))
            {
                return ContinueWithoutVideo(
                    $"the transfer of '{transferResult.Filename}' completed without a file path");
            }

            _info.OnNext($"Video received from {_device.DeviceName}");
            gatherProgress?.Report(1.0);

            return new MobileCameraCaptureData(captureTime, transferResult.FilePath, transferResult);
        }
        finally
        {
            // The handlers are removed on every exit, including timeouts, failures and exceptions,
            // so a late event cannot complete a finished wait or update status.
            _service.FileTransferComplete -= fileTransferHandler;
            _service.FileTransferFailed -= fileTransferFailedHandler;
            _service.FileTransferProgress -= progressHandler;
        }
    }

    public async Task<MelraLin.MotionCatalyst.DomainModel.ITakeSerializedData> SerializeDataAsync(
        ITakeCaptureData capturedData,
        IProgress<double>? progress,
        DateTime captureStart,
        CancellationToken ct)
    {
        Log.Video.Info($"SerializeDataAsync for {_device.DeviceName}");

        // Dispatch is by the concrete type GatherDataAsync returned. Any other ITakeCaptureData is
        // rejected with ArgumentException.
        if (capturedData is MobileCameraCaptureDataHybrid hybridData)
            return await SerializeHybridDataAsync(hybridData, progress, ct);

        if (capturedData is MobileCameraCaptureData fileData)
        {
            _info.OnNext("Video file ready");
            progress?.Report(1.0);
            // For the transfer path, the wait already happened during gathering, so this only
            // wraps the path, which may be null after a timeout or failure.
            return new MobileCameraSerializedData(fileData.FilePath, fileData.TransferEventArgs);
        }

        throw new ArgumentException($"Unexpected data type: {capturedData.GetType().Name}", nameof(capturedData));
    }

    private async Task<MelraLin.MotionCatalyst.DomainModel.ITakeSerializedData> SerializeHybridDataAsync(
        MobileCameraCaptureDataHybrid hybridData,
        IProgress<double>? progress,
        CancellationToken ct)
    {
        _info.OnNext($"Waiting for video from {_device.DeviceName}...");

        // The two-minute limit starts when serialization begins, independent of the capture-time
        // wait used on the transfer path.
        using var timeoutCts = new CancellationTokenSource(HybridTransferTimeout);
        using var linkedCts = CancellationTokenSource.CreateLinkedTokenSource(ct, timeoutCts.Token);

        FileTransferCompleteEventArgs? transfer;
        try
        {
            // Waits on the task created during gathering. If the transfer already finished while
            // frames were drained, this returns at once.
            transfer = await hybridData.iOSFileTransferTask.WaitAsync(linkedCts.Token).ConfigureAwait(false);
        }
        catch (OperationCanceledException) when (timeoutCts.IsCancellationRequested && !ct.IsCancellationRequested)
        {
            return SerializeWithoutVideo($"no file arrived within {HybridTransferTimeout.TotalMinutes:F0} minutes", progress);
        }

        if (transfer == null)
        {
            // Null means the failure handler fired. The stored failure supplies the code and
            // message when it was recorded.
            var failure = hybridData.TransferFailure;
            var reason = failure != null
                ? $"the phone reported {failure.Code}: {failure.Message}"
                : "the phone reported a transfer failure without a reason";
            return SerializeWithoutVideo(reason, progress);
        }

        if (string.IsNullOrEmpty(transfer.FilePath))
            return SerializeWithoutVideo($"the transfer of '{transfer.Filename}' completed without a file path", progress);

        _info.OnNext($"Video received from {_device.DeviceName}");
        progress?.Report(1.0);
        return new MobileCameraSerializedData(transfer.FilePath, transfer);
    }

    /// <summary>
    /// The shared exit for every "no video" outcome. Status and progress still report completion so
    /// the take can finish, and the returned data has HasData false.
    /// </summary>
    private MobileCameraSerializedData SerializeWithoutVideo(string reason, IProgress<double>? progress)
    {
        Log.Video.Warn($"Continuing without video from {_device.DeviceName}: {reason}");
        _info.OnNext($"No video from {_device.DeviceName}: {reason}");
        progress?.Report(1.0);
        return new MobileCameraSerializedData(null, null);
    }

    public void Dispose()
    {
        // Dispose only releases the status subject. _isDisposed is set in finally, so a throwing
        // dispose is not retried on a later call.
        if (_isDisposed) return;
        try
        {
            _info.Dispose();
        }
        finally
        {
            _isDisposed = true;
        }
    }

    /// <summary>
    /// Keeps at most the first 8 characters; "abc" stays "abc" and "0123456789" becomes "01234567".
    /// </summary>
    internal static string GetDeviceIdPrefix(string deviceId) =>
        deviceId[..Math.Min(8, deviceId.Length)];

    /// <summary>
    /// Both null and empty map to "Not set"; any other value, including whitespace, is returned
    /// unchanged.
    /// </summary>
    internal static string ResolveAngle(string? deviceAngle) =>
        !string.IsNullOrEmpty(deviceAngle) ? deviceAngle : "Not set";

    internal static string GenerateDestFileName(string deviceName, string deviceId, DateTime captureDate)
    {
        var safeName = SanitizeFileName(deviceName);
        var devicePrefix = GetDeviceIdPrefix(deviceId);
        // A device named "Cam/1" with id "0123456789" gives "MobileCamera_Cam_1_01234567_"
        // followed by the capture time as yyyyMMdd_HHmmss and ".mp4".
        return $"MobileCamera_{safeName}_{devicePrefix}_{captureDate:yyyyMMdd_HHmmss}.mp4";
    }

    private static string SanitizeFileName(string name)
    {
        // Replaces each invalid character one by one with '_', so the result has the same length
        // as the input.
        var chars = name.ToCharArray();
        for (var i = 0; i < chars.Length; i++)
            if (Array.IndexOf(InvalidFileNameChars, chars[i]) >= 0)
                chars[i] = '_';
        return new string(chars);
    }

    /// <summary>
    /// Used only by SerializeHybridDataAsync, both as the wait limit and in its timeout message.
    /// </summary>
    internal static readonly TimeSpan HybridTransferTimeout = TimeSpan.FromMinutes(2);
}

/// <summary>
/// Capture result for the iOS file transfer path: the received file and its transfer details.
/// </summary>
internal sealed class MobileCameraCaptureData : ITakeCaptureData, IDisposable
{
    public TimeSpan Duration { get; }
    /// <summary>
    /// Fixed 60 fps frame spacing, about 16.67 ms, since this result has no frames to measure.
    /// </summary>
    public TimeSpan Resolution => TimeSpan.FromMilliseconds(1000.0 / 60.0);
    public string? FilePath { get; }
    public FileTransferCompleteEventArgs? TransferEventArgs { get; }

    public MobileCameraCaptureData(TimeSpan duration, string? filePath, FileTransferCompleteEventArgs? transferEventArgs = null)
    {
        Duration = duration;
        FilePath = filePath;
        TransferEventArgs = transferEventArgs;
    }

    /// <summary>
    /// Has no local frames, so playback has nothing to preview.
    /// </summary>
    public void OnPlaybackStateChange(TimeLineState state)
    {
    }

    public void Dispose() { }
}

/// <summary>
/// Hybrid capture result: local preview frames plus an iOS file transfer.
/// Only the local frames are played back.
///
/// The transfer is awaited lazily when the data is serialized, since the upload can take
/// a couple of minutes after recording ends.
/// </summary>
internal sealed class MobileCameraCaptureDataHybrid : ITakeCaptureData, IDisposable
{
    private readonly IReadOnlyList<IVideoSink> _sinks;
    private readonly Func<FileTransferFailedEventArgs?>? _transferFailure;
    private readonly TimeInterval _captureTimeInterval;
    private Action? _unsubscribeFileTransfer;
    private bool _isDisposed;

    public Ref<IVideoFramesForInterval>? LocalFrames { get; }
    public Task<FileTransferCompleteEventArgs?> iOSFileTransferTask { get; }
    /// <summary>
    /// Calls the supplied lambda on each read, so it reflects a failure recorded after
    /// construction.
    /// </summary>
    public FileTransferFailedEventArgs? TransferFailure => _transferFailure?.Invoke();
    public TimeSpan Duration { get; }
    public TimeSpan Resolution { get; }

    /// <param name="captureTimeInterval">
    /// Planned capture window. Used for <see cref="Duration"/> when <paramref name="localFrames"/>
    /// is null.
    /// </param>
    public MobileCameraCaptureDataHybrid(
        Ref<IVideoFramesForInterval>? localFrames,
        Task<FileTransferCompleteEventArgs?> iOSFileTransferTask,
        IReadOnlyList<IVideoSink> sinks,
        TimeInterval captureTimeInterval,
        Action? unsubscribeFileTransfer = null,
        Func<FileTransferFailedEventArgs?>? transferFailure = null)
    {
        LocalFrames = localFrames;
                this.iOSFileTransferTask = iOSFileTransferTask;
        _sinks = sinks;
        _captureTimeInterval = captureTimeInterval;
        _unsubscribeFileTransfer = unsubscribeFileTransfer;
        _transferFailure = transferFailure;

        // With frames, duration and frame spacing come from the measured frame stats; otherwise
        // duration is the planned window and spacing is the fixed 60 fps value.
        Duration = localFrames.HasValue
            ? localFrames.Value.Value.VideoFramesHelper.VideoFramesStats.Duration
            : captureTimeInterval.Duration;
        Resolution = localFrames.HasValue
            ? localFrames.Value.Value.VideoFramesHelper.VideoFramesStats.AverageTimeBetweenFrames
            : TimeSpan.FromMilliseconds(1000.0 / 60.0);
    }

    public void OnPlaybackStateChange(TimeLineState state)
    {
        if (_sinks == null || LocalFrames == null)
            return;

        try
        {
            // Only an exact timepoint match is previewed. A playback time between two frames finds
            // nothing and returns without updating the sinks.
            var frame = LocalFrames.Value.Value.VideoFrames.FirstOrDefault(f => f.Value.Timepoint == state.TimePoint);
            if (frame == default) return;
            foreach (var sink in _sinks)
            {
                var vp = sink.VideoPresenter;
                // Each sink gets its own Share() of the frame, not one reference shared by all
                // presenters.
                vp?.NotifyNewFrame(frame.Share(), showNewFrame: true);
            }
        }
        catch (ReferenceCounterDisposedException)
        {
            // Frames were already disposed; nothing to preview.
        }
        catch (ObjectDisposedException)
        {
            // Sink was already disposed.
        }
    }

    /// <summary>
    /// Detaches the transfer handlers before releasing the frames. The unsubscribe action is
    /// cleared so it cannot run twice.
    /// </summary>
    public void Dispose()
    {
        if (_isDisposed) return;
        try
        {
            _unsubscribeFileTransfer?.Invoke();
            _unsubscribeFileTransfer = null;

            if (LocalFrames.HasValue)
            {
                LocalFrames!.Value.Dispose();
            }
        }
        finally
        {
            _isDisposed = true;
        }
    }
}

/// <summary>
/// Serialized result of a mobile camera capture.
/// `SourceFilePath` points to the received file; it is empty when no video arrived.
/// `TransferEventArgs` retains the source device/file identity.
/// </summary>
internal sealed class MobileCameraSerializedData : ITakeSerializedDataThatMayBeEmpty, IDisposable
{
    public string? SourceFilePath { get; }
    public FileTransferCompleteEventArgs? TransferEventArgs { get; }
    /// <summary>
    /// Both null and empty paths count as no data.
    /// </summary>
    public bool HasData => !string.IsNullOrEmpty(SourceFilePath);

    public MobileCameraSerializedData(string? sourceFilePath, FileTransferCompleteEventArgs? transferEventArgs = null)
    {
        SourceFilePath = sourceFilePath;
        TransferEventArgs = transferEventArgs;
    }

    /// <summary>
    /// Holds no resources, so disposing never touches the received file.
    /// </summary>
    public void Dispose() { }
}
