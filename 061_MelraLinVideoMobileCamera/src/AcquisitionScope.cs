using TelnoRen.Utilities.Ref;
using TelnoRen.Utilities.Time;
using MelraLin.Collect.Core.Video;
using MelraLin.Video.Core;
using VideoErrorEnum = MelraLin.Video.Core.VideoErrorEnum;
using VideoException = MelraLin.Video.Core.VideoException;
using MelraLin.Video.Common;
using MelraLin.Video.Common.Buffering;
using MelraLin.Video.MobileCamera.Models;
using MelraLin.Video.MobileCamera.Transport;
using MelraLin.Collect.Video.Capture;
using MelraLin.Utils.Types;
using MelraLin.Utils.Extensions;
using MotionCatalyst.Logging;
using MelraLin.MotionCatalyst.DomainModel.Video;
using MelraLin.Utils.Types.Extensions;

namespace MelraLin.Video.MobileCamera;

/// <summary>
/// Acquisition scope for a mobile camera device.
/// Frames are pushed by the device via <see cref="DeliverFrame"/> rather than pulled.
/// </summary>
public sealed partial class AcquisitionScope : ICameraAcquisitionScope
{
  private const int LogInitialFrameCount = 3;
  private const int LogFrameInterval = 100;

  internal const int MinUniformRunFrames = 2;

  private readonly Lock _syncRoot = new();
  private readonly SemaphoreSlim _semaphore = new(1, 1);
  private readonly Ref<IPrecisionClock> _clock;
  private readonly Ref<IVideoBufferPool> _videoBufferPoolRef;
  private readonly VideoSourceMobileCamera _videoSource;
  private readonly Models.MobileDevice _device;

  private readonly TimeProvider _timeProvider;

  private Ref<IVideoFramesForInterval>? _videoFrames;
  private Exception? _gatherFailure;
  private bool _isDisposed;
  private ulong _frameNumber;
  private TimeSpan? _cameraClockOffset;
  private TimeSpan _offsetAnchorDeviceTime;
  private TimeSpan? _lastCorrectedTimestamp;

  private ClockSyncFilter? _clockSyncFilter;

  // Buffer sizing: the frame rate times _bufferDuration gives the ring depth. _bufferFrames is tracked
  // so UpdateFrameRate can resize the pool once the actual frame rate is known.
  private readonly TimeSpan _bufferDuration;
  private uint _bufferFrames;

  // Re-calibrate the camera→host clock offset every this many frames.
  private const int RecalibrationInterval = 60;

  #region Construction

  public AcquisitionScope(
    OpenScope openScope,
    Ref<IVideoBufferPool> videoBufferPoolRef,
    IPrecisionClockFactory clockFactory,
    VideoSourceMobileCamera videoSource,
    TimeSpan bufferDuration,
    ClockSyncFilter? clockSyncFilter = null,
    TimeProvider? timeProvider = null)
  {
    ArgumentNullException.ThrowIfNull(clockFactory);
    ArgumentNullException.ThrowIfNull(openScope);
    ArgumentNullException.ThrowIfNull(videoSource);

    _device = openScope.Device;
    _videoBufferPoolRef = videoBufferPoolRef;
    _videoSource = videoSource;
    _clockSyncFilter = clockSyncFilter;
    _timeProvider = timeProvider ?? TimeProvider.System;
    _clock = clockFactory.CreateClock(true).Own();

    // Size the acquisition buffer pool for captureFps × bufferDuration; 60 fps is assumed when the
    // recording rate is not known.
    double captureFps = videoSource.SettingsMobileCamera?.RecordingFps ?? 60;
    _bufferDuration = bufferDuration;
    // Ceiling rounds a fractional frame count up, so the ring never covers less than
    // bufferDuration. For example, 30 fps × 1.01 s = 30.3, which gives 31 frames.
    _bufferFrames = (uint)Math.Ceiling(captureFps * bufferDuration.TotalSeconds);

    IVideoBufferPool pool = videoBufferPoolRef.Value;
    if (pool is IVideoBufferPoolCopyingConstSize constBuffer)
    {
      constBuffer.Resize(_bufferFrames);
      global::MotionCatalyst.Logging.Log.Video.Debug(
        $"Initialized buffer pool with {_bufferFrames} frames (fps={captureFps}, duration={bufferDuration.TotalSeconds:F1}s)");
    }

    global::MotionCatalyst.Logging.Log.Video.Info($"Started acquisition for mobile device: {_device.DeviceName}");
  }

  public IPrecisionClock Clock => _clock.Value;

  #endregion

  #region Device-overrides used by VideoSourceMobileCamera

  /// <summary>
  /// Resize the acquisition ring buffer pool for the frame rate the device actually captures at.
  /// No-op if the scope is disposed, the size is already right, or the pool cannot be resized.
  /// </summary>
  public void UpdateFrameRate(double frameRate)
  {
    // Computed outside the lock, since it depends only on the argument and the readonly duration.
    // For example, 120 fps × 2.5 s gives 300 frames.
    uint target = (uint)Math.Ceiling(frameRate * _bufferDuration.TotalSeconds);
    using (_syncRoot.EnterScope())
    {
      if (_isDisposed || target == _bufferFrames)
      {
        return;
      }

      if (_videoBufferPoolRef.Value is not IVideoBufferPoolCopyingConstSize constBuffer)
      {
        return;
      }

      constBuffer.Resize(target);
      _bufferFrames = target;
    }

    global::MotionCatalyst.Logging.Log.Video.Info(
      $"Resized buffer pool to {target} frames (fps={frameRate}, duration={_bufferDuration.TotalSeconds:F1}s)");
  }

  /// <summary>Replace the clock sync filter; the clock offset is re-anchored on the next frame.</summary>
  public void SetClockSyncFilter(ClockSyncFilter? filter)
  {
    using (_syncRoot.EnterScope())
    {
      _clockSyncFilter = filter;
      // Clearing the offset makes the next frame re-anchor from its arrival time. Clearing the
      // last timestamp lets the new timeline start fresh instead of being pinned by the
      // forward-only rule.
      _cameraClockOffset = null; // Re-calibrate offset against the new slope.
      _lastCorrectedTimestamp = null;
    }
  }

  #endregion

  #region Buffer Access

  /// <inheritdoc />
  public IVideoBufferPool? BufferPool
  {
    get
    {
      using var _ = _syncRoot.EnterScope();
      return !_isDisposed ? _videoBufferPoolRef.Value : null;
    }
  }

  #endregion

  /// <inheritdoc />
  public TimeInterval GetAvailableDataInterval()
    => _isDisposed ? default : _videoBufferPoolRef.Value.GetRingBufferTimeInterval();

  #region Frame Delivery (called by device events)

  /// <summary>
  /// Deliver a frame pushed by the device and hand it to the video buffer pool.
  /// </summary>
  public void DeliverFrame(Ref<IVideoFrame> frame, ulong deviceTimestampUs)
  {
    // This unlocked check is only a fast path. A dispose that races past it is absorbed by the
    // exception handlers below.
    if (_isDisposed)
    {
      return;
    }

    // The incoming reference is always released here. The buffer pool receives its own reference
    // through ShareImage and Own.
    using (frame)
    {
      try
      {
        TimeSpan correctedTimestamp;
        VideoFrame videoFrame;
        using (_syncRoot.EnterScope())
        {
          _frameNumber++;
          TimeSpan receiveTime = _clock.Value.GetTimeSpan();
          // Device timestamps arrive in microseconds; one microsecond is 10 ticks, so 1,500,000 µs
          // becomes 15,000,000 ticks, or 1.5 s.
          TimeSpan deviceTimestamp = TimeSpan.FromTicks((long)deviceTimestampUs * 10);

          // Anchor the camera-clock offset on the arrival time of the first frame and blend in a
          // fresh estimate once per RecalibrationInterval thereafter.
          TimeSpan estimate = receiveTime - deviceTimestamp;
          if (!_cameraClockOffset.HasValue)
          {
            _cameraClockOffset = estimate;
            _offsetAnchorDeviceTime = deviceTimestamp;
            global::MotionCatalyst.Logging.Log.Video.Trace(
              $"Camera clock offset anchored (arrival-time): {_cameraClockOffset.Value.TotalMilliseconds:F1}ms");
          }
          else if (_frameNumber % (ulong)RecalibrationInterval == 0)
          {
            // Each recalibration moves the offset 5% toward the fresh arrival-time estimate. With
            // an offset of 100 ms and an estimate of 120 ms, the new offset is 101 ms, so one
            // late-arriving frame cannot jerk the timeline.
            _cameraClockOffset = TimeSpan.FromTicks(Lerp(
              _cameraClockOffset.Value.Ticks, estimate.Ticks, 0.05));
            // Skew correction is measured from this anchor, so moving the anchor together with the
            // offset keeps the drift term from being counted twice.
            _offsetAnchorDeviceTime = deviceTimestamp;
          }

          // Skew drift compensation once the filter has fit the slope.
          TimeSpan skewCorrection = TimeSpan.Zero;
          if (_clockSyncFilter?.IsConverged == true)
          {
            // The elapsed time is measured on the device clock since the last anchor, and it
            // resets at every recalibration. At 0.2 ms/s of skew and 10 s elapsed, the correction
            // is 2 ms.
            double elapsedSec = (deviceTimestamp - _offsetAnchorDeviceTime).TotalSeconds;
            skewCorrection = TimeSpan.FromTicks((long)Math.Round(
              _clockSyncFilter.EstimatedSkewMsPerSec * elapsedSec * TimeSpan.TicksPerMillisecond));
          }

          correctedTimestamp = deviceTimestamp + _cameraClockOffset.Value - skewCorrection;

          // Forward-only constraint: never publish a frame timestamp that goes backward.
          if (_lastCorrectedTimestamp.HasValue && correctedTimestamp <= _lastCorrectedTimestamp.Value)
          {
            correctedTimestamp = _lastCorrectedTimestamp.Value + TimeSpan.FromTicks(1);
          }
          _lastCorrectedTimestamp = correctedTimestamp;
        }

        // Log unconditionally for the first few frames so the very first arrival after a
        // connect shows up in the log without having to wait 100 frames.
        if (_frameNumber <= LogInitialFrameCount || _frameNumber % LogFrameInterval == 0)
        {
          global::MotionCatalyst.Logging.Log.Video.Trace(
            $"DeliverFrame #{_frameNumber}: pixelFormat={frame.Value.MediaType.ImageFormat.PixelFormat}, deviceTs={deviceTimestampUs}µs, correctedTs={correctedTimestamp.TotalMilliseconds:F1}ms");
        }

        // The corrected timestamp fills both time fields of the frame.
        videoFrame = new VideoFrame(
          frame.Value.ShareImage(),
          correctedTimestamp,
          correctedTimestamp,
          _videoSource.ImageSettingsTransforms,
          default);

        _videoBufferPoolRef.Value.FrameReceived(((IVideoFrame)videoFrame).Own(), true);
      }
      catch (VideoBufferPoolClosedException)
      {
        // Pool shut down between the _isDisposed check and FrameReceived; suppress.
      }
      catch (ObjectDisposedException)
      {
        // Another thread closed the source between the _isDisposed check and our frame-share /
        // FrameReceived; the event thread walks away silently.
      }
      catch (Exception ex)
      {
        global::MotionCatalyst.Logging.Log.Video.Error(ex, "Error delivering frame to video buffer pool");
      }
    }
  }

  private static long Lerp(long value1, long value2, double amount)
  {
    return value1 + (long)Math.Round((value2 - value1) * amount);
  }

  #endregion

  #region Frame Gathering

  /// <inheritdoc />
  public async Task<Ref<IVideoFramesForInterval>> RequestVideoFramesForInterval(
    TimeInterval captureInterval,
    TimeSpan timeout,
    CancellationTokenSource cts,
    IProgress<TimeSpan>? gatherProgressDuration = null,
    IProgress<double>? gatherProgress = null)
  {
    // The timeout applies separately to acquiring the capture lock and to the gather itself.
    using var acquireTimeoutCts = new CancellationTokenSource(timeout, _timeProvider);
    using var acquireCts = CancellationTokenSource.CreateLinkedTokenSource(cts.Token, acquireTimeoutCts.Token);
    bool acquired = false;
    try
    {
      try
      {
        await _semaphore.WaitAsync(acquireCts.Token);
        acquired = true;
      }
      catch (OperationCanceledException) when (acquireTimeoutCts.IsCancellationRequested && !cts.IsCancellationRequested)
      {
        // The lock, not the operation, didn't come free inside the budget. Say so.
        global::MotionCatalyst.Logging.Log.Video.Warn(
          $"Timed out acquiring capture lock for mobile camera {_device.DeviceName} after {timeout.TotalSeconds:F0}s");
        throw new TimeoutException(
          $"Timed out acquiring capture lock for mobile camera {_device.DeviceName}.");
      }

      using (_syncRoot.EnterScope())
      {
        ObjectDisposedException.ThrowIf(_isDisposed, this);
        // The first successful gather is cached. Later callers each get their own shared reference
        // and see progress reported as complete immediately.
        if (_videoFrames.HasValue)
        {
          gatherProgressDuration?.Report(TimeSpan.Zero);
          gatherProgress?.Report(1);
          return _videoFrames.Value.Share();
        }
        // A failed gather is sticky, so every later request fails the same way instead of
        // retrying.
        if (_gatherFailure is not null)
        {
          // Report the earlier failure rather than gathering again.
          throw new VideoException(VideoErrorEnum.GatheringFailed,
            $"An earlier frame gather from mobile camera {_device.DeviceName} failed", _gatherFailure);
        }
      }

      var gatherTask = StopWhenIntervalFullAsync(captureInterval, gatherProgressDuration, gatherProgress, cts.Token);
      IVideoFramesForInterval tempFrames;
      try
      {
        tempFrames = await gatherTask
          .WaitAsync(timeout, _timeProvider, cts.Token);
      }
      catch (TimeoutException e)
      {
        LogGatherTimeout(e, captureInterval, timeout);
        // Cancel the gather; its frames are released once it completes.
        await cts.CancelAsync();
        RememberGatherFailure(e);
        // The gather may still finish later, and its frames are disposed then because nobody else
        // will claim them.
        _ = DisposeWhenCompletedAsync(gatherTask);
        throw;
      }
      catch (Exception e)
      {
        RememberGatherFailure(e);
        _ = DisposeWhenCompletedAsync(gatherTask);
        throw;
      }

      using (_syncRoot.EnterScope())
      {
        // If Dispose ran during the gather, the frames are released here instead of being cached
        // on a dead scope.
        if (_isDisposed)
        {
          tempFrames.Dispose();
          throw new ObjectDisposedException(GetType().FullName);
        }
        // The scope owns the cached frames, and each caller receives a separate share.
        _videoFrames = tempFrames.Own();
        return _videoFrames.Value.Share();
      }
    }
    finally
    {
      if (acquired)
      {
        try
        {
          _semaphore.Release();
        }
        catch (ObjectDisposedException)
        {
          // Public Dispose can close the scope while a slow capture still holds its semaphore.
        }
      }
    }
  }

  private void LogGatherTimeout(TimeoutException e, TimeInterval captureInterval, TimeSpan timeout)
  {
    try
    {
      TimeInterval interval = GetAvailableDataInterval();
      // Attach the intervals to the exception so they travel with it.
      e.Data["bufferInterval"] = interval.ToString();
      e.Data["captureInterval"] = captureInterval.ToString();
      // This only compares start times to help diagnose a capture window older than the ring
      // buffer.
      string whichWay = captureInterval.Start < interval.Start
        ? $"the ring buffer starts {(interval.Start - captureInterval.Start).TotalSeconds:F2}s after the capture interval starts"
        : "the ring buffer does not start after the capture interval starts";
      global::MotionCatalyst.Logging.Log.Video.Warn(
        $"Timed out gathering frames from mobile camera {_device.DeviceName} after {timeout.TotalSeconds:F0}s: {whichWay} (buffer {interval}, capture {captureInterval})");
    }
    catch (Exception ex)
    {
      global::MotionCatalyst.Logging.Log.Video.Warn(
        ex,
        $"Timed out gathering frames from mobile camera {_device.DeviceName} after {timeout.TotalSeconds:F0}s; the buffer interval could not be read");
    }
  }

  private void RememberGatherFailure(Exception e)
  {
    using (_syncRoot.EnterScope())
    {
      _gatherFailure = e;
    }
  }

  /// <summary>
  /// A task nobody awaited must still release its result once it completes. A failure is logged
  /// rather than left unobserved.
  /// </summary>
  private static async Task DisposeWhenCompletedAsync<T>(Task<T> task) where T : IDisposable
  {
    try
    {
      (await task).Dispose();
    }
    catch (Exception e)
    {
      global::MotionCatalyst.Logging.Log.Video.Debug(
        $"Unclaimed frame gather ended without frames: {e.GetType().Name}");
    }
  }

  private async Task<IVideoFramesForInterval> StopWhenIntervalFullAsync(
    TimeInterval captureInterval,
    IProgress<TimeSpan>? gatherProgressDuration = null,
    IProgress<double>? gatherProgress = null,
    CancellationToken cancellationToken = default)
  {
    ObjectDisposedException.ThrowIf(_isDisposed, this);
    cancellationToken.ThrowIfCancellationRequested();

    using var videoFramesPoolRef = _videoBufferPoolRef.Share();

    TimeSpan start = Clock.GetTimeSpan();
    // The stop deadline is the remaining time until the interval end plus 500 ms of grace. An
    // interval that already ended gets only the 500 ms.
    TimeSpan gatherTimeout = (captureInterval.End - start).Clamp(0.s(), TimeSpan.MaxValue) + 500.ms();
    using var typedArray = await WaitForStopAsync(
      videoFramesPoolRef.Value.Stop(
        new StopConfigurationFromInterval(captureInterval, gatherProgressDuration, gatherProgress),
        cancellationToken),
      gatherTimeout,
      cancellationToken);

    // An empty stop result is a failure, not an empty replay.
    if (typedArray.Length == 0)
    {
      throw new VideoException(VideoErrorEnum.GatheringFailed,
        $"Failed to gather data from mobile camera {_device.DeviceName}");
    }

    return CreateUniformSizeFramesForInterval(typedArray);
  }

  /// <summary>
  /// Waits for the pool to stop at the interval end. Past the grace period a warning is logged and the
  /// wait goes on; on cancellation the stop's frames are released once it completes.
  /// </summary>
  private async Task<RefArray<IVideoFrame>> WaitForStopAsync(
    Task<RefArray<IVideoFrame>> stopTask,
    TimeSpan gatherTimeout,
    CancellationToken cancellationToken)
  {
    try
    {
      try
      {
        return await stopTask.WaitAsync(gatherTimeout, _timeProvider, cancellationToken);
      }
      catch (TimeoutException)
      {
        global::MotionCatalyst.Logging.Log.Video.Warn(
          $"Preview frames from mobile camera {_device.DeviceName} missed the gather deadline; still waiting for them to reach the interval end");
        // Past the grace period the wait is unbounded apart from cancellation. The outer timeout
        // in RequestVideoFramesForInterval still bounds the caller.
        return await stopTask.WaitAsync(cancellationToken);
      }
    }
    catch (OperationCanceledException) when (cancellationToken.IsCancellationRequested)
    {
      // The stop task is still running, and its frames are disposed once it completes.
      _ = DisposeWhenCompletedAsync(stopTask);
      throw;
    }
  }

  #endregion

  #region Array Operations

  /// <summary>
  /// Longest stretch of consecutive frames bearing the same pixel format and dimensions.
  /// The returned run is measured rather than assumed to start at index 0; on a tie the later run wins.
  /// </summary>
  internal static (int Start, int Count) LongestUniformRun(RefArray<IVideoFrame> frames)
  {
    int bestStart = 0, bestCount = 0, start = 0;
    // The loop runs one index past the end so the final run is closed and scored. For an empty
    // array the result is (0, 0).
    for (int i = 1; i <= frames.Length; i++)
    {
      if (i < frames.Length
        && SameFormat(frames[i - 1].Value.MediaType, frames[i].Value.MediaType))
      {
        continue;
      }

      int count = i - start;
      // Using >= means a tie goes to the later run. For formats A A B B, the result is (2, 2).
      if (count >= bestCount)
      {
        (bestStart, bestCount) = (start, count);
      }
      start = i;
    }
    return (bestStart, bestCount);
  }

  private static bool SameFormat(ImageMediaType a, ImageMediaType b)
    => a.Size == b.Size
    && a.ImageFormat.PixelFormat == b.ImageFormat.PixelFormat;

  internal VideoFramesForInterval CreateUniformSizeFramesForInterval(RefArray<IVideoFrame> frames)
  {
    var (skipped, keptCount) = LongestUniformRun(frames);
    // A run shorter than 2 is rejected; the literal matches MinUniformRunFrames.
    if (keptCount < 2)
    {
      throw new VideoException(VideoErrorEnum.GatheringFailed,
        $"Too few same-format preview frames in the capture window for {_device.DeviceName}; " +
        $"instant replay and motion capture need at least {2}")
        .AddData(keptCount, "keptCount")
        .AddData(frames.Length, "frames.Length");
    }

    // When the whole array is uniform, it is shared as it is and no subset copy is made.
    if (keptCount == frames.Length)
    {
      // The share is disposed if construction throws, so no reference leaks. On success, ownership
      // passes to the result.
      var all = frames.Share();
      try
      {
        return new VideoFramesForInterval(all, _videoSource);
      }
      catch
      {
        all.Dispose();
        throw;
      }
    }

    var kept = frames[skipped].Value.MediaType.Size;
    global::MotionCatalyst.Logging.Log.Video.Warn($"Preview format changed inside the capture window for {_device.DeviceName}; " +
      $"keeping frames {skipped}..{skipped + keptCount - 1} of {frames.Length} " +
      $"at {kept.Width}x{kept.Height} for instant replay and motion capture");

    var subset = new Ref<IVideoFrame>[keptCount];
    for (int i = 0; i < subset.Length; i++)
    {
      // Each kept frame gets its own share. The caller's array remains owned by the caller, and
      // the using in StopWhenIntervalFullAsync disposes it.
      subset[i] = frames[skipped + i].Share();
    }

    var kept_ = new RefArray<IVideoFrame>(subset);

    try
    {
      return new VideoFramesForInterval(kept_, _videoSource);
    }
    catch
    {
      kept_.Dispose();
      throw;
    }
  }

  #endregion
}
