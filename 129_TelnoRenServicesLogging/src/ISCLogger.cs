/*
 * Defines the logging contract that SimpleLogger and Log4NetLogger both implement. A caller picks
 * a level method; the implementation checks that level's Is...Enabled flag, builds the prefixed
 * message, writes it and then raises that level's event with it. The overloads differ only in what
 * the caller supplies: a message, an exception, or both. The three trailing parameters carry the
 * caller's line, member and source path, and the compiler fills them in at each call site. Trace
 * has no exception-only overload, so an exception logged at trace level needs a message with it.
 */
using System;
using System.Runtime.CompilerServices;

namespace TelnoRen.Services.Logging
{
    /// <summary>
    /// A named logger. Every level has the same overloads: a message (plain or interpolated), the
    /// same with an exception, and (except Trace) the exception alone. The caller parameters are
    /// filled in by the compiler and are left out at call sites. Each level has an event that is
    /// raised with the written message.
    /// </summary>
    public interface ISCLogger
    {
        /// <summary>
        /// In both implementations, subscribers run synchronously on the logging thread after the
        /// entry has been written. A handler that throws makes the log call itself throw.
        /// </summary>
        event OnLogEventHandler OnDebug;
        /// <summary>
        /// Each event belongs to exactly one level. A Fatal call raises OnFatal and never OnError,
        /// so a handler that wants both must subscribe to each.
        /// </summary>
        event OnLogEventHandler OnError;
        event OnLogEventHandler OnFatal;
        event OnLogEventHandler OnInfo;
        /// <summary>
        /// Only the four Trace overloads raise OnTrace. None of them takes an exception on its own.
        /// </summary>
        event OnLogEventHandler OnTrace;
        event OnLogEventHandler OnWarn;

        /// <summary>
        /// Check these before building an expensive message.
        /// </summary>
        bool IsDebugEnabled { get; }
        /// <summary>
        /// In both implementations, every level method tests its own flag before doing anything
        /// else. When the flag is false, nothing is written, no prefix is built and no event is
        /// raised.
        /// </summary>
        bool IsErrorEnabled { get; }
        bool IsFatalEnabled { get; }
        bool IsInfoEnabled { get; }
        /// <summary>
        /// Trace has a flag of its own. Under log4net it sits below Debug, so turning Debug on does
        /// not turn Trace on.
        /// </summary>
        bool IsTraceEnabled { get; }
        bool IsWarnEnabled { get; }

        /// <summary>
        /// The compiler picks between the adapter and FormattableString overloads from the
        /// argument's static type. An interpolated string literal can bind to the FormattableString
        /// form, which keeps the format and its arguments apart until the message is built.
        /// </summary>
        void Trace(StringIfNotFormattableStringAdapter message, [CallerLineNumber] int callerLineNumber = 0, [CallerMemberName] string methodName = null, [CallerFilePath] string callerFilePath = null);
        /// <summary>
        /// The exception comes first so that the optional caller parameters can stay last. It
        /// travels apart from the message text and reaches event handlers as their second argument.
        /// </summary>
        void Trace(Exception e, StringIfNotFormattableStringAdapter message, [CallerLineNumber] int callerLineNumber = 0, [CallerMemberName] string methodName = null, [CallerFilePath] string callerFilePath = null);
        void Trace(FormattableString message, [CallerLineNumber] int callerLineNumber = 0, [CallerMemberName] string methodName = null, [CallerFilePath] string callerFilePath = null);
        void Trace(Exception e, FormattableString message, [CallerLineNumber] int callerLineNumber = 0, [CallerMemberName] string methodName = null, [CallerFilePath] string callerFilePath = null);

        void Debug(StringIfNotFormattableStringAdapter message, [CallerLineNumber] int callerLineNumber = 0, [CallerMemberName] string methodName = null, [CallerFilePath] string callerFilePath = null);
        void Debug(Exception e, StringIfNotFormattableStringAdapter message, [CallerLineNumber] int callerLineNumber = 0, [CallerMemberName] string methodName = null, [CallerFilePath] string callerFilePath = null);
        void Debug(FormattableString message, [CallerLineNumber] int callerLineNumber = 0, [CallerMemberName] string methodName = null, [CallerFilePath] string callerFilePath = null);
        void Debug(Exception e, FormattableString message, [CallerLineNumber] int callerLineNumber = 0, [CallerMemberName] string methodName = null, [CallerFilePath] string callerFilePath = null);
        /// <summary>
        /// The exception-only form has no message. Both implementations build the prefix here from
        /// the member name and file path alone, without the line number, so the exception carries
        /// all the content.
        /// </summary>
        void Debug(Exception e, [CallerLineNumber] int callerLineNumber = 0, [CallerMemberName] string methodName = null, [CallerFilePath] string callerFilePath = null);

        void Info(StringIfNotFormattableStringAdapter message, [CallerLineNumber] int callerLineNumber = 0, [CallerMemberName] string methodName = null, [CallerFilePath] string callerFilePath = null);
        void Info(Exception e, StringIfNotFormattableStringAdapter message, [CallerLineNumber] int callerLineNumber = 0, [CallerMemberName] string methodName = null, [CallerFilePath] string callerFilePath = null);
        void Info(FormattableString message, [CallerLineNumber] int callerLineNumber = 0, [CallerMemberName] string methodName = null, [CallerFilePath] string callerFilePath = null);
        void Info(Exception e, FormattableString message, [CallerLineNumber] int callerLineNumber = 0, [CallerMemberName] string methodName = null, [CallerFilePath] string callerFilePath = null);
        /// <summary>
        /// Info, Warn, Error and Fatal each repeat the five Debug forms; only the level and the
        /// event they raise differ.
        /// </summary>
        void Info(Exception e, [CallerLineNumber] int callerLineNumber = 0, [CallerMemberName] string methodName = null, [CallerFilePath] string callerFilePath = null);

        void Warn(StringIfNotFormattableStringAdapter message, [CallerLineNumber] int callerLineNumber = 0, [CallerMemberName] string methodName = null, [CallerFilePath] string callerFilePath = null);
        void Warn(Exception e, StringIfNotFormattableStringAdapter message, [CallerLineNumber] int callerLineNumber = 0, [CallerMemberName] string methodName = null, [CallerFilePath] string callerFilePath = null);
        void Warn(FormattableString message, [CallerLineNumber] int callerLineNumber = 0, [CallerMemberName] string methodName = null, [CallerFilePath] string callerFilePath = null);
        void Warn(Exception e, FormattableString message, [CallerLineNumber] int callerLineNumber = 0, [CallerMemberName] string methodName = null, [CallerFilePath] string callerFilePath = null);
        /// <summary>
        /// An exception logged through Warn is written at warning level and raises OnWarn only,
        /// even if it would later be treated as an error.
        /// </summary>
        void Warn(Exception e, [CallerLineNumber] int callerLineNumber = 0, [CallerMemberName] string methodName = null, [CallerFilePath] string callerFilePath = null);

        void Error(StringIfNotFormattableStringAdapter message, [CallerLineNumber] int callerLineNumber = 0, [CallerMemberName] string methodName = null, [CallerFilePath] string callerFilePath = null);
        void Error(Exception e, StringIfNotFormattableStringAdapter message, [CallerLineNumber] int callerLineNumber = 0, [CallerMemberName] string methodName = null, [CallerFilePath] string callerFilePath = null);
        void Error(FormattableString message, [CallerLineNumber] int callerLineNumber = 0, [CallerMemberName] string methodName = null, [CallerFilePath] string callerFilePath = null);
        void Error(Exception e, FormattableString message, [CallerLineNumber] int callerLineNumber = 0, [CallerMemberName] string methodName = null, [CallerFilePath] string callerFilePath = null);
        void Error(Exception e, [CallerLineNumber] int callerLineNumber = 0, [CallerMemberName] string methodName = null, [CallerFilePath] string callerFilePath = null);

        void Fatal(StringIfNotFormattableStringAdapter message, [CallerLineNumber] int callerLineNumber = 0, [CallerMemberName] string methodName = null, [CallerFilePath] string callerFilePath = null);
        void Fatal(Exception e, StringIfNotFormattableStringAdapter message, [CallerLineNumber] int callerLineNumber = 0, [CallerMemberName] string methodName = null, [CallerFilePath] string callerFilePath = null);
        void Fatal(FormattableString message, [CallerLineNumber] int callerLineNumber = 0, [CallerMemberName] string methodName = null, [CallerFilePath] string callerFilePath = null);
        void Fatal(Exception e, FormattableString message, [CallerLineNumber] int callerLineNumber = 0, [CallerMemberName] string methodName = null, [CallerFilePath] string callerFilePath = null);
        /// <summary>
        /// Fatal behaves like the other levels in both implementations: it logs and raises its
        /// event, but it neither throws nor stops anything.
        /// </summary>
        void Fatal(Exception e, [CallerLineNumber] int callerLineNumber = 0, [CallerMemberName] string methodName = null, [CallerFilePath] string callerFilePath = null);
    }
}
