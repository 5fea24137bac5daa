using System;
using System.Runtime.CompilerServices;
using System.Threading;
using MelraLin.Video.Common.Buffering;
using MelraLin.Video.Core;
using MotionCatalyst.Logging;
using TelnoRen.Utilities.Ref;

namespace MelraLin.Video.DirectShow.VideoRenderers;

/// <summary>
///     Owns the response to the buffer pool answering <see cref="VideoBufferPoolClosedException" />
///     when it is offered a frame.
/// </summary>
/// <remarks>
///     DirectShow calls the grabber from its streaming thread, and
///     <see cref="Deliver" /> is where every <see cref="IVideoBufferPool.FrameReceived" /> exception is
///     handled - including an expected <see cref="VideoBufferPoolClosedException" />.  That
///     exception means the consumer has shut down the pool: the frame had no consumer and was
///     dropped, and the graph is stopped so the device stops streaming into a closed pool.
/// </remarks>
public sealed class SampleGrabberFrameDelivery
{
    /// <summary>
    /// Out-of-memory and other failures use separate gates. A flood of one kind neither suppresses
    /// the other kind's log nor inflates its count.
    /// </summary>
    private readonly FailureLogGate _otherFailureLog;
    private readonly FailureLogGate _outOfMemoryLog;
    private readonly IVideoBufferPool _pool;
    private readonly Action _stopGraph;

    /// <summary>
    /// stopGraph runs on the streaming thread once for every frame the pool rejects as closed, not
    /// just the first.
    /// </summary>
    public SampleGrabberFrameDelivery(IVideoBufferPool pool, Action stopGraph, TimeProvider? timeProvider = null)
    {
        _pool = pool ?? throw new ArgumentNullException(nameof(pool));
        _stopGraph = stopGraph ?? throw new ArgumentNullException(nameof(stopGraph));

        timeProvider ??= TimeProvider.System;
        _outOfMemoryLog = new FailureLogGate(timeProvider);
        _otherFailureLog = new FailureLogGate(timeProvider);
    }

    /// <summary>
    ///     Offers the frame to the pool and returns the value <see cref="ISampleGrabberCB.SampleCB" />
    ///     must return - always 0, so DirectShow keeps pumping samples.
    /// </summary>
    public int Deliver(Ref<IVideoFrame> frame)
    {
        try
        {
            _pool.FrameReceived(frame, canDelayCopy: false);
        }
        catch (VideoBufferPoolClosedException)
        {
            // Expected: the consumer has shut the pool down.  A graph that outlives its consumer is
            // the thing to fix, not a fault to re-throw out of DirectShow's streaming thread.
            _stopGraph();
        }
        catch (OutOfMemoryException ex)
        {
            // The frame is dropped and streaming goes on.
            if (_outOfMemoryLog.TryEnter(out var failures))
            {
                // failures counts this frame and every one suppressed since the last log of this
                // kind.
                Log.Video.Warn(ex, $"Dropped {failures} frame(s) that could not be copied into the buffer");
            }
        }
        catch (Exception ex)
        {
            // A callback cannot throw back into DirectShow, and what is not OutOfMemoryException is a
            // bug in the pool rather than something to retry.
            if (_otherFailureLog.TryEnter(out var failures))
            {
                Log.Video.Error(ex, $"Dropped {failures} frame(s) that the buffer could not take");
            }
        }

        return 0;
    }

    /// <summary>
    ///     Admits a failure through a per-kind window, and hands the failures that came before it
    ///     back with it.
    /// </summary>
    /// <remarks>
    ///     Failures are counted while the window suppresses them and reported with the next log that
    ///     gets through.  The interval is measured with <see cref="TimeProvider" /> timestamps rather
    ///     than the wall clock.
    /// </remarks>
    private sealed class FailureLogGate
    {
        /// <summary>
        /// Each gate logs at most once per 10 seconds.
        /// </summary>
        public static readonly TimeSpan Interval = TimeSpan.FromSeconds(10);

        private readonly Lock _syncRoot = new();
        private readonly TimeProvider _timeProvider;
        private int _failuresSinceLastLog;
        private long? _lastLogged;

        public FailureLogGate(TimeProvider timeProvider)
        {
            _timeProvider = timeProvider;
        }

        /// <summary>
        ///     True when the interval since the last admitted failure has passed, with the failures
        ///     counted since then; false with zero failures when it has not.
        /// </summary>
        public bool TryEnter(out int failures)
        {
            // The counter and the timestamp change together under the lock, so concurrent callers
            // cannot both report the same failures.
            using var scope = _syncRoot.EnterScope();

            // Counted before the window check, so an admitted failure reports itself plus the
            // suppressed ones. For example, with failures at 0 s, 4 s, 8 s and 11 s, the first
            // logs 1, the next two log nothing, and the one at 11 s logs 3.
            _failuresSinceLastLog++;

            var now = _timeProvider.GetTimestamp();
            // With no timestamp yet, nothing has been admitted, so the first failure always gets
            // through.
            if (_lastLogged.HasValue && _timeProvider.GetElapsedTime(_lastLogged.GetValueOrDefault(), now) < Interval)
            {
                failures = 0;
                return false;
            }

            // The window restarts at the admitted failure, not at the first suppressed one.
            _lastLogged = now;
            failures = _failuresSinceLastLog;
            _failuresSinceLastLog = 0;
            return true;
        }
    }
}
