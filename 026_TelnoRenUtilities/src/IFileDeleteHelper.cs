using System.IO;
using System.Threading.Tasks;

namespace TelnoRen.Utilities;

/// <summary>
/// Deletes files and directories, and keeps those that cannot be deleted yet in pending lists so
/// that they can be deleted later.
/// </summary>
public interface IFileDeleteHelper
{
	FileInfo PendingDirectoriesList { get; }
	FileInfo PendingFilesList { get; }

	void MarkFileForDeletion(FileInfo fi);
	Task MarkFileForDeletionAsync(FileInfo fi);
	void MarkDirectoryForDeletion(DirectoryInfo di);
	Task MarkDirectoryForDeletionAsync(DirectoryInfo di);
	void UnmarkFileForDeletion(FileInfo fi);
	Task UnmarkFileForDeletionAsync(FileInfo fi);
	void UnmarkDirectoryForDeletion(DirectoryInfo di);
	Task UnmarkDirectoryForDeletionAsync(DirectoryInfo di);
	void DeletePendingFilesAndDirectories();
	FileDeleteHelper.TryDeleteResult DeleteDirAndSubdirsIfEmpty(string dirPath);
}
