/*
 * Deletes files and directories, and when a deletion fails, records the full path as one line in a
 * pending-list file so a later call to DeletePendingFilesAndDirectoriesAsync can retry it. The
 * public Mark and Unmark methods check existence on the caller's thread, then hand the work to a
 * background task. All list reads, writes and deletions run under one static lock taken with a
 * ten-second timeout. Because Monitor is reentrant, the private helpers re-acquire that lock
 * freely when they call one another on the same thread. Directories and files are kept in separate
 * list files.
 */
using TelnoRen.Installation.Info;
using System.Threading;
using System.Threading.Tasks;
using System.IO;
using TelnoRen.Services.Logging;
using System;
using System.Linq;
using System.Collections.Generic;

namespace TelnoRen.Common
{
    /// <summary>
    /// For dealing with Windows file locking issues.
    /// Records undelete-able files with a pending list
    /// and then handles deleting that list automatically
    /// on future runs.
    /// </summary>
    public static class FileDeleteHelper
    {
        /// <summary>
        /// Single lock guarding both list files and every deletion; each helper takes it with
        /// TryEnter and, on timeout, logs and gives up instead of waiting forever.
        /// </summary>
        private static readonly object SyncRoot;

        /// <summary>
        /// Settable so the list location can be redirected; the static constructor defaults it from
        /// ApplicationPaths.
        /// </summary>
        public static FileInfo PendingDirectoriesList { get; set; }

        /// <summary>
        /// Files awaiting deletion, one full path per line, kept apart from the directory list so
        /// the two are processed in a fixed order.
        /// </summary>
        public static FileInfo PendingFilesList { get; set; }

        /// <summary>
        /// How long each helper waits for SyncRoot before logging an error and skipping its work; a
        /// skipped write or deletion is not retried.
        /// </summary>
        private static readonly TimeSpan ExclusiveAccessTimeout;

        static FileDeleteHelper()
        {
            SyncRoot = new object();
            ExclusiveAccessTimeout = TimeSpan.FromSeconds(10);

            PendingDirectoriesList = ApplicationPaths.DirectoriesPendingDeletionFilepath;
            PendingFilesList = ApplicationPaths.FilesPendingDeletionFilepath;
        }

        public static Task MarkDirectoryForDeletionAsync(DirectoryInfo di)
        {
            if (di == null) throw new ArgumentNullException("di");
            if (!di.Exists)
            {
                Log.General.Debug("FileDeleteHelper.MarkDirectoryForDeletionAsync(): Directory does not exist: " + di.FullName);
                // Returns null rather than a task when there is nothing to delete, so callers that
                // await or continue the result must check for null.
                return null;
            }
            
            // The deletion attempt and any list append run on a background task, so the caller is
            // not blocked by file locks or by the lock wait.
            var task = Task.Factory.StartNew(() =>
            {
                DeletePathOrAddToPending(PendingDirectoriesList, di.FullName);
            });

            return task;
        }

        public static Task MarkFileForDeletionAsync(FileInfo fi)
        {
            if (fi == null) throw new ArgumentNullException("fi");
            if (!fi.Exists)
            {
                Log.General.Debug("FileDeleteHelper.MarkFileForDeletionAsync(): File does not exist: " + fi.FullName);
                return null;
            }

            var task = Task.Factory.StartNew(() =>
            {
                DeletePathOrAddToPending(PendingFilesList, fi.FullName);
            });

            return task;
        }

        /// <summary>
        /// Only acts on a file that currently exists; a missing file's entry stays listed, and the
        /// next cleanup counts it as already deleted.
        /// </summary>
        public static Task UnmarkFileForDeletionAsync(FileInfo fi)
        {
            if (fi == null) throw new ArgumentNullException("fi");
            if (!fi.Exists)
            {
                Log.General.Debug("FileDeleteHelper.UnmarkFileForDeletionAsync(): File does not exist: " + fi.FullName);
                return null;
            }

            var task = Task.Factory.StartNew(() =>
            {
                RemovePathFromPending(PendingFilesList, fi.FullName);
            });

            return task;
        }

        public static Task UnmarkDirectoryForDeletionAsync(DirectoryInfo di)
        {
            if (di == null) throw new ArgumentNullException("di");
            if (!di.Exists)
            {
                Log.General.Debug("FileDeleteHelper.UnmarkDirectoryForDeletionAsync(): Directory does not exist: " + di.FullName);
                return null;
            }

            var task = Task.Factory.StartNew(() =>
            {
                RemovePathFromPending(PendingDirectoriesList, di.FullName);
            });

            return task;
        }

        /// <summary>
        /// Fire-and-forget: no task is returned, so callers cannot wait for or observe the cleanup.
        /// </summary>
        public static void DeletePendingFilesAndDirectoriesAsync()
        {
            Task.Factory.StartNew(() =>
            {
                // Directories go first; a recursive directory delete may remove listed files
                // inside it, which the file pass then counts as already deleted.
                DeletePendingPaths(PendingDirectoriesList);
                DeletePendingPaths(PendingFilesList);
            });

        }

        private static void RemovePathFromPending(FileInfo pendingDeletionListFile, string pathToRemove)
        {
            if (!Monitor.TryEnter(SyncRoot, ExclusiveAccessTimeout))
            {
                Log.General.Error("FileDeleteHelper.RemovePathFromPending(): Some other thread is holding the lock for a long time. Backing out to avoid dead-lock, but this is either a bug or a rare corner case.");
                return;
            }

            try
            {
                // FileInfo caches Exists, so Refresh is needed to see a list file created or
                // deleted since this object was made.
                pendingDeletionListFile.Refresh();
                if (!pendingDeletionListFile.Exists)
                {
                    return;
                }

                var pendingList = File.ReadLines(pendingDeletionListFile.FullName).ToList();

                // Matching is an exact, case-sensitive string comparison, so the path must be
                // written the same way as when it was added.
                if(!pendingList.Contains(pathToRemove))
                {
                    return;
                }

                // Removes every occurrence, so duplicates go too: [a, b, a] minus a becomes [b].
                var newList = pendingList.Where(p => !p.Equals(pathToRemove)).ToList();

                // Rewrites the whole file; if the only entry was removed, the file remains but is
                // empty.
                File.WriteAllLines(pendingDeletionListFile.FullName, newList);

                Log.General.Debug("FileDeleteHelper.RemovePathFromPending(): Removed path from pending deletion: " + pathToRemove);
            }
            catch (Exception e)
            {
                Log.General.Error("FileDeleteHelper.AddPathToPendingDeletionList(): Error writing to pending deletion list.", e);
            }
            finally
            {
                Monitor.Exit(SyncRoot);
            }
        }

        /// <summary>
        /// Tries an immediate delete and, only if that fails, appends the path to the given list
        /// for a later retry.
        /// </summary>
        private static void DeletePathOrAddToPending(FileInfo pendingListFile, string path)
        {
            if (!Monitor.TryEnter(SyncRoot, ExclusiveAccessTimeout))
            {
                Log.General.Error("FileDeleteHelper.DeletePathOrAddToPending(): Can't delete file or add it to pending deletion list. Could not acquire lock for several seconds. Avoiding dead-lock, but this is either a bug or a rare corner case.");
                return;
            }

            try
            {
                // TryDeletePath's own warning is turned off here because the warning below already
                // reports the failure with the path.
                var logBadDelete = false;
                var deleted = TryDeletePath(path, logBadDelete);

                if (deleted)
                {
                    return;
                }

                Log.General.Warn("FileDeleteHelper.DeletePathOrAddToPending(): Could not delete path, adding to pending list: " + path);
                // The nested lock acquisition inside AddPathsToPendingDeletionList succeeds at
                // once because this thread already holds SyncRoot.
                AddPathsToPendingDeletionList(pendingListFile, new[] { path });
            }
            finally
            {
                Monitor.Exit(SyncRoot);
            }
        }

        /// <summary>
        /// Appends each path as its own line; File.AppendAllLines creates the file if it is
        /// missing.
        /// </summary>
        private static void AddPathsToPendingDeletionList(FileInfo pendingDeletionListFile, IEnumerable<string> paths)
        {
            if (!Monitor.TryEnter(SyncRoot, ExclusiveAccessTimeout))
            {
                Log.General.Error("FileDeleteHelper.AddPathsToPendingDeletionList(): Acquiring lock timed out.");
                return;
            }

            try
            {
                File.AppendAllLines(pendingDeletionListFile.FullName, paths);
            }
            catch (Exception e)
            {
                Log.General.Error("FileDeleteHelper.AddPathToPendingDeletionList(): Error writing to pending deletion list.", e);
            }
            finally
            {
                Monitor.Exit(SyncRoot);
            }

        }

        /// <summary>
        /// Retries every listed path, then replaces the list with only those that failed again. If
        /// the list file does not exist, ReadLines throws, the error is logged, and the finally
        /// block still runs with no failures recorded.
        /// </summary>
        private static void DeletePendingPaths(FileInfo pathsPendingDeletionFile)
        {
            if (!Monitor.TryEnter(SyncRoot, ExclusiveAccessTimeout))
            {
                Log.General.Error("FileDeleteHelper.DeletePendingPaths(): Can't delete file or add it to pending deletion list. Could not acquire lock for several seconds. Avoiding dead-lock, but this is either a bug or a rare corner case.");
                return;
            }

            var badDeletes = new List<string>();

            try
            {
                var paths = new List<string>(File.ReadLines(pathsPendingDeletionFile.FullName));
                
                Log.General.InfoFormat("FileDeleteHelper.DeletePendingPaths(): Deleting {0} pending files and directories.", paths.Count);

                foreach (var path in paths)
                {
                    // Logging stays on here, so each failed retry gets its own warning.
                    var deleted = TryDeletePath(path);
                    if (!deleted)
                    {                        
                        badDeletes.Add(path);
                    }
                }
            }
            catch (Exception e)
            {
                Log.General.Error("FileDeleteHelper.DeletePendingPaths(): Error deleting pending files.", e);
            }
            finally
            {
                if (badDeletes.Count > 0)
                {
                    Log.General.WarnFormat("FileDeleteHelper.DeletePendingPaths(): {0} paths could not be deleted. Creating new pending list.", badDeletes.Count);
                }
                else
                {
                    Log.General.Info("FileDeleteHelper.DeletePendingPaths(): All pending files and directories were successfully deleted.");
                }

                // Deleting the list before re-adding the failures leaves it holding just the paths
                // that are still undeletable; AppendAllLines is called even when there are none.
                DeletePendingDeletionList(pathsPendingDeletionFile);
                AddPathsToPendingDeletionList(pathsPendingDeletionFile, badDeletes);

                // Released only after both steps, so no other thread can touch the list between
                // its deletion and rewrite.
                Monitor.Exit(SyncRoot);
            }
        }

        /// <summary>
        /// Removes the list file itself, logging rather than throwing if that fails.
        /// </summary>
        private static void DeletePendingDeletionList(FileInfo pendingDeletionListFile)
        {
            if (!Monitor.TryEnter(SyncRoot, ExclusiveAccessTimeout))
            {
                Log.General.Error("FileDeleteHelper.AddPathsToPendingDeletionList(): Acquiring lock timed out.");
                return;
            }

            try
            {
                var fi = pendingDeletionListFile;
                if (fi.Exists)
                {
                    fi.Delete();
                }
            }
            catch (Exception e)
            {
                Log.General.Error("FileDeleteHelper.DeletePendingDeletionFile(): Error deleting pending deletion list file.", e);
            }
            finally
            {
                Monitor.Exit(SyncRoot);
            }
        }

        /// <summary>
        /// Returns true when the path was deleted or does not exist, and false when deletion threw
        /// or the lock timed out; a timeout therefore keeps the path pending.
        /// </summary>
        private static bool TryDeletePath(string path, bool logErrors = true)
        {
            if (!Monitor.TryEnter(SyncRoot, ExclusiveAccessTimeout))
            {
                Log.General.Error("FileDeleteHelper.AddPathsToPendingDeletionList(): Acquiring lock timed out.");
                return false;
            }

            try
            {
                var di = new DirectoryInfo(path);
                var fi = new FileInfo(path);

                // Checked as a directory first; a path naming neither a directory nor a file is
                // treated as already deleted.
                if(di.Exists)
                {
                    try
                    {
                        // Recursive delete removes the directory and all its contents; any file
                        // inside that cannot be deleted makes it throw and return false.
                        di.Delete(true);
                        Log.General.DebugFormat("FileDeleteHelper.TryDeletePath(): Deleted directory: {0}\nPath: {1}", di.Name, path);
                        return true;
                    }
                    catch (Exception e)
                    {
                        if (logErrors)
                        {
                            Log.General.WarnFormat("FileDeleteHelper.TryDeletePath(): Could not delete directory: {2}\nPath: {0}\nException: {1} ", path, e, di.Name);
                        }
                        return false;
                    }
                }
                else if (fi.Exists)
                {
                    try
                    {
                        fi.Delete();
                        Log.General.DebugFormat("FileDeleteHelper.TryDeletePath(): Deleted file: {0}\nPath: {1}", fi.Name, path);
                        return true;
                    }
                    catch (Exception e)
                    {
                        if (logErrors)
                        {
                            Log.General.WarnFormat("FileDeleteHelper.TryDeletePath(): Could not delete file: {2}\nPath: {0}\nException: {1}", path, e, fi.Name);
                        }
                        return false;
                    }
                }

                // Missing paths count as success, so stale entries drop off the list instead of
                // being retried forever.
                Log.General.Debug("FileDeleteHelper.TryDeletePath(): File or directory was already deleted: " + path);
                return true;
            }
            finally
            {
                Monitor.Exit(SyncRoot);
            }
            
        }
    }
}
