/*
 * Checks whether the drive holding a path has at least the required free space and reports the
 * free amount through the out parameter; any failure is logged and treated as insufficient space.
 */
using MotionCatalyst.Logging;
using System;
using System.IO;
using UnitsNet.NumberExtensions.NumberToInformation;

namespace TelnoRen.Model.DataSharing.Jobs
{
    public interface IDiskSpaceChecker
    {
        bool HasSufficientSpace(string path, UnitsNet.Information requiredSpace, out UnitsNet.Information availableSpace);
    }

    public sealed class DiskSpaceChecker : IDiskSpaceChecker
    {
        public bool HasSufficientSpace(string path, UnitsNet.Information requiredSpace, 
            out UnitsNet.Information availableSpace)
        {
            // Assigned before the try so callers get a default value when an exception is caught.
            availableSpace = default;
            
            try
            {
                var rootPath = Path.GetPathRoot(path) ?? 
                    throw new InvalidOperationException($"Could not determine root path for '{path}'");
                var drive = new DriveInfo(rootPath);
                // AvailableFreeSpace counts bytes usable by the current user, which can be less
                // than the drive's total free space.
                availableSpace = drive.AvailableFreeSpace.Bytes();
                return availableSpace >= requiredSpace;
            }
            catch (Exception ex)
            {
                Log.Model.Warn(ex, 
                    $"Failed to check disk space for path '{path}'. Assuming insufficient space.");
                return false;
            }
        }
    }
}
