namespace TelnoRen.Model.Interfaces.Import.AutoImport;

/// <summary>
/// Service for automatically importing iFSS files from a watched folder
/// </summary>
public interface IAutoImportService : IDisposable
{
	/// <summary>
	/// Event raised when a file is successfully imported
	/// </summary>
	event Action<string> ImportSucceeded;

	/// <summary>
	/// Event raised when a file fails to import
	/// </summary>
	event Action<string, string> ImportFailed;

	/// <summary>
	/// Whether the service is currently watching for files
	/// </summary>
	bool IsEnabled { get; }

	/// <summary>
	/// Start watching the configured folder for new .iFSS files
	/// </summary>
	void Start();

	/// <summary>
	/// Stop watching the configured folder
	/// </summary>
	void Stop();

	/// <summary>
	/// Import all existing iFSS files from the specified folder
	/// </summary>
	/// <param name="folderPath">The folder path to scan for iFSS files</param>
	/// <param name="includeSubfolders">Whether to include subfolders in the search</param>
	void ImportExistingFilesFrom(string folderPath, bool includeSubfolders);

	/// <summary>
	/// Get the count of iFSS files in a folder without importing them
	/// </summary>
	/// <param name="folderPath">The folder path to scan for iFSS files</param>
	/// <param name="includeSubfolders">Whether to include subfolders in the search</param>
	/// <returns>The number of iFSS files found</returns>
	int GetTakeFileCount(string folderPath, bool includeSubfolders);

	/// <summary>
	/// Asynchronously get the count of iFSS files in a folder without importing them.
	/// </summary>
	/// <param name="folderPath">The folder path to scan for iFSS files</param>
	/// <param name="includeSubfolders">Whether to include subfolders in the search</param>
	/// <param name="cancellationToken">A <see cref="CancellationToken"/> to observe while waiting for the task to complete</param>
	/// <returns>The number of iFSS files found</returns>
	Task<int> GetTakeFileCountAsync(string folderPath, bool includeSubfolders, CancellationToken cancellationToken = default);

	/// <summary>
	/// Asynchronously import all existing iFSS files from the specified folder
	/// </summary>
	/// <param name="folderPath">The folder path to scan for iFSS files</param>
	/// <param name="includeSubfolders">Whether to include subfolders in the search</param>
	/// <param name="cancellationToken">A <see cref="CancellationToken"/> to observe while waiting for the task to complete</param>
	Task ImportExistingFilesFromAsync(string folderPath, bool includeSubfolders, CancellationToken cancellationToken = default);
}
