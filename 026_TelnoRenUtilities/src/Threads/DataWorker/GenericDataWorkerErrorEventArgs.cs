/*
 * Wraps an exception in EventArgs so an error event can hand it to its handlers.
 */
using System;

namespace TelnoRen.Utilities.Threads.DataWorker
{
    public class GenericDataWorkerErrorEventArgs : EventArgs
    {
        public GenericDataWorkerErrorEventArgs(Exception exception)
        {
            Exception = exception;
        }

        public Exception Exception { get; }
    }
}
