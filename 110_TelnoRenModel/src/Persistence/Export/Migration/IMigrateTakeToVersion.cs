namespace TelnoRen.Model.Persistence.Export.Migration;

/// <summary>
/// Migration interface for converting old take format to new format
/// </summary>
public interface IMigrateTakeToVersion
{
    /// <summary>
    /// The version number after migration is complete
    /// </summary>
    int VersionAfterMigration { get; }

    /// <summary>
    /// Determines if this migration should be applied to a take with the given version
    /// </summary>
    /// <param name="currentTakeVersion">Current version of the take</param>
    /// <returns>True if migration should be applied</returns>
    bool CanMigrate(int currentTakeVersion);

    /// <summary>
    /// Performs the actual migration by modifying files in the directory
    /// </summary>
    /// <param name="dirWithTakeFiles">Directory containing take files</param>
    void Migrate(DirectoryInfo dirWithTakeFiles);
}
