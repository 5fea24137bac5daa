/*
 * Sealed exception that takes a message and, in its second form, an inner exception; it adds no
 * data of its own.
 */
namespace MelraLin.MotionCatalyst.Contexts.Exceptions;

public sealed class DatabaseManagerException : Exception
{
    public DatabaseManagerException(string message) : base(message) { }

    public DatabaseManagerException(string message, Exception exception) : base(message, exception) { }
}
