using System.Globalization;

namespace MelraLin.Logging.Simple;

/// <summary>
/// Base of the loggers that an <see cref="AbstractSimpleLoggerFactoryAdapter"/> hands out: a
/// message is passed to WriteInternal only when its level is at or above the logger's level (All
/// lets everything through, Off nothing). The Format overloads format with string.Format in the
/// current culture before the message is written.
/// </summary>
public abstract class AbstractSimpleLogger : ILog
{
    protected AbstractSimpleLogger(string logName, LogLevel logLevel, bool showLevel, bool showDateTime, bool showLogName, string dateTimeFormat)
    {
        Name = logName;
        CurrentLogLevel = logLevel;
        ShowLevel = showLevel;
        ShowDateTime = showDateTime;
        ShowLogName = showLogName;
        DateTimeFormat = dateTimeFormat;
    }

    public string Name { get; }

    /// <summary>
    /// Settable at runtime; every write checks the level again, so a change takes effect on the
    /// next call.
    /// </summary>
    public LogLevel CurrentLogLevel { get; set; }

    public bool ShowLevel { get; }

    public bool ShowDateTime { get; }

    public bool ShowLogName { get; }

    public string DateTimeFormat { get; }

    /// <summary>
    /// These let callers skip building a costly message when the level is filtered out.
    /// </summary>
    public bool IsTraceEnabled => IsLevelEnabled(LogLevel.Trace);
    public bool IsDebugEnabled => IsLevelEnabled(LogLevel.Debug);
    public bool IsInfoEnabled => IsLevelEnabled(LogLevel.Info);
    public bool IsWarnEnabled => IsLevelEnabled(LogLevel.Warn);
    public bool IsErrorEnabled => IsLevelEnabled(LogLevel.Error);
    public bool IsFatalEnabled => IsLevelEnabled(LogLevel.Fatal);

    /// <summary>
    /// Writes the message; called only for enabled levels.
    /// </summary>
    protected abstract void WriteInternal(LogLevel level, object message, Exception exception);

    /// <summary>
    /// Compares the enum's numeric values, so LogLevel members must rise with severity for this to
    /// hold. Off is excluded on both sides explicitly: a logger set to Off writes nothing, and a
    /// message tagged Off is never written, whatever the current level.
    /// </summary>
    protected virtual bool IsLevelEnabled(LogLevel level)
        => CurrentLogLevel != LogLevel.Off && level != LogLevel.Off && level >= CurrentLogLevel;

    public void Trace(object message) => Write(LogLevel.Trace, null, message);
    public void Trace(Exception exception, object message) => Write(LogLevel.Trace, exception, message);
    public void TraceFormat(string format, params object[] args) => WriteFormat(LogLevel.Trace, null, format, args);
    public void TraceFormat(Exception exception, string format, params object[] args) => WriteFormat(LogLevel.Trace, exception, format, args);

    public void Debug(object message) => Write(LogLevel.Debug, null, message);
    public void Debug(Exception exception, object message) => Write(LogLevel.Debug, exception, message);
    public void DebugFormat(string format, params object[] args) => WriteFormat(LogLevel.Debug, null, format, args);
    public void DebugFormat(Exception exception, string format, params object[] args) => WriteFormat(LogLevel.Debug, exception, format, args);

    public void Info(object message) => Write(LogLevel.Info, null, message);
    public void Info(Exception exception, object message) => Write(LogLevel.Info, exception, message);
    public void InfoFormat(string format, params object[] args) => WriteFormat(LogLevel.Info, null, format, args);
    public void InfoFormat(Exception exception, string format, params object[] args) => WriteFormat(LogLevel.Info, exception, format, args);

    public void Warn(object message) => Write(LogLevel.Warn, null, message);
    public void Warn(Exception exception, object message) => Write(LogLevel.Warn, exception, message);
    public void WarnFormat(string format, params object[] args) => WriteFormat(LogLevel.Warn, null, format, args);
    public void WarnFormat(Exception exception, string format, params object[] args) => WriteFormat(LogLevel.Warn, exception, format, args);

    public void Error(object message) => Write(LogLevel.Error, null, message);
    public void Error(Exception exception, object message) => Write(LogLevel.Error, exception, message);
    public void ErrorFormat(string format, params object[] args) => WriteFormat(LogLevel.Error, null, format, args);
    public void ErrorFormat(Exception exception, string format, params object[] args) => WriteFormat(LogLevel.Error, exception, format, args);

    public void Fatal(object message) => Write(LogLevel.Fatal, null, message);
    public void Fatal(Exception exception, object message) => Write(LogLevel.Fatal, exception, message);
    public void FatalFormat(string format, params object[] args) => WriteFormat(LogLevel.Fatal, null, format, args);
    public void FatalFormat(Exception exception, string format, params object[] args) => WriteFormat(LogLevel.Fatal, exception, format, args);

    /// <summary>
    /// The message is passed on unchanged and may be null; turning it into text is left to
    /// WriteInternal.
    /// </summary>
    private void Write(LogLevel level, Exception exception, object message)
    {
        if (IsLevelEnabled(level))
        {
            WriteInternal(level, message, exception);
        }
    }

    private void WriteFormat(LogLevel level, Exception exception, string format, object[] args)
    {
        if (IsLevelEnabled(level))
        {
            // Formatting happens only after the level check, so filtered calls cost no formatting.
            // A null or malformed format string makes string.Format throw, and that exception
            // reaches the caller.
            WriteInternal(level, string.Format(CultureInfo.CurrentCulture, format, args), exception);
        }
    }
}
