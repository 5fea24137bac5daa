namespace MelraLin.Collect.AxioForce.Wrappers.ClockSync;

/// <summary>
/// Factory for creating clock sync strategies
/// </summary>
public static class ClockSyncStrategyFactory
{
    /// <summary>
    /// The recommended clock sync approach is NtpSync.
    /// </summary>
    public static ClockSyncMethod RecommendedMethod => ClockSyncMethod.NtpSync;

    /// <summary>
    /// Creates a clock sync strategy for the specified method
    /// </summary>
    /// <param name="method">The clock sync method to use</param>
    /// <param name="systemClock">System clock for time measurements</param>
    /// <param name="sdkSyncFunc">Per-device sync function passed to the
    /// <see cref="ClockSyncMethod.NtpSync"/> strategy.</param>
    /// <returns>Clock sync strategy instance, or null if method is None</returns>
    public static IClockSyncStrategy? Create(
        ClockSyncMethod method,
        TelnoRen.Utilities.Time.IPrecisionClock systemClock,
        Func<string, NtpClockSyncStrategy.SdkSyncResult>? sdkSyncFunc = null)
    {
        // None returns before the clock check, so systemClock may be null only for None.
        if (method == ClockSyncMethod.None)
        {
            return null;
        }

        ArgumentNullException.ThrowIfNull(systemClock);

        return method switch
        {
            ClockSyncMethod.HardwareTimestamp => new HardwareTimestampClockSyncStrategy(systemClock),
            ClockSyncMethod.NtpSync => new NtpClockSyncStrategy(systemClock, sdkSyncFunc, 10),
            _ => throw new ArgumentOutOfRangeException(nameof(method), method, "Unknown clock sync method")
        };
    }
}
