namespace MelraLin.MotionCatalyst.DomainModel;

/// <summary>
///     Exception type for the migration of data between two application versions
/// </summary>
public sealed class MigrationFailedException : Exception
{
    /// <inheritdoc />
    public MigrationFailedException(int migrationStepVersion, string message = "", Exception innerException = null)
        : base(message, innerException) =>
        MigrationStepVersion = migrationStepVersion;

    /// <summary>
    ///     Gets migration step version exception was thrown in
    /// </summary>
    public int MigrationStepVersion { get; }
}
