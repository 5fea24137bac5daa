using TelnoRen.Model.Interfaces;

namespace TelnoRen.Model.Collect.Video;

/// <summary>
/// Manages caching of encoder validation results based on camera driver version.
/// </summary>
public interface IEncoderCacheManager
{
    /// <summary>
    /// Attempts to get cached availability for a profile/driver combination.
    /// </summary>
    /// <param name="profile">The encoder profile to check</param>
    /// <param name="driverVersion">The driver version ("Unknown" if not available)</param>
    /// <param name="isAvailable">Receives the cached availability if found</param>
    /// <returns>True if a valid cached value exists, false if cache miss or invalidated</returns>
    bool TryGetAvailability(IVideoEncoderProfile profile, string driverVersion, out bool isAvailable);

    /// <summary>
    /// Updates the cache with a new availability result.
    /// </summary>
    /// <param name="profile">The encoder profile that was validated</param>
    /// <param name="driverVersion">The driver version at time of validation</param>
    /// <param name="isAvailable">The validation result</param>
    void UpdateCache(IVideoEncoderProfile profile, string driverVersion, bool isAvailable);

    /// <summary>
    /// Removes the cached "available" results, so those profiles are tested again on the next
    /// pass; cached "unavailable" results are kept.
    /// </summary>
    void ClearAvailable();
}
