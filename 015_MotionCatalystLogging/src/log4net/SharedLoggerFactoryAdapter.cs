/*
 * Plugs a simple logger factory into log4net: the factory hands out nested Logger instances, and
 * each forwards its writes to its own Log4NetLogger created under the same name. The base classes
 * hold the level, date and name display settings. WriteInternal only maps the level and forwards
 * the message text with any exception.
 */
using System;
using MelraLin.Logging;
using MelraLin.Logging.Simple;

namespace MotionCatalyst.Logging.log4net
{

    /// <summary>
    /// Implementation of ILoggerFactoryAdapter that proxies its output to another ILogFor logger,
    /// while also telling the proxied log what its name is (which is often useful for writing that logger out as well)
    /// </summary>
    public sealed class SharedLoggerFactoryAdapter : AbstractSimpleLoggerFactoryAdapter
    {
        public SharedLoggerFactoryAdapter(LogLevel level, bool showDateTime, bool showLogName, bool showLevel, string dateTimeFormat) :
            base(level, showDateTime, showLogName, showLevel, dateTimeFormat)
        {
        }

        protected override ILog CreateLogger(string name, LogLevel level, bool showLevel, bool showDateTime, bool showLogName, string dateTimeFormat)
        {
            // Returns a new Logger on each call, passing all display settings through to the base
            // logger.
            return new Logger(name, level, showLevel, showDateTime, showLogName, dateTimeFormat);
        }


        public sealed class Logger : AbstractSimpleLogger
        {
            private readonly Log4NetLogger _log4netLogger;

            public Logger(string name, LogLevel level, bool showLevel, bool showDateTime, bool showLogName, string dateTimeFormat)
                : base(name, level, showLevel, showDateTime, showLogName, dateTimeFormat)
            {
                // Built from the name, so the Log4NetLogger resolves its log4net logger by that
                // same name.
                _log4netLogger = new Log4NetLogger(name);
            }

            protected override void WriteInternal(LogLevel level, object message, Exception? exception)
            {
                // Trace shares the Debug branch, so those entries reach log4net at Debug level.
                // The caller attributes on the called overloads fill in WriteInternal and this
                // file's path, not the code that originally logged.
                switch (level)
                {
                    case LogLevel.Trace:
                    case LogLevel.Debug:
                        // exception may be null; the ! only silences the compiler, and the value
                        // is handed on to log4net as given.
                        _log4netLogger.Debug(exception!, message.ToString()!);
                        break;
                    case LogLevel.Info:
                        _log4netLogger.Info(exception!, message.ToString()!);
                        break;
                    case LogLevel.Warn:
                        _log4netLogger.Warn(exception!, message.ToString()!);
                        break;
                    case LogLevel.Error:
                        _log4netLogger.Error(exception!, message.ToString()!);
                        break;
                    case LogLevel.Fatal:
                        _log4netLogger.Fatal(exception!, message.ToString()!);
                        break;
                    // Off writes nothing. Values outside the enum throw below.
                    case LogLevel.Off:
                        // Off writes nothing.
                        break;

                    default:
                        // Any value not named above throws, reporting the level parameter and its
                        // value.
                        throw new ArgumentOutOfRangeException(nameof(level), level, null);
                }
            }
        }
    }
}
