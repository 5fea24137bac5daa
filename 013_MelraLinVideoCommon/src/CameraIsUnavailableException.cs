/*
 * Serializable exception type with the three usual constructors: no arguments, a message, or a
 * message plus an inner exception.
 */
namespace MelraLin.Video.Common;

[Serializable]
public class CameraIsUnavailableException : Exception
{
    public CameraIsUnavailableException()
    {
    }

    public CameraIsUnavailableException(string message) : base(message)
    {
    }

    public CameraIsUnavailableException(string message, Exception innerException) : base(message, innerException)
    {
    }
}
