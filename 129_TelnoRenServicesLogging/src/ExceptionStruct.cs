/*
 * Immutable value holding an exception's name, its message, its stack trace and a separate
 * message, compared field by field and printed as labelled lines. The shorter constructors set the
 * fields they do not take to empty strings, not null.
 */
using System;

namespace TelnoRen.Services.Logging;

public readonly struct ExceptionStruct : IEquatable<ExceptionStruct>
{
    private readonly string _name, _exceptionMessage, _message, _stackTrace;

    public ExceptionStruct(string name, string exceptionMessage, string stackTrace, string message)
    {
        _name = name;
        _exceptionMessage = exceptionMessage;
        _stackTrace = stackTrace;
        _message = message;
    }

    /// <summary>
    /// The separate message is set to an empty string, so two values built this way from the same
    /// three strings compare equal.
    /// </summary>
    public ExceptionStruct(string name, string exceptionMessage, string stackTrace)
    {
        _name = name;
        _exceptionMessage = exceptionMessage;
        _stackTrace = stackTrace;
        _message = "";
    }

    public ExceptionStruct(string message)
    {
        _message = message;
        _name = "";
        _exceptionMessage = "";
        _stackTrace = "";
    }

    /// <summary>
    /// Every part but the stack trace ends with a newline, so the text has no trailing line break.
    /// </summary>
    public override string ToString() =>
        $"Name: {_name}\n" + $"Message: {_message}\n" + $"StackTrace: {_stackTrace}";

    public override bool Equals(object? obj)
    {
        // Null or any other type gives false; a match goes to the typed overload.
        if (obj is ExceptionStruct e) return Equals(e);

        return false;
    }

    /// <summary>
    /// String == compares by ordinal value, so two values are equal only when all four strings
    /// match exactly, case included.
    /// </summary>
    public bool Equals(ExceptionStruct other) => _name == other._name
                                                 && _exceptionMessage == other._exceptionMessage
                                                 && _stackTrace == other._stackTrace
                                                 && _message == other._message;

    public override int GetHashCode() =>
        (_name, _exceptionMessage, _stackTrace, _exceptionMessage).GetHashCode();
}
