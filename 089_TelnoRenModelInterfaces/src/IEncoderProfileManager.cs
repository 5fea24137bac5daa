/*
 * Lists video encoder profiles, either all of them or only the enabled ones.
 */
namespace TelnoRen.Model.Interfaces;

public interface IEncoderProfileManager
{
    IReadOnlyList<IVideoEncoderProfile> GetEnabledProfiles();
    IReadOnlyList<IVideoEncoderProfile> GetAllProfiles();
}
