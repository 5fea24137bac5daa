/*
 * Wraps the outcome status of collecting or saving logs; Ok comes only from a successful copy, and
 * every other status comes from a failure.
 */
namespace LogSender
{
    public sealed class LogSaveResult
    {
        public readonly LogSaveStatus Status;

        public LogSaveResult(LogSaveStatus status)
        {
            Status = status;
        }
    }

    public enum LogSaveStatus
    {
        Ok,
        LogsDirectoryNotFound,
        LogFilesNotFound,
        ErrorSavingFile,
        UnknownError
    }
}
