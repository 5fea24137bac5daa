using System;
using System.Collections.Generic;
using System.IO;

namespace TelnoRen.Model.Persistence.DB.Migration.Helpers
{
    /// <summary>
    /// Service node for performing migration step from v32 to v33.
    /// This moves the data dir from Documents to ProgramData.
    /// </summary>
    public interface IMigrationStep33Service : IDisposable
    {
        /// <summary>
        /// Returns false to leave the listed directories where they are.
        /// </summary>
        bool AskUserIfWeShouldMoveDatabaseDirs(List<DirectoryInfo> databaseDirsToMove, DirectoryInfo databaseDir);
        void EnsureDirectoryExists(DirectoryInfo path);
        long GetDirectorySize(string folderPath);
        /// <summary>
        /// Moves what is inside sourceDir into destDir, not sourceDir itself.
        /// </summary>
        void MoveDirectoryContents(DirectoryInfo sourceDir, DirectoryInfo destDir);
        void MoveFile(FileInfo src, FileInfo dest);
        /// <summary>
        /// With recursive false, only files directly in sourceDir that match searchPattern are
        /// moved.
        /// </summary>
        void MoveFiles(DirectoryInfo sourceDir, DirectoryInfo destDir, string searchPattern, bool recursive);
    }
}
