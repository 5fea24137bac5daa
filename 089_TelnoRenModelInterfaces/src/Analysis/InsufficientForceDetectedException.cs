/*
 * Declares a serializable exception type whose three constructors just pass any message and inner
 * exception to Exception.
 */
namespace TelnoRen.Model.Interfaces.Analysis;

[Serializable]
public class InsufficientForceDetectedException : Exception
{
    public InsufficientForceDetectedException()
    {
    }

    public InsufficientForceDetectedException(string message)
        : base(message)
    {
    }

    /// <summary>
    /// Keeps the underlying cause reachable through InnerException.
    /// </summary>
    public InsufficientForceDetectedException(string message, Exception innerException)
        : base(message, innerException)
    {
    }
}
