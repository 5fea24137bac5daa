/*
 * Wraps an existing logger so that the text of each message it writes starts with a fixed prefix,
 * while level checks and events pass straight through. CreatePrefixedLogger builds a
 * PrefixedWrappingLogger around the given logger. Each Debug, Error, Fatal, Info, Trace and Warn
 * call on the wrapper goes to the same level on the inner logger. The prefix goes before the
 * message, or is the whole message when only an exception is given. Caller line, member and file
 * values are passed on, so where the compiler filled them in at the wrapper's call site, the
 * record names that caller rather than the wrapper.
 */
using System;
using System.Runtime.CompilerServices;

namespace TelnoRen.Services.Logging
{
    public static class ISCLoggerExtensions
    {
        /// <summary>
        /// Returns a new wrapper on every call. A null logger or null prefix makes the constructor
        /// throw ArgumentNullException. Wrapping a wrapper stacks prefixes, because each wrapper
        /// puts its prefix to the left of the text it receives. If a =
        /// log.CreatePrefixedLogger("[A]") and b = a.CreatePrefixedLogger("[B]"), text logged
        /// through b reaches log with "[A] " before "[B] ".
        /// </summary>
        public static ISCLogger CreatePrefixedLogger(this ISCLogger logger, string prefix)
        {
            return new PrefixedWrappingLogger(logger, prefix);
        }

        /// <summary>
        /// Holds no state beyond the inner logger and the prefix, and every member delegates to the
        /// inner logger. Output and levels are whatever that logger provides.
        /// </summary>
        private class PrefixedWrappingLogger : ISCLogger
        {
            /// <summary>
            /// Never null after construction; it receives every call and every level check.
            /// </summary>
            private readonly ISCLogger _logger;
            /// <summary>
            /// Always ends with a space once the constructor finishes, so it never runs into the
            /// message. Example: "[Net]" becomes "[Net] ", "[Net] " is kept as it is, and an empty
            /// prefix becomes a single space.
            /// </summary>
            private readonly string _prefix;

            public PrefixedWrappingLogger(ISCLogger logger, string prefix)
            {
                _logger = logger ?? throw new ArgumentNullException(nameof(logger));
                _prefix = prefix ?? throw new ArgumentNullException(nameof(prefix));

                // This is an ordinal check for one trailing space character only. A prefix ending
                // in a tab or other whitespace still gets a space appended.
                if (!_prefix.EndsWith(" ", StringComparison.Ordinal))
                {
                    _prefix += " ";
                }

                // Inner events are re-raised through this wrapper's handlers, read at raise time,
                // so handlers subscribed to the wrapper later are reached too.
                _logger.OnDebug += (message, e) => OnDebug?.Invoke(message, e);
                // Each wrapper subscribes six lambdas that capture it to the inner logger's
                // events, and this code never unsubscribes them. A wrapper stays reachable for as
                // long as the inner logger keeps those handlers.
                _logger.OnError += (message, e) => OnError?.Invoke(message, e);
                _logger.OnFatal += (message, e) => OnFatal?.Invoke(message, e);
                _logger.OnInfo += (message, e) => OnInfo?.Invoke(message, e);
                _logger.OnTrace += (message, e) => OnTrace?.Invoke(message, e);
                _logger.OnWarn += (message, e) => OnWarn?.Invoke(message, e);
            }

            /// <summary>
            /// Raised only from the constructor's lambdas, when the inner logger raises the
            /// matching event; both arguments are passed on unchanged.
            /// </summary>
            public event OnLogEventHandler OnDebug;

            public event OnLogEventHandler OnError;

            public event OnLogEventHandler OnFatal;

            public event OnLogEventHandler OnInfo;

            public event OnLogEventHandler OnTrace;

            public event OnLogEventHandler OnWarn;

            /// <summary>
            /// Level flags are read from the inner logger on every access, so level changes made
            /// there show here at once. The wrapper has no level setting of its own.
            /// </summary>
            public bool IsDebugEnabled => _logger.IsDebugEnabled;

            public bool IsErrorEnabled => _logger.IsErrorEnabled;

            public bool IsFatalEnabled => _logger.IsFatalEnabled;

            public bool IsInfoEnabled => _logger.IsInfoEnabled;

            public bool IsTraceEnabled => _logger.IsTraceEnabled;

            public bool IsWarnEnabled => _logger.IsWarnEnabled;

            /// <summary>
            /// The message is placed after the prefix. The three caller values are forwarded in the
            /// inner logger's order of line, member, file, so the record names the code that called
            /// the wrapper.
            /// </summary>
            public void Debug(
                StringIfNotFormattableStringAdapter message,
                [CallerLineNumber] int callerLineNumber = 0,
                [CallerMemberName] string methodName = null,
                [CallerFilePath] string callerFilePath = null)
            {
                _logger.Debug(_prefix + message,
                    callerLineNumber,
                    methodName,
                    callerFilePath);
            }

            /// <summary>
            /// The exception is passed on as it is; only the message text gets the prefix.
            /// </summary>
            public void Debug(
                Exception e,
                StringIfNotFormattableStringAdapter message,
                [CallerLineNumber] int callerLineNumber = 0,
                [CallerMemberName] string methodName = null,
                [CallerFilePath] string callerFilePath = null)
            {
                _logger.Debug(e,
                    _prefix + message,
                    callerLineNumber,
                    methodName,
                    callerFilePath);
            }

            /// <summary>
            /// Joining a string to a FormattableString calls its ToString, which formats it with
            /// the current culture. The inner logger therefore receives finished text rather than a
            /// format and its arguments. The same holds for every FormattableString overload here.
            /// </summary>
            public void Debug(
                FormattableString message,
                [CallerLineNumber] int callerLineNumber = 0,
                [CallerMemberName] string methodName = null,
                [CallerFilePath] string callerFilePath = null)
            {
                _logger.Debug(_prefix + message,
                    callerLineNumber,
                    methodName,
                    callerFilePath);
            }

            /// <summary>
            /// Same prefixing as the overload above, with the exception forwarded unchanged.
            /// </summary>
            public void Debug(
                Exception e,
                FormattableString message,
                [CallerLineNumber] int callerLineNumber = 0,
                [CallerMemberName] string methodName = null,
                [CallerFilePath] string callerFilePath = null)
            {
                _logger.Debug(e,
                    _prefix + message,
                    callerLineNumber,
                    methodName,
                    callerFilePath);
            }

            /// <summary>
            /// These caller parameters have no Caller attributes, so they stay 0 and null unless
            /// passed explicitly; the record then names no call site. Their order here is line,
            /// file, member, while the inner call takes line, member, file, so positional arguments
            /// must follow this signature. The prefix alone, trailing space included, becomes the
            /// message.
            /// </summary>
            public void Debug(
                Exception e,
                int callerLineNumber = 0,
                string callerFilePath = null,
                string methodName = null)
            {
                _logger.Debug(e,
                    _prefix,
                    callerLineNumber,
                    methodName,
                    callerFilePath);
            }

            /// <summary>
            /// The Error overloads mirror the Debug ones. They forward to the inner Error with the
            /// same prefixing and caller values.
            /// </summary>
            public void Error(
                StringIfNotFormattableStringAdapter message,
                [CallerLineNumber] int callerLineNumber = 0,
                [CallerMemberName] string methodName = null,
                [CallerFilePath] string callerFilePath = null)
            {
                _logger.Error(_prefix + message,
                    callerLineNumber,
                    methodName,
                    callerFilePath);
            }

            /// <summary>
            /// The exception is forwarded unchanged; only the message gets the prefix.
            /// </summary>
            public void Error(
                Exception e,
                StringIfNotFormattableStringAdapter message,
                [CallerLineNumber] int callerLineNumber = 0,
                [CallerMemberName] string methodName = null,
                [CallerFilePath] string callerFilePath = null)
            {
                _logger.Error(e,
                    _prefix + message,
                    callerLineNumber,
                    methodName,
                    callerFilePath);
            }

            /// <summary>
            /// The Exception-and-FormattableString overloads of the other five levels carry Caller
            /// attributes, but this one has none and takes file before member. The call site is
            /// recorded only if the caller supplies it, and positional arguments must follow this
            /// order.
            /// </summary>
            public void Error(
                Exception e,
                FormattableString message,
                int callerLineNumber = 0,
                string callerFilePath = null,
                string methodName = null)
            {
                _logger.Error(e,
                    _prefix + message,
                    callerLineNumber,
                    methodName,
                    callerFilePath);
            }

            /// <summary>
            /// Like Debug's exception-only overload: no Caller attributes, file before member, and
            /// the prefix alone as the message.
            /// </summary>
            public void Error(
                Exception e,
                int callerLineNumber = 0,
                string callerFilePath = null,
                string methodName = null)
            {
                _logger.Error(e,
                    _prefix,
                    callerLineNumber,
                    methodName,
                    callerFilePath);
            }

            /// <summary>
            /// Formats the FormattableString with the current culture when it is joined to the
            /// prefix.
            /// </summary>
            public void Error(
                FormattableString message,
                [CallerLineNumber] int callerLineNumber = 0,
                [CallerMemberName] string methodName = null,
                [CallerFilePath] string callerFilePath = null)
            {
                _logger.Error(_prefix + message,
                    callerLineNumber,
                    methodName,
                    callerFilePath);
            }

            /// <summary>
            /// The Fatal overloads forward to the inner Fatal with the same prefixing as Debug.
            /// </summary>
            public void Fatal(
                StringIfNotFormattableStringAdapter message,
                [CallerLineNumber] int callerLineNumber = 0,
                [CallerMemberName] string methodName = null,
                [CallerFilePath] string callerFilePath = null)
            {
                _logger.Fatal(_prefix + message,
                    callerLineNumber,
                    methodName,
                    callerFilePath);
            }

            public void Fatal(
                Exception e,
                StringIfNotFormattableStringAdapter message,
                [CallerLineNumber] int callerLineNumber = 0,
                [CallerMemberName] string methodName = null,
                [CallerFilePath] string callerFilePath = null)
            {
                _logger.Fatal(e,
                    _prefix + message,
                    callerLineNumber,
                    methodName,
                    callerFilePath);
            }

            public void Fatal(
                FormattableString message,
                [CallerLineNumber] int callerLineNumber = 0,
                [CallerMemberName] string methodName = null,
                [CallerFilePath] string callerFilePath = null)
            {
                _logger.Fatal(_prefix + message,
                    callerLineNumber,
                    methodName,
                    callerFilePath);
            }

            public void Fatal(
                Exception e,
                FormattableString message,
                [CallerLineNumber] int callerLineNumber = 0,
                [CallerMemberName] string methodName = null,
                [CallerFilePath] string callerFilePath = null)
            {
                _logger.Fatal(e,
                    _prefix + message,
                    callerLineNumber,
                    methodName,
                    callerFilePath);
            }

            /// <summary>
            /// No Caller attributes here, so the call site is recorded only if passed, with file
            /// before member.
            /// </summary>
            public void Fatal(
                Exception e,
                int callerLineNumber = 0,
                string callerFilePath = null,
                string methodName = null)
            {
                _logger.Fatal(e,
                    _prefix,
                    callerLineNumber,
                    methodName,
                    callerFilePath);
            }

            /// <summary>
            /// The Info overloads forward to the inner Info with the same prefixing as Debug.
            /// </summary>
            public void Info(
                StringIfNotFormattableStringAdapter message,
                [CallerLineNumber] int callerLineNumber = 0,
                [CallerMemberName] string methodName = null,
                [CallerFilePath] string callerFilePath = null)
            {
                _logger.Info(_prefix + message,
                    callerLineNumber,
                    methodName,
                    callerFilePath);
            }

            public void Info(
                Exception e,
                StringIfNotFormattableStringAdapter message,
                [CallerLineNumber] int callerLineNumber = 0,
                [CallerMemberName] string methodName = null,
                [CallerFilePath] string callerFilePath = null)
            {
                _logger.Info(e,
                    _prefix + message,
                    callerLineNumber,
                    methodName,
                    callerFilePath);
            }

            public void Info(
                FormattableString message,
                [CallerLineNumber] int callerLineNumber = 0,
                [CallerMemberName] string methodName = null,
                [CallerFilePath] string callerFilePath = null)
            {
                _logger.Info(_prefix + message,
                    callerLineNumber,
                    methodName,
                    callerFilePath);
            }

            public void Info(
                Exception e,
                FormattableString message,
                [CallerLineNumber] int callerLineNumber = 0,
                [CallerMemberName] string methodName = null,
                [CallerFilePath] string callerFilePath = null)
            {
                _logger.Info(e,
                    _prefix + message,
                    callerLineNumber,
                    methodName,
                    callerFilePath);
            }

            /// <summary>
            /// Exception-only Info: the prefix is the whole message, and caller values are recorded
            /// only if passed.
            /// </summary>
            public void Info(
                Exception e,
                int callerLineNumber = 0,
                string callerFilePath = null,
                string methodName = null)
            {
                _logger.Info(e,
                    _prefix,
                    callerLineNumber,
                    methodName,
                    callerFilePath);
            }

            /// <summary>
            /// Trace has four overloads here and, unlike the other five levels, no exception-only
            /// one.
            /// </summary>
            public void Trace(
                StringIfNotFormattableStringAdapter message,
                [CallerLineNumber] int callerLineNumber = 0,
                [CallerMemberName] string methodName = null,
                [CallerFilePath] string callerFilePath = null)
            {
                _logger.Trace(_prefix + message,
                    callerLineNumber,
                    methodName,
                    callerFilePath);
            }

            public void Trace(
                Exception e,
                StringIfNotFormattableStringAdapter message,
                [CallerLineNumber] int callerLineNumber = 0,
                [CallerMemberName] string methodName = null,
                [CallerFilePath] string callerFilePath = null)
            {
                _logger.Trace(e,
                    _prefix + message,
                    callerLineNumber,
                    methodName,
                    callerFilePath);
            }

            public void Trace(
                FormattableString message,
                [CallerLineNumber] int callerLineNumber = 0,
                [CallerMemberName] string methodName = null,
                [CallerFilePath] string callerFilePath = null)
            {
                _logger.Trace(_prefix + message,
                    callerLineNumber,
                    methodName,
                    callerFilePath);
            }

            public void Trace(
                Exception e,
                FormattableString message,
                [CallerLineNumber] int callerLineNumber = 0,
                [CallerMemberName] string methodName = null,
                [CallerFilePath] string callerFilePath = null)
            {
                _logger.Trace(e,
                    _prefix + message,
                    callerLineNumber,
                    methodName,
                    callerFilePath);
            }

            /// <summary>
            /// Exception-only Warn: no Caller attributes, file before member, and only the prefix
            /// as the message text.
            /// </summary>
            public void Warn(
                Exception e,
                int callerLineNumber = 0,
                string callerFilePath = null,
                string methodName = null)
            {
                _logger.Warn(e,
                    _prefix,
                    callerLineNumber,
                    methodName,
                    callerFilePath);
            }

            /// <summary>
            /// The Warn overloads forward to the inner Warn with the same prefixing as Debug.
            /// </summary>
            public void Warn(
                StringIfNotFormattableStringAdapter message,
                [CallerLineNumber] int callerLineNumber = 0,
                [CallerMemberName] string methodName = null,
                [CallerFilePath] string callerFilePath = null)
            {
                _logger.Warn(_prefix + message,
                    callerLineNumber,
                    methodName,
                    callerFilePath);
            }

            public void Warn(
                Exception e,
                StringIfNotFormattableStringAdapter message,
                [CallerLineNumber] int callerLineNumber = 0,
                [CallerMemberName] string methodName = null,
                [CallerFilePath] string callerFilePath = null)
            {
                _logger.Warn(e,
                    _prefix + message,
                    callerLineNumber,
                    methodName,
                    callerFilePath);
            }

            /// <summary>
            /// As elsewhere, concatenation turns the FormattableString into culture-formatted text.
            /// </summary>
            public void Warn(
                FormattableString message,
                [CallerLineNumber] int callerLineNumber = 0,
                [CallerMemberName] string methodName = null,
                [CallerFilePath] string callerFilePath = null)
            {
                _logger.Warn(_prefix + message,
                    callerLineNumber,
                    methodName,
                    callerFilePath);
            }

            /// <summary>
            /// The exception is passed through, and the formatted message gets the prefix.
            /// </summary>
            public void Warn(
                Exception e,
                FormattableString message,
                [CallerLineNumber] int callerLineNumber = 0,
                [CallerMemberName] string methodName = null,
                [CallerFilePath] string callerFilePath = null)
            {
                _logger.Warn(e,
                    _prefix + message,
                    callerLineNumber,
                    methodName,
                    callerFilePath);
            }
        }
    }
}
