namespace MelraLin.Collect.AxioForce.Wrappers;

/// <summary>
/// Warnings raised in response to native DLL error codes, so callers can react
/// without parsing strings.
/// </summary>
public enum AxioForceUserWarning
{
    /// <summary>No active license.</summary>
    LicenseInactive,

    /// <summary>Model unavailable.</summary>
    ModelUnavailable,

    /// <summary>Launchpad driver mismatch.</summary>
    LaunchpadDriverMismatch,
}
