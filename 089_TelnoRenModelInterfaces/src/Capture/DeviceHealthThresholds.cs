namespace TelnoRen.Model.Interfaces.Capture;

/// <summary>
/// Tunable thresholds for <see cref="DeviceHealthMonitor"/> — moves the
/// previously-hardcoded numbers out of the per-tick loop so they're unit-
/// testable and per-install overridable via Diagnostics config.
///
/// Hysteresis: <see cref="BatteryHysteresis"/> (2%) and <see cref="StorageHysteresis"/>
/// (200 MB) are the deltas used by the monitor to decide whether to re-emit the
/// same severity when the value fluctuates across a threshold boundary.
/// </summary>
public sealed record DeviceHealthThresholds
{
    const long MB = 1024L * 1024;
    const long GB = 1024L * 1024 * 1024;

    /// <summary>
    /// Shared instance; override single values with a `with` expression instead of changing this
    /// one.
    /// </summary>
    public static DeviceHealthThresholds Default { get; } = new();

    /// <summary>
    /// Battery values are fractions of full charge, so 0.20 means 20%.
    /// </summary>
    public double BatteryWarning { get; init; } = 0.20;
    public double BatteryCritical { get; init; } = 0.10;
    /// <summary>
    /// The L suffix keeps the product in long; an int product of 2 GB (2,147,483,648) would
    /// overflow.
    /// </summary>
    public long StorageWarning { get; init; } = 2L * 1024 * 1024 * 1024;       // 2 GB
    public long StorageCritical { get; init; } = 500L * 1024 * 1024;           // 500 MB
    /// <summary>
    /// A value must move past the threshold by this margin before severity changes again, e.g.
    /// warning at 0.20 clears near 0.22.
    /// </summary>
    public double BatteryHysteresis { get; init; } = 0.02;
    public long StorageHysteresis { get; init; } = 200L * 1024 * 1024;         // 200 MB

    /// <summary>Network round-trip warning threshold in ms.</summary>
    public long RttWarning { get; init; } = 150;
    /// <summary>Network round-trip critical threshold in ms.</summary>
    public long RttCritical { get; init; } = 300;
    /// <summary>RTT hysteresis in ms to suppress flash on noisy links.</summary>
    public long RttHysteresis { get; init; } = 30;
}
