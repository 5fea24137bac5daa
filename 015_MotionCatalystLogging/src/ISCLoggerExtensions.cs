/*
 * Adds extension methods to ISCLogger. CreatePrefixedLogger returns a wrapper that puts a fixed
 * prefix in front of every message and passes the call to the wrapped logger. Three parameterless
 * helpers log just the calling member's name at Trace, Debug or Info. The wrapper keeps no level
 * state of its own: each IsXEnabled reads the inner logger, and each logging method checks that
 * flag before building its text. Plain messages get the prefix by string concatenation, while
 * FormattableString messages get a brace-escaped copy of it added to their format string, so the
 * arguments stay separate. Events raised by the inner logger are re-raised on the wrapper.
 */
using System.Diagnostics.CodeAnalysis;
using System.Runtime.CompilerServices;
using MelraLin.Logging;

namespace MotionCatalyst.Logging;

public static class ISCLoggerExtensions
{

    /// <summary>
    /// Holds a reference to the inner logger rather than copying it, so every output, level
    /// decision and event comes from that logger; the wrapper only changes the message text.
    /// </summary>
    private sealed class PrefixedWrappingLogger : ISCLogger
    {

        /// <summary>
        /// Never null after construction; the constructor throws on null before storing it.
        /// </summary>
        [NotNull]
        private readonly ISCLogger _logger;
        /// <summary>
        /// Always ends with a space, which the constructor appends if the caller's text lacks one;
        /// used for plain-string messages.
        /// </summary>
        [NotNull]
        private readonly string _prefix;
        /// <summary>
        /// The same prefix with each brace doubled, used only where it is put in front of a
        /// composite format string.
        /// </summary>
        [NotNull]
        private readonly string _escapedPrefix;

        /// <summary>
        /// Raised only from the handlers the constructor attaches to the inner logger; the
        /// wrapper's own logging methods never raise them directly.
        /// </summary>
        public event OnLogEventHandler? OnDebug;

        public event OnLogEventHandler? OnError;

        public event OnLogEventHandler? OnFatal;

        public event OnLogEventHandler? OnInfo;

        public event OnLogEventHandler? OnTrace;

        public event OnLogEventHandler? OnWarn;

        /// <summary>
        /// A prefix to add to this logger instance, an extra space will be added if needed
        /// </summary>
        public PrefixedWrappingLogger([NotNull] ISCLogger logger, [NotNull] string prefix)
        {
            // Both checks run before any field is set, so a failed call leaves nothing attached to
            // the inner logger's events.
            ArgumentNullException.ThrowIfNull(logger);
            ArgumentNullException.ThrowIfNull(prefix);
            _logger = logger;
            _prefix = prefix;
            // For example, "[a prefix]" becomes "[a prefix] ", "x " stays as it is, and an empty
            // prefix becomes a single space. Only a plain space counts, so a prefix ending in a
            // tab still gets a space added.
            if (!_prefix.EndsWith(' '))
            {
                _prefix += " ";
            }

            // Needed because the prefix is joined to message.Format below. With the prefix "{0} ",
            // the escaped form "{{0}} " renders as the literal text "{0} " instead of being taken
            // as a placeholder for the first argument.
            _escapedPrefix = _prefix.Replace("{", "{{").Replace("}", "}}");

            // Forward the underlying logger's events to subscribers of this logger.
            _logger.OnDebug += (message, e) => OnDebug?.Invoke(message, e);
            // These handlers fire for every event of the inner logger, including messages logged
            // on it directly or through other wrappers, not only those sent through this one. Each
            // lambda captures this wrapper, so the inner logger's event lists keep it reachable;
            // nothing here unsubscribes. The wrapper's own event is read when the event is raised,
            // so subscribers added later still receive later events.
            _logger.OnError += (message, e) => OnError?.Invoke(message, e);
            _logger.OnFatal += (message, e) => OnFatal?.Invoke(message, e);
            _logger.OnInfo += (message, e) => OnInfo?.Invoke(message, e);
            _logger.OnTrace += (message, e) => OnTrace?.Invoke(message, e);
            _logger.OnWarn += (message, e) => OnWarn?.Invoke(message, e);
        }

        /// <summary>
        /// Read through on every call, so a level change on the inner logger takes effect here at
        /// once.
        /// </summary>
        public bool IsDebugEnabled => _logger.IsDebugEnabled;

        public bool IsErrorEnabled => _logger.IsErrorEnabled;

        public bool IsFatalEnabled => _logger.IsFatalEnabled;

        public bool IsInfoEnabled => _logger.IsInfoEnabled;

        public bool IsTraceEnabled => _logger.IsTraceEnabled;

        public bool IsWarnEnabled => _logger.IsWarnEnabled;

        /// <summary>
        /// debug
        /// </summary>
        public void Debug(StringIfNotFormattableStringAdapter message,
            [CallerLineNumber] int callerLineNumber = default,
            [CallerMemberName] string? methodName = default,
            [CallerFilePath] string? callerFilePath = default)
        {
            // Checking first avoids calling ToString and concatenating when Debug is off; when it
            // is on, the inner logger receives the finished string.
            if (IsDebugEnabled)
            {
                // The caller-info values captured at the wrapper's call site are passed on, so the
                // inner logger records the original caller rather than this method. Braces in the
                // caller's text reach the inner logger as they are, since this path builds a plain
                // string.
                _logger.Debug(_prefix + message.ToString(), callerLineNumber, methodName, callerFilePath);
            }
        }

        /// <summary>
        /// debug
        /// </summary>
        public void Debug(Exception e, StringIfNotFormattableStringAdapter message,
            [CallerLineNumber] int callerLineNumber = default,
            [CallerMemberName] string? methodName = default,
            [CallerFilePath] string? callerFilePath = default)
        {
            if (IsDebugEnabled)
            {
                // Same as the plain overload, with the exception passed through unchanged.
                _logger.Debug(e, _prefix + message.ToString(), callerLineNumber, methodName, callerFilePath);
            }
        }

        public void Debug(FormattableString message,
            [CallerLineNumber] int callerLineNumber = default,
            [CallerMemberName] string? methodName = default,
            [CallerFilePath] string? callerFilePath = default)
        {
            if (IsDebugEnabled)
            {
                // Only the format changes; the argument array is passed as it is, so placeholder
                // indexes still match. Example: $"took {ms} ms" has the format "took {0} ms"; with
                // the prefix "[a] " the new format is "[a] took {0} ms", with the same single
                // argument.
                FormattableString escapedMessage = FormattableStringFactory.Create(
                    _escapedPrefix + message.Format, message.GetArguments());
                // The inner logger receives a FormattableString rather than a string, so it gets
                // the format and arguments separately, as it would from an unwrapped call.
                _logger.Debug(escapedMessage, callerLineNumber, methodName, callerFilePath);
            }
        }

        public void Debug(Exception e, FormattableString message,
            [CallerLineNumber] int callerLineNumber = default,
            [CallerMemberName] string? methodName = default,
            [CallerFilePath] string? callerFilePath = default)
        {
            if (IsDebugEnabled)
            {
                FormattableString escapedMessage = FormattableStringFactory.Create(
                    _escapedPrefix + message.Format, message.GetArguments());
                // Same rebuilding as in the FormattableString overload above, with the exception
                // passed alongside.
                _logger.Debug(e, escapedMessage, callerLineNumber, methodName, callerFilePath);
            }
        }

        /// <summary>
        /// This overload has no caller-info attributes, so line, file and member come only from
        /// explicit arguments and default to 0 and null.
        /// </summary>
        public void Debug(Exception e, int callerLineNumber = default, string? callerFilePath = default, string? methodName = default)
        {
            if (IsDebugEnabled)
            {
                // With no message of its own, the prefix alone, including its trailing space, is
                // sent as the message.
                _logger.Debug(e, _prefix, callerLineNumber, methodName, callerFilePath);
            }
        }

        /// <summary>
        /// error
        /// </summary>
        public void Error(StringIfNotFormattableStringAdapter message,
            [CallerLineNumber] int callerLineNumber = default,
            [CallerMemberName] string? methodName = default,
            [CallerFilePath] string? callerFilePath = default)
        {
            if (IsErrorEnabled)
            {
                // Plain-string Error: the prefix plus the caller's text, with caller info passed
                // through.
                _logger.Error(_prefix + message.ToString(), callerLineNumber, methodName, callerFilePath);
            }
        }

        /// <summary>
        /// error
        /// </summary>
        public void Error(Exception e, StringIfNotFormattableStringAdapter message,
            [CallerLineNumber] int callerLineNumber = default,
            [CallerMemberName] string? methodName = default,
            [CallerFilePath] string? callerFilePath = default)
        {
            if (IsErrorEnabled)
            {
                // The exception goes through untouched; only the message gains the prefix.
                _logger.Error(e, _prefix + message.ToString(), callerLineNumber, methodName, callerFilePath);
            }
        }

        /// <summary>
        /// Unlike the other FormattableString overloads, this one carries no caller-info
        /// attributes, so caller details are 0 and null unless passed explicitly.
        /// </summary>
        public void Error(Exception e, FormattableString message, int callerLineNumber = default, string? callerFilePath = default, string? methodName = default)
        {
            if (IsErrorEnabled)
            {
                FormattableString escapedMessage = FormattableStringFactory.Create(
                    _escapedPrefix + message.Format, message.GetArguments());
                // The format is rebuilt with the escaped prefix while the original arguments are
                // reused.
                _logger.Error(e, escapedMessage, callerLineNumber, methodName, callerFilePath);
            }
        }

        public void Error(Exception e, int callerLineNumber = default, string? callerFilePath = default, string? methodName = default)
        {
            if (IsErrorEnabled)
            {
                // As with the exception-only Debug overload, the bare prefix becomes the message
                // text.
                _logger.Error(e, _prefix, callerLineNumber, methodName, callerFilePath);
            }
        }

        public void Error(FormattableString message,
            [CallerLineNumber] int callerLineNumber = default,
            [CallerMemberName] string? methodName = default,
            [CallerFilePath] string? callerFilePath = default)
        {
            if (IsErrorEnabled)
            {
                // For example, the prefix "id{x} " is stored escaped as "id{{x}} ", so it prints
                // literally in front of the formatted message.
                FormattableString escapedMessage = FormattableStringFactory.Create(
                    _escapedPrefix + message.Format, message.GetArguments());
                _logger.Error(escapedMessage, callerLineNumber, methodName, callerFilePath);
            }
        }

        /// <summary>
        /// fatal
        /// </summary>
        public void Fatal(StringIfNotFormattableStringAdapter message,
            [CallerLineNumber] int callerLineNumber = default,
            [CallerMemberName] string? methodName = default,
            [CallerFilePath] string? callerFilePath = default)
        {
            if (IsFatalEnabled)
            {
                // Fatal follows the same pattern as Error: check the level, add the prefix, then
                // forward with the original caller info.
                _logger.Fatal(_prefix + message.ToString(), callerLineNumber, methodName, callerFilePath);
            }
        }

        /// <summary>
        /// fatal
        /// </summary>
        public void Fatal(Exception e, StringIfNotFormattableStringAdapter message,
            [CallerLineNumber] int callerLineNumber = default,
            [CallerMemberName] string? methodName = default,
            [CallerFilePath] string? callerFilePath = default)
        {
            if (IsFatalEnabled)
            {
                _logger.Fatal(e, _prefix + message.ToString(), callerLineNumber, methodName, callerFilePath);
            }
        }

        public void Fatal(FormattableString message,
            [CallerLineNumber] int callerLineNumber = default,
            [CallerMemberName] string? methodName = default,
            [CallerFilePath] string? callerFilePath = default)
        {
            if (IsFatalEnabled)
            {
                // The escaped prefix is added to the original format; the arguments stay
                // unchanged.
                FormattableString escapedMessage = FormattableStringFactory.Create(
                    _escapedPrefix + message.Format, message.GetArguments());
                _logger.Fatal(escapedMessage, callerLineNumber, methodName, callerFilePath);
            }
        }

        /// <summary>
        /// This exception-and-format overload does carry caller-info attributes, unlike its Error
        /// counterpart.
        /// </summary>
        public void Fatal(Exception e, FormattableString message, [CallerLineNumber] int callerLineNumber = default, [CallerMemberName] string? methodName = default, [CallerFilePath] string? callerFilePath = default)
        {
            if (IsFatalEnabled)
            {
                FormattableString escapedMessage = FormattableStringFactory.Create(
                    _escapedPrefix + message.Format, message.GetArguments());
                _logger.Fatal(e, escapedMessage, callerLineNumber, methodName, callerFilePath);
            }
        }

        public void Fatal(Exception e, int callerLineNumber = default, string? callerFilePath = default, string? methodName = default)
        {
            if (IsFatalEnabled)
            {
                // The bare prefix is sent as the message, as in the other exception-only
                // overloads.
                _logger.Fatal(e, _prefix, callerLineNumber, methodName, callerFilePath);
            }
        }

        /// <summary>
        /// info
        /// </summary>
        public void Info(StringIfNotFormattableStringAdapter message,
            [CallerLineNumber] int callerLineNumber = default,
            [CallerMemberName] string? methodName = default,
            [CallerFilePath] string? callerFilePath = default)
        {
            if (IsInfoEnabled)
            {
                // Info uses the same plain-string path as the levels above.
                _logger.Info(_prefix + message.ToString(), callerLineNumber, methodName, callerFilePath);
            }
        }

        /// <summary>
        /// info
        /// </summary>
        public void Info(Exception e, StringIfNotFormattableStringAdapter message,
            [CallerLineNumber] int callerLineNumber = default,
            [CallerMemberName] string? methodName = default,
            [CallerFilePath] string? callerFilePath = default)
        {
            if (IsInfoEnabled)
            {
                _logger.Info(e, _prefix + message.ToString(), callerLineNumber, methodName, callerFilePath);
            }
        }

        public void Info(FormattableString message,
            [CallerLineNumber] int callerLineNumber = default,
            [CallerMemberName] string? methodName = default,
            [CallerFilePath] string? callerFilePath = default)
        {
            if (IsInfoEnabled)
            {
                // Same format rebuilding, so the arguments stay structured for the inner logger.
                FormattableString escapedMessage = FormattableStringFactory.Create(
                    _escapedPrefix + message.Format, message.GetArguments());
                _logger.Info(escapedMessage, callerLineNumber, methodName, callerFilePath);
            }
        }

        public void Info(Exception e, FormattableString message, [CallerLineNumber] int callerLineNumber = default, [CallerMemberName] string? methodName = default, [CallerFilePath] string? callerFilePath = default)
        {
            if (IsInfoEnabled)
            {
                FormattableString escapedMessage = FormattableStringFactory.Create(
                    _escapedPrefix + message.Format, message.GetArguments());
                _logger.Info(e, escapedMessage, callerLineNumber, methodName, callerFilePath);
            }
        }

        public void Info(Exception e, int callerLineNumber = default, string? callerFilePath = default, string? methodName = default)
        {
            if (IsInfoEnabled)
            {
                _logger.Info(e, _prefix, callerLineNumber, methodName, callerFilePath);
            }
        }

        /// <summary>
        /// trace
        /// </summary>
        public void Trace(StringIfNotFormattableStringAdapter message,
            [CallerLineNumber] int callerLineNumber = default,
            [CallerMemberName] string? methodName = default,
            [CallerFilePath] string? callerFilePath = default)
        {
            if (IsTraceEnabled)
            {
                // This wrapper has no exception-only Trace overload; the plain form adds the
                // prefix as the other levels do.
                _logger.Trace(_prefix + message.ToString(), callerLineNumber, methodName, callerFilePath);
            }
        }

        /// <summary>
        /// trace
        /// </summary>
        public void Trace(Exception e, StringIfNotFormattableStringAdapter message,
            [CallerLineNumber] int callerLineNumber = default,
            [CallerMemberName] string? methodName = default,
            [CallerFilePath] string? callerFilePath = default)
        {
            if (IsTraceEnabled)
            {
                _logger.Trace(e, _prefix + message.ToString(), callerLineNumber, methodName, callerFilePath);
            }
        }

        public void Trace(FormattableString message,
            [CallerLineNumber] int callerLineNumber = default,
            [CallerMemberName] string? methodName = default,
            [CallerFilePath] string? callerFilePath = default)
        {
            if (IsTraceEnabled)
            {
                // Same escaping as the other levels, so braces in the prefix never shift argument
                // placeholders.
                FormattableString escapedMessage = FormattableStringFactory.Create(
                    _escapedPrefix + message.Format, message.GetArguments());
                _logger.Trace(escapedMessage, callerLineNumber, methodName, callerFilePath);
            }
        }

        public void Trace(Exception e, FormattableString message, [CallerLineNumber] int callerLineNumber = default, [CallerMemberName] string? methodName = default, [CallerFilePath] string? callerFilePath = default)
        {
            if (IsTraceEnabled)
            {
                FormattableString escapedMessage = FormattableStringFactory.Create(
                    _escapedPrefix + message.Format, message.GetArguments());
                _logger.Trace(e, escapedMessage, callerLineNumber, methodName, callerFilePath);
            }
        }

        /// <summary>
        /// warn
        /// </summary>
        public void Warn(Exception e, int callerLineNumber = default, string? callerFilePath = default, string? methodName = default)
        {
            // Like the Debug, Error, Fatal and Info exception-only overloads, this one lacks
            // caller-info attributes, so caller details take their defaults unless passed.
            if (IsWarnEnabled)
            {
                _logger.Warn(e, _prefix, callerLineNumber, methodName, callerFilePath);
            }
        }

        /// <summary>
        /// warn
        /// </summary>
        public void Warn(StringIfNotFormattableStringAdapter message,
            [CallerLineNumber] int callerLineNumber = default,
            [CallerMemberName] string? methodName = default,
            [CallerFilePath] string? callerFilePath = default)
        {
            if (IsWarnEnabled)
            {
                // A plain Warn message gets the prefix by concatenation, with caller info passed
                // through.
                _logger.Warn(_prefix + message.ToString(), callerLineNumber, methodName, callerFilePath);
            }
        }

        /// <summary>
        /// warn
        /// </summary>
        public void Warn(Exception e, StringIfNotFormattableStringAdapter message,
            [CallerLineNumber] int callerLineNumber = default,
            [CallerMemberName] string? methodName = default,
            [CallerFilePath] string? callerFilePath = default)
        {
            if (IsWarnEnabled)
            {
                _logger.Warn(e, _prefix + message.ToString(), callerLineNumber, methodName, callerFilePath);
            }
        }

        public void Warn(FormattableString message,
            [CallerLineNumber] int callerLineNumber = default,
            [CallerMemberName] string? methodName = default,
            [CallerFilePath] string? callerFilePath = default)
        {
            if (IsWarnEnabled)
            {
                // The escaped prefix is joined to the Warn format, and the argument array is
                // reused as it is.
                FormattableString escapedMessage = FormattableStringFactory.Create(
                    _escapedPrefix + message.Format, message.GetArguments());
                _logger.Warn(escapedMessage, callerLineNumber, methodName, callerFilePath);
            }
        }

        public void Warn(Exception e, FormattableString message, [CallerLineNumber] int callerLineNumber = default, [CallerMemberName] string? methodName = default, [CallerFilePath] string? callerFilePath = default)
        {
            if (IsWarnEnabled)
            {
                FormattableString escapedMessage = FormattableStringFactory.Create(
                    _escapedPrefix + message.Format, message.GetArguments());
                // The exception and the rebuilt format are forwarded together, with caller info
                // unchanged.
                _logger.Warn(e, escapedMessage, callerLineNumber, methodName, callerFilePath);
            }
        }
    }

    /// Create a logger that is derived from this logger, but 
    /// it prefixes all log messages with something useful
    ///
    /// For example:
    /// Consider
    /// _logger = Log.CreateLogger
    /// var prefixedLogger = _logger.CreatePrefixedLogger("[a prefix]");
    ///
    /// This call:
    /// ******************
    /// prefixedLogger.Debug("This is a debug message");
    /// ******************
    /// is equivalent to making this call on the base logger instance:
    /// ******************
    /// _logger.Debug("[a prefix] This is a debug message");
    /// ******************
    /// 
    /// This method is written to work with bog standard loggers like the
    /// ones in this project, but it will work with any object that extends
    /// the ISCLogger interface
    /// 
    /// This version wraps the logger's methods rather than copying its state and output implementations,
    /// so if the underlying logger changes internal settings, those changes will be
    /// reflected in the prefixed logger as well.
    public static ISCLogger CreatePrefixedLogger(this ISCLogger logger, [NotNull] string prefix)
    {
        // Return a new instance of a prefix wrapping logger.
        // Note that we wrap the logger around the interface, not the implementation
        return new PrefixedWrappingLogger(logger, prefix);
    }

    /// <summary>
    /// Logs only the calling member's name at Trace level (a plain "entered here" mark).
    /// </summary>
    public static void Trace(this ISCLogger logger,
        [CallerLineNumber] int callerLineNumber = 0,
        [CallerMemberName] string? methodName = null,
        [CallerFilePath] string? callerFilePath = null)
    {
        // With no message argument, the logger's own Trace is chosen, and the member name serves
        // as both the text and the caller info; if no name is supplied, an empty message is
        // logged. On a prefixed logger with the prefix "[a] ", a call from Load logs "[a] Load".
        logger.Trace(methodName ?? string.Empty, callerLineNumber, methodName, callerFilePath);
    }

    /// <summary>
    /// Logs only the calling member's name at Debug level.
    /// </summary>
    public static void Debug(this ISCLogger logger,
        [CallerLineNumber] int callerLineNumber = 0,
        [CallerMemberName] string? methodName = null,
        [CallerFilePath] string? callerFilePath = null)
    {
        // Same as the Trace helper, at Debug level.
        logger.Debug(methodName ?? string.Empty, callerLineNumber, methodName, callerFilePath);
    }

    /// <summary>
    /// Logs only the calling member's name at Info level.
    /// </summary>
    public static void Info(this ISCLogger logger,
        [CallerLineNumber] int callerLineNumber = 0,
        [CallerMemberName] string? methodName = null,
        [CallerFilePath] string? callerFilePath = null)
    {
        // Same as the Trace helper, at Info level; an empty string stands in when no member name
        // is supplied.
        logger.Info(methodName ?? string.Empty, callerLineNumber, methodName, callerFilePath);
    }
}
