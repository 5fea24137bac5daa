using Humanizer;
using MelraLin.MotionCatalyst.Services.Files.Interfaces;
using MelraLin.Utils.Extensions;
using MotionCatalyst.Logging;

namespace MelraLin.MotionCatalyst.Services.Files;

/// <summary>
/// Implementation of file system cleaning utilities with size and age-based cleanup.
/// Uses IFileDeleteHelper for intelligent deletion of locked files.
/// </summary>
public sealed class FileSystemCleaningUtils
{
    private readonly IFileDeleteHelper _fileDeleteHelper;

    public FileSystemCleaningUtils(IFileDeleteHelper fileDeleteHelper)
    {
        _fileDeleteHelper = fileDeleteHelper;
    }

    /// <summary>
    /// Cleans files in a directory based on size and age constraints.
    /// Uses IFileDeleteHelper for intelligent deletion that handles locked files and places them in queue for later deletion.
    /// </summary>
    /// <param name="directory">The directory to clean.</param>
    /// <param name="fileSearchPattern">The file pattern to search for.</param>
    /// <param name="maxAge">Maximum age of files to keep.</param>
    /// <param name="maxFractionOfFreeSpace">Maximum fraction of free space to use (0.0-1.0).</param>
    /// <param name="maxBytesTotal">Maximum total bytes to use.</param>
    public void CleanDirectoryByConstraints(
        DirectoryInfo directory,
        string fileSearchPattern,
        TimeSpan maxAge,
        double maxFractionOfFreeSpace,
        ulong maxBytesTotal
    )
    {
        Log.General.Debug(
            string.Format(
                "Starting cleanup of directory [{0}].\r\nConstraints:\r\nMax total size: {4}\r\nMax % of free space: {1:P0}\r\nMax age: {2}\r\nFile pattern: {3}",
                directory,
                maxFractionOfFreeSpace,
                maxAge.Humanize(2),
                fileSearchPattern,
                ((long)maxBytesTotal).Bytes().Humanize("0.##")
            )
        );

        // Gather drive space information
        DriveInfo drive = directory.GetDrive();
        // TotalSize and TotalFreeSpace are longs. They are cast to ulong for the byte arithmetic
        // below.
        ulong driveSize = (ulong)drive.TotalSize;
        ulong driveFree = (ulong)drive.TotalFreeSpace;

        // The budget is the smaller limit. Example: maxBytesTotal 10 GB, fraction 0.1 and 50 GB
        // free give 5 GB.
        double bytesToFree = Math.Min(maxBytesTotal, maxFractionOfFreeSpace * (double)driveFree);

        // Find all files matching the pattern
        FileInfo[] files = directory.GetFiles(fileSearchPattern, SearchOption.AllDirectories);

        // Sort files by date (oldest first)
        // Safely get file info handling potential IOExceptions and ensuring consistent tuple elements
        List<(FileInfo FileInfo, long Length, DateTime LastWriteTimeUtc)> sortedFileInfos = files
            .Select(static f =>
            {
                try
                {
                    // Length and write time are read once here. A file that vanished throws
                    // FileNotFoundException, which is an IOException, and is skipped.
                    return (FileInfo: f, f.Length, LastWriteTimeUtc: f.LastWriteTimeUtc);
                }
                catch (IOException)
                {
                    return ((FileInfo, long, DateTime)?)null;
                }
            })
            .OfType<(FileInfo FileInfo, long Length, DateTime LastWriteTimeUtc)>()
            .OrderBy(static f => f.LastWriteTimeUtc)
            .ToList();

        ulong spaceUtilized = (ulong)sortedFileInfos.Sum(static f => f.Length);
        // This is the number of bytes that must go, never negative. Example: files totalling 8 GB
        // against a 5 GB budget give 3 GB to delete.
        ulong maxAllowedBytes = (ulong)Math.Max(0, (double)spaceUtilized - bytesToFree);

        // The warning fires whenever the files exceed the budget, even if old files alone would
        // cover it.
        if (maxAllowedBytes > 0)
        {
            Log.Utilities.Warn("Running low on space, will delete young files if necessary.");
        }

        int deletedCount = 0;
        ulong deletedBytes = 0;

        foreach ((FileInfo f, long fileSize, DateTime lastWriteTimeUtc) in sortedFileInfos)
        {
            // Files older than maxAge always go. Younger files go, oldest first, until
            // deletedBytes reaches maxAllowedBytes.
            if (DateTime.UtcNow - lastWriteTimeUtc <= maxAge && deletedBytes >= maxAllowedBytes)
            {
                continue; // Keep this file
            }

            _fileDeleteHelper.MarkFileForDeletion(f);
            deletedCount++;
            // Counted even when the file was only queued as locked or could not be deleted, so
            // this counts marked bytes.
            deletedBytes += (ulong)fileSize;
        }

        if (deletedCount > 0)
        {
            // An estimate of old free space plus marked bytes. The drive is not measured again.
            ulong remainingBytes = driveFree + deletedBytes;
            double freePercentage = ((double)remainingBytes) / (double)driveSize;

            Log.General.Info(
                $"Deleted {deletedCount} files, freeing up {((long)deletedBytes).Bytes().Humanize("0.##")}. Free space is now {((long)remainingBytes).Bytes().Humanize("0.##")} ({freePercentage:P}), drive size is {((long)driveSize).Bytes().Humanize("0.##")}."
            );
        }
    }

    /// <summary>
    /// Converts gigabytes to bytes using decimal multiplication (10^9).
    /// </summary>
    /// <param name="gigabytes">The number of gigabytes.</param>
    /// <returns>The equivalent bytes.</returns>
    public static ulong GigabytesToBytes(decimal gigabytes) => Convert.ToUInt64(1_000_000_000M * gigabytes);

    /// <summary>
    /// Converts megabytes to bytes using decimal multiplication (10^6).
    /// </summary>
    /// <param name="megabytes">The number of megabytes.</param>
    /// <returns>The equivalent bytes.</returns>
    public static ulong MegabytesToBytes(decimal megabytes) => Convert.ToUInt64(1_000_000M * megabytes);
}
