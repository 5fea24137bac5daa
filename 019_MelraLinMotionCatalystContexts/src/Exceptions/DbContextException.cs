/*
 * Sealed exception that carries only a message, with no inner exception.
 */
namespace MelraLin.MotionCatalyst.Contexts.Exceptions;

public sealed class DbContextException : Exception
{
    public DbContextException(string message) : base(message) { }
}
