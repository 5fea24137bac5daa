/*
 * Declares the logger contract of the logging facade: six levels from Trace to Fatal, each with an
 * enabled check and the same four write methods, plain or formatted, with or without an exception.
 */
using System;

namespace MelraLin.Logging
{
    /// <summary>
    /// A named logger of the logging facade. The exception, where given, comes first; the Format
    /// overloads format with string.Format.
    /// </summary>
    public interface ILog
    {
        /// <summary>
        /// Callers can read these before building a costly message; the logger that writes nothing
        /// reports false for every level.
        /// </summary>
        bool IsTraceEnabled { get; }
        bool IsDebugEnabled { get; }
        bool IsInfoEnabled { get; }
        bool IsWarnEnabled { get; }
        bool IsErrorEnabled { get; }
        bool IsFatalEnabled { get; }

        /// <summary>
        /// The message is an object, so turning it into text is left to the implementation.
        /// </summary>
        void Trace(object message);
        void Trace(Exception exception, object message);
        void TraceFormat(string format, params object[] args);
        /// <summary>
        /// The exception comes before the format, so it is never taken as one of the params
        /// arguments.
        /// </summary>
        void TraceFormat(Exception exception, string format, params object[] args);

        void Debug(object message);
        void Debug(Exception exception, object message);
        void DebugFormat(string format, params object[] args);
        void DebugFormat(Exception exception, string format, params object[] args);

        void Info(object message);
        void Info(Exception exception, object message);
        void InfoFormat(string format, params object[] args);
        void InfoFormat(Exception exception, string format, params object[] args);

        void Warn(object message);
        void Warn(Exception exception, object message);
        void WarnFormat(string format, params object[] args);
        void WarnFormat(Exception exception, string format, params object[] args);

        void Error(object message);
        void Error(Exception exception, object message);
        void ErrorFormat(string format, params object[] args);
        void ErrorFormat(Exception exception, string format, params object[] args);

        void Fatal(object message);
        void Fatal(Exception exception, object message);
        void FatalFormat(string format, params object[] args);
        void FatalFormat(Exception exception, string format, params object[] args);
    }
}
