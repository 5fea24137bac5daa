/*
 * Keeps a clock sync for SDK hardware timestamps. Synchronize brackets the native
 * set-reference-time call with two system-clock reads and stores their midpoint as the calibration
 * point. ConvertToSystemTime then adds a device timestamp in microseconds to that point, so SDK
 * time zero maps onto the system clock near the moment of the call. Reset clears the calibration
 * until the next successful Synchronize.
 */
using MelraLin.Collect.AxioForce.PInvoke;
using TelnoRen.Utilities.Time;
using MotionCatalyst.Logging;

namespace MelraLin.Collect.AxioForce.Wrappers.ClockSync;

/// <summary>
/// Hardware timestamp mode clock sync using SetReferenceTime().
/// </summary>
public sealed class HardwareTimestampClockSyncStrategy : IClockSyncStrategy, IDisposable
{
    private readonly IPrecisionClock _systemClock;
    private long _calibrationTicks;
    private long _lastSyncRoundTripTicks;
    private bool _isSynchronized;
    private bool _isDisposed;
    private int _syncCount;

    /// <summary>
    /// Initializes a new instance of the <see cref="HardwareTimestampClockSyncStrategy"/> class.
    /// </summary>
    /// <param name="systemClock">System clock for time measurements</param>
    public HardwareTimestampClockSyncStrategy(IPrecisionClock systemClock)
    {
        _systemClock = systemClock ?? throw new ArgumentNullException(nameof(systemClock));
    }

    public string Name => "HardwareTimestamp";
    public bool IsSynchronized => _isSynchronized;
    /// <summary>
    /// Always zero: the whole offset is carried in CalibrationTicks instead.
    /// </summary>
    public TimeSpan ClockOffset => TimeSpan.Zero;
    public long CalibrationTicks => _calibrationTicks;
    public TimeSpan LastSyncRoundTrip => TimeSpan.FromTicks(_lastSyncRoundTripTicks);
    public int SyncCount => _syncCount;

    /// <inheritdoc />
    public bool Synchronize()
    {
        try
        {
            // The two clock reads sit directly around the native call, so the round trip measures
            // only that call.
            var t1 = _systemClock.GetTimeSpan().Ticks;
            var success = AxioForceApi.axf_api_set_reference_time(0);
            var t2 = _systemClock.GetTimeSpan().Ticks;

            if (!success)
            {
                Log.Collect.Warn($"axf_api_set_reference_time(0) returned false ({Name})");
                return false;
            }

            // Midpoint of the round trip approximates the moment the SDK captured the clock
            _calibrationTicks = (t1 + t2) / 2;
            // Example: t1 = 1000 and t2 = 1200 ticks give a calibration point of 1100 and a round
            // trip of 200 ticks (0.02 ms), logged as +/-0.01 ms.
            _lastSyncRoundTripTicks = t2 - t1;
            _isSynchronized = true;
            // Counts only successful syncs; Reset does not clear it.
            _syncCount++;

            var rttMs = TimeSpan.FromTicks(_lastSyncRoundTripTicks).TotalMilliseconds;
            var calibrationMs = TimeSpan.FromTicks(_calibrationTicks).TotalMilliseconds;

            Log.Collect.Info($"AxioForce clock synchronized ({Name}). " +
                             $"Calibration point: {calibrationMs:F3}ms, " +
                             $"RTT: {rttMs:F3}ms (uncertainty: +/-{rttMs / 2:F3}ms), " +
                             $"Sync count: {_syncCount}");
            return true;
        }
        catch (Exception ex)
        {
            // Any exception from the native call is logged and reported as false, with no state
            // changed.
            Log.Collect.Error(ex, $"Failed to synchronize AxioForce clock ({Name})");
            return false;
        }
    }

    /// <inheritdoc />
    public TimeSpan ConvertToSystemTime(ulong sdkTimestampMicros)
    {
        if (!_isSynchronized)
        {
            // This warning is logged on every call until a sync succeeds. The raw microseconds are
            // returned as elapsed time, with no offset added.
            Log.Collect.Warn($"Clock not synchronized, using raw SDK timestamp ({Name})");
            return TimeSpan.FromMicroseconds(sdkTimestampMicros);
        }

        // 1 microsecond = 10 ticks at 100ns per tick
        long convertedTicks = (long)sdkTimestampMicros * 10;
        // Example: calibration 1100 ticks and 1500 µs give 1100 + 15000 = 16100 ticks.
        var systemTime = TimeSpan.FromTicks(_calibrationTicks + convertedTicks);

        return systemTime;
    }

    /// <summary>
    /// Resets the synchronization state.
    /// </summary>
    public void Reset()
    {
        // Clearing the flag sends later conversions down the raw-timestamp path.
        _isSynchronized = false;
        _calibrationTicks = 0;
        _lastSyncRoundTripTicks = 0;
        Log.Collect.Debug($"Clock sync reset ({Name}). Call Synchronize() before next capture.");
    }

    /// <summary>
    /// Disposes resources.
    /// </summary>
    public void Dispose()
    {
        if (_isDisposed) return;
        _isDisposed = true;
    }
}
