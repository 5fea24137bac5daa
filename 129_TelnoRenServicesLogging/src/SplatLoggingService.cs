/*
 * Adapts the Splat ILogger interface onto an ISCLogger passed to the constructor, turning each
 * Write call into the matching Debug, Info, Warn, Error or Fatal call on it. Every overload ends
 * in one of two switches: one forwards the exception along with the message, and the other
 * forwards only the message. Level is a plain stored property that none of the Write methods read.
 */
namespace TelnoRen.Services.Logging
{
    using System;
    using Splat;

    public class SplatLoggingService : ILogger
    {
        private readonly ISCLogger _logger;

        public SplatLoggingService(ISCLogger logger)
        {
            _logger = logger;
        }

        /// <summary>
        /// The type argument is dropped, and the exception, message and level go to the
        /// exception-forwarding overload.
        /// </summary>
        public void Write(Exception exception, string message, Type type, LogLevel logLevel)
        {
            Write(exception, message, logLevel);
        }

        public LogLevel Level { get; set; }

        public void Write(string message, LogLevel logLevel)
        {
            // Because the first argument is a string, null can only bind to the Type parameter, so
            // this call reaches the message-only overload below, not the exception one.
            Write(message, null, logLevel);
        }

        public void Write(Exception exception, string message, LogLevel logLevel)
        {
            switch (logLevel)
            {
                case LogLevel.Debug:
                    _logger.Debug(exception, message);
                    break;
                case LogLevel.Info:
                    _logger.Info(exception, message);
                    break;
                case LogLevel.Warn:
                    _logger.Warn(exception, message);
                    break;
                case LogLevel.Error:
                    _logger.Error(exception, message);
                    break;
                case LogLevel.Fatal:
                    _logger.Fatal(exception, message);
                    break;
                default:
                    // Reached only for a value outside the five named levels, such as an integer
                    // cast to LogLevel.
                    throw new ArgumentOutOfRangeException(nameof(logLevel), logLevel, null);
            }
        }

        public void Write(string message, Type type, LogLevel logLevel)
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
}
