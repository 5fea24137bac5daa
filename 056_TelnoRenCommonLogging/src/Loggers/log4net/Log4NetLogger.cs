/*
 * Adapts a log4net ILog to ISCLogger. Each of the fifteen methods forwards its arguments unchanged
 * to the log4net method of the same name and level, so level filtering, message rendering and
 * formatting all happen in log4net.
 */
using System;
using log4net;

namespace TelnoRen.Common.Logging.Loggers.log4net
{
    /// <summary>
    /// Passes every call on to a log4net logger.
    /// </summary>
    public class Log4NetLogger : ISCLogger
    {
        /// <summary>
        /// Set once by the constructor and never null after it.
        /// </summary>
        private readonly ILog _log;

        public Log4NetLogger(ILog log)
        {
            // Null is rejected here, so the forwarding methods need no checks of their own.
            _log = log ?? throw new ArgumentNullException(nameof(log));
        }

        public void Debug(object message) => _log.Debug(message);
        public void Debug(object message, Exception exception) => _log.Debug(message, exception);
        /// <summary>
        /// The format string and arguments reach log4net as given, and it formats them.
        /// </summary>
        public void DebugFormat(string format, params object[] args) => _log.DebugFormat(format, args);

        public void Info(object message) => _log.Info(message);
        public void Info(object message, Exception exception) => _log.Info(message, exception);
        public void InfoFormat(string format, params object[] args) => _log.InfoFormat(format, args);

        public void Warn(object message) => _log.Warn(message);
        public void Warn(object message, Exception exception) => _log.Warn(message, exception);
        public void WarnFormat(string format, params object[] args) => _log.WarnFormat(format, args);

        public void Error(object message) => _log.Error(message);
        public void Error(object message, Exception exception) => _log.Error(message, exception);
        public void ErrorFormat(string format, params object[] args) => _log.ErrorFormat(format, args);

        public void Fatal(object message) => _log.Fatal(message);
        public void Fatal(object message, Exception exception) => _log.Fatal(message, exception);
        public void FatalFormat(string format, params object[] args) => _log.FatalFormat(format, args);
    }
}
