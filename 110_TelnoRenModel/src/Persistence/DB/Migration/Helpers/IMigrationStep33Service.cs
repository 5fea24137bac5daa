/*
 * Declares the operations for relocating database folders: asking the user, checking that a
 * directory exists, measuring folder size, and moving directories or matching files. Callers
 * depend on this contract rather than on the implementation.
 */
using System.Collections.Generic;
using System.IO;

namespace TelnoRen.Model.Persistence.DB.Migration.Helpers
{
    public interface IMigrationStep33Service
    {
        bool AskUserIfWeShouldMoveDatabaseDirs(List<DirectoryInfo> databaseDirsToMove, DirectoryInfo databaseDir);
        void EnsureDirectoryExists(DirectoryInfo path);
        long GetDirectorySize(string folderPath);
        void MoveDirectoryContents(DirectoryInfo sourceDir, DirectoryInfo destDir);
        void MoveFile(FileInfo src, FileInfo dest);
        void MoveFiles(DirectoryInfo sourceDir, DirectoryInfo destDir, string searchPattern, bool recursive);
    }
}
