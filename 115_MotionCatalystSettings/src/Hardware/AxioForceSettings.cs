using System;
using MotionCatalyst.Logging;

namespace MotionCatalyst.Settings.Hardware;

/// <summary>
/// AxioForce-specific sensor plate settings.
/// </summary>
public class AxioForceSettings
{
    /// <summary>
    /// Default pairing tolerance for dual-plate AxioForce captures.
    /// </summary>
    public const int DefaultDualPlateSyncToleranceMs = 5;

    public AxioForceSettings()
    {
        // Whatever value is passed, the setter stores NtpSync, so this line only makes the default
        // explicit.
        ClockSyncMode = AxioForceClockSyncMode.NtpSync;
        DebugLogging = false;
        // This goes through the clamping setter, and 5 is inside the 0 to 50 range.
        DualPlateSyncToleranceMs = DefaultDualPlateSyncToleranceMs;
        UseNativeWrapper = true;
        // The poll interval is used only by the managed loop, when UseNativeWrapper is false.
        WrapperPollIntervalMs = 50;
        WrapperBufferSize = 50000;
    }

    private AxioForceClockSyncMode _clockSyncMode;

    /// <summary>
    /// Clock synchronization method between WebSocket and UDP streams.
    /// </summary>
    /// <remarks>
    /// The setter always stores <see cref="AxioForceClockSyncMode.NtpSync"/>. Any other value is
    /// obsolete and is ignored with a warning.
    /// </remarks>
    public AxioForceClockSyncMode ClockSyncMode
    {
        get => _clockSyncMode;
        set
        {
            // The warning is skipped while logging is not initialized, since the setter can run
            // before logging starts.
            if (value != AxioForceClockSyncMode.NtpSync && Log.IsInitialized)
            {
                Log.Model.Warn(
                    $"AxioForce ClockSyncMode '{value}' is obsolete; using NtpSync");
            }

            // The stored value is always NtpSync, so a serialized obsolete mode is replaced when
            // it is loaded.
            _clockSyncMode = AxioForceClockSyncMode.NtpSync;
        }
    }

    /// <summary>
    /// Verbose driver logging (<c>SetDebugMode(true)</c> + SafeLog flag).
    /// </summary>
    public bool DebugLogging { get; set; }


    private int _dualPlateSyncToleranceMs;

    /// <summary>
    /// Maximum clock gap (ms) between left and right plate samples when pairing a dual-plate capture.
    /// Values are clamped to the range 0 to 50.
    /// </summary>
    public int DualPlateSyncToleranceMs
    {
        get => _dualPlateSyncToleranceMs;
        // Out-of-range values are clamped rather than rejected, so -3 becomes 0 and 80 becomes 50.
        set => _dualPlateSyncToleranceMs = Math.Clamp(value, 0, 50);
    }

    /// <summary>
    /// Use the bundled driver's native wrapper (preferred) vs. the managed polling loop.
    /// </summary>
    public bool UseNativeWrapper { get; set; }

    /// <summary>
    /// Poll interval (ms) for the managed polling loop.
    /// </summary>
    public int WrapperPollIntervalMs { get; set; }

    /// <summary>
    /// Ring-buffer size hint for the native wrapper.
    /// </summary>
    public int WrapperBufferSize { get; set; }
}
