using System;

namespace MelraLin.Utils
{
    /// <summary>
    /// Where a ProgressStream stands after a read: the position reached and the length the stream
    /// was given.
    /// </summary>
    public class ProgressStreamReportEventArgs : EventArgs
    {
        public ProgressStreamReportEventArgs(long streamPosition, long streamLength)
        {
            StreamPosition = streamPosition;
            StreamLength = streamLength;
        }

        public long StreamPosition { get; }

        public long StreamLength { get; }
    }
}
