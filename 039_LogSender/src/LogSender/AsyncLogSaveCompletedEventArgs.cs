/*
 * Adds a LogSaveResult to the standard error, cancelled and user-state fields, so completion
 * handlers get the save status and any exception together.
 */
using System;
using System.ComponentModel;

namespace LogSender
{
    public sealed class AsyncLogSaveCompletedEventArgs : AsyncCompletedEventArgs
    {
        public AsyncLogSaveCompletedEventArgs(LogSaveResult result, Exception? error, bool cancelled, object? userState) : base(error, cancelled, userState)
        {
            Result = result;
        }

        public LogSaveResult Result { get; }
    }
}
