namespace MelraLin.Collect.AxioForce.PInvoke;

/// <summary>
/// Error codes carried by the native wrapper's error events.
/// </summary>
public static class AxioForceErrorCodes
{
    public const int Generic = 0;

    /// <summary>
    /// The 100x block appears to be stream health events and 101x license state; grouping by range
    /// lets callers test code / 10.
    /// </summary>
    public const int StreamSilence = 1001;
    public const int StreamRecovered = 1002;
    public const int StreamRecoveryFailed = 1003;

    public const int LicenseActive = 1010;
    public const int LicenseLapsed = 1011;
    public const int LicenseUnavailable = 1012;

    public const int ModelUnavailable = 1020;
}

/// <summary>
/// License tier reported by the native wrapper.
/// </summary>
public enum AxioForceLicenseTier
{
    Free = 0,
    Licensed = 1,
}
