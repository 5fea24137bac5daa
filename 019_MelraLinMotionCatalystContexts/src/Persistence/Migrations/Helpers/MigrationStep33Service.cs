/*
 * Filesystem helpers for a migration step: confirming a directory exists, totalling a directory's
 * file sizes, and moving whole directories, single files or pattern-matched files. Methods share
 * no state, and Dispose does nothing.
 */
using MelraLin.Utils.Extensions;
using MotionCatalyst.Logging;
using System;
using System.IO;
using System.Linq;
using System.Runtime.CompilerServices;

namespace MelraLin.MotionCatalyst.Contexts.Persistence.Migrations.Helpers;
public sealed class MigrationStep33Service : IMigrationStep33Service, IDisposable
{
    public void Dispose()
    {
    }

    public void EnsureDirectoryExists(DirectoryInfo path)
    {
        if (!Directory.Exists(path.FullName))
        {
            throw new DirectoryNotFoundException("Directory does not exist.").AddData(path.FullName);
        }
    }

    public long GetDirectorySize(string folderPath)
    {
        // Any failure while enumerating is logged and reported as 0, so a caller cannot tell an
        // unreadable directory from a missing or empty one.
        try
        {
            DirectoryInfo directoryInfo = new DirectoryInfo(folderPath);
            if (!directoryInfo.Exists)
            {
                return 0L;
            }

            // Sums every file in all subdirectories, so nested content counts toward the total.
            return directoryInfo.EnumerateFiles("*", SearchOption.AllDirectories).Sum((FileInfo fi) => fi.Length);
        }
        catch (Exception exception)
        {
            Log.Model.Error(exception, "Could not obtain size of directory: " + folderPath);
            return 0L;
        }
    }

    public void MoveDirectoryContents(DirectoryInfo sourceDir, DirectoryInfo destDir)
    {
        if (!Directory.Exists(sourceDir.FullName))
        {
            Log.Model.Warn("Directory does not exist, skip: " + sourceDir.FullName);
            return;
        }

        // AllDialogs shows the system progress and error dialogs, and a user cancel surfaces as an
        // OperationCanceledException.
        Microsoft.VisualBasic.FileIO.FileSystem.MoveDirectory(
            sourceDir.FullName,
            destDir.FullName,
            Microsoft.VisualBasic.FileIO.UIOption.AllDialogs,
            Microsoft.VisualBasic.FileIO.UICancelOption.ThrowException
        );
    }

    public void MoveFile(FileInfo src, FileInfo dest)
    {
        Log.Model.Info($"Move file [{src.FullName}] to [{dest.FullName}].");
        // This overload does not overwrite, so an existing destination file makes the move throw.
        File.Move(src.FullName, dest.FullName);
    }

    public void MoveFiles(DirectoryInfo sourceDir, DirectoryInfo destDir, string searchPattern, bool recursive)
    {
        ArgumentNullException.ThrowIfNull(sourceDir, nameof(sourceDir));
        ArgumentNullException.ThrowIfNull(destDir, nameof(destDir));
        ArgumentNullException.ThrowIfNull(searchPattern, nameof(searchPattern));

        foreach (FileInfo sourceFile in sourceDir.GetFiles(searchPattern, recursive ? SearchOption.AllDirectories : SearchOption.TopDirectoryOnly))
        {
            // Keeps the file's place in the tree: with source C:\a, the file C:\a\x\y.txt maps to
            // x\y.txt under destDir.
            string relativePath = sourceFile.RelativeToDir(sourceDir);
            FileInfo destFile = destDir.GetFileInfo(relativePath);
            Microsoft.VisualBasic.FileIO.FileSystem.MoveFile(sourceFile.FullName, destFile.FullName);
        }
    }
}
