namespace TelnoRen.Utilities.Ref;

/// <summary>
///     Exception thrown when attempting to use a disposed <see cref="ReferenceCounterBase"/>.
///     Inherits from <see cref="ObjectDisposedException"/> for semantic compatibility with existing catch blocks.
/// </summary>
public sealed class ReferenceCounterDisposedException : ObjectDisposedException
{
    /// <summary>
    ///     Initializes a new instance of the <see cref="ReferenceCounterDisposedException"/> class
    ///     with the specified object name.
    /// </summary>
    /// <param name="objectName">The name of the disposed object.</param>
    public ReferenceCounterDisposedException(string objectName)
        : base(objectName)
    {
    }

    /// <summary>
    ///     Initializes a new instance of the <see cref="ReferenceCounterDisposedException"/> class
    ///     with a specified error message and a reference to the inner exception.
    /// </summary>
    /// <param name="message">The error message.</param>
    /// <param name="innerException">The exception that caused this exception.</param>
    public ReferenceCounterDisposedException(string message, Exception innerException)
        : base(message, innerException)
    {
    }

    /// <summary>
    ///     Initializes a new instance of the <see cref="ReferenceCounterDisposedException"/> class
    ///     with the specified object name and error message.
    /// </summary>
    /// <param name="objectName">The name of the disposed object.</param>
    /// <param name="message">The error message.</param>
    public ReferenceCounterDisposedException(string objectName, string message)
        : base(objectName, message)
    {
    }
}
