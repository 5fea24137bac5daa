using System;

namespace MelraLin.Video.Common
{
    /// <summary>
    /// Represents an exception thrown when frames are added to a VideoSinkFrameQueue
    /// with timestamps that don't increase monotonically (always increasing).
    /// </summary>
    public class VideoSinkFrameQueueInvalidTimeSequenceException : Exception
    {
        /// <summary>
        /// Initializes a new instance of the VideoSinkFrameQueueInvalidTimeSequenceException class.
        /// </summary>
        /// <param name="message">The error message that explains the reason for the exception.</param>
        public VideoSinkFrameQueueInvalidTimeSequenceException(string message)
            : base(message)
        {
        }
    }
}
