/*
 * Bridges the MelraLin simple-logger facade to Serilog. The factory adapter's CreateLogger builds
 * a nested Logger for each name. Each Logger wraps a SerilogISCLogger created from the global
 * Serilog.Log.Logger at construction, so the global logger must already be configured.
 * WriteInternal maps each facade level to the matching SerilogISCLogger method and passes the
 * exception, which may be null, along with the message text.
 */
using MelraLin.Logging;
using MelraLin.Logging.Simple;
using Serilog;

namespace MotionCatalyst.Logging.Serilog;

public sealed class SharedLoggerFactoryAdapter : AbstractSimpleLoggerFactoryAdapter
{
    public SharedLoggerFactoryAdapter(
        LogLevel level,
        bool showDateTime,
        bool showLogName,
        bool showLevel,
        string dateTimeFormat) :
        base(level, showDateTime, showLogName, showLevel, dateTimeFormat)
    { }

    protected override ILog CreateLogger(
        string name,
        LogLevel level,
        bool showLevel,
        bool showDateTime,
        bool showLogName,
        string dateTimeFormat)
    {
        return new Logger(name, level, showLevel, showDateTime, showLogName, dateTimeFormat);
    }

    public sealed class Logger : AbstractSimpleLogger
    {
        private readonly SerilogISCLogger _serilogLogger;

        public Logger(
            string name,
            LogLevel level,
            bool showLevel,
            bool showDateTime,
            bool showLogName,
            string dateTimeFormat) :
            base(name, level, showLevel, showDateTime, showLogName, dateTimeFormat)
        {
            this._serilogLogger = new SerilogISCLogger(global::Serilog.Log.Logger, name);
        }

        /// <summary>
        /// The compiler fills the caller-info parameters at these call sites, so every entry's
        /// prefix names WriteInternal in this file rather than the facade's caller. The message
        /// must not be null, since ToString is called on it directly. Off writes nothing, and any
        /// other unlisted value, including All, throws ArgumentOutOfRangeException.
        /// </summary>
        protected override void WriteInternal(LogLevel level, object message, Exception exception)
        {
            switch (level)
            {
                case LogLevel.Trace:
                    this._serilogLogger.Trace(exception, message.ToString());
                    break;
                case LogLevel.Debug:
                    this._serilogLogger.Debug(exception, message.ToString());
                    break;
                case LogLevel.Info:
                    this._serilogLogger.Info(exception, message.ToString());
                    break;
                case LogLevel.Warn:
                    this._serilogLogger.Warn(exception, message.ToString());
                    break;
                case LogLevel.Error:
                    this._serilogLogger.Error(exception, message.ToString());
                    break;
                case LogLevel.Fatal:
                    this._serilogLogger.Fatal(exception, message.ToString());
                    break;
                case LogLevel.Off:
                    break;
                default:
                    throw new ArgumentOutOfRangeException(nameof(level), level, null);
            }
        }
    }
}
