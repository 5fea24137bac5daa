/*
 * Pairs a LogSendResult with the base error, cancellation and user-state data of an asynchronous
 * completion event.
 */
using System;
using System.ComponentModel;

namespace LogSender;

public sealed class AsyncLogSendCompletedEventArgs : AsyncCompletedEventArgs {
    public AsyncLogSendCompletedEventArgs(
        LogSendResult result,
        Exception? error,
        bool cancelled,
        object? userState
    ) : base(error, cancelled, userState) {
        Result = result;
    }

    public LogSendResult Result { get; }
}
