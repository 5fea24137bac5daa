using System;
using System.IO;
using UnitsNet;
using UnitsNet.NumberExtensions.NumberToInformation;

namespace TelnoRen.Model.DataSharing.Jobs;

/// <summary>
/// Service for checking disk space availability.
/// </summary>
public sealed class DiskSpaceCheckerService : IDiskSpaceCheckerService
{
	/// <summary>
	/// Checks if there's sufficient disk space available for a given path.
	/// </summary>
	/// <param name="path">The directory or drive path to check.</param>
	/// <param name="requiredSpace">The amount of free disk space required.</param>
	/// <param name="availableSpace">The available free disk space on the volume that contains the file.</param>
	/// <returns>True if sufficient space is available, false otherwise.</returns>
	public bool HasSufficientSpace(string path, Information requiredSpace, out Information availableSpace)
	{
		// Set before the try so the out value is defined even when the drive lookup throws.
		availableSpace = default;
		try
		{
			// Only the root of the path is used, so the path itself need not exist yet.
			var driveInfo = new DriveInfo(Path.GetPathRoot(path) ?? throw new InvalidOperationException($"Could not determine root path for '{path}'"));
			availableSpace = driveInfo.AvailableFreeSpace.Bytes();
			return availableSpace >= requiredSpace;
		}
		catch (Exception ex)
		{
			MotionCatalyst.Logging.Log.Model.Warn(ex, $"Failed to check disk space for path '{path}'. Assuming insufficient space.");
			// Any failure, including an unresolvable root, reports insufficient space so callers
			// skip the work.
			return false; // Fail safe - don't process if we can't check
		}
	}
}
