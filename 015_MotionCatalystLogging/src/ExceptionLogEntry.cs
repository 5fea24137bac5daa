namespace MotionCatalyst.Logging;

/// <summary>
/// Represents an exception log entry with a full exception name, message, stack trace, and log message.
/// </summary>
/// <remarks>
/// This struct is intended to be a simple data container for exception details and is recommended to be immutable. It can be used for logging, error reporting, or similar scenarios where capturing exception details is necessary. 
/// The <see cref="ExceptionLogEntry"/> is particularly applicable for structured logging systems or debugging tools that require capturing detailed exception information in a normalized format.
/// </remarks>
public readonly struct ExceptionLogEntry : IEquatable<ExceptionLogEntry>
{
    private readonly string _name;
    private readonly string _exceptionMessage;
    private readonly string _message;
    private readonly string? _stackTrace;
    
    /// <summary>
    /// Initializes a new instance of the <see cref="ExceptionLogEntry"/> struct, capturing the exception details.
    /// </summary>
    /// <param name="exception">The exception to be logged.</param>
    /// <param name="message">A custom message to accompany the exception details.</param>
    public ExceptionLogEntry(Exception? exception, string? message)
    {
        // A null message is stored as an empty string, so null and empty messages compare equal.
        _message = message?.Trim() ?? string.Empty;

        if (exception != null)
        {
            // Exception.ToString includes the type, message and stack trace, so this value already
            // carries the other two fields.
            _name = exception.ToString().Trim();
            _exceptionMessage = exception.Message.Trim();
            // A thrown-but-unset stack trace stays null, while a missing exception gives an empty
            // string, so the two cases compare unequal.
            _stackTrace = exception.StackTrace?.Trim();
        }
        else
        {
            _name = string.Empty;
            _exceptionMessage = string.Empty;
            _stackTrace = string.Empty;
        }
    }

    /// <summary>
    /// Returns a string representation of the structure for logging purposes.
    /// </summary>
    public override string ToString()
    {
        return $"Name: {_name}\nMessage: {_message}\nStackTrace: {_stackTrace}";
    }

    public override bool Equals(object? obj)
    {
        if (obj is ExceptionLogEntry other)
        {
            return Equals(other);
        }
        return false;
    }

    public bool Equals(ExceptionLogEntry other)
    {
        // Comparison is ordinal and case-sensitive on the trimmed values.
        return _name == other._name &&
               _exceptionMessage == other._exceptionMessage &&
               _stackTrace == other._stackTrace &&
               _message == other._message;
    }

    public override int GetHashCode()
    {
        return (_name, _exceptionMessage, _stackTrace, _exceptionMessage).GetHashCode();
    }
}
