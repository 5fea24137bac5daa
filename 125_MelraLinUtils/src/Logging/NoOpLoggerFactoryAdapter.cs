/*
 * Supplies the adapter LogManager starts with and falls back to when given null. Both GetLogger
 * overloads return one shared logger that reports every level as disabled and ignores every write.
 */
using System;

namespace MelraLin.Logging
{
    /// <summary>
    /// The adapter in use until the application sets another: its loggers write nothing.
    /// </summary>
    public sealed class NoOpLoggerFactoryAdapter : ILoggerFactoryAdapter
    {
        /// <summary>
        /// One static instance serves every caller; it holds no state, so sharing it across threads
        /// and keys needs no locking.
        /// </summary>
        private static readonly ILog Logger = new NoOpLogger();

        /// <summary>
        /// The type and key are not used, so even null returns the shared logger; the null checks
        /// are made in LogManager before it calls here.
        /// </summary>
        public ILog GetLogger(Type type) => Logger;

        public ILog GetLogger(string key) => Logger;

        /// <summary>
        /// Callers that check an enabled flag first skip building their messages, and format
        /// strings handed to the Format methods are never passed to string.Format, so a bad format
        /// or argument list throws nothing here.
        /// </summary>
        private sealed class NoOpLogger : ILog
        {
            public bool IsTraceEnabled => false;
            public bool IsDebugEnabled => false;
            public bool IsInfoEnabled => false;
            public bool IsWarnEnabled => false;
            public bool IsErrorEnabled => false;
            public bool IsFatalEnabled => false;

            public void Trace(object message) { }
            public void Trace(Exception exception, object message) { }
            public void TraceFormat(string format, params object[] args) { }
            public void TraceFormat(Exception exception, string format, params object[] args) { }
            public void Debug(object message) { }
            public void Debug(Exception exception, object message) { }
            public void DebugFormat(string format, params object[] args) { }
            public void DebugFormat(Exception exception, string format, params object[] args) { }
            public void Info(object message) { }
            public void Info(Exception exception, object message) { }
            public void InfoFormat(string format, params object[] args) { }
            public void InfoFormat(Exception exception, string format, params object[] args) { }
            public void Warn(object message) { }
            public void Warn(Exception exception, object message) { }
            public void WarnFormat(string format, params object[] args) { }
            public void WarnFormat(Exception exception, string format, params object[] args) { }
            public void Error(object message) { }
            public void Error(Exception exception, object message) { }
            public void ErrorFormat(string format, params object[] args) { }
            public void ErrorFormat(Exception exception, string format, params object[] args) { }
            public void Fatal(object message) { }
            public void Fatal(Exception exception, object message) { }
            public void FatalFormat(string format, params object[] args) { }
            public void FatalFormat(Exception exception, string format, params object[] args) { }
        }
    }
}
