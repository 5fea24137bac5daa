using TelnoRen.Model.Interfaces;

namespace TelnoRen.Model.Collect.Video
{
    /// <summary>
    /// Service for validating GPU encoder profiles
    /// </summary>
    public interface IEncoderValidationService
    {
        /// <summary>
        /// Check if an encoder profile is available on this system
        /// </summary>
        /// <param name="profile">Profile to check</param>
        /// <returns>True if profile is available</returns>
        bool IsProfileAvailable(IVideoEncoderProfile profile);
    }
}
