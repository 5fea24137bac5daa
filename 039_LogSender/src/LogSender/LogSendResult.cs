/*
 * Wraps a LogSendStatus in an object whose status is fixed at construction.
 */
namespace LogSender; 

public sealed class LogSendResult {
    public readonly LogSendStatus Status;

    public LogSendResult(LogSendStatus status) {
        Status = status;
    }
}
