using MelraLin.Utils.Types;
using MelraLin.Video.Core;
using Nito.Collections;
using TelnoRen.Utilities.Ref;
using System.Diagnostics;
using MotionCatalyst.Logging;


namespace MelraLin.Video.Common.Buffering;

/// <summary>
/// Time-ordered queue of frames owned by the queue; MediaTimeStart strictly increases from front to
/// back.
/// </summary>
public sealed class VideoBufferFrameQueue : IVideoBufferFrameQueue< IVideoFrame >
{
    private readonly Deque<Ref<IVideoFrame>>  _queue     = [];
    private          bool                     _isDisposed;
    private const string PROFILE_TIMESTAMPS = nameof( PROFILE_TIMESTAMPS );
    private TimestampDumper< DateTime >?      _receivedTimestamps;
    private TimestampDumper< TimeSpan >?      _frameTimestamps;

    public VideoBufferFrameQueue()
    {
    }

    public void Dispose()
    {
        if ( this._isDisposed )
        {
            return;
        }

        try
        {
            foreach ( var videoFrame in this._queue )
            {
                videoFrame.Dispose();
            }

            this._queue.Clear();
            // After disposal the interval is reset to default rather than recomputed.
            this.CurrentTimeInterval = default;
        }
        finally
        {
            this._isDisposed = true;
        }
    }
    public long Count => this._queue.Count;
    /// <summary>
    /// Removes all the frames in the buffer
    /// </summary>
    public void Clear()
    {
        foreach ( var videoFrame in this._queue )
        {
            videoFrame.Dispose();
        }

        this._queue.Clear();
        // With the queue empty this yields TimeInterval.Zero.
        this.CurrentTimeInterval = GetTimeInterval();
    }

    // !!!!! IMPORTANT
    // Creates a new array containing COPIES (increase reference count) of the frames in the queue
    // It is the caller's responsibility to return/release their copies when done
    public RefArray<IVideoFrame> CreateRefArray()
    {
        return this.CreateRefArray( out _, out _ );
    }

    // Overload that also reports how many queued frames could not be copied because they
    // were already released (TryShare failed).
    public RefArray<IVideoFrame> CreateRefArray( out int skippedFrames, out SkippedFramesSummary skippedSummary )
    {
        skippedFrames  = 0;
        skippedSummary = default;
        // Sized for every frame; trimmed below if some could not be shared.
        var refs      = new Ref<IVideoFrame>[ this._queue.Count ];
        int n         = 0;

        List<TimeSpan>?     skippedMediaTimes  = null;

        try
        {
            Ref<IVideoFrame> localRef = default;
            for ( var i = 0; i < this._queue.Count; i++ )
            {
                if ( this._queue[ i ]
                    .TryShare( out localRef ) )
                {
                    refs[ n++ ] = localRef;
                }
                else
                {
                    skippedMediaTimes ??= [];
                    // A frame whose share failed is still read for its MediaTimeStart for
                    // reporting.
                    skippedMediaTimes.Add( this._queue[ i ].Value.MediaTimeStart );
                }
            }

            if ( skippedMediaTimes != null )
            {
                // Shrinks refs to the n successfully shared frames; with no skips the full array
                // is already exact.
                Array.Resize( ref refs, n );
                skippedFrames = skippedMediaTimes.Count;
                // Durations are measured from the newest queued frame back to the first and last
                // skipped frames.
                var lastQueueMediaTime = this._queue[ ^1 ].Value.MediaTimeStart; 
                skippedSummary = new SkippedFramesSummary( skippedFrames,
                                                              this._queue.Count,
                                                              skippedMediaTimes[ 0 ],
                                                              skippedMediaTimes[ ^1 ],
                                                              lastQueueMediaTime - skippedMediaTimes[ 0 ],
                                                              lastQueueMediaTime - skippedMediaTimes[ ^1 ] );
                Log.Video.Warn( $"Skipped {skippedMediaTimes.Count} of {this._queue.Count} queued video frames that were already released, " +
                                $"first media times: {string.Join( ", ", skippedMediaTimes.Take( 10 ) )}" );

            }


            return new RefArray<IVideoFrame>( refs );
        }
        catch
        {
            // On any failure the copies taken so far are released before rethrowing, so no
            // reference counts leak.
            for ( int i = 0; i < n; i++ )
                refs[ i ].Dispose();
            throw;
        }
    }

    [ Conditional( "DEBUG_VERIFY_REF" ) ]
    private void VerifyFramesRef()
    {
        foreach ( var f in this._queue )
        {
            _ = f;
        }
    }

    /// <summary>
    /// Removes a number of frames from the buffer and releases their resources, starting from the oldest frame.
    /// </summary>
    /// <param name="numFrames">Number of frames to remove</param>
    public void DequeueAndDisposeFrames( long numFrames )
    {
        // Rejected before removing anything, so the queue is never partly drained on error.
        if ( numFrames > this.Count )
        {
            throw new ArgumentException( "Can not remove more frames than there are in the queue", nameof( numFrames ) );
        }

        for ( int i = 0; i < numFrames; i++ )
        {
            this._queue.RemoveFromFront()
                .Dispose();
        }

        // Update time interval
        this.CurrentTimeInterval = GetTimeInterval();
    }

    /// <summary>
    /// Removes all frames from the buffer up to the specified duration of video and releases their resources, starting from the first frame.
    /// </summary>
    /// <remarks>
    /// The removal will stop when the duration is reached, not after removing the frame where the duration is reached.
    /// </remarks>
    /// <param name="duration">Duration to remove</param>
    public void DequeueAndDisposeFrames( TimeSpan duration )
    {
        // Nothing is removed for an empty queue or a non-positive duration.
        if ( this.Count == 0 || duration <= TimeSpan.Zero )
        {
            return;
        }

        TimeSpan currentDuration = TimeSpan.Zero;
        TimeSpan mediaTime;
        // The first frame is always removed, even if the duration is shorter than its gap to the
        // next frame.
        using ( var frame = this._queue.RemoveFromFront() )
        {
            mediaTime = frame.Value.MediaTimeStart;
        }

        if ( this.Count == 0 )
        {
            return;
        }

        // Frames at 0, 10, 20, 30 ms with duration 15 ms: removes the 0 frame, counts 10 ms,
        // removes the 10 frame reaching 20 ms, and stops leaving 20 and 30.
        currentDuration += this._queue[ 0 ]
                               .Value.MediaTimeStart - mediaTime;
        while ( currentDuration < duration && this._queue.Count > 0 )
        {
            using ( var frame = this._queue.RemoveFromFront() )
            {
                var newMediaTime = frame.Value.MediaTimeStart;
                currentDuration += this._queue.Count > 0 ? this._queue[ 0 ].Value.MediaTimeStart - newMediaTime : TimeSpan.Zero;
            }
        }

        // Update time interval
        this.CurrentTimeInterval = GetTimeInterval();
    }

    /// <summary>
    /// Enqueue new video frame
    /// </summary>
    /// <remarks>
    /// Enqueue() will take ownership/release of copied 'frame' ( Reference count is decremented, not incremented).
    /// Caller is responsible for calling frame.Share() to increase reference count if they want to keep a copy.
    /// </remarks>
    public FrameHandlingResultEnum Enqueue( Ref< IVideoFrame > frame )
    {
        // Frames not newer than the back frame are rejected, which also rejects exact duplicates,
        // and keeps the order strictly increasing.
        if ( this._queue.Count > 0 &&
             this._queue[ ^1 ]
                .Value.MediaTimeStart >= frame.Value.MediaTimeStart )
        {
            var previousMediaTimeStart = this._queue[ ^1 ].Value.MediaTimeStart;
            var enqueuedFrameMediaTimeStart = frame.Value.MediaTimeStart;
            using ( var rFrame = frame ) // Ensure that frame is disposed/released in all paths as advertised
            { 
                Log.Video.Trace( $"Frame MediaTimeStart {enqueuedFrameMediaTimeStart} <= previous frame MediaTimeStart {previousMediaTimeStart}" );
                return FrameHandlingResultEnum.Duplicate;
            }
        }
        this._queue.AddToBack( frame );
        // The interval spans the oldest to the newest MediaTimeStart; one frame gives zero.
        this.CurrentTimeInterval = GetTimeInterval();
        return FrameHandlingResultEnum.Enqueued;
    }

    public TimeInterval CurrentTimeInterval { get; private set; }

    [ Conditional(PROFILE_TIMESTAMPS) ]
    private void InitializeTimestampProfiling()
    {
        _receivedTimestamps = new TimestampDumper< DateTime >( 6000, "ReceivedTimestamps.csv", ts => ts.TimeOfDay.ToString() );
        _frameTimestamps    = new TimestampDumper< TimeSpan >( 6000, "FrameTimestamps.csv", ts => ts.ToString() );
    }

    [ Conditional(PROFILE_TIMESTAMPS) ]
    private void RecordProfilingData( IVideoFrame frame )
    {
        _receivedTimestamps.Add( DateTime.Now );
        _frameTimestamps.Add( frame.MediaTimeStart );
    }

    [ Conditional(PROFILE_TIMESTAMPS) ]
    private void DumpProfilingData()
    {
        if ( _receivedTimestamps.Count != _frameTimestamps.Count )
        {
            throw new InvalidOperationException();
        }

        if ( _receivedTimestamps.Count == 0 )
        {
            return;
        }

        _receivedTimestamps.Dump();
        _frameTimestamps.Dump();
    }

    private TimeInterval GetTimeInterval()
    {
        // A single frame has no span, so one or zero frames give TimeInterval.Zero.
        if ( this._queue.Count <= 1 )
        {
            return TimeInterval.Zero;
        }

        var start = this._queue[ 0 ]
            .Value.MediaTimeStart;
        var end = this._queue[ ^ 1 ]
            .Value.MediaTimeStart;
        return new TimeInterval( start, end );
    }
}
