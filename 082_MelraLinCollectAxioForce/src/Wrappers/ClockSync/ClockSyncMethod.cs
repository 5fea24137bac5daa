namespace MelraLin.Collect.AxioForce.Wrappers.ClockSync;

/// <summary>
/// Identifies which clock-sync strategy was used for a given correlation result.
/// </summary>
public enum ClockSyncMethod
{
    /// <summary>
    /// Offset estimated from the arrival timestamp of sample packets.
    /// </summary>
    ArrivalTicks,

    /// <summary>
    /// Offset estimated from a hardware timestamp.
    /// </summary>
    HardwareTimestamp,

    /// <summary>
    /// Offset estimated using an NTP-style round trip.
    /// </summary>
    NtpSync,

    /// <summary>
    /// No clock sync: no strategy is created and timestamps are not converted.
    /// </summary>
    None,
}

/// <summary>
/// Skipped means no round was tried, so it should not be counted as a failure.
/// </summary>
public enum ClockSyncRoundOutcome
{
    Succeeded,
    Failed,
    Skipped,
}
