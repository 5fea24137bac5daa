using UnitsNet;

namespace TelnoRen.Model.DataSharing.Jobs;

/// <summary>
/// Service for checking disk space availability.
/// </summary>
public interface IDiskSpaceCheckerService
{
    /// <summary>
    /// Checks if the specified path has enough disk space available.
    /// </summary>
    /// <param name="path">Directory path to check</param>
    /// <param name="requiredSpace">Space required in UnitsNet.Information</param>
    /// <param name="availableSpace">Space available in UnitsNet.Information (output)</param>
    /// <returns>True if sufficient space is available</returns>
    bool HasSufficientSpace(string path, Information requiredSpace, out Information availableSpace);
}
