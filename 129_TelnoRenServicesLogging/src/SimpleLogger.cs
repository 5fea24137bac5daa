/*
 * Supplies every ISCLogger level method for loggers whose subclass provides only Log. Each public
 * method checks its level flag, builds the prefix through the base class's AddPrefix, and hands
 * the result to Write. Write puts the elapsed time and the level name in front, adds the exception
 * text, doubles the braces and calls Log, and only then raises the event. The elapsed-time origin
 * is one static value shared by all instances, so the lines of every subclass run on one clock. In
 * this class, only Log and the Is...Enabled flags can be overridden.
 */
using System;
using System.Runtime.CompilerServices;

namespace TelnoRen.Services.Logging
{
    /// <summary>
    /// Base of the text loggers: every level is enabled; a call adds the caller prefix, writes one
    /// line "mm:ss.fff LEVEL message" (the exception text on the next line) through Log, then raises
    /// the level's event with the prefixed message.
    /// </summary>
    public abstract class SimpleLogger : ScLoggerBase, ISCLogger
    {
        /// <summary>
        /// Receives a composite format string: braces of the message are already doubled.
        /// </summary>
        protected abstract void Log(string format, params object[] args);

        /// <summary>
        /// Times are counted from the first use of this type.
        /// </summary>
        private static readonly long StartTicks = Environment.TickCount64;

        /// <summary>
        /// Formats the time since start as minutes, seconds and milliseconds, followed by a space.
        /// Hours are dropped, so the clock repeats every hour: 3,725,500 ms (1 h 2 min 5.5 s)
        /// prints as "02:05.500 ". The backslashes mark the colon and dot as literals, which
        /// TimeSpan custom formats require.
        /// </summary>
        private static string TimeString => $"{TimeSpan.FromMilliseconds(Environment.TickCount64 - StartTicks):mm\\:ss\\.fff} ";

        /// <summary>
        /// Each event is raised only after Log returns. The message it gets has the caller prefix
        /// but not the time or the level name, and its braces are not doubled.
        /// </summary>
        public event OnLogEventHandler OnDebug;
        public event OnLogEventHandler OnError;
        public event OnLogEventHandler OnFatal;
        public event OnLogEventHandler OnInfo;
        public event OnLogEventHandler OnTrace;
        public event OnLogEventHandler OnWarn;

        /// <summary>
        /// All flags return true here. A subclass that overrides one to return false makes that
        /// level skip AddPrefix, Log and the event entirely.
        /// </summary>
        public virtual bool IsDebugEnabled => true;
        public virtual bool IsErrorEnabled => true;
        public virtual bool IsFatalEnabled => true;
        public virtual bool IsInfoEnabled => true;
        public virtual bool IsTraceEnabled => true;
        public virtual bool IsWarnEnabled => true;

        /// <summary>
        /// Every level method comes through here. level is the upper-case name placed after the
        /// time, message already has its prefix, and handler is that level's event, which is null
        /// while nobody has subscribed.
        /// </summary>
        private void Write(string level, string message, Exception e, OnLogEventHandler handler)
        {
            // Example: message "Open" at DEBUG, 65,250 ms after start, gives "01:05.250 DEBUG
            // Open".
            var text = TimeString + level + " " + message;
            if (e != null)
            {
                // The exception's ToString output goes after a newline. The written entry
                // therefore spans several lines whenever that output includes a stack trace.
                text += "\n" + e;
            }

            // Braces are doubled because Log takes a composite format string with no arguments. If
            // Log formats it the way string.Format does, "a {b}" would throw FormatException,
            // while "a {{b}}" formats back to "a {b}". The time and the exception text are escaped
            // as well, since they are part of the same string.
            Log(text.Replace("{", "{{").Replace("}", "}}"));
            // The null-conditional call skips the event when there are no subscribers. A
            // subscriber that throws propagates out of the level method after the line has already
            // gone to Log.
            handler?.Invoke(message, e);
        }

        /// <summary>
        /// As in every level method here, callerLineNumber is accepted but not passed on. AddPrefix
        /// receives only the message, the member name and the file path.
        /// </summary>
        public void Trace(StringIfNotFormattableStringAdapter message, [CallerLineNumber] int callerLineNumber = 0, [CallerMemberName] string methodName = null, [CallerFilePath] string callerFilePath = null)
        {
            // The flag is tested before AddPrefix, so a disabled level does no prefix work at all.
            if (IsTraceEnabled) Write("TRACE", AddPrefix(message, methodName, callerFilePath), null, OnTrace);
        }

        public void Trace(Exception e, StringIfNotFormattableStringAdapter message, [CallerLineNumber] int callerLineNumber = 0, [CallerMemberName] string methodName = null, [CallerFilePath] string callerFilePath = null)
        {
            if (IsTraceEnabled) Write("TRACE", AddPrefix(message, methodName, callerFilePath), e, OnTrace);
        }

        /// <summary>
        /// The FormattableString goes to AddPrefix as it is. When the level is off, it is never
        /// passed on, although the caller has already built it.
        /// </summary>
        public void Trace(FormattableString message, [CallerLineNumber] int callerLineNumber = 0, [CallerMemberName] string methodName = null, [CallerFilePath] string callerFilePath = null)
        {
            if (IsTraceEnabled) Write("TRACE", AddPrefix(message, methodName, callerFilePath), null, OnTrace);
        }

        public void Trace(Exception e, FormattableString message, [CallerLineNumber] int callerLineNumber = 0, [CallerMemberName] string methodName = null, [CallerFilePath] string callerFilePath = null)
        {
            if (IsTraceEnabled) Write("TRACE", AddPrefix(message, methodName, callerFilePath), e, OnTrace);
        }

        public void Debug(StringIfNotFormattableStringAdapter message, [CallerLineNumber] int callerLineNumber = 0, [CallerMemberName] string methodName = null, [CallerFilePath] string callerFilePath = null)
        {
            if (IsDebugEnabled) Write("DEBUG", AddPrefix(message, methodName, callerFilePath), null, OnDebug);
        }

        public void Debug(Exception e, StringIfNotFormattableStringAdapter message, [CallerLineNumber] int callerLineNumber = 0, [CallerMemberName] string methodName = null, [CallerFilePath] string callerFilePath = null)
        {
            if (IsDebugEnabled) Write("DEBUG", AddPrefix(message, methodName, callerFilePath), e, OnDebug);
        }

        public void Debug(FormattableString message, [CallerLineNumber] int callerLineNumber = 0, [CallerMemberName] string methodName = null, [CallerFilePath] string callerFilePath = null)
        {
            if (IsDebugEnabled) Write("DEBUG", AddPrefix(message, methodName, callerFilePath), null, OnDebug);
        }

        public void Debug(Exception e, FormattableString message, [CallerLineNumber] int callerLineNumber = 0, [CallerMemberName] string methodName = null, [CallerFilePath] string callerFilePath = null)
        {
            if (IsDebugEnabled) Write("DEBUG", AddPrefix(message, methodName, callerFilePath), e, OnDebug);
        }

        /// <summary>
        /// There is no message here, so AddPrefix gets only the member name and the file path. The
        /// exception text appended by Write carries the content.
        /// </summary>
        public void Debug(Exception e, [CallerLineNumber] int callerLineNumber = 0, [CallerMemberName] string methodName = null, [CallerFilePath] string callerFilePath = null)
        {
            if (IsDebugEnabled) Write("DEBUG", AddPrefix(methodName, callerFilePath), e, OnDebug);
        }

        public void Info(StringIfNotFormattableStringAdapter message, [CallerLineNumber] int callerLineNumber = 0, [CallerMemberName] string methodName = null, [CallerFilePath] string callerFilePath = null)
        {
            if (IsInfoEnabled) Write("INFO", AddPrefix(message, methodName, callerFilePath), null, OnInfo);
        }

        public void Info(Exception e, StringIfNotFormattableStringAdapter message, [CallerLineNumber] int callerLineNumber = 0, [CallerMemberName] string methodName = null, [CallerFilePath] string callerFilePath = null)
        {
            if (IsInfoEnabled) Write("INFO", AddPrefix(message, methodName, callerFilePath), e, OnInfo);
        }

        public void Info(FormattableString message, [CallerLineNumber] int callerLineNumber = 0, [CallerMemberName] string methodName = null, [CallerFilePath] string callerFilePath = null)
        {
            if (IsInfoEnabled) Write("INFO", AddPrefix(message, methodName, callerFilePath), null, OnInfo);
        }

        public void Info(Exception e, FormattableString message, [CallerLineNumber] int callerLineNumber = 0, [CallerMemberName] string methodName = null, [CallerFilePath] string callerFilePath = null)
        {
            if (IsInfoEnabled) Write("INFO", AddPrefix(message, methodName, callerFilePath), e, OnInfo);
        }

        public void Info(Exception e, [CallerLineNumber] int callerLineNumber = 0, [CallerMemberName] string methodName = null, [CallerFilePath] string callerFilePath = null)
        {
            if (IsInfoEnabled) Write("INFO", AddPrefix(methodName, callerFilePath), e, OnInfo);
        }

        public void Warn(StringIfNotFormattableStringAdapter message, [CallerLineNumber] int callerLineNumber = 0, [CallerMemberName] string methodName = null, [CallerFilePath] string callerFilePath = null)
        {
            if (IsWarnEnabled) Write("WARN", AddPrefix(message, methodName, callerFilePath), null, OnWarn);
        }

        public void Warn(Exception e, StringIfNotFormattableStringAdapter message, [CallerLineNumber] int callerLineNumber = 0, [CallerMemberName] string methodName = null, [CallerFilePath] string callerFilePath = null)
        {
            if (IsWarnEnabled) Write("WARN", AddPrefix(message, methodName, callerFilePath), e, OnWarn);
        }

        public void Warn(FormattableString message, [CallerLineNumber] int callerLineNumber = 0, [CallerMemberName] string methodName = null, [CallerFilePath] string callerFilePath = null)
        {
            if (IsWarnEnabled) Write("WARN", AddPrefix(message, methodName, callerFilePath), null, OnWarn);
        }

        public void Warn(Exception e, FormattableString message, [CallerLineNumber] int callerLineNumber = 0, [CallerMemberName] string methodName = null, [CallerFilePath] string callerFilePath = null)
        {
            if (IsWarnEnabled) Write("WARN", AddPrefix(message, methodName, callerFilePath), e, OnWarn);
        }

        public void Warn(Exception e, [CallerLineNumber] int callerLineNumber = 0, [CallerMemberName] string methodName = null, [CallerFilePath] string callerFilePath = null)
        {
            if (IsWarnEnabled) Write("WARN", AddPrefix(methodName, callerFilePath), e, OnWarn);
        }

        /// <summary>
        /// Error and Fatal follow the same pattern, and only the level name and the event differ. A
        /// change to the written line belongs in Write, not in these methods.
        /// </summary>
        public void Error(StringIfNotFormattableStringAdapter message, [CallerLineNumber] int callerLineNumber = 0, [CallerMemberName] string methodName = null, [CallerFilePath] string callerFilePath = null)
        {
            if (IsErrorEnabled) Write("ERROR", AddPrefix(message, methodName, callerFilePath), null, OnError);
        }

        public void Error(Exception e, StringIfNotFormattableStringAdapter message, [CallerLineNumber] int callerLineNumber = 0, [CallerMemberName] string methodName = null, [CallerFilePath] string callerFilePath = null)
        {
            if (IsErrorEnabled) Write("ERROR", AddPrefix(message, methodName, callerFilePath), e, OnError);
        }

        public void Error(FormattableString message, [CallerLineNumber] int callerLineNumber = 0, [CallerMemberName] string methodName = null, [CallerFilePath] string callerFilePath = null)
        {
            if (IsErrorEnabled) Write("ERROR", AddPrefix(message, methodName, callerFilePath), null, OnError);
        }

        public void Error(Exception e, FormattableString message, [CallerLineNumber] int callerLineNumber = 0, [CallerMemberName] string methodName = null, [CallerFilePath] string callerFilePath = null)
        {
            if (IsErrorEnabled) Write("ERROR", AddPrefix(message, methodName, callerFilePath), e, OnError);
        }

        public void Error(Exception e, [CallerLineNumber] int callerLineNumber = 0, [CallerMemberName] string methodName = null, [CallerFilePath] string callerFilePath = null)
        {
            if (IsErrorEnabled) Write("ERROR", AddPrefix(methodName, callerFilePath), e, OnError);
        }

        public void Fatal(StringIfNotFormattableStringAdapter message, [CallerLineNumber] int callerLineNumber = 0, [CallerMemberName] string methodName = null, [CallerFilePath] string callerFilePath = null)
        {
            if (IsFatalEnabled) Write("FATAL", AddPrefix(message, methodName, callerFilePath), null, OnFatal);
        }

        public void Fatal(Exception e, StringIfNotFormattableStringAdapter message, [CallerLineNumber] int callerLineNumber = 0, [CallerMemberName] string methodName = null, [CallerFilePath] string callerFilePath = null)
        {
            if (IsFatalEnabled) Write("FATAL", AddPrefix(message, methodName, callerFilePath), e, OnFatal);
        }

        public void Fatal(FormattableString message, [CallerLineNumber] int callerLineNumber = 0, [CallerMemberName] string methodName = null, [CallerFilePath] string callerFilePath = null)
        {
            if (IsFatalEnabled) Write("FATAL", AddPrefix(message, methodName, callerFilePath), null, OnFatal);
        }

        public void Fatal(Exception e, FormattableString message, [CallerLineNumber] int callerLineNumber = 0, [CallerMemberName] string methodName = null, [CallerFilePath] string callerFilePath = null)
        {
            if (IsFatalEnabled) Write("FATAL", AddPrefix(message, methodName, callerFilePath), e, OnFatal);
        }

        public void Fatal(Exception e, [CallerLineNumber] int callerLineNumber = 0, [CallerMemberName] string methodName = null, [CallerFilePath] string callerFilePath = null)
        {
            // Fatal writes and raises OnFatal exactly as the lower levels do; nothing here stops
            // the process or rethrows.
            if (IsFatalEnabled) Write("FATAL", AddPrefix(methodName, callerFilePath), e, OnFatal);
        }
    }
}
