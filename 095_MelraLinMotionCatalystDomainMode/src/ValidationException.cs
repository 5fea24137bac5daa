namespace MelraLin.MotionCatalyst.DomainModel;

/// <summary>   Exception for a validation error. </summary>
[Serializable]
public class ValidationException : Exception
{
    /// <summary>
    /// Exception that is thrown when a validation fails.
    /// </summary>
    public ValidationException() { }

    /// <summary>
    /// Exception that is thrown when a validation fails.
    /// </summary>
    public ValidationException(string message) : base(message) { }

    /// <summary>
    /// Exception that is thrown when a validation fails.
    /// </summary>
    public ValidationException(string message, Exception innerException) : base(message, innerException) { }
}
