/*
 * Adapts a log4net ILog to ISCLogger. Each level method asks log4net whether its level is enabled
 * and builds the message with the base class's AddPrefix, passing the caller's line number except
 * in the exception-only overloads. It then sends the message through the wrapped ILogger with a
 * stack boundary, so that log4net's location information points at the caller and not at this
 * adapter. After log4net has been called, the level's event is raised with the same prefixed
 * message and exception. Layout, appenders, thresholds and any timestamp come from the log4net
 * configuration, not from this class.
 */
using System;
using System.Runtime.CompilerServices;
using log4net;
using log4net.Core;

namespace TelnoRen.Services.Logging.log4net
{
    /// <summary>
    /// Writes to a log4net logger (Trace at log4net's TRACE level), each message prefixed with the
    /// caller's file, line and method, and raises the level's event with the written message.
    /// </summary>
    public class Log4NetLogger : ScLoggerBase, ISCLogger
    {
        /// <summary>
        /// log4net looks for the caller above this type on the stack.
        /// </summary>
        private static readonly Type StackBoundary = typeof(Log4NetLogger);

        /// <summary>
        /// Never null once constructed, because the constructor rejects null; the level methods
        /// therefore use it without checks.
        /// </summary>
        private readonly ILog _log;

        public Log4NetLogger(ILog log)
        {
            // Throws ArgumentNullException for a null log, so a missing logger fails at
            // construction and not at the first message.
            _log = log ?? throw new ArgumentNullException(nameof(log));
        }

        /// <summary>
        /// Fetches the named logger from the log4net repository tied to this assembly. Two adapters
        /// built with the same name therefore write through the same underlying log4net logger.
        /// </summary>
        public Log4NetLogger(string name)
            : this(LogManager.GetLogger(typeof(Log4NetLogger).Assembly, name))
        {
        }

        /// <summary>
        /// Raised synchronously once log4net's Log call has returned, whatever the configured
        /// appenders did with the entry.
        /// </summary>
        public event OnLogEventHandler OnDebug;
        public event OnLogEventHandler OnError;
        public event OnLogEventHandler OnFatal;
        public event OnLogEventHandler OnInfo;
        public event OnLogEventHandler OnTrace;
        public event OnLogEventHandler OnWarn;

        /// <summary>
        /// Each flag is read from log4net on every access, so the answer always follows the current
        /// log4net configuration.
        /// </summary>
        public bool IsDebugEnabled => _log.IsDebugEnabled;
        public bool IsErrorEnabled => _log.IsErrorEnabled;
        public bool IsFatalEnabled => _log.IsFatalEnabled;
        public bool IsInfoEnabled => _log.IsInfoEnabled;
        /// <summary>
        /// ILog has no trace members, so this flag asks the wrapped ILogger about log4net's
        /// Level.Trace. That level lies below Debug: enabling Debug alone leaves Trace off.
        /// </summary>
        public bool IsTraceEnabled => _log.Logger.IsEnabledFor(Level.Trace);
        public bool IsWarnEnabled => _log.IsWarnEnabled;

        /// <summary>
        /// Calls ILogger.Log directly instead of the ILog level methods. Only that call accepts any
        /// Level, including Trace, together with the stack boundary.
        /// </summary>
        private void Write(Level level, string message, Exception e, OnLogEventHandler handler)
        {
            // The text is passed as the message object, not as a format string, so braces in it
            // are written as they stand and need no doubling here.
            _log.Logger.Log(StackBoundary, level, message, e);
            // The event gets the same prefixed message and exception that log4net got. A throwing
            // subscriber propagates out of the level method after log4net has already received the
            // entry.
            handler?.Invoke(message, e);
        }

        public void Trace(StringIfNotFormattableStringAdapter message, [CallerLineNumber] int callerLineNumber = 0, [CallerMemberName] string methodName = null, [CallerFilePath] string callerFilePath = null)
        {
            // Here callerLineNumber is passed, so AddPrefix gets four arguments, whereas
            // SimpleLogger's calls pass it only three.
            if (IsTraceEnabled) Write(Level.Trace, AddPrefix(message, methodName, callerFilePath, callerLineNumber), null, OnTrace);
        }

        public void Trace(Exception e, StringIfNotFormattableStringAdapter message, [CallerLineNumber] int callerLineNumber = 0, [CallerMemberName] string methodName = null, [CallerFilePath] string callerFilePath = null)
        {
            if (IsTraceEnabled) Write(Level.Trace, AddPrefix(message, methodName, callerFilePath, callerLineNumber), e, OnTrace);
        }

        public void Trace(FormattableString message, [CallerLineNumber] int callerLineNumber = 0, [CallerMemberName] string methodName = null, [CallerFilePath] string callerFilePath = null)
        {
            // The FormattableString reaches AddPrefix unrendered. When IsTraceEnabled is false,
            // both that call and the log4net call are skipped.
            if (IsTraceEnabled) Write(Level.Trace, AddPrefix(message, methodName, callerFilePath, callerLineNumber), null, OnTrace);
        }

        public void Trace(Exception e, FormattableString message, [CallerLineNumber] int callerLineNumber = 0, [CallerMemberName] string methodName = null, [CallerFilePath] string callerFilePath = null)
        {
            if (IsTraceEnabled) Write(Level.Trace, AddPrefix(message, methodName, callerFilePath, callerLineNumber), e, OnTrace);
        }

        public void Debug(StringIfNotFormattableStringAdapter message, [CallerLineNumber] int callerLineNumber = 0, [CallerMemberName] string methodName = null, [CallerFilePath] string callerFilePath = null)
        {
            if (IsDebugEnabled) Write(Level.Debug, AddPrefix(message, methodName, callerFilePath, callerLineNumber), null, OnDebug);
        }

        public void Debug(Exception e, StringIfNotFormattableStringAdapter message, [CallerLineNumber] int callerLineNumber = 0, [CallerMemberName] string methodName = null, [CallerFilePath] string callerFilePath = null)
        {
            if (IsDebugEnabled) Write(Level.Debug, AddPrefix(message, methodName, callerFilePath, callerLineNumber), e, OnDebug);
        }

        public void Debug(FormattableString message, [CallerLineNumber] int callerLineNumber = 0, [CallerMemberName] string methodName = null, [CallerFilePath] string callerFilePath = null)
        {
            if (IsDebugEnabled) Write(Level.Debug, AddPrefix(message, methodName, callerFilePath, callerLineNumber), null, OnDebug);
        }

        public void Debug(Exception e, FormattableString message, [CallerLineNumber] int callerLineNumber = 0, [CallerMemberName] string methodName = null, [CallerFilePath] string callerFilePath = null)
        {
            if (IsDebugEnabled) Write(Level.Debug, AddPrefix(message, methodName, callerFilePath, callerLineNumber), e, OnDebug);
        }

        public void Debug(Exception e, [CallerLineNumber] int callerLineNumber = 0, [CallerMemberName] string methodName = null, [CallerFilePath] string callerFilePath = null)
        {
            // There is no message, so the two-argument AddPrefix is used with the member name and
            // file path only, and no line number. The exception goes to log4net separately, and
            // the configured layout renders it.
            if (IsDebugEnabled) Write(Level.Debug, AddPrefix(methodName, callerFilePath), e, OnDebug);
        }

        public void Info(StringIfNotFormattableStringAdapter message, [CallerLineNumber] int callerLineNumber = 0, [CallerMemberName] string methodName = null, [CallerFilePath] string callerFilePath = null)
        {
            if (IsInfoEnabled) Write(Level.Info, AddPrefix(message, methodName, callerFilePath, callerLineNumber), null, OnInfo);
        }

        public void Info(Exception e, StringIfNotFormattableStringAdapter message, [CallerLineNumber] int callerLineNumber = 0, [CallerMemberName] string methodName = null, [CallerFilePath] string callerFilePath = null)
        {
            if (IsInfoEnabled) Write(Level.Info, AddPrefix(message, methodName, callerFilePath, callerLineNumber), e, OnInfo);
        }

        public void Info(FormattableString message, [CallerLineNumber] int callerLineNumber = 0, [CallerMemberName] string methodName = null, [CallerFilePath] string callerFilePath = null)
        {
            if (IsInfoEnabled) Write(Level.Info, AddPrefix(message, methodName, callerFilePath, callerLineNumber), null, OnInfo);
        }

        public void Info(Exception e, FormattableString message, [CallerLineNumber] int callerLineNumber = 0, [CallerMemberName] string methodName = null, [CallerFilePath] string callerFilePath = null)
        {
            if (IsInfoEnabled) Write(Level.Info, AddPrefix(message, methodName, callerFilePath, callerLineNumber), e, OnInfo);
        }

        public void Info(Exception e, [CallerLineNumber] int callerLineNumber = 0, [CallerMemberName] string methodName = null, [CallerFilePath] string callerFilePath = null)
        {
            if (IsInfoEnabled) Write(Level.Info, AddPrefix(methodName, callerFilePath), e, OnInfo);
        }

        public void Warn(StringIfNotFormattableStringAdapter message, [CallerLineNumber] int callerLineNumber = 0, [CallerMemberName] string methodName = null, [CallerFilePath] string callerFilePath = null)
        {
            // Each level maps one to one onto the log4net Level of the same name. Only Trace needs
            // the ILogger-based flag; the others use ILog's own properties.
            if (IsWarnEnabled) Write(Level.Warn, AddPrefix(message, methodName, callerFilePath, callerLineNumber), null, OnWarn);
        }

        public void Warn(Exception e, StringIfNotFormattableStringAdapter message, [CallerLineNumber] int callerLineNumber = 0, [CallerMemberName] string methodName = null, [CallerFilePath] string callerFilePath = null)
        {
            if (IsWarnEnabled) Write(Level.Warn, AddPrefix(message, methodName, callerFilePath, callerLineNumber), e, OnWarn);
        }

        public void Warn(FormattableString message, [CallerLineNumber] int callerLineNumber = 0, [CallerMemberName] string methodName = null, [CallerFilePath] string callerFilePath = null)
        {
            if (IsWarnEnabled) Write(Level.Warn, AddPrefix(message, methodName, callerFilePath, callerLineNumber), null, OnWarn);
        }

        public void Warn(Exception e, FormattableString message, [CallerLineNumber] int callerLineNumber = 0, [CallerMemberName] string methodName = null, [CallerFilePath] string callerFilePath = null)
        {
            if (IsWarnEnabled) Write(Level.Warn, AddPrefix(message, methodName, callerFilePath, callerLineNumber), e, OnWarn);
        }

        public void Warn(Exception e, [CallerLineNumber] int callerLineNumber = 0, [CallerMemberName] string methodName = null, [CallerFilePath] string callerFilePath = null)
        {
            if (IsWarnEnabled) Write(Level.Warn, AddPrefix(methodName, callerFilePath), e, OnWarn);
        }

        public void Error(StringIfNotFormattableStringAdapter message, [CallerLineNumber] int callerLineNumber = 0, [CallerMemberName] string methodName = null, [CallerFilePath] string callerFilePath = null)
        {
            if (IsErrorEnabled) Write(Level.Error, AddPrefix(message, methodName, callerFilePath, callerLineNumber), null, OnError);
        }

        public void Error(Exception e, StringIfNotFormattableStringAdapter message, [CallerLineNumber] int callerLineNumber = 0, [CallerMemberName] string methodName = null, [CallerFilePath] string callerFilePath = null)
        {
            if (IsErrorEnabled) Write(Level.Error, AddPrefix(message, methodName, callerFilePath, callerLineNumber), e, OnError);
        }

        public void Error(FormattableString message, [CallerLineNumber] int callerLineNumber = 0, [CallerMemberName] string methodName = null, [CallerFilePath] string callerFilePath = null)
        {
            if (IsErrorEnabled) Write(Level.Error, AddPrefix(message, methodName, callerFilePath, callerLineNumber), null, OnError);
        }

        public void Error(Exception e, FormattableString message, [CallerLineNumber] int callerLineNumber = 0, [CallerMemberName] string methodName = null, [CallerFilePath] string callerFilePath = null)
        {
            if (IsErrorEnabled) Write(Level.Error, AddPrefix(message, methodName, callerFilePath, callerLineNumber), e, OnError);
        }

        public void Error(Exception e, [CallerLineNumber] int callerLineNumber = 0, [CallerMemberName] string methodName = null, [CallerFilePath] string callerFilePath = null)
        {
            // The entry's text is just the prefix, and the exception travels to log4net and to
            // OnError as a separate argument.
            if (IsErrorEnabled) Write(Level.Error, AddPrefix(methodName, callerFilePath), e, OnError);
        }

        public void Fatal(StringIfNotFormattableStringAdapter message, [CallerLineNumber] int callerLineNumber = 0, [CallerMemberName] string methodName = null, [CallerFilePath] string callerFilePath = null)
        {
            if (IsFatalEnabled) Write(Level.Fatal, AddPrefix(message, methodName, callerFilePath, callerLineNumber), null, OnFatal);
        }

        public void Fatal(Exception e, StringIfNotFormattableStringAdapter message, [CallerLineNumber] int callerLineNumber = 0, [CallerMemberName] string methodName = null, [CallerFilePath] string callerFilePath = null)
        {
            if (IsFatalEnabled) Write(Level.Fatal, AddPrefix(message, methodName, callerFilePath, callerLineNumber), e, OnFatal);
        }

        public void Fatal(FormattableString message, [CallerLineNumber] int callerLineNumber = 0, [CallerMemberName] string methodName = null, [CallerFilePath] string callerFilePath = null)
        {
            if (IsFatalEnabled) Write(Level.Fatal, AddPrefix(message, methodName, callerFilePath, callerLineNumber), null, OnFatal);
        }

        public void Fatal(Exception e, FormattableString message, [CallerLineNumber] int callerLineNumber = 0, [CallerMemberName] string methodName = null, [CallerFilePath] string callerFilePath = null)
        {
            if (IsFatalEnabled) Write(Level.Fatal, AddPrefix(message, methodName, callerFilePath, callerLineNumber), e, OnFatal);
        }

        public void Fatal(Exception e, [CallerLineNumber] int callerLineNumber = 0, [CallerMemberName] string methodName = null, [CallerFilePath] string callerFilePath = null)
        {
            // Fatal logs and raises OnFatal like the other levels. It does not rethrow, stop the
            // process or flush appenders itself.
            if (IsFatalEnabled) Write(Level.Fatal, AddPrefix(methodName, callerFilePath), e, OnFatal);
        }
    }
}
