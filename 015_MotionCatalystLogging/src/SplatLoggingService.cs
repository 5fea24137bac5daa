/*
 * Adapts Splat's ILogger onto an ISCLogger by routing each Write call to the ISCLogger method for
 * its level. All Write overloads end in one of two switches, one with an exception and one
 * without, and the Type argument is dropped.
 */
using System;
using Splat;

namespace MotionCatalyst.Logging;

public sealed class SplatLoggingService : ILogger
{
    /// <summary>
    /// Filtering is left to this logger's own level flags; the Level property below is stored but
    /// not read by any Write method.
    /// </summary>
    private readonly ISCLogger _logger;

    public SplatLoggingService(ISCLogger logger)
    {
        _logger = logger;
    }

    /// <summary>
    /// Type is ignored, so messages from different source types are logged alike.
    /// </summary>
    public void Write(Exception exception, string message, Type type, LogLevel logLevel)
    {
        Write(exception, message, logLevel);
    }
    public LogLevel Level { get; set; }

    /// <summary>
    /// Splat logger assumes controlled format for message data. StringIfNotFormattableStringAdapter thus used just in case there
    /// is a call on Write that has not defined an overload for this.
    /// </summary>
    public void Write(string message, LogLevel logLevel)
    {
        Write(message, null, logLevel);
    }
    /// <summary>
    /// A null exception is forwarded unchanged; SimpleLogger renders it as empty exception text.
    /// </summary>
    public void Write(Exception exception, string message, LogLevel logLevel)
    {
        switch (logLevel)
        {
            case LogLevel.Debug:
                _logger.Debug(exception,message);
                break;
            case LogLevel.Info:
                _logger.Info(exception,message);
                break;
            case LogLevel.Warn:
                _logger.Warn(exception,message);
                break;
            case LogLevel.Error:
                _logger.Error(exception,message);
                break;
            case LogLevel.Fatal:
                _logger.Fatal(exception,message);
                break;
            default:
                // Only the five named levels are handled; any other LogLevel value throws instead
                // of being dropped silently.
                throw new ArgumentOutOfRangeException(nameof(logLevel), logLevel, null);
        }
    }
    public void Write(string message, Type? type, LogLevel logLevel)
    {
        switch (logLevel)
        {
            case LogLevel.Debug:
                _logger.Debug(message);
                break;
            case LogLevel.Info:
                _logger.Info(message);
                break;
            case LogLevel.Warn:
                _logger.Warn(message);
                break;
            case LogLevel.Error:
                _logger.Error(message);
                break;
            case LogLevel.Fatal:
                _logger.Fatal(message);
                break;
            default:
                throw new ArgumentOutOfRangeException(nameof(logLevel), logLevel, null);
        }
    }
}
