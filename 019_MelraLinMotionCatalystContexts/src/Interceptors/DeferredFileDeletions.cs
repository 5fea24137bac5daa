using MelraLin.MotionCatalyst.Services.Files.Interfaces;
using MotionCatalyst.Logging;
using System;
using System.Collections.Generic;
using System.IO;
using System.Threading.Tasks;

namespace MelraLin.MotionCatalyst.Contexts.Interceptors;

/// <summary>
/// Holds file and directory deletions until the save around them has succeeded.
/// </summary>
/// <remarks>
/// File deletions act on the filesystem and cannot be rolled back with a transaction, so they
/// are staged here and only carried out once a save is known to have committed.
/// </remarks>
public sealed class DeferredFileDeletions : IFileDeleteHelper
{
    public FileInfo PendingDirectoriesList => null;
    public FileInfo PendingFilesList => null;

    private readonly List<Action<IFileDeleteHelper>> _staged = new List<Action<IFileDeleteHelper>>();
    private readonly List<Action<IFileDeleteHelper>> _confirmed = new List<Action<IFileDeleteHelper>>();

    public int StagedCount => _staged.Count;
    public int ConfirmedCount => _confirmed.Count;

    public void MarkFileForDeletion(FileInfo file)
    {
        // The file is captured now and handed to the real helper only on replay; null is ignored.
        if (file is not null) _staged.Add(helper => helper.MarkFileForDeletion(file));
    }

    public Task MarkFileForDeletionAsync(FileInfo file)
    {
        MarkFileForDeletion(file);
        return Task.CompletedTask;
    }

    public void MarkDirectoryForDeletion(DirectoryInfo directory)
    {
        if (directory is not null) _staged.Add(helper => helper.MarkDirectoryForDeletion(directory));
    }

    public Task MarkDirectoryForDeletionAsync(DirectoryInfo directory)
    {
        MarkDirectoryForDeletion(directory);
        return Task.CompletedTask;
    }

    public void DeleteDirAndSubdirsIfEmpty(string path)
    {
        // Null or empty paths are ignored rather than staged.
        if (!string.IsNullOrEmpty(path)) _staged.Add(helper => helper.DeleteDirAndSubdirsIfEmpty(path));
    }

    // never deletes, so it has no deferred form
    public void UnmarkFileForDeletion(FileInfo file) { }
    public Task UnmarkFileForDeletionAsync(FileInfo file) => Task.CompletedTask;
    public void UnmarkDirectoryForDeletion(DirectoryInfo directory) { }
    public Task UnmarkDirectoryForDeletionAsync(DirectoryInfo directory) => Task.CompletedTask;

    /// <summary>
    /// Deletion happens only through Replay, so this interface call does nothing here.
    /// </summary>
    public void DeletePendingFilesAndDirectories() { }

    /// <summary>
    /// Marks the staged deletions as carried by a save that committed. They wait in
    /// <see cref="_confirmed"/> until <see cref="Replay"/> carries them out or
    /// <see cref="Discard"/> drops them.
    /// </summary>
    public void PromoteStaged()
    {
        // Order is kept, so replay carries out deletions in the order they were staged across
        // saves.
        _confirmed.AddRange(_staged);
        _staged.Clear();
    }

    /// <summary>
    /// Drops the staged deletions because the save around them did not commit.
    /// </summary>
    public void DropStaged()
    {
        if (_staged.Count > 0)
        {
            Log.General.Info($"A save failed, so {_staged.Count} file deletion(s) it had lined up were dropped.");
        }
        _staged.Clear();
    }

    /// <summary>
    /// Carries out the confirmed deletions with the given helper. Deleting per action keeps one
    /// failure from stopping the rest.
    /// </summary>
    public void Replay(IFileDeleteHelper helper)
    {
        // anything still staged was never confirmed by a commit and is dropped rather than applied
        if (_staged.Count > 0)
        {
            Log.General.Warn(
                $"{_staged.Count} file deletion(s) belonged to a save that did not succeed and "
              + $"reported no failure. They are dropped and the files are left on disk."
            );
            _staged.Clear();
        }

        // A throwing action is logged and skipped so the remaining deletions still run.
        foreach (Action<IFileDeleteHelper> action in _confirmed)
        {
            try
            {
                action(helper);
            }
            catch (Exception exception)
            {
                Log.General.Error(exception, "Failed to carry out a deferred file deletion.");
            }
        }
        // Cleared after the loop, so a second Replay does not repeat deletions that already ran.
        _confirmed.Clear();
    }

    /// <summary>
    /// Drops the staged and confirmed deletions because the save did not commit; the files are
    /// left on disk.
    /// </summary>
    public void Discard()
    {
        // Counts both lists because confirmed entries are dropped too, even though their save
        // committed.
        int discarded = _staged.Count + _confirmed.Count;
        if (discarded > 0)
        {
            Log.General.Info(
                $"Save did not commit, so {discarded} file deletion(s) were dropped and the files are left on disk."
            );
        }
        _staged.Clear();
        _confirmed.Clear();
    }

    /// <summary>
    /// Drops the staged and confirmed deletions because no <see cref="IFileDeleteHelper"/> could
    /// be resolved to carry them out.
    /// </summary>
    public void DiscardWithNoHelper()
    {
        // Here the rows are already committed as deleted, so the dropped files stay on disk
        // without rows.
        int discarded = _staged.Count + _confirmed.Count;
        if (discarded > 0)
        {
            Log.General.Warn(
                $"No {nameof(IFileDeleteHelper)} could be resolved, so {discarded} file deletion(s) were "
              + $"dropped after the commit. Their rows are gone and their files are still on disk."
            );
        }
        _staged.Clear();
        _confirmed.Clear();
    }
}
