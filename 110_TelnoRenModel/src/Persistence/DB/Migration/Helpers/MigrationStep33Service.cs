/*
 * Implements the folder-moving contract with desktop file APIs and a message dialog. The user
 * prompt lists each non-empty folder with its size, using the same recursive size calculation the
 * class exposes. Whole directories are moved with the Visual Basic FileSystem helper with all
 * dialogs shown. Pattern-matched files are moved one by one and keep their relative paths. Dispose
 * holds no resources and does nothing.
 */
using MelraLin.Utils.Extensions;
using MelraLin.WPF.Dialogs;
using MelraLin.WPF.Helpers;
using Microsoft.VisualBasic.FileIO;
using MotionCatalyst.Logging;
using PrettyPrintNet;
using TelnoRen.Model.Interfaces.Messages;
using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using System.Runtime.CompilerServices;
using System.Text;

namespace TelnoRen.Model.Persistence.DB.Migration.Helpers
{
    public sealed class MigrationStep33Service : IMigrationStep33Service, IDisposable
    {
        /// <summary>
        /// Folders are numbered from 1 in the order given, and missing or zero-size folders are
        /// skipped without using up a number. For example, with three folders where the second is
        /// empty, the list shows #1 and #2.
        /// </summary>
        public bool AskUserIfWeShouldMoveDatabaseDirs(List<DirectoryInfo> databaseDirsToMove, DirectoryInfo databaseDir)
        {
            var folderList = new StringBuilder();
            var folderIndex = 1;
            foreach (var folderToMove in databaseDirsToMove)
            {
                if (folderToMove.Exists)
                {
                    // GetDirectorySize returns 0 when enumeration fails, so an unreadable folder
                    // is treated as empty and left out of the list.
                    var sizeOfFolder = Convert.ToUInt64(GetDirectorySize(folderToMove.FullName));
                    if (sizeOfFolder == 0)
                    {
                        continue;
                    }
                    var sizeShortString = FileSize.ToShortString(sizeOfFolder);

                    folderList.AppendLine($"#{folderIndex++} {folderToMove.FullName} ({sizeShortString})");
                }
            }

            // The question is shown even when no folder made it into the list. The second button
            // carries the Skip label.
            var userResponse = MessageDialog.Current.ShowQuestionDialog(null,
                "Move database files",
                $"We need to move some of your database files and this can take minutes or hours depending on the number of files.\r\n\r\nFolders to move to '{databaseDir.FullName}':\r\n---\r\n{folderList}\r\n\r\nClick OK to move the files or Skip to move the files yourself later.",
                 MessageBoxButton.OKCancel, new[] { "OK", "Skip, I will do it myself" });

            // Any answer other than OK, including Skip, returns false.
            return userResponse == MessageBoxResult.OK;
        }

        public void Dispose()
        {
        }

        /// <summary>
        /// If the directory already exists, it does nothing. 
        /// Otherwise exception is thrown.
        /// </summary>
        public void EnsureDirectoryExists(DirectoryInfo path)
        {
            if (Directory.Exists(path.FullName))
            {
                return;
            }
            throw new DirectoryNotFoundException("Directory does not exist.").AddData(path.FullName);
        }

        /// <summary>
        /// Sums file lengths across all subdirectories. A missing folder gives 0, and any exception
        /// during enumeration is logged and also gives 0, so callers cannot tell a failure from an
        /// empty folder.
        /// </summary>
        public long GetDirectorySize(string folderPath)
        {
            try
            {
                var sizeOfFolder = new DirectoryInfo(folderPath);
                    
                return sizeOfFolder.Exists ?
                    sizeOfFolder.EnumerateFiles("*", System.IO.SearchOption.AllDirectories).Sum(fi => fi.Length) :
                    0;
            }
            catch (Exception ex)
            {
                Log.Model.Error(ex, $"Could not obtain size of directory: {folderPath}");
                return 0;
            }
        }

        /// <summary>
        /// A missing source is only logged as a warning and returns normally.
        /// </summary>
        public void MoveDirectoryContents(DirectoryInfo sourceDir, DirectoryInfo destDir)
        {
            if (!Directory.Exists(sourceDir.FullName))
            {
                Log.Model.Warn($"Directory does not exist, skip: {sourceDir.FullName}");
                return;
            }
            // Perform the move operation
            FileSystem.MoveDirectory(
                sourceDir.FullName,
                destDir.FullName,
                UIOption.AllDialogs,
                UICancelOption.ThrowException);
        }

        public void MoveFile(FileInfo src, FileInfo dest)
        {
            Log.Model.Info($"Move file [{src.FullName}] to [{dest.FullName}].");
            // File.Move without an overwrite flag throws if the destination file already exists.
            File.Move(src.FullName, dest.FullName);
        }

        public void MoveFiles(DirectoryInfo sourceDir, DirectoryInfo destDir, string searchPattern, bool recursive)
        {
            ArgumentNullException.ThrowIfNull(sourceDir);
            ArgumentNullException.ThrowIfNull(destDir);
            ArgumentNullException.ThrowIfNull(searchPattern);

            // All matches are collected before any move begins, so the set of files to move is
            // fixed up front. With recursive true, subfolders are searched too.
            var files = sourceDir.GetFiles(searchPattern, recursive ? System.IO.SearchOption.AllDirectories : System.IO.SearchOption.TopDirectoryOnly);
            foreach (var file in files)
            {
                // The path relative to sourceDir is reused under destDir, so a file in a subfolder
                // of the source lands in the same subfolder of the destination.
                var relativePath = file.RelativeToDir(sourceDir);
                var destFile = destDir.GetFileInfo(relativePath);
                FileSystem.MoveFile(file.FullName, destFile.FullName);
            }
        }
    }
}
