/*
 * Turns each level call into one text line and hands it to the single abstract Log method that a
 * subclass supplies. Each public method checks its level flag from ScLoggerBase and runs the
 * message through the base AddPrefix with the caller's member name and file path. It then picks a
 * LogInternal overload by message and exception type, and for every level except Trace raises the
 * matching base event with the same prefixed message and exception. The elapsed clock is static,
 * so all subclasses and instances share one start point.
 */
using System;
using MelraLin.Utils.Extensions;

namespace MotionCatalyst.Logging
{
    public abstract class SimpleLogger : ScLoggerBase, ISCLogger
    {
        /// <summary>
        /// Every call in this class passes the whole finished line as format with no args, so any
        /// caller or exception text in it has already been through StringFormatEscape; the subclass
        /// decides where the line goes.
        /// </summary>
        protected abstract void Log(string format, params object[] args);

        /// <summary>
        /// Tick value captured once, when the type is first used; Time subtracts it so lines show
        /// time since then rather than since system start.
        /// </summary>
        private static readonly TimeSpan _systemTimeAtStart;
        static SimpleLogger()
        {
            // Environment.TickCount is an int that turns negative after about 24.9 days of uptime;
            // the uint cast reads the same bits as 0 to 4294967295 ms, so the value stays
            // non-negative.
            _systemTimeAtStart = TimeSpan.FromMilliseconds((uint)Environment.TickCount); //(uint) tick rolls over every 49.71 days
        }

        /// <summary>
        /// Recomputed on every read, so each line gets its own timestamp; start tick 1,000,000 and
        /// current tick 1,065,432 give 65.432 s.
        /// </summary>
        private static TimeSpan Time => TimeSpan.FromMilliseconds((uint)Environment.TickCount) - _systemTimeAtStart;
        /// <summary>
        /// The custom format keeps only minutes, seconds and milliseconds, with the colon and dot
        /// escaped. For example, 65.432 s renders as '01:05.432 ', and 1:01:05.432 renders the same
        /// because hours are not shown. The trailing space separates the time from the level.
        /// </summary>
        private static string TimeString => $"{Time:mm\\:ss\\.fff} ";

        /// <summary>
        /// Returns before any prefixing or formatting when Debug is off, so a disabled level costs
        /// only the flag check. The tag is nameof(Debug) upper-cased, 'DEBUG'. RaiseOnDebug runs
        /// only after Log returns, so an exception thrown by Log skips the event. Only methodName
        /// and callerFilePath go to AddPrefix; callerLineNumber is not used here.
        /// </summary>
        public override void Debug(StringIfNotFormattableStringAdapter message, [System.Runtime.CompilerServices.CallerLineNumber] int callerLineNumber = 0, [System.Runtime.CompilerServices.CallerMemberName] string? methodName = null, [System.Runtime.CompilerServices.CallerFilePath] string? callerFilePath = null)
        {
            if (!IsDebugEnabled) return;
            var m = AddPrefix(message, methodName, callerFilePath); 
            LogInternal(nameof(Debug).ToUpperInvariant(), m);
            RaiseOnDebug(m, null);
        }

        /// <summary>
        /// Same path as the string form, but the exception goes both to LogInternal, which puts its
        /// text on the next line, and to RaiseOnDebug. A null e is accepted by GetExceptionText and
        /// leaves an empty line after the message.
        /// </summary>
        public override void Debug(Exception e, StringIfNotFormattableStringAdapter message, [System.Runtime.CompilerServices.CallerLineNumber] int callerLineNumber = 0, [System.Runtime.CompilerServices.CallerMemberName] string? methodName = null, [System.Runtime.CompilerServices.CallerFilePath] string? callerFilePath = null)
        {
            if (!IsDebugEnabled) return;
            var m = AddPrefix(message, methodName, callerFilePath); 
            LogInternal(nameof(Debug).ToUpperInvariant(), m, e);
            RaiseOnDebug(m, e);
        }

        /// <summary>
        /// Converting the interpolated message to text happens only after the level check passes,
        /// so a disabled call never formats its arguments.
        /// </summary>
        public override void Debug(FormattableString message, [System.Runtime.CompilerServices.CallerLineNumber] int callerLineNumber = 0, [System.Runtime.CompilerServices.CallerMemberName] string? methodName = null, [System.Runtime.CompilerServices.CallerFilePath] string? callerFilePath = null)
        {
            if (!IsDebugEnabled) return;
            var m = AddPrefix(message, methodName, callerFilePath); 
            LogInternal(nameof(Debug).ToUpperInvariant(), m);
            RaiseOnDebug(m, null);
        }

        public override void Debug(Exception e, FormattableString message, [System.Runtime.CompilerServices.CallerLineNumber] int callerLineNumber = 0, [System.Runtime.CompilerServices.CallerMemberName] string? methodName = null, [System.Runtime.CompilerServices.CallerFilePath] string? callerFilePath = null)
        {
            if (!IsDebugEnabled) return;
            var m = AddPrefix(message, methodName, callerFilePath); 
            LogInternal(nameof(Debug).ToUpperInvariant(), m, e);
            RaiseOnDebug(m, e);
        }

        /// <summary>
        /// Exception-only form: AddPrefix gets no message, only the caller's member and file. The
        /// three-argument LogInternal writes that prefix, with the exception text below it.
        /// </summary>
        public override void Debug(Exception e, [System.Runtime.CompilerServices.CallerLineNumber] int callerLineNumber = 0, [System.Runtime.CompilerServices.CallerMemberName] string? methodName = null, [System.Runtime.CompilerServices.CallerFilePath] string? callerFilePath = null)
        {
            if (!IsDebugEnabled) return;
            var m = AddPrefix(methodName, callerFilePath); 
            LogInternal(nameof(Debug).ToUpperInvariant(), m, e);
            RaiseOnDebug(m, e);
        }


        /// <summary>
        /// The Error overloads follow the Debug pattern exactly, gated by IsErrorEnabled, tagged
        /// 'ERROR' and raising RaiseOnError.
        /// </summary>
        public override void Error(StringIfNotFormattableStringAdapter message, [System.Runtime.CompilerServices.CallerLineNumber] int callerLineNumber = 0, [System.Runtime.CompilerServices.CallerMemberName] string? methodName = null, [System.Runtime.CompilerServices.CallerFilePath] string? callerFilePath = null)
        {
            if (!IsErrorEnabled) return;
            var m = AddPrefix(message, methodName, callerFilePath); 
            LogInternal(nameof(Error).ToUpperInvariant(), m);
            RaiseOnError(m, null);
        }

        public override void Error(Exception e, StringIfNotFormattableStringAdapter message, [System.Runtime.CompilerServices.CallerLineNumber] int callerLineNumber = 0, [System.Runtime.CompilerServices.CallerMemberName] string? methodName = null, [System.Runtime.CompilerServices.CallerFilePath] string? callerFilePath = null)
        {
            if (!IsErrorEnabled) return;
            var m = AddPrefix(message, methodName, callerFilePath); 
            LogInternal(nameof(Error).ToUpperInvariant(), m, e);
            RaiseOnError(m, e);
        }

        public override void Error(FormattableString message, [System.Runtime.CompilerServices.CallerLineNumber] int callerLineNumber = 0, [System.Runtime.CompilerServices.CallerMemberName] string? methodName = null, [System.Runtime.CompilerServices.CallerFilePath] string? callerFilePath = null)
        {
            if (!IsErrorEnabled) return;
            var m = AddPrefix(message, methodName, callerFilePath); 
            LogInternal(nameof(Error).ToUpperInvariant(), m);
            RaiseOnError(m, null);
        }

        public override void Error(Exception e, FormattableString message, [System.Runtime.CompilerServices.CallerLineNumber] int callerLineNumber = 0, [System.Runtime.CompilerServices.CallerMemberName] string? methodName = null, [System.Runtime.CompilerServices.CallerFilePath] string? callerFilePath = null)
        {
            if (!IsErrorEnabled) return;
            var m = AddPrefix(message, methodName, callerFilePath); 
            LogInternal(nameof(Error).ToUpperInvariant(), m, e);
            RaiseOnError(m, e);
        }

        public override void Error(Exception e, [System.Runtime.CompilerServices.CallerLineNumber] int callerLineNumber = 0, [System.Runtime.CompilerServices.CallerMemberName] string? methodName = null, [System.Runtime.CompilerServices.CallerFilePath] string? callerFilePath = null)
        {
            if (!IsErrorEnabled) return;
            var m = AddPrefix(methodName, callerFilePath); 
            LogInternal(nameof(Error).ToUpperInvariant(), m, e);
            RaiseOnError(m, e);
        }

        /// <summary>
        /// Gated by IsFatalEnabled and tagged 'FATAL'. Nothing here ends the process; it only
        /// writes the line and raises RaiseOnFatal.
        /// </summary>
        public override void Fatal(StringIfNotFormattableStringAdapter message, [System.Runtime.CompilerServices.CallerLineNumber] int callerLineNumber = 0, [System.Runtime.CompilerServices.CallerMemberName] string? methodName = null, [System.Runtime.CompilerServices.CallerFilePath] string? callerFilePath = null)
        {
            if (!IsFatalEnabled) return;
            var m = AddPrefix(message, methodName, callerFilePath); 
            LogInternal(nameof(Fatal).ToUpperInvariant(), m);
            RaiseOnFatal(m, null);
        }

        public override void Fatal(Exception e, StringIfNotFormattableStringAdapter message, [System.Runtime.CompilerServices.CallerLineNumber] int callerLineNumber = 0, [System.Runtime.CompilerServices.CallerMemberName] string? methodName = null, [System.Runtime.CompilerServices.CallerFilePath] string? callerFilePath = null)
        {
            if (!IsFatalEnabled) return;
            var m = AddPrefix(message, methodName, callerFilePath);
            LogInternal(nameof(Fatal).ToUpperInvariant(), m, e);
            RaiseOnFatal(m, e);
        }

        public override void Fatal(FormattableString message, [System.Runtime.CompilerServices.CallerLineNumber] int callerLineNumber = 0, [System.Runtime.CompilerServices.CallerMemberName] string? methodName = null, [System.Runtime.CompilerServices.CallerFilePath] string? callerFilePath = null)
        {
            if (!IsFatalEnabled) return;
            var m = AddPrefix(message, methodName, callerFilePath); 
            LogInternal(nameof(Fatal).ToUpperInvariant(), m);
            RaiseOnFatal(m, null);
        }

        public override void Fatal(Exception e, FormattableString message, [System.Runtime.CompilerServices.CallerLineNumber] int callerLineNumber = 0, [System.Runtime.CompilerServices.CallerMemberName] string? methodName = null, [System.Runtime.CompilerServices.CallerFilePath] string? callerFilePath = null)
        {
            if (!IsFatalEnabled) return;
            var m = AddPrefix(message, methodName, callerFilePath); 
            LogInternal(nameof(Fatal).ToUpperInvariant(), m, e);
            RaiseOnFatal(m, e);
        }

        public override void Fatal(Exception e, [System.Runtime.CompilerServices.CallerLineNumber] int callerLineNumber = 0, [System.Runtime.CompilerServices.CallerMemberName] string? methodName = null, [System.Runtime.CompilerServices.CallerFilePath] string? callerFilePath = null)
        {
            if (!IsFatalEnabled) return;
            var m = AddPrefix(methodName, callerFilePath); 
            LogInternal(nameof(Fatal).ToUpperInvariant(), m, e);
            RaiseOnFatal(m, e);
        }

        /// <summary>
        /// Tagged 'INFO' from nameof(Info), the same short form LevelShortEnricher gives Serilog's
        /// Information level.
        /// </summary>
        public override void Info(StringIfNotFormattableStringAdapter message, [System.Runtime.CompilerServices.CallerLineNumber] int callerLineNumber = 0, [System.Runtime.CompilerServices.CallerMemberName] string? methodName = null, [System.Runtime.CompilerServices.CallerFilePath] string? callerFilePath = null)
        {
            if (!IsInfoEnabled) return;
            var m = AddPrefix(message, methodName, callerFilePath); 
            LogInternal(nameof(Info).ToUpperInvariant(), m);
            RaiseOnInfo(m, null);
        }

        public override void Info(Exception e, StringIfNotFormattableStringAdapter message, [System.Runtime.CompilerServices.CallerLineNumber] int callerLineNumber = 0, [System.Runtime.CompilerServices.CallerMemberName] string? methodName = null, [System.Runtime.CompilerServices.CallerFilePath] string? callerFilePath = null)
        {
            if (!IsInfoEnabled) return;
            var m = AddPrefix(message, methodName, callerFilePath);
            LogInternal(nameof(Info).ToUpperInvariant(), m, e);
            RaiseOnInfo(m, e);
        }

        public override void Info(FormattableString message, [System.Runtime.CompilerServices.CallerLineNumber] int callerLineNumber = 0, [System.Runtime.CompilerServices.CallerMemberName] string? methodName = null, [System.Runtime.CompilerServices.CallerFilePath] string? callerFilePath = null)
        {
            if (!IsInfoEnabled) return;
            var m = AddPrefix(message, methodName, callerFilePath); 
            LogInternal(nameof(Info).ToUpperInvariant(), m);
            RaiseOnInfo(m, null);
        }

        public override void Info(Exception e, FormattableString message, [System.Runtime.CompilerServices.CallerLineNumber] int callerLineNumber = 0, [System.Runtime.CompilerServices.CallerMemberName] string? methodName = null, [System.Runtime.CompilerServices.CallerFilePath] string? callerFilePath = null)
        {
            if (!IsInfoEnabled) return;
            var m = AddPrefix(message, methodName, callerFilePath); 
            LogInternal(nameof(Info).ToUpperInvariant(), m, e);
            RaiseOnInfo(m, e);
        }

        public override void Info(Exception e, [System.Runtime.CompilerServices.CallerLineNumber] int callerLineNumber = 0, [System.Runtime.CompilerServices.CallerMemberName] string? methodName = null, [System.Runtime.CompilerServices.CallerFilePath] string? callerFilePath = null)
        {
            if (!IsInfoEnabled) return;
            var m = AddPrefix(methodName, callerFilePath); 
            LogInternal(nameof(Info).ToUpperInvariant(),m ,e);
            RaiseOnInfo(m, e);
        }
        /// <summary>
        /// Tagged 'WARN' from nameof(Warn), matching LevelShortEnricher's tag for Serilog's Warning
        /// level.
        /// </summary>
        public override void Warn(StringIfNotFormattableStringAdapter message, [System.Runtime.CompilerServices.CallerLineNumber] int callerLineNumber = 0, [System.Runtime.CompilerServices.CallerMemberName] string? methodName = null, [System.Runtime.CompilerServices.CallerFilePath] string? callerFilePath = null)
        {
            if (!IsWarnEnabled) return;
            var m = AddPrefix(message, methodName, callerFilePath); 
            LogInternal(nameof(Warn).ToUpperInvariant(), m);
            RaiseOnWarn(m, null);
        }

        public override void Warn(Exception e, StringIfNotFormattableStringAdapter message, [System.Runtime.CompilerServices.CallerLineNumber] int callerLineNumber = 0, [System.Runtime.CompilerServices.CallerMemberName] string? methodName = null, [System.Runtime.CompilerServices.CallerFilePath] string? callerFilePath = null)
        {
            if (!IsWarnEnabled) return;
            var m = AddPrefix(message, methodName, callerFilePath); 
            LogInternal(nameof(Warn).ToUpperInvariant(), m, e);
            RaiseOnWarn(m, e);
        }

        public override void Warn(FormattableString message, [System.Runtime.CompilerServices.CallerLineNumber] int callerLineNumber = 0, [System.Runtime.CompilerServices.CallerMemberName] string? methodName = null, [System.Runtime.CompilerServices.CallerFilePath] string? callerFilePath = null)
        {
            if (!IsWarnEnabled) return;
            var m = AddPrefix(message, methodName, callerFilePath); 
            LogInternal(nameof(Warn).ToUpperInvariant(), m);
            RaiseOnWarn(m, null);
        }

        public override void Warn(Exception e, FormattableString message, [System.Runtime.CompilerServices.CallerLineNumber] int callerLineNumber = 0, [System.Runtime.CompilerServices.CallerMemberName] string? methodName = null, [System.Runtime.CompilerServices.CallerFilePath] string? callerFilePath = null)
        {
            if (!IsWarnEnabled) return;
            var m = AddPrefix(message, methodName, callerFilePath); 
            LogInternal(nameof(Warn).ToUpperInvariant(), m, e);
            RaiseOnWarn(m, e);
        }

        public override void Warn(Exception e, [System.Runtime.CompilerServices.CallerLineNumber] int callerLineNumber = 0, [System.Runtime.CompilerServices.CallerMemberName] string? methodName = null, [System.Runtime.CompilerServices.CallerFilePath] string? callerFilePath = null)
        {
            if (!IsWarnEnabled) return;
            var m = AddPrefix(methodName, callerFilePath); 
            LogInternal(nameof(Warn).ToUpperInvariant(), m, e);
            RaiseOnWarn(m, e);
        }

        /// <summary>
        /// The Trace overloads only write the line. No event is raised, so subscribers to the base
        /// events never see Trace messages. The tag is 'TRACE'.
        /// </summary>
        public override void Trace(StringIfNotFormattableStringAdapter message, int callerLineNumber = 0, string? methodName = null, string? callerFilePath = null)
        {
            if (!IsTraceEnabled) return;
            var m = AddPrefix(message, methodName, callerFilePath); 
            LogInternal(nameof(Trace).ToUpperInvariant(), m);
        }

        /// <summary>
        /// With an exception, its text follows on the next line, as at the other levels.
        /// </summary>
        public override void Trace(Exception e, StringIfNotFormattableStringAdapter message, int callerLineNumber = 0, string? methodName = null, string? callerFilePath = null)
        {
            if (!IsTraceEnabled) return;
            var m = AddPrefix(message, methodName, callerFilePath); 
            LogInternal(nameof(Trace).ToUpperInvariant(), m, e);
        }

        public override void Trace(FormattableString message, int callerLineNumber = 0, string? methodName = null, string? callerFilePath = null)
        {
            if (!IsTraceEnabled) return;
            var m = AddPrefix(message, methodName, callerFilePath); 
            LogInternal(nameof(Trace).ToUpperInvariant(), m);
        }

        public override void Trace(Exception e, FormattableString message, int callerLineNumber = 0, string? methodName = null, string? callerFilePath = null)
        {
            if (!IsTraceEnabled) return;
            var m = AddPrefix(message, methodName, callerFilePath); 
            LogInternal(nameof(Trace).ToUpperInvariant(), m, e);
        }

        /// <summary>
        /// Writes the time and level, then a space and a newline, then the exception text, with no
        /// message or prefix, e.g. '01:05.432 ERROR ' followed by the exception text on the next
        /// line.
        /// </summary>
        private void LogInternal(string level, Exception e)
        {
            Log(TimeString + level +" \n" + GetExceptionText(e));
        }
        /// <summary>
        /// Example: a Debug call with message 'load failed' at 01:05.432 produces '01:05.432 DEBUG
        /// load failed', then a newline and the exception's ToString text.
        /// </summary>
        private void LogInternal(string level, string message, Exception e)
        {
            // The message and the exception text are both escaped before they reach Log.
            Log($"{TimeString}{level} {message.StringFormatEscape()}\n{GetExceptionText(e)}");
        }
        /// <summary>
        /// Only the message is escaped. TimeString and the level tag contain digits, colons, dots
        /// and capitals, never braces, so they go into the format text as they are.
        /// </summary>
        private void LogInternal(string level, string message)
        {
            Log(TimeString + level + " " + message.StringFormatEscape());
        }
        /// <summary>
        /// FormattableString.ToString renders with the current culture, so a double 1.5 shows as
        /// '1,5' under a German culture. Escaping applies to the rendered text, after the arguments
        /// are filled in.
        /// </summary>
        private void LogInternal(string level, FormattableString message)
        {
            Log(TimeString + level + " " + message.ToString().StringFormatEscape());
        }
        /// <summary>
        /// Combines the two forms above: the rendered, escaped message, a newline, then the escaped
        /// exception text.
        /// </summary>
        private void LogInternal(string level, FormattableString message, Exception e)
        {
            Log($"{TimeString}{level} {message.ToString().StringFormatEscape()}\n{GetExceptionText(e)}");
        }

        /// <summary>
        /// Returning an empty string for null lets every LogInternal overload append this without a
        /// null check. Otherwise Exception.ToString supplies the type, message, inner exceptions
        /// and stack trace, escaped like the message.
        /// </summary>
        private static string GetExceptionText(Exception? e)
        {
            if (e == null) return "";
            return e.ToString().StringFormatEscape();
        }
    }
}
