/*
 * Holds reference-counted video frames in a deque whose MediaTimeStart values strictly increase.
 * CurrentTimeInterval is kept as the span from the first to the last queued frame. Enqueue
 * disposes and rejects any frame not later than the current last one. Clear and both
 * DequeueAndDisposeFrames overloads remove frames, dispose each removed handle and recompute the
 * interval. Calls to the profiling methods are kept only when PROFILE_TIMESTAMPS is defined.
 */
using System.Diagnostics;
using MotionCatalyst.Logging;
using MelraLin.Collect.Core.Video;
using MelraLin.Utils.Types;
using MelraLin.Video.Core;
using MelraLin.Utils.Utils;
using Nito.Collections;

namespace MelraLin.Video.Common;

public sealed class VideoSinkClosedException : Exception {}

public sealed class VideoSinkFrameQueue: IVideoSinkFrameQueue<IVideoFrame>, IDisposable
{
    private const string PROFILE_TIMESTAMPS = "PROFILE_TIMESTAMPS";

    /// <summary>
    /// The front holds the oldest frame; the queue owns each handle and disposes it on removal.
    /// </summary>
    private readonly Deque<IRef<IVideoFrame>> _queue = new();

    private TimestampDumper<DateTime>? _receivedTimestamps;
    private TimestampDumper<TimeSpan>? _frameTimestamps;
    
    private bool _isDisposed;

    public VideoSinkFrameQueue()
    {
    }

    public void Dispose()
    {
        if (_isDisposed)
        {
            return;
        }

        try
        {

            foreach (var refObj in _queue)
            {
                refObj.Dispose();
            }

            _queue.Clear();
            // Dispose resets the interval to default, whereas Clear recomputes it through
            // GetTimeInterval.
            CurrentTimeInterval = default;
        }
        finally
        {
            _isDisposed = true;
        }
    }

    public long Count => _queue.Count;

    public void Clear()
    {
        foreach (var refObj in _queue)
        {
            refObj.Dispose();
        }

        _queue.Clear();

        CurrentTimeInterval = GetTimeInterval();
    }

    public List<IRef<IVideoFrame>> ToList()
    {
        return _queue.ToList();
    }

    public void DequeueAndDisposeFrames(long numFrames)
    {
        // Throws before removing anything, so a count that is too large leaves the queue intact.
        if (numFrames > Count)
        {
            throw new ArgumentException("Can not remove more frames than there are in the queue", nameof(numFrames));
        }

        for (int i = 0; i < numFrames; i++)
        {
            _queue.RemoveFromFront().Dispose();
        }

        CurrentTimeInterval = GetTimeInterval();
    }

    /// <summary>
    /// For a non-empty queue and positive duration, the first frame is removed, then frames are
    /// removed while the summed start-time gaps stay below duration. Example: starts 0, 40, 80, 120
    /// ms with duration 80 ms: frame 0 goes and diff is 40, frame 40 goes and diff adds 40-0 to
    /// reach 80, leaving 80 and 120.
    /// </summary>
    public void DequeueAndDisposeFrames(TimeSpan duration)
    {

        if (Count == 0 || duration <= TimeSpan.Zero)
        {
            return;
        }

        var diff = TimeSpan.Zero;

        TimeSpan previous;
        using (var frame = _queue.RemoveFromFront())
        {
            previous = frame.Value.MediaTimeStart;
        }

        if (Count == 0)
        {
            return;
        }

        diff += _queue[0].Value.MediaTimeStart - previous;

        while (diff < duration && _queue.Count > 0)
        {
            using var frame = _queue.RemoveFromFront();

            var current = frame.Value.MediaTimeStart;
            diff += current - previous;
            previous = current;
        }
        
        CurrentTimeInterval = GetTimeInterval();
    }

    public FrameHandlingResultEnum Enqueue(IRef<IVideoFrame> frame)
    {
        if (_queue.Count > 0)
        {
            // Checking only the last frame is enough because accepted frames strictly increase.
            var time = _queue[^1].Value.MediaTimeStart;

            // Insure no frames with same frame media time 
            if (time >= frame.Value.MediaTimeStart)
            {
                // The queue disposes a rejected frame itself and reports AddFrame combined with
                // ArgumentError.
                using (frame)
                {
                    Log.Video.Trace($"Frame MediaTimeStart {frame.Value.MediaTimeStart} <= previous frame MediaTimeStart {time}");
                    return FrameHandlingResultEnum.AddFrame | FrameHandlingResultEnum.ArgumentError;
                }
            }
        }

        _queue.AddToBack(frame);
        RecordProfilingData(frame.Value);

        CurrentTimeInterval = GetTimeInterval();

        return FrameHandlingResultEnum.AddFrame;
    }

    public TimeInterval CurrentTimeInterval { get; private set; }

    [System.Diagnostics.Conditional(PROFILE_TIMESTAMPS)]
    private void InitializeTimestampProfiling()
    {
        _receivedTimestamps = new TimestampDumper<DateTime>(6000, "ReceivedTimestamps.csv", ts => ts.TimeOfDay.ToString());
        _frameTimestamps = new TimestampDumper<TimeSpan>(6000, "FrameTimestamps.csv", ts => $"{ts}");
    }

    [Conditional(PROFILE_TIMESTAMPS)]
    private void RecordProfilingData(IVideoFrame frame)
    {
        _receivedTimestamps!.Add(DateTime.Now);
        _frameTimestamps!.Add(frame.MediaTimeStart);
    }

    [Conditional(PROFILE_TIMESTAMPS)]
    private void DumpProfilingData()
    {
        if (_receivedTimestamps!.Count != _frameTimestamps!.Count)
        {
            throw new InvalidOperationException();
        }

        if (_receivedTimestamps.Count == 0)
        {
            return;
        }

        _receivedTimestamps.Dump();
        _frameTimestamps.Dump();
    }
    
    /// <summary>
    /// With 0 or 1 frames there is no span, so TimeInterval.Zero is returned; starts of 0, 40 and
    /// 80 ms give an interval from 0 to 80 ms.
    /// </summary>
    private TimeInterval GetTimeInterval()
    {
        if (_queue.Count <= 1)
        {
            return TimeInterval.Zero;
        }
        
        var first = _queue[0].Value.MediaTimeStart;
        var last = _queue[^1].Value.MediaTimeStart;
        
        return new TimeInterval(first, last);
    }
}
