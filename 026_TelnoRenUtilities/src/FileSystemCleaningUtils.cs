/*
 * Enforces an age limit and a size budget on files that match a pattern anywhere under a
 * directory. It hands the oldest files to an IFileDeleteHelper until both limits hold, then logs
 * an estimate of the space reclaimed.
 */
using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using MelraLin.Utils.Extensions;
using MotionCatalyst.Logging;
using JetBrains.Annotations;
using PrettyPrintNet;

using MelraLin.Utils.Types.Extensions;

using JetBrains.Annotations;
namespace TelnoRen.Utilities;

[UsedImplicitly]
public sealed class FileSystemCleaningUtils
{
	readonly IFileDeleteHelper _fileDeleteHelper;

	public FileSystemCleaningUtils(IFileDeleteHelper fileDeleteHelper)
	{
		_fileDeleteHelper = fileDeleteHelper;
	}

	public void CleanDirectoryByConstraints(DirectoryInfo directory,
		string fileSearchPattern,
		TimeSpan maxAge,
		double maxFractionOfFreeSpace,
		ulong maxBytesTotal)
	{

		Log.General.Debug($"Starting cleanup of directory [{directory}].\r\n" + // formatting
		                  $"Constraints:\r\n" +
		                  $"Max total size: {maxBytesTotal.ToShortString()}\r\n" +
		                  $"Max % of free space: {maxFractionOfFreeSpace:P0}\r\n" +
		                  $"Max age: {maxAge.ToPrettyString(2, integerRounding: IntegerRounding.DecimalPoint)}\r\n" +
		                  $"File pattern: {fileSearchPattern}");

		DriveInfo drive = directory.GetDrive();
		ulong totalSizeOfDrive = (ulong) drive.TotalSize;
		ulong totalFreeSpace = (ulong) drive.TotalFreeSpace;

		// The budget is the smaller of the absolute cap and a fraction of current free space.
		// Example: an 8 GB cap and 25% of 20 GB free give a 5 GB budget.
		double byteMaxAsFractionOfTotal = System.Math.Min(maxBytesTotal, maxFractionOfFreeSpace * totalFreeSpace);

		List<FileInfo> fileInfos = directory
			.GetFiles(fileSearchPattern, SearchOption.AllDirectories)
			.OrderBy(f => f.LastWriteTimeUtc)
			.ToList();

		ulong totalByteSizeFilesBeforeDeletion = (ulong) fileInfos.Sum(f => f.Length);
		// The subtraction happens in double, so a total under the budget clamps to zero.
		// Continuing the example, 10 GB of matching files means 5 GB to delete.
		ulong totalBytesToDelete = (ulong) System.Math.Max(0, totalByteSizeFilesBeforeDeletion - byteMaxAsFractionOfTotal);

		if (totalBytesToDelete > 0)
		{
			Log.Utilities.Warn("Running low on space, will delete young files if necessary.");
		}

		var deletedFilesCount = 0;
		ulong deletedFilesByteCount = 0;

		foreach (var file in fileInfos)
		{
			// Files are visited oldest first. A file is kept only when it is within maxAge and the
			// byte target is already met; anything older than maxAge is always marked.
			if (DateTime.UtcNow - file.LastWriteTimeUtc <= maxAge && deletedFilesByteCount >= totalBytesToDelete)
			{
				continue;
			}

			_fileDeleteHelper.MarkFileForDeletion(file);
			deletedFilesCount++;
			deletedFilesByteCount += (ulong) file.Length;
		}

		if (deletedFilesCount > 0)
		{
			// This estimate counts every marked file as freed, including files that went to the
			// pending list instead.
			ulong newFreeSpace = totalFreeSpace + deletedFilesByteCount;
			double percentFree = (double) newFreeSpace / totalSizeOfDrive;

			Log.General.Info($"Deleted {deletedFilesCount} files, freeing up " +
			                 $"{deletedFilesByteCount.ToShortString()}. Free space is now {newFreeSpace.ToShortString()} ({percentFree:P}), drive size is {totalSizeOfDrive.ToShortString()}.");
		}
	}

	/// <summary>
	/// Uses decimal (SI) units, not 1024-based ones: 1.5 becomes 1,500,000,000. Convert.ToUInt64
	/// rounds fractional bytes and throws OverflowException on negative input.
	/// </summary>
	public static ulong GigabytesToBytes(decimal gigabytes)
	{
		const decimal fromGigabytesToBytes = 1_000_000_000;
		return Convert.ToUInt64(fromGigabytesToBytes * gigabytes);
	}

	public static ulong MegabytesToBytes(decimal megabytes)
	{
		const decimal fromGigabytesToBytes = 1_000_000;
		return Convert.ToUInt64(fromGigabytesToBytes * megabytes);
	}
}
