namespace TelnoRen.Utilities.Ref;

/// <summary>
///     Exception thrown when a <see cref="Ref{T}"/> does not hold a value.
/// </summary>
public sealed class InvalidRefException : Exception
{
    /// <summary>
    /// Raised when a Ref has no value to hand out.
    /// </summary>
    public InvalidRefException()
        : base("This Ref<> is invalid (the _value is null)")
    {
    }
}
