namespace MelraLin.MotionCatalyst.DomainModel;

/// <summary>
///     Exception type for a database version that is not supported
/// </summary>
public sealed class SCDatabaseVersionNotSupportedException : Exception
{
    /// <inheritdoc />
    public SCDatabaseVersionNotSupportedException(
        long databaseVersion,
        string message = "",
        Exception innerException = null
    )
        : base(message, innerException)
    {
        // Held as long so any stored version number fits. The property also has a public setter,
        // so handlers can overwrite it.
        DatabaseVersion = databaseVersion;
    }

    /// <summary>
    ///     Gets or sets the database version that is not supported
    /// </summary>
    public long DatabaseVersion { get; set; }
}
