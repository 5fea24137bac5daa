using TelnoRen.Model.Interfaces;

namespace TelnoRen.Model.Collect.Video;

/// <summary>
/// Validates that video encoder profiles are functional.
/// Tests encoder availability by actually attempting hardware initialization.
/// </summary>
public interface IEncoderValidationService
{
    /// <summary>
    /// Test whether an encoder profile can successfully initialize on this hardware.
    /// The result is cached, so calling this repeatedly is cheap.
    /// </summary>
    /// <param name="profile">The encoder profile to test</param>
    /// <returns>True if the encoder is available and functional</returns>
    bool IsProfileAvailable(IVideoEncoderProfile profile);

    /// <summary>
    /// Clear the cache of verified-available profiles. Intended for end-of-pass
    /// reconciliation — callers should invoke this after any self-test pass
    /// completes so that encoders that drifted into failure don't persist as
    /// "preferred" for the whole session.
    /// </summary>
    void CompleteValidationPass();
}
