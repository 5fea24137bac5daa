/*
 * Sealed exception that carries only a message, with no inner exception.
 */
namespace MelraLin.MotionCatalyst.Contexts.Exceptions;

public sealed class MigrationManagerException : Exception
{
    public MigrationManagerException(string message) : base(message) { }
}
