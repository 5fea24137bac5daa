/*
 * Declares a disposable set of file-system helpers: moving files by search pattern or one by one,
 * moving a directory's contents, creating directories and measuring a folder's size.
 */
namespace MelraLin.MotionCatalyst.Contexts.Persistence.Migrations.Helpers;
public interface IMigrationStep33Service : IDisposable
{
    void MoveFiles(DirectoryInfo sourceDir, DirectoryInfo destDir, string searchPattern, bool recursive);
    void MoveFile(FileInfo src, FileInfo dest);
    void MoveDirectoryContents(DirectoryInfo sourceDir, DirectoryInfo destDir);
    void EnsureDirectoryExists(DirectoryInfo path);
    long GetDirectorySize(string folderPath);
}
