/*
 * Buffers incoming video frames for capture and keeps running frame statistics. FrameReceived,
 * FrameDropped and FramesDropped feed a drop counter and a frame-time stream under SyncRoot. From
 * these the constructor builds sampled counters, one-second drop windows that log warnings, and
 * 100 ms batches for hardware monitoring and average frame time. Stop installs an
 * IStopConfiguration that each received frame advances, waits for it to complete outside the lock,
 * then returns the queued frames inside the requested interval. Queue access is also guarded by
 * lock(Queue), and the sink list has its own lock, _syncRoot.
 */
using System.Diagnostics.CodeAnalysis;
using System.Reactive.Concurrency;
using System.Reactive.Linq;
using System.Reactive.Subjects;
// ReSharper disable RedundantUsingDirective

// ReSharper disable UnusedVariable

using MelraLin.Collect.Core;
using MelraLin.Utils.Rx;
using MelraLin.Utils.Types;
using MelraLin.Utils.Extensions;
using MelraLin.Video.Core;
using MelraLin.Video.Core.Extensions;
using MelraLin.Video.Common.Extensions;
using MelraLin.Utils.Types.Extensions;
using MotionCatalyst.Logging;
using Nito.Collections;
using TelnoRen.Utilities.Ref;
using System;
using System.Collections.Generic;
using System.Linq;
using System.Reactive;
using System.Threading;
using System.Threading.Tasks;

namespace MelraLin.Video.Common.Buffering;

public abstract class VideoBufferPoolBase : IVideoBufferPool, IDisposable
{
    [NotNull]
    protected readonly INativeImageAllocator NativeImageAllocator;
    /// <summary>
    /// Set in Dispose's finally block, so the pool counts as disposed even if releasing one of its
    /// resources throws.
    /// </summary>
    private bool                             _isDisposed;
    [NotNull]
    private readonly IObservable<TimeSpan>   _averageTimePerFrameProp;
    [NotNull]
    private readonly IDisposable             _statCheckObs;
    private readonly TimeSpan                _statCheckWindow;
    private readonly HardwareDataMonitor     _hardwareDataMonitor;
    private readonly IDisposable             _hardwareDataMonitorObs;
    /// <summary>
    /// Null until Stop installs one. It is cleared again only when Stop is cancelled, so after a
    /// completed stop every later FrameReceived checks it.
    /// </summary>
    private          IStopConfiguration?     _stopConfiguration;
    private readonly string                  _name;

    protected VideoBufferPoolBase([NotNull] INativeImageAllocator nativeImageAllocator, string name, [NotNull] ISchedulers schedulers)
    {
        ArgumentNullException.ThrowIfNull(schedulers);

        NativeImageAllocator = nativeImageAllocator ?? throw new ArgumentNullException(nameof(nativeImageAllocator));
        _name                = name;
        _hardwareDataMonitor = new("Video " + name);

        // Maps each frame time to its zero-based arrival index, so the received count emitted is
        // one less than the number of frames seen. Publish().RefCount() lets the sampled counter
        // and the drop windows share one index sequence.
        var frameTimePublishObs = _frameTimeObs.Select((_, i) => i).Publish().RefCount();

        // stat collecting
        NumFramesDropped                    = _numFramesDropped.Sample(100.ms(), schedulers.Default);
        NumFramesReceived                   = frameTimePublishObs.Sample(100.ms(), schedulers.Default);
        FrameTime                           = _frameTimeObs.Sample(100.ms(), schedulers.Default);
        _statCheckWindow = 1.s();
        // Emits the dropped and received deltas for each one-second sample. _statCheckObs
        // subscribes to it to log drop rates.
        DropWindows      = SampleDropWindows(_numFramesDropped, frameTimePublishObs, _statCheckWindow, schedulers.Default).Publish().RefCount();
        _statCheckObs    = DropWindows.Subscribe(DoStatCheck);

        // buffer frame times and publish summaries for hardware monitoring
        var frameTimeBatchesObs = _frameTimeObs.Buffer(100.ms(), schedulers.Default).Publish().RefCount();

        // compute average time per frame
        _averageTimePerFrameProp = FrameRateMeasurement.CreateAvgFrameTime(1.s(), frameTimeBatchesObs).Publish().RefCount();

        // Each 100 ms batch of frame times goes to the hardware monitor. This subscription and
        // _statCheckObs keep the shared pipelines running without outside subscribers.
        _hardwareDataMonitorObs = frameTimeBatchesObs.Subscribe(v => { _hardwareDataMonitor.OnBatchReceived(v); });
    }

    [NotNull]
    protected readonly IVideoBufferFrameQueue<IVideoFrame> Queue    = new VideoBufferFrameQueue();
    [NotNull]
    protected readonly Lock                                SyncRoot = new();

    /// <summary>
    /// Subclasses decide whether a frame is kept or dropped. FrameReceived does not dispose the
    /// reference on success, so the implementation takes it over.
    /// </summary>
    protected abstract FrameHandlingResultEnum HandleNewFrame(Ref<IVideoFrame> videoFrame, bool canDelayCopy = false);

    private readonly List<IVideoSink> _sinks = new();
    [NotNull]
    private readonly BehaviorSubject<int> _numFramesDropped = new(0);
    [NotNull]
    private readonly Subject<TimeSpan> _frameTimeObs = new();

    public virtual void Dispose()
    {
        // SyncRoot is taken first and _syncRoot inside it. Dispose is the only method here that
        // holds both.
        using (SyncRoot.EnterScope()) {
            if (_isDisposed)
                return;

            try {
                _hardwareDataMonitorObs.Dispose();
                _frameTimeObs.Dispose();
                _statCheckObs.Dispose();
                _numFramesDropped.Dispose();
                Queue.Dispose();

                using (_syncRoot.EnterScope()) {
                    // A sink that throws while clearing is logged and skipped, so the remaining
                    // sinks are still cleared.
                    foreach (var sink in _sinks) {
                        try {
                            sink.VideoPresenter?.NotifyClear();
                        } catch (Exception ex) {
                            Log.Video.Warn(ex, "Video sink failed to clear its presenter during buffer pool disposal");
                        }
                    }
                }
            } finally {
                _isDisposed = true;
            }
        }
    }

    #region Dropped Frame Stats

    internal IObservable<FrameDropWindow> DropWindows { get; }

    /// <summary>
    /// Example: if the previous sample was (dropped 10, received 200) and the current one is (16,
    /// 300), the window is (6, 100).
    /// </summary>
    internal static IObservable<FrameDropWindow> SampleDropWindows(IObservable<int> totalDropped,
                                                                   IObservable<int> totalReceived,
                                                                   TimeSpan         window,
                                                                   IScheduler       scheduler) =>
        totalDropped
           // ensures the difference calculation in Select is between totals that both come in the same combined update,
           // so a frame that is both counted as received and dropped is attributed to the same window or error-skew is introduced
           .CombineLatest(totalReceived, (dropped, received) => (dropped, received))
           .Sample(window, scheduler)
           .PairWithPrevious()
           .Select(v => new FrameDropWindow(v.current.dropped - v.previous.dropped, v.current.received - v.previous.received));

    internal readonly record struct FrameDropWindow(int Dropped, int Received);

    private void DoStatCheck(FrameDropWindow window)
    {
        // Converted to double so a window with zero received frames does not throw on division.
        double lost  = window.Dropped;
        double total = window.Received;

        // With the example window (6, 100) this gives 0.06, above the 0.05 threshold, so a warning
        // is logged.
        var framesDroppedFraction = (lost / total).Clamp(0, 1);

        // Log error message if frame dropping is above threshold
        if (framesDroppedFraction > 0.05)
            Log.Video.Warn($"Frame dropping during last {_statCheckWindow.TotalSeconds:0.00}s is {framesDroppedFraction:0.0%}, above limit of {0.05:0.0%}, dropped {lost}, received {total}, for {_name}");
    }

    #endregion

    protected void CheckDisposed()
    {
        ObjectDisposedException.ThrowIf(_isDisposed, this);
    }

    public void FrameReceived(Ref<IVideoFrame> videoFrame, bool canDelayCopy = false)
    {
        using (SyncRoot.EnterScope()) {
            TimeSpan timeSpan;
            try {
                CheckDisposed();

                // While a stop is pending, a frame arriving after the queue already spans the
                // capture interval is rejected. The rejection goes through the catch below, which
                // disposes the frame and counts it as dropped.
                if (_stopConfiguration is not null) {
                    lock (Queue) {
                        // lock on all frame operations that touch the queue so there is no overlap that could push past the exact stop time
                        if (_stopConfiguration.ShouldStop(Queue.CurrentTimeInterval)) {
                            throw new VideoBufferPoolClosedException();
                        }
                    }
                }

                // Read before HandleNewFrame takes the frame, because the time is needed after the
                // call.
                timeSpan = videoFrame.Value.MediaTimeStart;

                switch (HandleNewFrame(videoFrame, canDelayCopy)) {
                    case FrameHandlingResultEnum.Processed:
                        break;
                    // A frame dropped by the subclass still reaches _frameTimeObs below, so it
                    // counts as both received and dropped. SampleDropWindows combines the two
                    // totals to keep those counts in the same window.
                    case FrameHandlingResultEnum.Dropped:
                        FramesDropped(1);
                        break;
                    default:
                        throw new ArgumentOutOfRangeException();
                }
            } catch (Exception) {
                // On any failure this method owns the frame again. It releases the frame and
                // counts the drop before rethrowing.
                videoFrame.Dispose();
                FramesDropped(1);
                throw;
            }

            // increment received
            _frameTimeObs.OnNext(timeSpan);

            // update stop trigger
            _stopConfiguration?.UpdateStopTrigger(timeSpan);
        }
    }

    public void FrameDropped(Ref<IVideoFrame> videoFrame)
    {
        // The caller's reference is always released when the method exits. The subclass gets its
        // own shared reference.
        using var _ = videoFrame;
        using (SyncRoot.EnterScope()) {
            CheckDisposed();

            // Counted here directly, not through the subclass result. Unlike FrameReceived, no
            // frame time is emitted, so the frame is not counted as received.
            _numFramesDropped.OnNext(_numFramesDropped.Value + 1);

            // Delegate to subclass for handling the dropped frame
            HandleNewFrame(videoFrame.Share());
        }
    }

    public void FramesDropped(uint num)
    {
        // Zero returns early without taking the lock or checking disposal.
        if (num == 0)
            return;

        using (SyncRoot.EnterScope()) {
            CheckDisposed();

            _numFramesDropped.OnNext(
                                     (int)(_numFramesDropped.Value + num)
                                    );
        }
    }

    public IObservable<int> NumFramesReceived { get; }
    public IObservable<int> NumFramesDropped  { get; }

    public RefArray<IVideoFrame> GetFramesFromQueue(TimeInterval timeInterval)
    {
        // Equal start and end are allowed and select frames at exactly that media time.
        if (timeInterval.Start > timeInterval.End)
            throw new ArgumentException("Start must not be greater than stop.");

        using (SyncRoot.EnterScope()) {
            CheckDisposed();

            RefArray<IVideoFrame> buffer;
            int                   skippedFrames;
            SkippedFramesSummary  skippedSummary;
            lock (Queue) {
                // Snapshots the queue under its own lock. The snapshot is released when the using
                // block below ends.
                buffer = Queue.CreateRefArray(out skippedFrames, out skippedSummary);
            }
            using (buffer) {
                if (skippedFrames > 0) {
                    Log.Video.Info((FormattableString)$"{GetType().Name} found {skippedSummary.Count} of {skippedSummary.QueuedCount} queued video frames already released, for {_name}: " +
                                   $"oldest dead frame at media time {skippedSummary.OldestMediaTime} ({skippedSummary.OldestAge} before the newest queued frame), " +
                                   $"newest dead frame at media time {skippedSummary.NewestMediaTime} ({skippedSummary.NewestAge} before the newest queued frame)");
                    Log.Video.Error($"{GetType().Name} skipped {skippedFrames} queued video frames that were already released, for {_name}");
                }
                // Keeps frames with valid buffers whose start falls inside the interval, with both
                // ends included. Example: for [2s, 5s] and frames starting at 1s, 3s, 5s and 6s,
                // the frames at 3s and 5s are kept, giving a 2s duration.
                using (var buffers = buffer.WhereShare(frame => frame.Image.GetBuffers().AllValid() &&
                                                                frame.MediaTimeStart >= timeInterval.Start &&
                                                                frame.MediaTimeStart <= timeInterval.End)) {
                    using (var result = buffers.OrderByShare(frame => frame.MediaTimeStart)) {
                        // Exit early if nothing in the buffer
                        if (result.Length == 0) {
                            Log.Video.Warn($"Video buffer has no frames for interval [{timeInterval}]!");
                            // Share hands the caller its own reference while the local result is
                            // released by its using block. When nothing matches, the caller gets
                            // an empty array, not null.
                            return result.Share();
                        }

                        var first    = result.First().Value.MediaTimeStart;
                        var last     = result.Last().Value.MediaTimeStart;
                        var duration = last - first;

                        if (duration.TotalSeconds < 0)
                            Log.Video.Error($"Duration [{duration}] was negative.");
                        
                        Log.Video.Debug($"Video buffer stats. Start: [{first}] End: [{last}] Duration: [{duration}]");

                        return result.Share();
                    }
                }
            }
        }

    }

    public IReadOnlyList<IVideoSink> Sinks
    {
        get
        {
            using (_syncRoot.EnterScope()) {
                // Returns a copy, so callers can iterate it while the setter replaces the list.
                return _sinks.ToArray();
            }
        }
        set
        {
            using (_syncRoot.EnterScope()) {
                _sinks.Clear();
                // Assigning null clears all sinks.
                if (value is not null) {
                    _sinks.AddRange(value);
                }
            }
        }
    }
    /// <summary>
    /// Guards only the sink list. It is separate from SyncRoot.
    /// </summary>
    private readonly Lock _syncRoot = new();

    public IObservable<TimeSpan> AverageTimePerFrame => _averageTimePerFrameProp;
    public IObservable<TimeSpan> FrameTime { get; }

    public TimeInterval GetRingBufferTimeInterval()
    {
        lock (Queue) {
            return Queue.CurrentTimeInterval;
        }
    }

    public async Task<RefArray<IVideoFrame>> Stop(IStopConfiguration stopConfiguration, CancellationToken ct = default)
    {
        ArgumentNullException.ThrowIfNull(stopConfiguration);
        
        using (SyncRoot.EnterScope()) {
            if (_stopConfiguration is not null)
                throw new InvalidOperationException(nameof(VideoBufferPoolBase) + " already has a stop configuration");
            // Only one stop can be pending. After a stop completes, the configuration stays set,
            // so a second call throws here.
            _stopConfiguration = stopConfiguration;
        
            lock (Queue) {
                // Primes the trigger with the newest queued time. StopConfigurationFromInterval
                // uses this first value as its progress origin, and it completes at once if the
                // queue already reaches the interval end.
                _stopConfiguration.UpdateStopTrigger(Queue.CurrentTimeInterval.End);
            }
        }
        try {
            // Awaited outside SyncRoot, because FrameReceived needs that lock to advance the
            // trigger that completes this wait.
            await stopConfiguration.AwaitStop(ct);
        } catch (OperationCanceledException) {
            // leave the vpool usable after cancellation
            using (SyncRoot.EnterScope()) {
                // Cleared only if it is still this call's configuration.
                if (ReferenceEquals(_stopConfiguration, stopConfiguration)) {
                    _stopConfiguration = null;
                }
            }
            throw;
        }
        using (SyncRoot.EnterScope()) {
            return GetFramesFromQueue(stopConfiguration.IntervalToCapture);
        }
    }

    protected void SendFrameToSinks(Ref<IVideoFrame> videoFrameRef, bool canDelayCopy)
    {
        using (videoFrameRef)
        {
            using (_syncRoot.EnterScope())
            {
                // Each sink gets its own shared reference. Unlike Dispose, an exception from a
                // sink here is not caught.
                foreach (var sink in _sinks)
                    sink.VideoPresenter?.NotifyNewFrame(videoFrameRef.Share(), canDelayCopy);
            }
        }
    }
}

public sealed class StopConfigurationFromInterval: IStopConfiguration
{
    private readonly TaskCompletionSource<Unit>? _tcs;
    private readonly IProgress<double>?          _progress;
    private          TimeSpan?                    _progressOffset;
    private readonly IProgress<TimeSpan>?        _progressDuration;

    public StopConfigurationFromInterval(TimeInterval timeInterval, IProgress<TimeSpan>? progressDuration = default, IProgress<double>? progress = default)
    {
        IntervalToCapture = timeInterval;
        
        _progressDuration = progressDuration;

        _progress     = progress;
        _tcs          = new();
    }

    public void UpdateStopTrigger(TimeSpan time)
    {
        // The first time passed in becomes the fixed origin for all progress reports.
        _progressOffset ??= time;
        
        if (_progress is not null) {
            // Don't report unless the first frame has been set
            if (time < _progressOffset.Value)
                return;

            // Example: origin 10s, interval end 20s, time 14s gives durationLeft 10s, numerator
            // 4s, durationDone 6s and 0.4 complete.
            var durationLeft = IntervalToCapture.End - _progressOffset.Value;
            var numerator    = (time - _progressOffset.Value);
            var durationDone = durationLeft - numerator;
            // A double division, so a zero-length span does not throw.
            double percentComplete = numerator.TotalSeconds / durationLeft.TotalSeconds;
            
            // The duration is reported only when a double progress reporter was also supplied,
            // since it sits inside that check.
            _progressDuration?.Report(durationDone);
            
            _progress?.Report(Math.Min(percentComplete, 1));
        }

        if (time >= IntervalToCapture.End)
        {
            // TrySetResult makes repeat calls after completion harmless.
            _tcs?.TrySetResult(Unit.Default);
        }
    }

    public TimeInterval IntervalToCapture         { get; }
    /// <summary>
    /// WaitAsync lets the token end the wait while the underlying completion source remains
    /// unaffected.
    /// </summary>
    public Task         AwaitStop(CancellationToken ct) { return _tcs!.Task.WaitAsync(ct); }
    /// <summary>
    /// A default interval never stops incoming frames. Otherwise the pool closes once the queue's
    /// current interval Spans the capture interval.
    /// </summary>
    public bool         ShouldStop(TimeInterval currentTimeInterval) => IntervalToCapture != default(TimeInterval) &&
                                                                        currentTimeInterval.Spans(IntervalToCapture);
}
/// <summary>
/// Thrown by FrameReceived when a pending stop rejects a frame.
/// </summary>
public sealed class VideoBufferPoolClosedException: Exception
{
}
