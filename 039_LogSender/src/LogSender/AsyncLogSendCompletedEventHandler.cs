/*
 * Signature for handlers that receive the arguments of a finished asynchronous log send.
 */
namespace LogSender;

public delegate void AsyncLogSendCompletedEventHandler(
    object sender,
    AsyncLogSendCompletedEventArgs eventArgs
);
