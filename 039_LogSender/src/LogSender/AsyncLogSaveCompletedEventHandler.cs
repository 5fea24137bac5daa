/*
 * Signature for handlers of the service's save-completed event.
 */
namespace LogSender
{
    public delegate void AsyncLogSaveCompletedEventHandler(object sender, AsyncLogSaveCompletedEventArgs eventArgs);
}
