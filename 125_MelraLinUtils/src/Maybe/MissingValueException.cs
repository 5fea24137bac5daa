/*
 * Exception that only passes a message to the base Exception.
 */
namespace MelraLin.Utils.Maybe;

public class MissingValueException : Exception
{
    public MissingValueException(string message)
        : base(message) { }
}
