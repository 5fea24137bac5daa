using System;
using System.Threading;
using MelraLin.Collect.AxioForce.Wrappers.ClockSync;
using MotionCatalyst.Logging;
using TelnoRen.Utilities.Time;

namespace MelraLin.Collect.AxioForce.Wrappers;

/// <summary>
/// Manages clock synchronization between the system clock and AxioForce device timestamps.
/// Uses the Strategy pattern to support different synchronization methods.
/// </summary>
public sealed class AxioForceClockSync : IDisposable
{
    private readonly IPrecisionClock _systemClock;
    private readonly ClockSyncMethod _method;
    private readonly Func<string, NtpClockSyncStrategy.SdkSyncResult>? _sdkSyncFunc;
    /// <summary>
    /// The strategy is created lazily on first use. It is volatile so that converters on other
    /// threads see it once it is assigned.
    /// </summary>
    private volatile IClockSyncStrategy? _strategy;
    private bool _isDisposed;
    private bool _loggedNotSynchronizedWarning;

    /// <summary>
    /// Creates the clock synchronizer with the recommended synchronization method.
    /// </summary>
    /// <param name="systemClock">The system clock to synchronize with.</param>
    public AxioForceClockSync(IPrecisionClock systemClock)
        : this(systemClock, ClockSyncStrategyFactory.RecommendedMethod)
    {
    }

    /// <summary>
    /// Creates the clock synchronizer with a specific synchronization method.
    /// </summary>
    /// <param name="systemClock">The system clock to synchronize with.</param>
    /// <param name="method">The synchronization method to use.</param>
    /// <param name="sdkSyncFunc">Optional function to call NativeWrapper.SynchronizeClocks() for NTP sync.</param>
    public AxioForceClockSync(IPrecisionClock systemClock, ClockSyncMethod method,
        Func<string, NtpClockSyncStrategy.SdkSyncResult>? sdkSyncFunc = null)
    {
        _systemClock = systemClock ?? throw new ArgumentNullException(nameof(systemClock));
        _method = method;
        _sdkSyncFunc = sdkSyncFunc;
    }

    /// <summary>
    /// Gets the synchronization method being used.
    /// </summary>
    public ClockSyncMethod Method => _method;

    /// <summary>
    /// Gets the name of the synchronization strategy being used.
    /// </summary>
    public string StrategyName => _strategy?.Name ?? _method.ToString();

    /// <summary>
    /// Gets a value indicating whether the clock is synchronized.
    /// </summary>
    public bool IsSynchronized => _strategy?.IsSynchronized ?? false;

    /// <summary>
    /// Gets the current clock offset.
    /// </summary>
    public TimeSpan ClockOffset => _strategy?.ClockOffset ?? TimeSpan.Zero;

    /// <summary>
    /// Gets the underlying synchronization strategy.
    /// </summary>
    public IClockSyncStrategy? Strategy => _strategy;

    /// <summary>
    /// Synchronizes the clocks between system and the selected method.
    /// </summary>
    /// <returns>True if synchronization succeeded; false otherwise.</returns>
    public bool Synchronize()
    {
        // With None, no strategy is ever created, so every conversion falls back to the raw SDK
        // timestamp.
        if (_method == ClockSyncMethod.None)
            return true;

        try
        {
            // The ??= is not atomic. Two threads calling at the same moment could each create a
            // strategy, and only one of them is kept.
            _strategy ??= ClockSyncStrategyFactory.Create(_method, _systemClock, _sdkSyncFunc);
            // If the factory returns null for this method, the call reports success.
            return _strategy?.Synchronize() ?? true;
        }
        catch (Exception ex)
        {
            Log.Collect.Error(ex, $"Failed to synchronize AxioForce clock ({_method}).");
            return false;
        }
    }

    /// <summary>
    /// Converts an AxioForce device timestamp to a system clock TimeSpan.
    /// </summary>
    /// <param name="sdkTimestampMicros">The AxioForce SDK timestamp in microseconds.</param>
    /// <returns>The corresponding system time TimeSpan.</returns>
    public TimeSpan ConvertToSystemTime(ulong sdkTimestampMicros)
    {
        if (_strategy == null || !_strategy.IsSynchronized)
        {
            // The flag is shared by both overloads, so the fallback warning is logged only once
            // for the lifetime of the instance.
            if (!_loggedNotSynchronizedWarning)
            {
                Log.Collect.Warn("AxioForce clock not synchronized, using raw SDK timestamp.");
                _loggedNotSynchronizedWarning = true;
            }

            // If not synchronized, convert microseconds directly
            return TimeSpan.FromMicroseconds(sdkTimestampMicros);
        }

        return _strategy.ConvertToSystemTime(sdkTimestampMicros);
    }

    /// <summary>
    /// Converts an AxioForce device timestamp (as TimeSpan from SDK) to a system clock TimeSpan.
    /// </summary>
    /// <param name="sdkTimestamp">The AxioForce SDK timestamp as TimeSpan.</param>
    /// <returns>The corresponding system time TimeSpan.</returns>
    public TimeSpan ConvertToSystemTime(TimeSpan sdkTimestamp)
    {
        if (_strategy == null || !_strategy.IsSynchronized)
        {
            if (!_loggedNotSynchronizedWarning)
            {
                Log.Collect.Warn("AxioForce clock not synchronized, using raw SDK timestamp.");
                _loggedNotSynchronizedWarning = true;
            }

            return sdkTimestamp;
        }

        // Convert TimeSpan ticks to microseconds for strategy
        var microseconds = (ulong)(sdkTimestamp.Ticks / TimeSpan.TicksPerMicrosecond);
        return _strategy.ConvertToSystemTime(microseconds);
    }

    /// <summary>
    /// Requests NTP synchronization from a specific device via the SDK.
    /// This is the preferred method for NTP-based synchronization.
    /// </summary>
    /// <param name="deviceName">The device to request synchronization from (e.g., "UsbPort0").</param>
    /// <param name="cancellationToken">Token to cancel the operation.</param>
    /// <returns>True if the request was successful; otherwise false.</returns>
    public bool RequestNtpSync(string deviceName, CancellationToken cancellationToken = default) =>
        TryRequestNtpSync(deviceName, null, cancellationToken) == ClockSyncRoundOutcome.Succeeded;

    /// <summary>
    /// Requests NTP synchronization from a device as one serialized operation: the single-flight
    /// guard is acquired before <paramref name="mayStart"/> is evaluated, so two callers can never
    /// avoid starting the round between them. See
    /// <see cref="NtpClockSyncStrategy.TryRequestDeviceSync(string, Func{bool}, CancellationToken)"/>.
    /// </summary>
    public ClockSyncRoundOutcome TryRequestNtpSync(
        string deviceName,
        Func<bool>? mayStart,
        CancellationToken cancellationToken
    ) =>
        NtpStrategy()?.TryRequestDeviceSync(deviceName, mayStart, cancellationToken)
        ?? ClockSyncRoundOutcome.Failed;

    /// <summary>
    /// Requests NTP synchronization behind the in-turn admission gate. See
    /// <see cref="NtpClockSyncStrategy.RequestDeviceSyncInTurn"/>.
    /// </summary>
    public ClockSyncRoundOutcome RequestNtpSyncInTurn(
        string deviceName,
        Func<bool>? mayStart,
        CancellationToken giveUpWaiting,
        CancellationToken cancellationToken
    ) =>
        NtpStrategy()?.RequestDeviceSyncInTurn(
            deviceName,
            mayStart,
            giveUpWaiting,
            cancellationToken
        ) ?? ClockSyncRoundOutcome.Failed;

    private NtpClockSyncStrategy? NtpStrategy()
    {
        // Only NtpSync can produce an NTP strategy. Every other method returns null, so the
        // request methods report Failed.
        if (_method != ClockSyncMethod.NtpSync)
            return null;

        if (_strategy == null)
        {
            var created = ClockSyncStrategyFactory.Create(
                _method,
                _systemClock,
                _sdkSyncFunc
            );
            if (created != null && Interlocked.CompareExchange(ref _strategy, created, null) != null)
                created.Dispose();
        }
        return _strategy as NtpClockSyncStrategy;
    }

    /// <summary>
    /// Tries to convert a device-specific timestamp under NTP synchronization.
    /// </summary>
    /// <param name="deviceName">The device name.</param>
    /// <param name="sdkTimestampMicros">The SDK timestamp in microseconds.</param>
    /// <returns>The converted time, or null if no mapping available.</returns>
    public TimeSpan? TryConvertToSystemTime(string deviceName, ulong sdkTimestampMicros)
    {
        // With NTP, the result comes from the device-specific mapping, even when the strategy is
        // not yet synchronized. It is null when the device has no mapping.
        if (_strategy is NtpClockSyncStrategy ntpStrategy)
        {
            return ntpStrategy.TryConvertToSystemTime(deviceName, sdkTimestampMicros);
        }

        // For non-NTP strategies, use the standard conversion
        if (_strategy?.IsSynchronized == true)
        {
            return _strategy.ConvertToSystemTime(sdkTimestampMicros);
        }

        return null;
    }

    /// <summary>
    /// Converts a device timestamp to system time, using device-specific sync if available.
    /// </summary>
    public TimeSpan ConvertToSystemTime(string deviceName, ulong sdkTimestampMicros)
    {
        // Try device-specific conversion first
        if (_strategy is NtpClockSyncStrategy ntpStrategy && ntpStrategy.IsSynchronized)
        {
            // No device-specific fallback happens here. Whatever the NTP strategy returns for an
            // unmapped device is passed back as is.
            return ntpStrategy.ConvertToSystemTime(deviceName, sdkTimestampMicros);
        }

        // Fall back to global conversion
        return ConvertToSystemTime(sdkTimestampMicros);
    }

    public void Dispose()
    {
        if (_isDisposed)
            return;

        _strategy?.Dispose();
        _isDisposed = true;
    }
}
