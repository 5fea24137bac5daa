/*
 * Holds an exception and a log message as one immutable value, trimming each text when it is
 * built. Entries compare field by field with ordinal string equality, and ToString renders them as
 * a short multi-line report.
 */
using System;

namespace TelnoRen.Services.Logging
{
    public readonly struct ExceptionLogEntry : IEquatable<ExceptionLogEntry>
    {
        private readonly string _name;
        private readonly string _exceptionMessage;
        private readonly string _message;
        private readonly string _stackTrace;

        public ExceptionLogEntry(Exception exception, string message)
        {
            // A null message becomes empty, and surrounding whitespace is removed, so "  disk full
            // " and "disk full" give equal entries.
            _message = message?.Trim() ?? string.Empty;
            if (exception != null)
            {
                // Stores the exception's full ToString text, which already carries the type name,
                // message and stack trace, not just the type name.
                _name = exception.ToString().Trim();
                // A null Message or StackTrace stays null here, while the null-exception branch
                // uses empty strings, and Equals treats null and empty as different.
                _exceptionMessage = exception.Message?.Trim();
                _stackTrace = exception.StackTrace?.Trim();
            }
            else
            {
                _name = string.Empty;
                _exceptionMessage = string.Empty;
                _stackTrace = string.Empty;
            }
        }

        public override string ToString()
        {
            return $"Name: {_name}" +
                   $"\nMessage: {_message}" +
                   $"\nStackTrace: {_stackTrace}";
        }

        public override bool Equals(object obj)
        {
            if (obj is ExceptionLogEntry @struct)
            {
                return Equals(@struct);
            }
            else
            {
                return false;
            }
        }

        /// <summary>
        /// Two default-constructed entries, whose fields are all null, compare equal.
        /// </summary>
        public bool Equals(ExceptionLogEntry other)
        {
            return _name == other._name
                   && _exceptionMessage == other._exceptionMessage
                   && _stackTrace == other._stackTrace
                   && _message == other._message;
        }

        public override int GetHashCode()
        {
            return (_name, _exceptionMessage, _stackTrace, _exceptionMessage).GetHashCode();
        }
    }
}
