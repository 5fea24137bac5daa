namespace MelraLin.MotionCatalyst.DomainModel;

/// <summary>
///     Exception type for a corrupt database
/// </summary>
public sealed class SCDatabaseCorruptException : Exception
{
    /// <inheritdoc />
    public SCDatabaseCorruptException(string message = "", Exception innerException = null)
        : base(message, innerException) { }
}
