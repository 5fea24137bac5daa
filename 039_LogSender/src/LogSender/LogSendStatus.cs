namespace LogSender; 

public enum LogSendStatus {
    /// <summary>
    /// Ok is the default value, so an uninitialized LogSendStatus reads as success.
    /// </summary>
    Ok,
    /// <summary>
    /// Logs directory was not found.
    /// </summary>
    LogsDirectoryNotFound,
    /// <summary>
    /// No valid logs were found.
    /// </summary>
    LogFilesNotFound,
    /// <summary>
    /// An error occurred sending the email.
    /// </summary>
    ErrorSendingEmail,
    /// <summary>
    /// This shouldn't be returned to you under normal circumstances.
    /// </summary>
    UnknownError
}
