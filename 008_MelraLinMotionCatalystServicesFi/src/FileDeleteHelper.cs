/*
 * Deletes files and directories right away when it can. When a file is in use (IOException), or a
 * directory still holds files, the item goes into an in-memory queue and its path is appended to
 * an optional text index file. MarkDirectoryForDeletion first passes every contained file through
 * MarkFileForDeletion, so locked files are queued one by one before their directory.
 * ProcessPendingDeletions later drains the queue, retries each item once, re-queues what still
 * fails, and deletes both index files when nothing remains. Appends to an index file are
 * serialized by a per-path lock that all instances in the process share.
 */
using System.Collections.Concurrent;
using MelraLin.MotionCatalyst.Services.Files.Interfaces;
using MotionCatalyst.Logging;

namespace MelraLin.MotionCatalyst.Services.Files;

/// <summary>
/// Helper class for deferred deletion of files and directories.
/// Stores a reference to file locations inside a text file for later deletion.
/// </summary>
public sealed class FileDeleteHelper(FileInfo? pendingDirectoriesList = null, FileInfo? pendingFilesList = null)
    : IFileDeleteHelper
{
    /// <summary>
    /// Static, so every instance shares one lock per index file path. Keys ignore case, so paths
    /// that differ only in case share a lock.
    /// </summary>
    private static readonly ConcurrentDictionary<string, Lock> PathLocks =
        new ConcurrentDictionary<string, Lock>(StringComparer.OrdinalIgnoreCase);

    /// <summary>
    /// Per-instance and held in memory only; the index files are the copy written to disk.
    /// </summary>
    private readonly ConcurrentQueue<FileSystemInfo> _pendingDeletions = new ConcurrentQueue<FileSystemInfo>();

    /// <summary>
    /// When null, AddPathToPendingList returns early and no directory paths are written to disk.
    /// </summary>
    public FileInfo? PendingDirectoriesList { get; } = pendingDirectoriesList;

    /// <summary>
    /// When null, queued file paths exist only in the in-memory queue.
    /// </summary>
    public FileInfo? PendingFilesList { get; } = pendingFilesList;

    /// <summary>
    /// Creates a FileDeleteHelper that stores tracking files in the shared system temp directory.
    /// Files are stored at: {SystemTemp}/{applicationName}/{serviceName}/
    /// </summary>
    /// <returns>A configured FileDeleteHelper.</returns>
    public static IFileDeleteHelper CreateInSystemTemp(string applicationName, string serviceName)
    {
        // For example, ("App", "Svc") gives {temp}/App/Svc/pending_files.txt. The folder is not
        // created here but on the first append.
        string standardLocation = Path.Combine(Path.GetTempPath(), applicationName, serviceName);
        return new FileDeleteHelper(
            new FileInfo(Path.Combine(standardLocation, "pending_directories.txt")),
            new FileInfo(Path.Combine(standardLocation, "pending_files.txt")));
    }

    /// <summary>
    /// Creates a FileDeleteHelper with no tracking files (for processes that only do immediate deletion).
    /// </summary>
    /// <returns>A configured FileDeleteHelper with no tracking files.</returns>
    public static IFileDeleteHelper CreateWithoutRetry()
    {
        return new FileDeleteHelper();
    }

    private static Lock GetLockForPath(string path)
    {
        // GetOrAdd may run the factory more than once in a race, but only one Lock is stored and
        // returned to every caller for that path.
        return PathLocks.GetOrAdd(path, static _ => new Lock());
    }

    public void MarkFileForDeletion(FileInfo? file)
    {
        if (file is null)
        {
            return;
        }

        try
        {
            // FileInfo caches Exists and the attributes from when it was created or last
            // refreshed, so stale state is reloaded before checking.
            file.Refresh();
            if (!file.Exists)
            {
                return;
            }

            // Clears ReadOnly and similar flags. Without this, Delete on a read-only file throws
            // UnauthorizedAccessException, which is caught below, and the file is not queued.
            file.Attributes = FileAttributes.Normal;

            try
            {
                file.Delete();
                Log.General.Debug($"Deleted file: {file.FullName}");
            }
            catch (IOException)
            {
                // Only an IOException, such as a file in use, leads to queueing. Access errors and
                // other exceptions are logged and the file is dropped.
                _pendingDeletions.Enqueue(file);
                Log.General.Debug($"Marked file for deletion: {file.FullName}");
                AddPathToPendingList(PendingFilesList, file.FullName);
            }
        }
        catch (UnauthorizedAccessException ex)
        {
            Log.General.Warn($"Cannot delete file '{file.FullName}': access denied. {ex.Message}");
        }
        catch (Exception ex)
        {
            Log.General.Error(ex, $"Failed to mark file for deletion: {file.FullName}");
        }
    }

    public Task MarkFileForDeletionAsync(FileInfo file)
    {
        // All errors are caught inside MarkFileForDeletion, so the task normally completes without
        // a fault.
        return Task.Run(() => MarkFileForDeletion(file));
    }

    public void MarkDirectoryForDeletion(DirectoryInfo? directory)
    {
        if (directory is null)
        {
            return;
        }

        try
        {
            directory.Refresh();
            if (!directory.Exists)
            {
                return;
            }

            // Every file in the tree, including nested subdirectories, is tried first. A locked
            // file is queued as its own item ahead of the directory.
            FileInfo[] files = directory.GetFiles("*", SearchOption.AllDirectories);
            foreach (FileInfo file in files)
            {
                MarkFileForDeletion(file);
            }

            try
            {
                directory.Refresh();
                // Delete(true) runs only when no files remain in the tree. If any file was locked,
                // or deleting fails, control falls through and the directory is queued.
                if (directory.GetFiles("*", SearchOption.AllDirectories).Length == 0)
                {
                    directory.Delete(true);
                    Log.General.Debug($"Deleted directory: {directory.FullName}");
                    return;
                }
            }
            catch (IOException)
            {
            }

            // Reached when files remain or Delete(true) threw an IOException. For example, with
            // a.txt locked and b.txt free, b.txt is deleted and a.txt is queued, then the
            // directory. A later pass deletes a.txt first, then checks the directory.
            _pendingDeletions.Enqueue(directory);
            Log.General.Debug($"Marked directory for deletion: {directory.FullName}");
            AddPathToPendingList(PendingDirectoriesList, directory.FullName);
        }
        catch (Exception ex)
        {
            Log.General.Error(ex, $"Failed to mark directory for deletion: {directory.FullName}");
        }
    }

    public Task MarkDirectoryForDeletionAsync(DirectoryInfo? directory)
    {
        return Task.Run(() => MarkDirectoryForDeletion(directory));
    }

    public void UnmarkFileForDeletion(FileInfo file)
    {
        Log.General.Debug($"Unmark file for deletion (no-op): {file.FullName}");
    }

    public Task UnmarkFileForDeletionAsync(FileInfo file)
    {
        return Task.Run(() => UnmarkFileForDeletion(file));
    }

    public void UnmarkDirectoryForDeletion(DirectoryInfo directory)
    {
        Log.General.Debug($"Unmark directory for deletion (no-op): {directory.FullName}");
    }

    public Task UnmarkDirectoryForDeletionAsync(DirectoryInfo directory)
    {
        return Task.Run(() => UnmarkDirectoryForDeletion(directory));
    }

    public void DeletePendingFilesAndDirectories()
    {
        ProcessPendingDeletions();
    }

    /// <summary>
    /// Processes all pending deletions and attempts to delete remaining files and directories.
    /// Call this during maintenance windows or when convenient.
    /// </summary>
    public void ProcessPendingDeletions()
    {
        // Skips a second copy of the same path in one pass. Unlike PathLocks, the default comparer
        // here is case-sensitive.
        HashSet<string> processed = new HashSet<string>();
        List<FileSystemInfo> stillPending = new List<FileSystemInfo>();

        // Runs until the queue is empty, so items enqueued by other threads during the pass are
        // handled in this same pass.
        while (_pendingDeletions.TryDequeue(out FileSystemInfo? item))
        {
            try
            {
                if (!processed.Add(item.FullName))
                {
                    continue;
                }

                switch (item)
                {
                    case FileInfo fileInfo:
                        fileInfo.Refresh();
                        if (fileInfo.Exists)
                        {
                            fileInfo.Delete();
                            Log.General.Debug($"Deleted file: {fileInfo.FullName}");
                        }

                        break;

                    case DirectoryInfo dirInfo:
                        dirInfo.Refresh();
                        // Delete() is non-recursive and runs only when there are no entries at
                        // all. Empty subdirectories count as entries, so a directory that holds
                        // only empty subfolders stays pending.
                        if (dirInfo.Exists && dirInfo.GetFileSystemInfos().Length == 0)
                        {
                            dirInfo.Delete();
                            Log.General.Debug($"Deleted empty directory: {dirInfo.FullName}");
                        }
                        else if (dirInfo.Exists)
                        {
                            // A directory that no longer exists takes neither branch and is
                            // dropped from the queue.
                            stillPending.Add(dirInfo);
                        }

                        break;
                }
            }
            catch (IOException ex)
            {
                Log.General.Debug(ex, $"Could not delete {item.FullName}, will retry");
                // Only an IOException is retried later. Any other exception is logged at 224, and
                // the item is not re-queued.
                stillPending.Add(item);
            }
            catch (Exception ex)
            {
                Log.General.Error(ex, $"Failed to process deletion for: {item.FullName}");
            }
        }

        // The index files are removed only when the whole pass left nothing pending. Otherwise
        // they are not rewritten, so they can still list paths that were already deleted.
        if (stillPending.Count == 0)
        {
            DeleteIndexFileIfExists(PendingFilesList);
            DeleteIndexFileIfExists(PendingDirectoriesList);
        }
        else
        {
            foreach (FileSystemInfo stillPendingItem in stillPending)
            {
                // Items are re-queued after the loop, not inside it. Inside the loop they would be
                // dequeued again, skipped by the processed set and lost.
                _pendingDeletions.Enqueue(stillPendingItem);
            }
        }
    }

    /// <summary>
    /// Adds a path to the specified pending list file.
    /// Thread-safe by locking on the index file path.
    /// </summary>
    private void AddPathToPendingList(FileInfo? indexFile, string path)
    {
        if (indexFile is null)
        {
            return;
        }

        // The lock is keyed by the index file path, not by the path being recorded, so concurrent
        // appends to one index file cannot interleave.
        Lock pathLock = GetLockForPath(indexFile.FullName);
        using Lock.Scope _ = pathLock.EnterScope();
        try
        {
            indexFile.Directory?.Create();
            // Appends one line per call with no duplicate check, so the same path marked twice
            // appears twice.
            File.AppendAllLines(indexFile.FullName, [path]);
            Log.General.Debug($"Added path to pending list: {path}");
        }
        catch (Exception ex)
        {
            Log.General.Error(ex, $"Failed to add path to pending list: {path}");
        }
    }

    /// <summary>
    /// Deletes the index file if it exists.
    /// </summary>
    private static void DeleteIndexFileIfExists(FileInfo? indexFile)
    {
        if (indexFile is null)
        {
            return;
        }

        try
        {
            // Reloads the cached existence state, which may have changed since the FileInfo was
            // created.
            indexFile.Refresh();
            if (indexFile.Exists)
            {
                indexFile.Delete();
                Log.General.Debug($"Deleted index file: {indexFile.FullName}");
            }
        }
        catch (Exception ex)
        {
            Log.General.Error(ex, $"Failed to delete index file: {indexFile.FullName}");
        }
    }

    /// <summary>
    /// Deletes a directory and all its subdirectories if they are empty.
    /// </summary>
    /// <param name="path">The path to the directory.</param>
    public void DeleteDirAndSubdirsIfEmpty(string path)
    {
        // A null, empty or missing path returns silently without logging.
        if (string.IsNullOrEmpty(path) || !Directory.Exists(path))
        {
            return;
        }

        try
        {
            DirectoryInfo directory = new DirectoryInfo(path);
            DeleteEmptyDirectoriesRecursive(directory);
        }
        catch (Exception ex)
        {
            Log.General.Error(ex, $"Error deleting empty directories in {path}");
        }
    }

    /// <summary>
    /// Recursively deletes empty subdirectories.
    /// </summary>
    /// <param name="dir">The directory to check and delete.</param>
    private void DeleteEmptyDirectoriesRecursive(DirectoryInfo dir)
    {
        try
        {
            // Children are handled before their parent. With a/b/c all empty, c is deleted, then
            // b, then a, including the root itself.
            foreach (DirectoryInfo subDir in dir.GetDirectories())
            {
                DeleteEmptyDirectoriesRecursive(subDir);
            }

            dir.Refresh();
            if (dir.GetFileSystemInfos().Length == 0)
            {
                dir.Delete();
                Log.General.Debug($"Deleted empty directory: {dir.FullName}");
            }
        }
        catch (Exception ex)
        {
            // The catch is per directory, so one failure does not stop its siblings. However, the
            // undeleted child leaves its parent non-empty.
            Log.General.Error(ex, $"Failed to delete directory: {dir.FullName}");
        }
    }
}
