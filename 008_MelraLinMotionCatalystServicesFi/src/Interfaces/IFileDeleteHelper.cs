namespace MelraLin.MotionCatalyst.Services.Files.Interfaces;

/// <summary>
/// Deletes files and directories; those that cannot be deleted yet (in use) are kept in pending
/// lists and deleted by a later pass.
/// </summary>
public interface IFileDeleteHelper
{
    /// <summary>
    /// List file that records directories still waiting for deletion; null when not kept on disk.
    /// </summary>
    FileInfo? PendingDirectoriesList { get; }

    /// <summary>
    /// List file that records files still waiting for deletion; null when not kept on disk.
    /// </summary>
    FileInfo? PendingFilesList { get; }

    void MarkFileForDeletion(FileInfo? file);

    Task MarkFileForDeletionAsync(FileInfo file);

    void MarkDirectoryForDeletion(DirectoryInfo? directory);

    Task MarkDirectoryForDeletionAsync(DirectoryInfo? directory);

    void UnmarkFileForDeletion(FileInfo file);

    Task UnmarkFileForDeletionAsync(FileInfo file);

    void UnmarkDirectoryForDeletion(DirectoryInfo directory);

    Task UnmarkDirectoryForDeletionAsync(DirectoryInfo directory);

    /// <summary>
    /// Tries again to delete everything marked earlier that could not be deleted then.
    /// </summary>
    void DeletePendingFilesAndDirectories();

    /// <summary>
    /// Deletes the directory and its subdirectories that are (or become) empty.
    /// </summary>
    void DeleteDirAndSubdirsIfEmpty(string path);
}
