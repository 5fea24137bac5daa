using System;
using System.Collections.Generic;
using MelraLin.Utils.Types;
using MelraLin.Video.Core;

namespace MelraLin.Video.Common
{
    /// <summary>
    /// Frames enter by Enqueue and leave by Dequeue, either as a fixed number of frames or as
    /// enough frames to cover a duration. CurrentTimeInterval spans from the first to the last
    /// queued frame. With one frame, start and end are equal, and with an empty queue it is zero to
    /// zero.
    /// </summary>
    public interface IVideoSinkFrameQueue
    {
        /// <summary>
        /// Current number of queued frames
        /// </summary>
        long Count { get; }

        /// <summary>
        /// Clear all queued frames
        /// </summary>
        void Clear();

        /// <summary>
        /// Convert all queued frames to a list
        /// </summary>
        List<IVideoFrame> ToList();

        /// <summary>
        /// Dequeue 'frames to process' number of queued frames
        /// </summary>
        IEnumerable<IVideoFrame> Dequeue(long numFrames);

        /// <summary>
        /// Dequeue frames covering the given duration to process in the sink
        /// </summary>
        IEnumerable<IVideoFrame> Dequeue(TimeSpan duration);

        /// <summary>
        /// Queue a new Video frame to the INPUT queue
        /// </summary>
        void Enqueue(IVideoFrame frame);

        /// <summary>
        /// Gets the current time interval from the first to last re-timed presentation time.
        /// If only one frame, will return Stop/End time as the same as the start time.
        /// If no frames, will return 0-0 time interval.
        /// </summary>
        TimeInterval CurrentTimeInterval { get; }
    }
}
