/*
 * Builds simple loggers whose writes are all passed to a log4net-backed logger of the same name.
 * The inherited adapter calls CreateLogger with its configured level and formatting flags. Each
 * Logger maps the simple logging levels onto the matching Log4NetLogger methods.
 */
using MelraLin.Logging;
using MelraLin.Logging.Simple;
using System;

namespace TelnoRen.Services.Logging.log4net
{
    public class SharedLoggerFactoryAdapter: AbstractSimpleLoggerFactoryAdapter
    {
        public SharedLoggerFactoryAdapter(LogLevel level, bool showDateTime, bool showLogName, bool showLevel, string dateTimeFormat) : 
            base(level, showDateTime, showLogName, showLevel, dateTimeFormat)
        {
        }

        /// <summary>
        /// Called by the base adapter for each logger name it needs; the formatting flags are
        /// passed through to the base logger unchanged.
        /// </summary>
        protected override ILog CreateLogger(string name, LogLevel level, bool showLevel, bool showDateTime,
            bool showLogName, string dateTimeFormat)
        {
            return new Logger(name, level, showLevel, showDateTime, showLogName, dateTimeFormat);
        }

        public class Logger : AbstractSimpleLogger
        {
            private readonly Log4NetLogger _log4netLogger;

            public Logger(string name, LogLevel level, bool showLevel, bool showDateTime, bool showLogName, string dateTimeFormat) : base(name, level, showLevel, showDateTime, showLogName, dateTimeFormat)
            {
                // One Log4NetLogger per simple logger, keyed by the same name, so log4net
                // configuration by logger name applies.
                _log4netLogger = new Log4NetLogger(name);
            }

            protected override void WriteInternal(LogLevel level, object message, Exception exception)
            {
                switch (level)
                {
                    // Trace has no separate target here, so both Trace and Debug are written at
                    // Debug.
                    case LogLevel.Trace:
                    case LogLevel.Debug:
                        _log4netLogger.Debug(exception, message.ToString());
                        break;
                    case LogLevel.Info:
                        _log4netLogger.Info(exception, message.ToString());
                        break;
                    case LogLevel.Warn:
                        _log4netLogger.Warn(exception, message.ToString());
                        break;
                    case LogLevel.Error:
                        _log4netLogger.Error(exception, message.ToString());
                        break;
                    case LogLevel.Fatal:
                        _log4netLogger.Fatal(exception, message.ToString());
                        break;
                    // Off discards the message without writing anything.
                    case LogLevel.Off:
                        break;
                    // Any value outside the known levels, such as a cast integer, throws rather
                    // than being dropped silently.
                    default:
                        throw new ArgumentOutOfRangeException(nameof(level), level, null);
                }
            }
        }
    }
}
