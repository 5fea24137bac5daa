using System.Collections.Concurrent;

namespace MelraLin.Logging.Simple;

/// <summary>
/// Adapter whose loggers all share the settings given here; a subclass says which logger to
/// create. One logger is created per name and handed out again on later requests; a type's
/// logger is named by the type's full name.
/// </summary>
public abstract class AbstractSimpleLoggerFactoryAdapter : ILoggerFactoryAdapter
{
    private readonly ConcurrentDictionary<string, ILog> _loggers = new(StringComparer.Ordinal);

    protected AbstractSimpleLoggerFactoryAdapter(LogLevel level, bool showDateTime, bool showLogName, bool showLevel, string dateTimeFormat)
    {
        Level = level;
        ShowDateTime = showDateTime;
        ShowLogName = showLogName;
        ShowLevel = showLevel;
        DateTimeFormat = dateTimeFormat;
    }

    public LogLevel Level { get; }

    public bool ShowDateTime { get; }

    public bool ShowLogName { get; }

    public bool ShowLevel { get; }

    public string DateTimeFormat { get; }

    public ILog GetLogger(Type type)
    {
        if (type == null) throw new ArgumentNullException(nameof(type));
        return GetLogger(type.FullName);
    }

    public ILog GetLogger(string key)
    {
        if (key == null) throw new ArgumentNullException(nameof(key));
        return _loggers.GetOrAdd(key, name => CreateLogger(name, Level, ShowLevel, ShowDateTime, ShowLogName, DateTimeFormat));
    }

    /// <summary>
    /// Creates the logger for one name.
    /// </summary>
    protected abstract ILog CreateLogger(string name, LogLevel level, bool showLevel, bool showDateTime, bool showLogName, string dateTimeFormat);
}
