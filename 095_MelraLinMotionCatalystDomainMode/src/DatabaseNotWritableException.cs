namespace MelraLin.MotionCatalyst.DomainModel;

/// <summary>
///     Exception type for a database that cannot be written to
/// </summary>
public sealed class DatabaseNotWritableException : Exception
{
    /// <inheritdoc />
    public DatabaseNotWritableException(string databaseDirectory, string message, Exception innerException = null)
        : base(message, innerException)
    {
        // Stored exactly as given, with no check for null or empty, so readers of this property
        // must handle either case.
        DatabaseDirectory = databaseDirectory;
    }

    /// <summary>
    ///     Directory where the Database file is located without the database filename and extension
    /// </summary>
    public string DatabaseDirectory { get; }
}
