using System.Diagnostics;
using MelraLin.Collect.Core;
using MelraLin.Collect.Core.Video;
using TelnoRen.Utilities.Ref;
using MelraLin.Utils.Extensions;
using MelraLin.Utils.Types;
using MelraLin.Utils.Types.Extensions;
using MelraLin.Video.Common.Buffering;
using MelraLin.Video.Core;
using MelraLin.Video.Core.Extensions;
using MotionCatalyst.Logging;
using MelraLin.MotionCatalyst.DomainModel.Video;
using VideoErrorEnum = MelraLin.Video.Core.VideoErrorEnum;

namespace MelraLin.Collect.Video.Capture;

/// <summary>
/// Buffers the video of one camera for the duration of one capture.
/// 
/// Disposing ends the scope: <see cref="RequestVideoFramesForInterval"/> will
/// then throw immediately instead of waiting for data that never arrives.
/// </summary>
public sealed partial class AcquisitionScope : IVideoDeviceStartScope
{
    private readonly TimeSpan _bufferDuration;
    private readonly IVideoSourceStreamer _streamer;
    private readonly TimeSpan _syncCorrection;
    private readonly long _instanceNumber;
    private readonly VideoSource _videoSource;
    private readonly Ref<IVideoBufferPool> _videoBufferPoolRef;
    /// <summary>
    /// The clock of the gather deadlines.
    /// </summary>
    private readonly TimeProvider? _timeProvider;

    private Ref<IVideoFramesForInterval>? _videoFrames;
    private Exception? _gatherFailure;
    private Exception? _stopDeadlineFailure;
    private bool _isDisposed;
    private int _stopWhenIntervalFullReentrancyCount;

    private readonly SemaphoreSlim _semaphore = new SemaphoreSlim(1, 1);
    private readonly CancellationTokenSource _disposeCts = new CancellationTokenSource();
    private readonly Lock _syncRoot = new Lock();

    /// <summary>
    /// Creates a scope over an accuisition pool.
    /// </summary>
    /// <param name="videoSource">The video source.</param>
    /// <param name="videoBufferPoolRef">The exclusive reference to the video buffer pool.</param>
    /// <param name="streamer">The video source streamer.</param>
    /// <param name="bufferDuration">The length of the accuisition buffer.</param>
    /// <param name="syncCorrection">The sync correction for the video source.</param>
    /// <param name="instanceNumber"> Number for identify diffrent instances</param>
    /// <param name="timeProvider">The clock of the gather deadlines; null is the system clock.</param>
    public AcquisitionScope(VideoSource videoSource, Ref<IVideoBufferPool> videoBufferPoolRef, IVideoSourceStreamer streamer, TimeSpan bufferDuration, TimeSpan syncCorrection, long instanceNumber, TimeProvider? timeProvider = null)
    {
        _videoSource = videoSource ?? throw new ArgumentNullException(nameof(videoSource));
        _videoBufferPoolRef = videoBufferPoolRef;
        _streamer = streamer ?? throw new ArgumentNullException(nameof(streamer));
        _bufferDuration = bufferDuration;
        _syncCorrection = syncCorrection;
        _instanceNumber = instanceNumber;
        _timeProvider = timeProvider;
    }

    /// <summary>
    /// Gets the video buffer pool of the scope; null once the scope is disposed.
    /// </summary>
    public IVideoBufferPool? BufferPool
    {
        get
        {
            using var @lock = _syncRoot.EnterScope();
            return _isDisposed ? null : _videoBufferPoolRef.Value;
        }
    }

    /// <summary>
    /// Starts the streamer and creates the scope over its buffer pool.
    /// </summary>
    /// <param name="videoSource"> The video source.</param>
    /// <param name="videoSinks">The video sinks used for capturing.</param>
    /// <param name="streamer">Streamer</param>
    /// <param name="bufferDuration">The length of the accuisition buffer.</param>
    /// <param name="syncCorrection">The sync correction for the video source.</param>
    /// <param name="instanceNumber">Instance number for logging and diagnostics when multiple instances capturing concurrently.</param>
    /// <returns>As task that returns the AcquisitionScope</returns>
    public static async Task<AcquisitionScope> StartStreamerAndCreateAsync(
        VideoSource videoSource,
        IReadOnlyList<IVideoSink> videoSinks,
        IVideoSourceStreamer streamer,
        TimeSpan bufferDuration,
        TimeSpan syncCorrection,
        long instanceNumber
        )
    {
        // The using releases this method's own reference on exit; the streamer and the scope each
        // hold a separate share taken from it, so the pool lives as long as either of them.
        using var sinkRef = streamer.CreateVideoBufferPool(bufferDuration);
        sinkRef.Value.Sinks = videoSinks;
        await streamer.StartAsync(bufferDuration, sinkRef.Share());
        // The scope gets the system clock here, because no time provider is passed.
        return new AcquisitionScope(videoSource, sinkRef.Share(), streamer, bufferDuration, syncCorrection, instanceNumber);
    }

    /// <summary>
    /// Gets the time interval currently available for capturing, in the source's own time,
    /// or default when the scope is disposed or no video has arrived yet.
    /// </summary>
    public TimeInterval GetAvailableDataInterval()
    {
        var pool = BufferPool;
        // Pool intervals are in the streamer's time; shifting by minus the sync correction gives
        // source time. For example, with a correction of 40 ms, a pool interval of 10.04 to 12.04
        // s becomes 10.00 to 12.00 s.
        return pool == null ? default : pool.GetRingBufferTimeInterval().Shift(-_syncCorrection);
    }

    /// <summary>
    /// Requests video frames for the passed interval. The interval is compared against the
    /// buffered video; only the overlapping range is buffered and requested, and the result is
    /// trimmed to that range.
    /// </summary>
    public async Task<Ref<IVideoFramesForInterval>> RequestVideoFramesForInterval(
        TimeInterval captureInterval,
        TimeSpan timeout,
        CancellationTokenSource cts,
        IProgress<TimeSpan>? gatherProgressDuration = null,
        IProgress<double>? gatherProgress = null
        )
    {
        // The linked source exists only while the semaphore is awaited, so Dispose can wake a
        // caller that is still queued behind another gather.
        using (var waitCts = CancellationTokenSource.CreateLinkedTokenSource(cts.Token, this._disposeCts.Token))
        {
            await _semaphore.WaitAsync(waitCts.Token);
        }
        try
        {
            bool hadVideoframes;
            Exception? gatherFailure;
            using (var @lock = _syncRoot.EnterScope())
            {
                ObjectDisposedException.ThrowIf(_isDisposed, this);
                // Frames are gathered once per scope; later calls share the stored result instead
                // of stopping the pool again.
                hadVideoframes = _videoFrames.HasValue;
                gatherFailure = _gatherFailure;
            }

            // A failed gather is never retried: the streamer was stopped after it, so every later
            // request fails with the first cause attached.
            if (gatherFailure != null)
            {
                throw new VideoException(
                    VideoErrorEnum.CaptureFailure,
                    "An earlier frame gather from " + _videoSource.Name + " failed", gatherFailure)
                    .AddData(_videoSource).AddData(_instanceNumber);
            }

            if (hadVideoframes)
            {
                // A cached result is complete, so progress jumps straight to zero remaining and
                // 100 percent.
                gatherProgressDuration?.Report(default);
                gatherProgress?.Report(1);
                using (var @lock = _syncRoot.EnterScope())
                {
                    ObjectDisposedException.ThrowIf(_isDisposed, this);
                    return _videoFrames!.Value.Share();
                }
            }

            IVideoFramesForInterval frames;
            try
            {
                frames = await this.WithTimeoutAsync(StopWhenIntervalFullAsync(captureInterval, gatherProgressDuration, gatherProgress, cts.Token), timeout, cts);
            }
            catch (Exception ex)
            {
                var failure = ex;
                using (var @lock = this._syncRoot.EnterScope())
                {
                    // The deadline callback knows what the wait found; the wait itself only sees a timeout.
                    if (ex is TimeoutException && _stopDeadlineFailure != null)
                        failure = this._stopDeadlineFailure;
                    this._gatherFailure = failure;
                }
                if (!ReferenceEquals(failure, ex))
                    throw failure;
                throw;
            }

            using (var @lock = _syncRoot.EnterScope())
            {
                // Dispose may have run while the gather was awaited; the frames then have no owner
                // and are released here.
                if (_isDisposed)
                {
                    ReleaseDropped(frames);
                    throw new ObjectDisposedException(GetType().FullName);
                }
                // The scope keeps its own reference and hands the caller a share, so the caller's
                // disposal leaves the cached frames intact.
                _videoFrames = frames.Own();
                return _videoFrames.Value.Share();
            }
        }
        finally
        {
            // The semaphore is released only while the scope is alive.
            if (!_isDisposed)
                _semaphore.Release();
        }
    }

    /// <summary>
    /// Runs the task with a timeout, cancelling the given source when the timeout passes.
    /// </summary>
    private async Task<T> WithTimeoutAsync<T>(Task<T> task, TimeSpan timeout, CancellationTokenSource cts)
        where T : IDisposable
    {
        T task2;
        try
        {
            task2 = _timeProvider == null
                ? await task.WithTimeout(timeout, cts)
                : await WithTimeoutOnAsync(task, timeout, cts, _timeProvider);
            return task2;
        }
        catch (Exception) when (task.IsCompletedSuccessfully)
        {
            // The wait failed although the frames were gathered; they are not delivered, so release them.
            task2 = await task;
            ReleaseDropped(task2);
            throw;
        }
    }

    /// <summary>
    /// WithTimeout on a given clock, throws from the task's own state and releases the frames of a task that completes later.
    /// </summary>
    private static async Task<T> WithTimeoutOnAsync<T>(Task<T> task, TimeSpan timeout, CancellationTokenSource cts, TimeProvider timeProvider)
    {
        var deadline = Task.Delay(timeout, timeProvider, cts.Token);
        if (await Task.WhenAny(deadline, task) == task)
        {
            // A task that completed by cancellation throws TaskCanceledException rather than an
            // unwrapped inner exception.
            if (task.IsCanceled)
                throw new TaskCanceledException();
            return await task;
        }
        // On timeout the task is cancelled and awaited to its end before throwing, so no gather
        // keeps running after the caller has been told it failed.
        cts.CancelSafe();
        await task.AwaitSafe();
        try
        {
            // If the caller's source was cancelled rather than the delay elapsing, this reports
            // cancellation instead of a timeout.
            await deadline;
        }
        catch (OperationCanceledException)
        {
            throw new TaskCanceledException();
        }
        throw new TimeoutException("Task timed out.");
    }

    /// <summary>
    /// Waits for the buffer stop, diagnosing when the frames miss their stop moment.
    /// </summary>
    private async Task<RefArray<IVideoFrame>> WaitForStopAsync(Task<RefArray<IVideoFrame>> stopTask, TimeSpan stopTimeout, Action onDeadline, CancellationToken cancellationToken)
    {
        using var timerCts = CancellationTokenSource.CreateLinkedTokenSource(cancellationToken);
        var timeProvider = this._timeProvider ?? TimeProvider.System;
        var waitStart = timeProvider.GetTimestamp();
        var deadline = Task.Delay(stopTimeout, timeProvider, timerCts.Token);
        var finished = await Task.WhenAny(stopTask, deadline).ConfigureAwait(false);
        // A cancelled deadline means the caller's token fired; awaiting the stop task below then
        // surfaces that cancellation or the result.
        if (finished == stopTask || deadline.IsCanceled)
        {
            // The deadline came together with the result, the settle waiting stretched it.
            if (finished != stopTask && timeProvider.GetElapsedTime(waitStart) >= stopTimeout)
                onDeadline();
            // Cancelling the timer ends the pending delay so it does not outlive this call.
            await timerCts.CancelAsync().ConfigureAwait(false);
            try { await deadline.ConfigureAwait(false); } catch (OperationCanceledException) { }
            return await stopTask.ConfigureAwait(false);
        }

        // Passing the deadline only flags the failure and logs; the wait continues, and the outer
        // timeout decides whether to give up.
        onDeadline();
        global::MotionCatalyst.Logging.Log.Video.Warn($"{this._instanceNumber} {this._videoSource.Name}: the frames missed the stop deadline of {stopTimeout.TotalSeconds.ToString("0.00", System.Globalization.CultureInfo.InvariantCulture)} s; still waiting for the frame at the interval end");
        return await stopTask.ConfigureAwait(false);
    }

    /// <summary>
    /// Builds the failure to report when the gather timed out, describing the frames in relation to the interval.
    /// </summary>
    private Exception BuildStopDeadlineFailure(IVideoBufferPool videoBufferPool, TimeInterval captureInterval, TimeInterval bufferIntervalBeforeWait, TimeSpan stopTimeout)
    {
        // If the buffer already started after the requested start before the wait, the front of
        // the interval was overwritten or never buffered; no amount of waiting can fill it.
        if (captureInterval.Start < bufferIntervalBeforeWait.Start)
        {
            var missingTime = bufferIntervalBeforeWait.Start - captureInterval.Start;
            return new VideoException(VideoErrorEnum.HistoricalBufferUnderrun, "Missing data at start of capture for " + this._videoSource.Name)
                .AddData(missingTime).AddData(bufferIntervalBeforeWait).AddData(captureInterval)
                .AddData(_videoSource).AddData(_instanceNumber);
        }
        var bufferIntervalAtTimeout = videoBufferPool.GetRingBufferTimeInterval().Shift(-this._syncCorrection);
        return new VideoException(VideoErrorEnum.RealTimeFrameMissed, $"Trigger callback timeout for {this._videoSource.Name}: the buffer stop was due within {stopTimeout.TotalSeconds.ToString("0.00", System.Globalization.CultureInfo.InvariantCulture)} s and had not completed when the gather timed out")
            .AddData(stopTimeout).AddData(bufferIntervalBeforeWait).AddData(bufferIntervalAtTimeout).AddData(captureInterval)
            .AddData(_videoSource).AddData(_instanceNumber);
    }

    private async Task<IVideoFramesForInterval> StopWhenIntervalFullAsync(TimeInterval captureInterval, IProgress<TimeSpan>? gatherProgressDuration = null, IProgress<double>? gatherProgress = null, CancellationToken cancellationToken = default)
    {
        try
        {
            ObjectDisposedException.ThrowIf(_isDisposed, this);
            // The counter is decremented in the finally even when the increment detected
            // reentrancy, so a rejected call leaves it as it found it.
            if (Interlocked.Increment(ref _stopWhenIntervalFullReentrancyCount) > 1)
                throw new InvalidOperationException("StopWhenIntervalFullAsync: reentrant call");

            //shift capure timerange according the sync correction
            captureInterval = captureInterval.Shift(+_syncCorrection);

            global::MotionCatalyst.Logging.Log.Video.Debug($"{this._instanceNumber} {this._videoSource.Name} Video trigger start/end: {captureInterval.Start} {captureInterval.End} duration: {captureInterval.Duration}");

            cancellationToken.ThrowIfCancellationRequested();
            var videoBufferPoolRef = this._videoBufferPoolRef.Share();
            return await this.StopWhenIntervalFullInternalAsync(videoBufferPoolRef, captureInterval, gatherProgressDuration, gatherProgress, cancellationToken);
        }
        finally
        {
            Interlocked.Decrement(ref _stopWhenIntervalFullReentrancyCount);
        }
    }

    private async Task<IVideoFramesForInterval> StopWhenIntervalFullInternalAsync(Ref<IVideoBufferPool> videoBufferPoolRef, TimeInterval captureInterval, IProgress<TimeSpan>? gatherProgressDuration, IProgress<double>? gatherProgress, CancellationToken cancellationToken)
    {
        VideoFramesForInterval? gathered = null;
        var gatherSucceeded = false;
        try
        {
            using (var videoBufferPoolScope = videoBufferPoolRef)
            {
                try
                {
                    //Stop when interval is full
                    using (var stopCts = CancellationTokenSource.CreateLinkedTokenSource(cancellationToken))
                    {
                        stopCts.Token.ThrowIfCancellationRequested();
                        var now = this._streamer.Clock.GetTimeSpan();
                        // Clamped at zero: an interval that has already ended needs no wait, only
                        // the 500 ms slack below.
                        var timeToEndTrigger = (captureInterval.End - now).Clamp(0.s(), TimeSpan.MaxValue);
                        var videoBufferLength = this._bufferDuration;
                        // The ring buffer cannot hold video that is further away than its length.
                        // For example, with a 10 s buffer, an end 12 s ahead would be overwritten
                        // before the stop.
                        if (timeToEndTrigger > videoBufferLength)
                            throw new ArgumentException("Trigger interval is much bigger than buffering duration").AddData(timeToEndTrigger).AddData(videoBufferLength);
                        // The deadline is the time until the interval end plus 500 ms for the last
                        // frame to arrive. An end 2 s ahead gives a 2.5 s stop deadline.
                        var stopTimeout = timeToEndTrigger + 500.ms();
                        // Captured before waiting, so a timeout can tell a start that was already
                        // lost from frames that never arrived.
                        var bufferIntervalBeforeWait = videoBufferPoolRef.Value.GetRingBufferTimeInterval().Shift(-this._syncCorrection);
                        var stopDeadlinePassed = false;
                        try
                        {
                            //Stop when exceeding video end capture time
                            var config = new StopConfigurationFromInterval(captureInterval, gatherProgressDuration, gatherProgress);
                            using var stopResult = await this.WaitForStopAsync(
                                videoBufferPoolRef.Value.Stop(config, stopCts.Token),
                                stopTimeout, () => stopDeadlinePassed = true, stopCts.Token);
                            // An empty stop result counts as a failure, not an empty clip.
                            if (stopResult.Length == 0)
                                throw new VideoException(VideoErrorEnum.CaptureFailure, "Failed to gather data from " + this._videoSource.Name)
                                    .AddData(_videoSource).AddData(_instanceNumber);

                            // Each frame is cloned with minus the sync correction, so delivered
                            // timestamps are in source time.
                            using var frames = stopResult.ConvertAll(v => v.Value.Clone(-this._syncCorrection).Own());
                            var shared = frames.Share();
                            try
                            {
                                gathered = new VideoFramesForInterval(shared, this._videoSource);
                            }
                            catch
                            {
                                // The shares are released if the container constructor throws,
                                // because nothing else owns them yet.
                                ReleaseDropped(shared);
                                throw;
                            }
                            gatherSucceeded = true;
                            return gathered;
                        }
                        catch (OperationCanceledException) when (stopDeadlinePassed)
                        {
                            // Recorded only when cancellation follows a passed stop deadline, so a
                            // plain caller cancel is never reported as a missed frame.
                            var stopDeadlineFailure = BuildStopDeadlineFailure(videoBufferPoolRef.Value, captureInterval.Shift(-this._syncCorrection), bufferIntervalBeforeWait, stopTimeout);
                            // Recorded for the waiting client, the settle task runs past it and the catch there reads the field later.
                            using (var @lock = this._syncRoot.EnterScope())
                            {
                                this._stopDeadlineFailure = stopDeadlineFailure;
                            }
                            throw;
                        }
                        catch
                        {
                            gatherSucceeded = false;
                            throw;
                        }
                        finally
                        {
                            // Failed or cancelled gather must not leave the stream buffering for the next client.
                            if (gatherSucceeded)
                                await this._streamer.StopAsync();
                            else
                                await this.StopStreamerAfterFailedGatherAsync();
                        }
                    }
                }
                catch (OperationCanceledException)
                {
                    throw;
                }
                catch (VideoException)
                {
                    throw;
                }
                catch (Exception ex)
                {
                    // Only unexpected failures are wrapped; cancellations and video errors keep
                    // their own type and message.
                    throw new VideoException(VideoErrorEnum.BufferOverrun, "Failed to stop when interval full for " + this._videoSource.Name, ex)
                        .AddData(_videoSource).AddData(_instanceNumber);
                }
            }
        }
        catch (Exception)
        {
            // Gathered is set only just before the return, so this only frees frames whose result
            // is not handed back.
            if (gathered != null)
                ReleaseDropped(gathered);
            throw;
        }
    }

    /// <summary>
    /// Stops the streamer after a failed gather, the gather failure stays the reported one.
    /// </summary>
    private async Task StopStreamerAfterFailedGatherAsync()
    {
        try
        {
            await this._streamer.StopAsync();
        }
        catch (Exception ex)
        {
            // The inner try/catch keeps a logging failure from replacing the gather failure that
            // is being thrown.
            try { Log.Video.Warn(ex, $"{this._instanceNumber} {this._videoSource.Name}: stopping the streamer after a failed gather failed; the gather failure is reported"); } catch { }
        }
    }

    /// <summary>
    /// Disposes a gathered frame pool whose result will not be delivered.
    /// </summary>
    private void ReleaseDropped(IDisposable dropped)
    {
        try
        {
            dropped.Dispose();
        }
        catch (Exception ex)
        {
            try { Log.Video.Warn(ex, $"{this._instanceNumber} {this._videoSource.Name}: releasing the frames of a failed gather failed; the gather failure is reported"); } catch { }
        }
    }

}
