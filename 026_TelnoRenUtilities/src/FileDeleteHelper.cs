/*
 * Deletes files and directories immediately when it can, and otherwise records their full paths,
 * one per line, in two text index files so that a later DeletePendingFilesAndDirectories call can
 * try again. The public mark, unmark and delete methods catch and log exceptions, then call
 * private helpers that read, append to or rewrite an index file. Each index access runs through
 * DoWithRetryOrDeleteIndexFile, which takes the shared _syncRoot lock and retries on IOException.
 * If it never succeeds, it deletes that index file. A separate method prunes empty subdirectories
 * and reports each outcome in a TryDeleteResult.
 */
using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using System.Threading;
using System.Threading.Tasks;
using MelraLin.MotionCatalyst.DomainModel;
using MelraLin.Utils.Extensions;
using MotionCatalyst.Logging;
using Polly;
using PrettyPrintNet;

using MelraLin.Utils.Types.Extensions;
using JetBrains.Annotations;

using Lock = System.Threading.Lock;

// ReSharper disable ForCanBeConvertedToForeach

namespace TelnoRen.Utilities;

public sealed class FileDeleteHelper : IFileDeleteHelper
{
	/// <summary>
	/// Index file that holds directory paths still waiting for deletion. It is null when the object
	/// comes from the parameterless constructor, and then every list-based helper returns early.
	/// </summary>
	public FileInfo PendingDirectoriesList { get; }
	public FileInfo PendingFilesList { get; }

	/// <summary>
	/// Passes null for both index files, so marking, unmarking and pending deletion all return
	/// before touching the disk.
	/// </summary>
	FileDeleteHelper() : this(null, null)
	{
	}

	/// <summary>
	/// Guards every index-file read and write. DeletePendingPaths holds it across a whole pass
	/// while nested helpers enter it again, which System.Threading.Lock permits for the thread that
	/// owns it.
	/// </summary>
	readonly Lock _syncRoot = new();
	/// <summary>
	/// How long each attempt waits for _syncRoot before failing with an IOException, which the
	/// retry policy catches.
	/// </summary>
	readonly TimeSpan _exclusiveAccessTimeout = TimeSpan.FromMilliseconds(500);
	/// <summary>
	/// Waits between retries: three retries after the first attempt, so at most four attempts with
	/// about 5.6 seconds of waiting, plus lock timeouts.
	/// </summary>
	readonly TimeSpan[] _retryDurations = [100.ms(), 500.ms(), 5.s()];

	public FileDeleteHelper(FileInfo? pendingDirectoriesListFilePath, FileInfo? pendingFilesListFilePath)
	{
		// The null-forgiving operators only silence nullability warnings; a null argument stays
		// null here.
		PendingDirectoriesList = pendingDirectoriesListFilePath!;
		PendingFilesList = pendingFilesListFilePath!;
	}

	public static IFileDeleteHelper CreateWithoutRetry()
	{
		return new FileDeleteHelper();
	}

	/// <summary>
	/// Example: CreateInSystemTemp("app", "cache") yields pending_directories.txt and
	/// pending_files.txt under &lt;temp&gt;/app/cache. That directory is only created when a path
	/// is first appended.
	/// </summary>
	public static IFileDeleteHelper CreateInSystemTemp(params string[] subDirectoryPaths)
	{
		var subpath = Path.Combine([
			Path.GetTempPath(),
			.. subDirectoryPaths
		]);

		var di = new FileInfo(
			Path.Combine(
				subpath,
				"pending_directories.txt"
			)
		);

		var fi = new FileInfo(
			Path.Combine(
				subpath,
				"pending_files.txt"
			)
		);

		return new FileDeleteHelper(di, fi);
	}

	public void MarkDirectoryForDeletion(DirectoryInfo di)
	{
		if (di == null)
		{
			return;
		}

		var pendingList = PendingDirectoriesList;

		try
		{
			// Deletes at once if possible; only a path whose deletion failed is written to the
			// index file.
			DeletePathsOrAddToPending(pendingList, di.FullName);
		}
		catch (Exception e)
		{
			Log.Utilities.Error(e, "Unexpected error.");
		}
	}

	public Task MarkDirectoryForDeletionAsync(DirectoryInfo di)
	{
		// Runs the synchronous method on the thread pool; exceptions from the deletion work are
		// already caught and logged inside it.
		return Task.Run(() => MarkDirectoryForDeletion(di));
	}

	public void MarkFileForDeletion(FileInfo fi)
	{
		if (fi == null)
		{
			return;
		}

		var pendingList = PendingFilesList;

		try
		{
			DeletePathsOrAddToPending(pendingList, fi.FullName);
		}
		catch (Exception e)
		{
			Log.Utilities.Error(e, "Unexpected error.");
		}
	}

	public Task MarkFileForDeletionAsync(FileInfo fi)
	{
		return Task.Run(() => MarkFileForDeletion(fi));
	}

	public Task UnmarkFileForDeletionAsync(FileInfo fi)
	{
		return Task.Run(() => UnmarkFileForDeletion(fi));
	}

	public Task UnmarkDirectoryForDeletionAsync(DirectoryInfo di)
	{
		return Task.Run(() => UnmarkDirectoryForDeletion(di));
	}

	public void UnmarkFileForDeletion(FileInfo fi)
	{
		Log.Utilities.Debug("Try to unmark file for deletion: " + fi);

		if (fi == null)
		{
			return;
		}

		// A path that no longer exists is left in the index; DeletePendingPaths later treats it as
		// already deleted.
		if (File.Exists(fi.FullName) is false)
		{
			Log.Utilities.Debug("File does not exist: " + fi);
			return;
		}

		var pendingList = PendingFilesList;

		try
		{
			RemovePathFromPending(pendingList, fi.FullName);
		}
		catch (Exception e)
		{
			Log.Utilities.Error(e, "Unexpected error.");
		}
	}

	public void UnmarkDirectoryForDeletion(DirectoryInfo di)
	{
		Log.Utilities.Debug("Try to unmark directory for deletion: " + di);

		if (di == null)
		{
			return;
		}

		if (Directory.Exists(di.FullName) is false)
		{
			Log.Utilities.Debug("Directory does not exist: " + di);
			return;
		}

		var pendingList = PendingDirectoriesList;

		try
		{
			RemovePathFromPending(pendingList, di.FullName);
		}
		catch (Exception e)
		{
			Log.Utilities.Error(e, "Unexpected error.");
		}
	}

	public void DeletePendingFilesAndDirectories()
	{
		Log.Utilities.Debug("Try to delete pending files and directories.");

		try
		{
			// Directories go first, so files inside them are removed by the recursive delete and
			// then count as already deleted.
			DeletePendingPaths(PendingDirectoriesList);
			DeletePendingPaths(PendingFilesList);
		}
		catch (Exception e)
		{
			Log.Utilities.Error(e, "Unexpected error.");
		}
	}

	void RemovePathFromPending(FileInfo pendingDeletionListFile, string pathToRemove)
	{
		if (pendingDeletionListFile is null)
		{
			return;
		}

		void RemoveInternal()
		{
			var paths = GetPendingDeletionPaths(pendingDeletionListFile);

			// The comparison is exact and case-sensitive, so the path must match the full name
			// written when it was marked.
			if (paths.Contains(pathToRemove) is false)
			{
				return;
			}

			var newPaths = paths
				.Where(p => p.Equals(pathToRemove) is false)
				.ToList();

			// The index is rewritten by deleting it and appending the remaining lines. If none
			// remain, AddPathsToPendingDeletionList returns early and the file stays deleted.
			SafeDeleteIndexFile(pendingDeletionListFile);

			AddPathsToPendingDeletionList(pendingDeletionListFile, newPaths);
		}

		// If every retry fails, the whole index file is deleted, so the other pending paths in it
		// are dropped too.
		DoWithRetryOrDeleteIndexFile(RemoveInternal, pendingDeletionListFile!);
	}

	void DeletePathsOrAddToPending(FileInfo pendingListFile, params string[] paths)
	{
		if (pendingListFile is null)
		{
			return;
		}

		// logErrors is false because the warning below reports each failed path instead.
		var pathsAdd = paths.Where(path => TryDeletePath(path, false) is false).ToList();

		pathsAdd.ForEach(path =>
		{
			var type = Directory.Exists(path) ? "folder" : "file";
			Log.Utilities.Warn($"Could not delete {type}, adding to pending list: {path}");
		});

		AddPathsToPendingDeletionList(pendingListFile, pathsAdd);
	}

	void AddPathsToPendingDeletionList(FileInfo pendingDeletionListFile, IList<string> paths)
	{
		// Empty input never creates the index file.
		if (paths.Any() is not true)
		{
			return;
		}

		void AddInternal()
		{
			// Creates the parent directory and an empty index first, because AppendAllLines does
			// not create missing directories.
			if (File.Exists(pendingDeletionListFile!.FullName) is not true)
			{
				var dir = pendingDeletionListFile!.Directory;

				if (dir is { Exists: false })
				{
					dir.Create();
				}

				pendingDeletionListFile.Create().Dispose();
			}

			File.AppendAllLines(pendingDeletionListFile.FullName, paths);
		}

		DoWithRetryOrDeleteIndexFile(AddInternal, pendingDeletionListFile!);
	}

	/// <summary>
	/// Never throws; a failure is only logged, so callers carry on even if the old index remains.
	/// </summary>
	static void SafeDeleteIndexFile(FileInfo pendingDeletionListFile)
	{
		try
		{
			File.Delete(pendingDeletionListFile.FullName);
			Log.Utilities.Debug("Deleted index file: " + pendingDeletionListFile.FullName);
		}
		catch (Exception e)
		{
			Log.Utilities.Warn(e, "Unable to delete pending deletion index file: " + pendingDeletionListFile.FullName);
		}
	}

	void DeletePendingPaths(FileInfo pathsPendingDeletionFile)
	{
		if (pathsPendingDeletionFile is null)
		{
			return;
		}

		if (File.Exists(pathsPendingDeletionFile.FullName) is false)
		{
			return;
		}

		if (File.Exists(pathsPendingDeletionFile.FullName) is false)
		{
			return;
		}

		// Holding the lock for the whole pass keeps other threads from appending between reading
		// the index and rewriting it.
		lock (_syncRoot)
		{
			var targetPaths = GetPendingDeletionPaths(pathsPendingDeletionFile);

			Log.Utilities.Info($"Deleting {targetPaths.Count} pending files and directories.");

			// Each path gets one attempt; paths that no longer exist count as success.
			var failedPaths = targetPaths.Where(path => TryDeletePath(path, true) is false).ToList();

			// Whether we could or not delete everything, we still want to
			// delete the old index file and write failed deletions to a new one.
			SafeDeleteIndexFile(pathsPendingDeletionFile);

			if (failedPaths.Count > 0)
			{
				Log.Utilities.Warn($"{failedPaths.Count} paths could not be deleted. " + "Creating new pending list.");

				AddPathsToPendingDeletionList(pathsPendingDeletionFile, failedPaths);
			}
			else
			{
				Log.Utilities.Info("All pending files and directories were successfully deleted.");
			}
		}
	}

	/// <summary>
	/// Returns an empty list when the index is missing or when every read attempt fails; in the
	/// second case the index has also been deleted.
	/// </summary>
	List<string> GetPendingDeletionPaths(FileInfo indexFile)
	{
		var paths = new List<string>();

		void GetPathsInternal()
		{
			if (File.Exists(indexFile.FullName) is false)
			{
				return;
			}

			paths = File.ReadLines(indexFile.FullName).ToList();
		}

		DoWithRetryOrDeleteIndexFile(GetPathsInternal, indexFile);

		return paths;
	}

	/// <summary>
	/// Tries a directory first, then a file, and returns false only when an existing entry throws
	/// on delete. A path that exists as neither, or that cannot even be parsed, counts as done, so
	/// it drops out of the index.
	/// </summary>
	static bool TryDeletePath(string path, bool logErrors = true)
	{
		var di = GetDirectoryInfoOrDefault(path);

		var fi = GetFileInfoOrDefault(path);

		if (di is { Exists: true })
		{
			try
			{
				di.Delete(true);
				Log.Utilities.Debug($"Deleted directory {path}");
				return true;
			}
			catch (Exception e)
			{
				if (logErrors)
				{
					Log.Utilities.Warn($"Could not delete directory: {di.Name}\n" + $"Path: {path}\n" + $"Exception: {e} ");
				}

				return false;
			}
		}

		if (fi is { Exists: true })
		{
			try
			{
				fi.Delete();
				Log.Utilities.Debug($"Deleted file {path}");
				return true;
			}
			catch (Exception e)
			{
				if (logErrors)
				{
					Log.Utilities.Warn($"Could not delete file: {fi.Name}\n" + $"Path: {path}\n" + $"Exception: {e}");
				}

				return false;
			}
		}

		// Both are null only when both constructors rejected the path as invalid.
		if (di is null && fi is null)
		{
			Log.Utilities.Warn($"Skipping. Path is not a file or directory. [{path}]");
			return true;
		}

		Log.Utilities.Debug($"File or directory was already deleted: [{path}]");
		return true;
	}

	static FileInfo? GetFileInfoOrDefault(string path)
	{
		try
		{
			return new FileInfo(path);
		}
		catch (Exception e)
		{
			Log.Utilities.Warn(e, $"Invalid file path: [{path}]");
			return null;
		}
	}

	static DirectoryInfo? GetDirectoryInfoOrDefault(string path)
	{
		try
		{
			return new DirectoryInfo(path);
		}
		catch (Exception e)
		{
			Log.Utilities.Warn(e, $"Invalid directory path: [{path}]");
			return null;
		}
	}

	/// <summary>
	/// Each attempt must obtain _syncRoot within 500 ms. A lock timeout or any IOException from the
	/// action is retried after 100 ms, 500 ms and 5 s. Other exception types propagate to the
	/// public caller's catch. After the final failure the index file is deleted.
	/// </summary>
	void DoWithRetryOrDeleteIndexFile(Action action, FileInfo indexFile)
	{
		try
		{
			Policy
				.Handle<IOException>()
				.WaitAndRetry(
					_retryDurations,
					(retryEx, wait) =>
					{
						var msg = $"Retrying in {wait.ToTimeRemainingString()}.";
						Log.Utilities.Warn(retryEx, msg);
					})
				.Execute(() =>
				{
					if (_syncRoot.TryEnter(_exclusiveAccessTimeout) is false)
					{
						Log.Utilities.Debug("Timed out waiting for exclusive lock.");
						// Thrown as IOException so the retry policy treats lock contention like a
						// locked file.
						throw new IOException("Unable to get exclusive access to index file.");
					}

					try
					{
						action();
					}
					finally
					{
						_syncRoot.Exit();
					}
				});
		}
		catch (IOException e)
		{
			// We've done our best to be able to write to the index file, but it seems that
			// something may have the file open and locked, so we arbitrarily give up here,
			// because the work we need to do is much more important than deleting somewhat
			// unused pending_files index file.

			Log.Utilities.Warn(e, "Giving up, trying to delete index file.");
			SafeDeleteIndexFile(indexFile);
		}
	}

	/// <summary>
	/// Works bottom-up: each child is pruned recursively, then removed itself if it is now empty,
	/// and dirPath itself is never deleted. Example: with empty a/b/c, calling on a deletes a/b/c
	/// inside the call for a/b, then deletes a/b in the loop for a, and keeps a.
	/// </summary>
	public TryDeleteResult DeleteDirAndSubdirsIfEmpty(string dirPath)
	{
		var successful = new List<string>();
		var failed = new List<TryDeleteResult.FailedResult>();
		
		if(Directory.Exists(dirPath) is false) {
			Log.Utilities.Warn("Directory does not exist: " + dirPath);
			return new TryDeleteResult([], []);
		}

		string[] directoryPaths = Directory.GetDirectories(dirPath);
		foreach (var directoryPath in directoryPaths) {
			TryDeleteResult result = DeleteDirAndSubdirsIfEmpty(directoryPath);
			successful.AddRange(result.Successful);
			failed.AddRange(result.Failed);

			try {
				// Checked after the recursion because the child may only now have become empty. A
				// child that still holds files is kept and is not reported as failed.
				if (Directory.GetFiles(directoryPath).Length == 0 &&
					Directory.GetDirectories(directoryPath).Length == 0) {
					Directory.Delete(directoryPath, false);
					successful.Add(directoryPath);
				}
			} catch (Exception e) {
				failed.Add(new TryDeleteResult.FailedResult(directoryPath, e));
			}
		}

		// Removed folders are listed as successful and folders that could not be removed as failed.
		return new TryDeleteResult(successful, failed);
	}

	/// <summary>
	/// AllSuccess is fixed at construction from the failed list; both lists are stored as given.
	/// </summary>
	public sealed class TryDeleteResult
	{
		public readonly bool AllSuccess;
		public readonly IReadOnlyList<string> Successful;
		public readonly IReadOnlyList<FailedResult> Failed;

		public TryDeleteResult(IReadOnlyList<string> successful, IReadOnlyList<FailedResult> failed)
		{
			Successful = successful ?? throw new ArgumentNullException(nameof(successful));
			Failed = failed ?? throw new ArgumentNullException(nameof(failed));

			AllSuccess = failed.IsEmpty();
		}

		// ReSharper disable once MemberHidesStaticFromOuterClass
		public class FailedResult
		{
			public readonly string Path;
			public readonly Exception Exception;

			public FailedResult(string path, Exception exception)
			{
				Path = path ?? throw new ArgumentNullException(nameof(path));
				Exception = exception ?? throw new ArgumentNullException(nameof(exception));
			}
		}
	}
}
