using System.Collections.Concurrent;
using System.Threading;
using MelraLin.Collect.AxioForce.PInvoke;
using MelraLin.Collect.AxioForce.Wrappers;
using MotionCatalyst.Logging;
using TelnoRen.Utilities.Time;

namespace MelraLin.Collect.AxioForce.Wrappers.ClockSync;

/// <summary>
/// Clock sync strategy that estimates each device's clock offset and drift from bursts of NTP-style SDK clock-sync samples.
/// </summary>
public sealed class NtpClockSyncStrategy : IClockSyncStrategy, IDisposable
{
    /// <summary>
    /// Default number of NTP samples collected per sync operation.
    /// </summary>
    public const int DefaultSyncIterations = 10;

    private readonly IPrecisionClock _systemClock;
    private readonly Func<string, SdkSyncResult?> _sdkSyncFunc;
    private readonly int _syncIterations;

    private readonly ConcurrentDictionary<string, NtpDeviceSyncResult> _deviceSyncResults = new();
    private readonly ConcurrentDictionary<string, DeviceSyncState> _deviceSyncStates = new();
    private readonly ConcurrentDictionary<string, int> _consecutiveRejections = new();
    private readonly ConcurrentDictionary<string, int> _resyncLogCounter = new();
    private readonly SemaphoreSlim _sdkCallGate = new(1, 1);
    private NtpDeviceSyncResult? _defaultResult;
    private DeviceSyncState? _defaultSyncState;
    private bool _isDisposed;

    public NtpClockSyncStrategy(
        IPrecisionClock systemClock,
        Func<string, SdkSyncResult?>? sdkSyncFunc = null,
        int syncIterations = DefaultSyncIterations)
    {
        _systemClock = systemClock ?? throw new ArgumentNullException(nameof(systemClock));
        _sdkSyncFunc = sdkSyncFunc ?? DefaultSdkSyncFunc;
        // At least one sample per round is required so that a round can produce an estimate.
        if (syncIterations < 1)
        {
            throw new ArgumentOutOfRangeException(nameof(syncIterations), "Must be at least 1");
        }

        _syncIterations = syncIterations;
    }

    public string Name => "NtpSync";

    /// <summary>
    /// Volatile.Read pairs with the Interlocked publish so that readers on other threads see the
    /// completed result.
    /// </summary>
    public bool IsSynchronized => Volatile.Read(in _defaultResult) is not null;

    public TimeSpan ClockOffset
    {
        get
        {
            var result = Volatile.Read(in _defaultResult);
            return result is not null ? TimeSpan.FromMicroseconds(result.SdkOffsetUs) : TimeSpan.Zero;
        }
    }

    /// <summary>
    /// Initializes the NTP clock sync strategy. Per-device sync happens lazily on first text block.
    /// </summary>
    public bool Synchronize()
    {
        // Per-device sync is deferred until first text block because the device
        // does not respond to Ntp_Clock_Sync before it begins streaming.
        // See: RequestDeviceSync.
        Log.Collect.Info("NTP clock sync prepared (deferred — sync happens after device starts streaming).");
        // This always reports success, because the real per-device work happens in
        // RequestDeviceSync.
        return true;
    }

    public bool RequestDeviceSync(string deviceName, CancellationToken cancellationToken = default)
        => TryRequestDeviceSync(deviceName, mayStart: null, cancellationToken) == ClockSyncRoundOutcome.Succeeded;

    /// <summary>
    /// Reports the outcome explicitly. Returns Skipped when another device's round holds the SDK.
    /// </summary>
    /// <param name="mayStart">
    /// Re-checked after acquiring the gate; returning false skips the round.
    /// </param>
    public ClockSyncRoundOutcome TryRequestDeviceSync(
        string deviceName, Func<bool>? mayStart, CancellationToken cancellationToken)
    {
        // Never queue behind another plate's round; skip instead.
        if (!_sdkCallGate.Wait(0, CancellationToken.None))
        {
            return SkipBusy(deviceName);
        }

        return RunInGate(deviceName, mayStart, cancellationToken);
    }

    /// <summary>
    /// Fired when a caller queues behind another device's round instead of being skipped.
    /// </summary>
    internal Action<string>? WaitingForOtherDevice { get; set; }

    /// <summary>
    /// Queues for the gate but gives up after <paramref name="giveUpWaiting"/>.
    /// </summary>
    public ClockSyncRoundOutcome RequestDeviceSyncInTurn(
        string deviceName, Func<bool>? mayStart, CancellationToken giveUpWaiting, CancellationToken cancellationToken)
    {
        if (!_sdkCallGate.Wait(0, CancellationToken.None))
        {
            WaitingForOtherDevice?.Invoke(deviceName);
            try
            {
                // Throws OperationCanceledException when giveUpWaiting fires. Returning normally
                // means the gate is held.
                _sdkCallGate.Wait(giveUpWaiting);
            }
            catch (OperationCanceledException)
            {
                // Out of time waiting in turn.
                return SkipBusy(deviceName);
            }
        }

        return RunInGate(deviceName, mayStart, cancellationToken);
    }

    private static ClockSyncRoundOutcome SkipBusy(string deviceName)
    {
        Log.Collect.Debug(
            $"NTP clock sync for '{deviceName}' did not run: another plate's clock sync is still in the SDK.");
        return ClockSyncRoundOutcome.Skipped;
    }

    private ClockSyncRoundOutcome RunInGate(string deviceName, Func<bool>? mayStart, CancellationToken cancellationToken)
    {
        try
        {
            // Re-checked inside the gate; a round that may no longer start is skipped.
            if (mayStart is not null && !mayStart())
            {
                Log.Collect.Debug(
                    $"NTP clock sync for '{deviceName}' did not run: the round was replaced or the device stopped streaming.");
                return ClockSyncRoundOutcome.Skipped;
            }

            return RequestDeviceSyncCore(deviceName, cancellationToken) ? ClockSyncRoundOutcome.Succeeded : ClockSyncRoundOutcome.Failed;
        }
        finally
        {
            // Every path into RunInGate has already acquired the gate, so this release balances
            // exactly one Wait.
            _sdkCallGate.Release();
        }
    }

    private bool RequestDeviceSyncCore(string deviceName, CancellationToken cancellationToken)
    {
        try
        {
            // A device counts as a re-sync once any result has been stored for it.
            var isResync = _deviceSyncResults.ContainsKey(deviceName);
            var (samples, failCount) = CollectSyncSamples(deviceName, cancellationToken, isResync);
            if (samples.Count == 0)
            {
                if (isResync)
                    Log.Collect.Warn(
                        $"NTP re-sync failed for '{deviceName}' — all {_syncIterations} samples failed " +
                        "on a device that was previously synced. The device may have gone unresponsive mid-session. Timestamps will keep using the last known offset until it recovers.");
                else
                    Log.Collect.Warn(
                        $"NTP clock sync failed for '{deviceName}' — all {_syncIterations} samples failed. " +
                        "Device firmware may not support NTP sync. Timestamps will use host arrival ticks.");

                return false;
            }

            var (bestOffsetUs, quality) = EstimateOffset(samples);
            // The stored markers and RTT come from the fastest round. The offset comes from the
            // statistical estimate instead, so the two can come from different samples.
            var bestSample = samples.MinBy(s => s.RttUs);
            var result = new NtpDeviceSyncResult(
                bestSample.Sdk.T1Us,
                bestSample.Sdk.T2Us,
                bestSample.Sdk.T3Us,
                bestSample.Sdk.T4Us,
                bestOffsetUs,
                bestSample.RttUs,
                bestSample.Sdk.OffsetUs);

            var existing = _deviceSyncResults.GetValueOrDefault(deviceName);
            result = ApplyResyncBlending(deviceName, result, bestOffsetUs, existing);
            if (result is null)
            {
                // A rejected re-sync still counts as success for the caller. The stored offset,
                // drift state and rejection count stay as they were.
                return true;
            }

            _deviceSyncResults[deviceName] = result;
            // The first device to sync successfully becomes the default used by ClockOffset and
            // the device-less conversion. Later syncs never replace it.
            Interlocked.CompareExchange(ref _defaultResult, result, null);
            UpdateDriftState(deviceName, result);
            // Only an accepted sync clears the streak that drives the stale-offset warning.
            _consecutiveRejections[deviceName] = 0;
            LogSyncResult(deviceName, result, quality, isResync, samples.Count, failCount);
            return true;
        }
        catch (Exception ex)
        {
            Log.Collect.Error(ex, $"NTP clock sync failed for '{deviceName}'.");
            return false;
        }
    }

    /// <summary>
    /// Computes the offset between host (QPC) time and device time, using the QPC time before the SDK call as T1
    /// and the SDK's round-trip to place T4.
    /// </summary>
    /// <param name="qpcBeforeUs">QPC before SDK call (µs)</param>
    /// <param name="sdk">Raw SDK sample (T1–T4, offset, RTT)</param>
    /// <returns>(offsetUs, rttUs, fwdDelayUs, bwdDelayUs) — offset in host µs</returns>
    internal static (long OffsetUs, long RttUs, long FwdDelayUs, long BwdDelayUs) ComputeQpcNtpOffset(
        long qpcBeforeUs, SdkSyncResult sdk)
    {
        // SDK-internal T1 and T4 used for RTT and midpoint computation (self-consistent)
        var rtt = sdk.T4Us - sdk.T1Us;
        // T1 is replaced by the host QPC time read just before the SDK call, so the sample is
        // placed in host time. T4 is rebuilt from the SDK's own round-trip so the window keeps the
        // SDK's internal width.
        var sdkT1 = qpcBeforeUs;
        // Example: qpcBeforeUs=1000 and the SDK's T4−T1=400 give the window [1000, 1400].
        var sdkT4 = qpcBeforeUs + rtt;

        // Device processing time between receive (T2) and send (T3); the remainder is the transport round-trip.
        var d2x = sdk.T3Us - sdk.T2Us;
        // Subtracting the device's hold time (T3−T2) from the round-trip leaves only transport
        // time. Example: rtt=400 and d2x=100 give 300. This value is returned as the sample's RTT.
        var rawAsymmetry = rtt - d2x;

        // Direct burst-relative offset: how far the device (T2, T3) is ahead of our SDK time window (sdkT1, sdkT4)
        var sdkOffset = (sdk.T2Us - sdkT1 + (sdk.T3Us - sdkT4)) / 2;

        // Forward and backward delays around the offset.
        var fwdDelay = rawAsymmetry / 2 + sdkOffset;
        var bwdDelay = rawAsymmetry / 2 - sdkOffset;

        // The sign is flipped so that adding OffsetUs to a device timestamp yields host time. In
        // the example, −3950 maps T2=5100 to host 1150.
        return (-sdkOffset, rawAsymmetry, fwdDelay, bwdDelay);
    }

    /// <summary>
    /// Measures one clock-sync sample with QPC before and after the SDK call. <see cref="SyncSample.OffsetUs"/> maps device timestamps into host time.
    /// </summary>
    private SyncSample? CaptureSyncSample(string deviceName, int sampleIndex, bool isResync)
    {
        // Measure QPC before sync — lets ComputeQpcNtpOffset ground the SDK-epoch midpoint to anchor-epoch time
        var qpcBefore = _systemClock.GetTimeSpan().Ticks;

        var sdk = _sdkSyncFunc(deviceName);

        // Measure QPC after sync — available for debug cross-validation
        var qpcAfter = _systemClock.GetTimeSpan().Ticks;

        // Both QPC reads happen even if the SDK call fails. A null sample is counted as a failure
        // by the caller.
        if (sdk is null)
            return null;

        // TimeSpan ticks are 100ns, so dividing by 10 gives µs.
        var qpcBeforeUs = qpcBefore / 10L;
        var (offsetUs, rttUs, fwdDelay, bwdDelay) =
            ComputeQpcNtpOffset(qpcBeforeUs, sdk);

        // Verbose per-sample diagnostics are written only during the initial sync, to keep re-sync
        // logging quiet.
        if (!isResync && sampleIndex < 3)
        {
            var qpcAfterUs = qpcAfter / 10L;
            // SDK-internal T1/T4 for RTT diagnostics
            var sdkRtt = sdk.T4Us - sdk.T1Us;
            var sdkT1 = qpcBeforeUs;
            var sdkT4 = qpcBeforeUs + sdkRtt;

            var blocking = qpcAfterUs - qpcBeforeUs;
            var sdkInternal = sdkRtt;

            Log.Collect.Debug(
                $"NTP sample [{deviceName}] #{sampleIndex}: " +
                $"sdkOffset={sdk.OffsetUs}µs, ourOffset={-offsetUs}µs, " +
                $"rtt={rttUs}µs (sdk={sdk.RttUs}µs), " +
                $"fwd={fwdDelay}µs, bwd={bwdDelay}µs, asymmetry={fwdDelay - bwdDelay}µs, " +
                $"t1Qpc={sdkT1}, t4Qpc={sdkT4}, T2={sdk.T2Us}, T3={sdk.T3Us}, " +
                $"blocking={blocking}µs, sdkInternal={sdkInternal}µs, " +
                $"bridgeOverhead={blocking - sdkInternal}µs");
        }

        return new SyncSample(offsetUs, rttUs, fwdDelay, bwdDelay, sdk);
    }

    private (List<SyncSample> samples, int failCount) CollectSyncSamples(
        string deviceName, CancellationToken cancellationToken, bool isResync = false)
    {
        var samples = new List<SyncSample>();
        int failCount = 0;

        for (int i = 0; i < _syncIterations; i++)
        {
            // Cancellation is checked only between SDK calls. Samples already gathered are still
            // used for the estimate.
            if (cancellationToken.IsCancellationRequested)
            {
                break;
            }

            // The successful-sample count is passed as the index, so failed calls don't advance
            // it. Diagnostics therefore cover the first three successful samples.
            var sample = CaptureSyncSample(deviceName, samples.Count, isResync);
            if (sample is not null)
            {
                samples.Add(sample);
            }
            else
            {
                failCount++;
            }
        }

        return (samples, failCount);
    }

    private static (long bestOffsetUs, ClockSyncQualityReport quality) EstimateOffset(List<SyncSample> samples)
    {
        // Convert sample data to the (offset, halfRtt) pairs expected by ClockSyncStatistics.
        // halfRtt represents the asymmetry uncertainty (±half of fwd+bwd delay).
        var statsSamples = samples.Select(s =>
        {
            var offsetSeconds = s.OffsetUs / 1_000_000.0;
            var halfRttSeconds = s.RttUs / 2_000_000.0;
            return (Offset: offsetSeconds, HalfRtt: halfRttSeconds);
        }).ToList();

        // At least 3 of the best samples are preferred, even when fewer than 6 samples succeeded.
        var preferBestCount = Math.Max(3, samples.Count / 2);
        var bestOffsetSeconds = ClockSyncStatistics.EstimateOffset(statsSamples, preferBestCount, madThreshold: 3.0);

        var quality = ClockSyncStatistics.EvaluateQuality(statsSamples);
        // Override EstimatedOffset with our refined estimate.
        quality = quality with { EstimatedOffset = bestOffsetSeconds };

        // The cast truncates toward zero when converting back to µs.
        return ((long)(bestOffsetSeconds * 1_000_000), quality);
    }

    /// <summary>
    /// Returns <c>null</c> when the new sync is rejected (high RTT); the caller keeps the existing offset.
    /// Accepted re-syncs are lerped into the existing result so timestamps stay continuous.
    /// </summary>
    private NtpDeviceSyncResult? ApplyResyncBlending(
        string deviceName,
        NtpDeviceSyncResult newResult,
        long estimatedOffsetUs,
        NtpDeviceSyncResult? existing)
    {
        if (existing is null)
        {
            return newResult;
        }

        // The RTT limit applies only to re-syncs. A first sync is always accepted, whatever its
        // RTT.
        if (newResult.RttUs > ResyncMaxRttUs)
        {
            // Rejections are counted separately for each device.
            var rejections = _consecutiveRejections.AddOrUpdate(deviceName, 1, (_, prev) => prev + 1);
            Log.Collect.Trace(
                $"NTP re-sync rejected for '{deviceName}': " +
                $"minRTT={newResult.RttUs / 1000.0:F1}ms > {ResyncMaxRttUs / 1000.0:F0}ms threshold " +
                $"(rejected {rejections}x consecutively)");

            // The warning repeats on every 5th consecutive rejection (5, 10, 15, ...) rather than
            // on every rejected round.
            if (rejections >= StaleOffsetWarningThreshold && rejections % StaleOffsetWarningThreshold == 0)
            {
                // Integer division gives whole seconds. With no drift state recorded, it reports
                // 0.
                var staleSeconds = _deviceSyncStates.TryGetValue(deviceName, out var state)
                    ? (_systemClock.GetTimeSpan().Ticks - state.SyncQpcTicks) / TimeSpan.TicksPerSecond
                    : 0;
                Log.Collect.Warn(
                    $"NTP offset for '{deviceName}' is stale: {rejections} consecutive re-syncs rejected. " +
                    $"Last successful sync was ~{staleSeconds}s ago.");
            }

            return null;
        }

        // Only LerpBlendFactor of the change is applied. Example: existing=1000µs and new=2000µs
        // give 1000 + (1000×0.25) = 1250µs. The cast truncates toward zero.
        var blendedOffsetUs = existing.OffsetUs + (long)((estimatedOffsetUs - existing.OffsetUs) * LerpBlendFactor);
        Log.Collect.Trace(
            $"NTP re-sync blended for '{deviceName}': " +
            $"prev={existing.OffsetUs}µs, new={estimatedOffsetUs}µs, " +
            $"blended={blendedOffsetUs}µs");
        return newResult with { OffsetUs = blendedOffsetUs };
    }

    private void UpdateDriftState(string deviceName, NtpDeviceSyncResult newResult)
    {
        var qpcNow = _systemClock.GetTimeSpan().Ticks;

        var driftRateUsPerTick = 0.0;
        if (_deviceSyncStates.TryGetValue(deviceName, out var prevState))
        {
            var elapsedTicks = qpcNow - prevState.SyncQpcTicks;
            // A rate measured over one second or less is too noisy to trust, so the previous rate
            // is carried forward unchanged. The first sync for a device always starts at 0.
            if (elapsedTicks > TimeSpan.TicksPerSecond)
            {
                // newResult.OffsetUs is already the filtered estimate (best sample + lerp).
                // Drift is the offset change in µs per elapsed QPC tick.
                var directDrift = (double)(newResult.OffsetUs - prevState.OffsetUs) / (double)elapsedTicks;
                // This is an exponential moving average that keeps 70% of the previous rate.
                // Example: previous rate 0 and a direct rate of 1e-6 give 3e-7 µs/tick, which is 3
                // ppm.
                driftRateUsPerTick = prevState.DriftRateUsPerTick * 0.7 + directDrift * 0.3;
            }
            else
            {
                driftRateUsPerTick = prevState.DriftRateUsPerTick;
            }
        }

        var newState = new DeviceSyncState(newResult.OffsetUs, qpcNow, driftRateUsPerTick);
        _deviceSyncStates[deviceName] = newState;
        Interlocked.CompareExchange(ref _defaultSyncState, newState, null);
    }

    private void LogSyncResult(
        string deviceName,
        NtpDeviceSyncResult result,
        ClockSyncQualityReport quality,
        bool isResync,
        int sampleCount,
        int failCount)
    {
        var rttMs = result.RttUs / 1000.0;
        if (result.RttUs > RttWarningThresholdUs)
        {
            Log.Collect.Warn(
                $"NTP clock sync RTT for '{deviceName}' is high: {rttMs:F1}ms (threshold: {RttWarningThresholdUs / 1000.0:F0}ms). " +
                $"Clock offset accuracy may be degraded.");
        }

        var driftPpm = 0.0;
        if (_deviceSyncStates.TryGetValue(deviceName, out var currentState))
        {
            // Multiplying by 10^7 ticks per second turns µs of offset per tick into µs per second,
            // which is ppm.
            driftPpm = currentState.DriftRateUsPerTick * 10_000_000.0;
        }

        var message = $"NTP clock sync {(isResync ? "re-sync" : "initial")} for '{deviceName}': " +
                      $"offset={result.OffsetUs / 1000.0:F3}ms, " +
                      $"minRTT={rttMs:F3}ms, drift={driftPpm:F1}ppm, " +
                      $"quality=[{quality}], " +
                      $"samples={sampleCount}/{_syncIterations} (failed={failCount})";

        if (isResync)
        {
            LogResyncHeartbeat(deviceName, message);
            return;
        }

        Log.Collect.Info(message);
    }

    private void LogResyncHeartbeat(string deviceName, string msg)
    {
        var count = _resyncLogCounter.AddOrUpdate(deviceName, 1, (_, c) => c + 1);
        // Every 20th re-sync for a device is logged at Debug. The others go to Trace.
        if (count % ResyncDebugLogInterval == 0)
        {
            Log.Collect.Debug(msg);
        }
        else
        {
            Log.Collect.Trace(msg);
        }
    }

    public TimeSpan ConvertToSystemTime(ulong sdkTimestampMicros)
    {
        var syncState = Volatile.Read(in _defaultSyncState);
        if (syncState is null)
        {
            // No drift extrapolation available — fall back to static offset, then identity
            var fallbackResult = Volatile.Read(in _defaultResult);
            // Conversion prefers drift extrapolation, then the static default offset, then the
            // device time unchanged.
            return fallbackResult is not null
                ? ConvertWithStaticOffset(fallbackResult, sdkTimestampMicros)
                : TimeSpan.FromMicroseconds(sdkTimestampMicros);
        }

        return ConvertWithDrift(syncState, sdkTimestampMicros);
    }

    public TimeSpan? TryConvertToSystemTime(string deviceName, ulong sdkTimestampMicros)
    {
        if (_deviceSyncStates.TryGetValue(deviceName, out var state))
        {
            return ConvertWithDrift(state, sdkTimestampMicros);
        }

        // Fallback: no per-device drift state — use the static result.
        if (!_deviceSyncResults.TryGetValue(deviceName, out var result))
            return null;

        return ConvertWithStaticOffset(result, sdkTimestampMicros);
    }

    public TimeSpan ConvertToSystemTime(string deviceName, ulong sdkTimestampMicros)
    {
        var result = TryConvertToSystemTime(deviceName, sdkTimestampMicros);
        // With no sync for this device, the device timestamp is used unchanged as host time.
        return result ?? TimeSpan.FromMicroseconds(sdkTimestampMicros);
    }

    public bool IsDeviceSynced(string deviceName)
    {
        return _deviceSyncResults.ContainsKey(deviceName);
    }

    public string GetTimestampSource(string deviceName)
    {
        if (_deviceSyncResults.ContainsKey(deviceName))
            return "NTP (device)";

        return Volatile.Read(in _defaultResult) is not null ? "NTP (default)" : "Arrival ticks";
    }

    public TimeSpan? GetDeviceRtt(string deviceName)
    {
        return _deviceSyncResults.TryGetValue(deviceName, out var result)
            ? TimeSpan.FromMicroseconds(result.RttUs)
            : null;
    }

    public AxioForceDeviceSyncSnapshot? GetDeviceSyncSnapshot(string deviceName)
    {
        if (!_deviceSyncStates.TryGetValue(deviceName, out var state))
        {
            return null;
        }

        var elapsedTicks = _systemClock.GetTimeSpan().Ticks - state.SyncQpcTicks;

        _consecutiveRejections.TryGetValue(deviceName, out var rejections);
        var snapshot = new AxioForceDeviceSyncSnapshot(
            state.DriftRateUsPerTick * 10_000_000.0,
            TimeSpan.FromTicks(Math.Max(0, elapsedTicks)),
            rejections
        )
        {
            LastSyncClockTicks = state.SyncQpcTicks
        };
        return snapshot;
    }

    public TimeSpan? GetDeviceSdkOffset(string deviceName)
    {
        return _deviceSyncResults.TryGetValue(deviceName, out var result)
            ? TimeSpan.FromMicroseconds(result.SdkOffsetUs)
            : null;
    }

    /// <summary>
    /// 1 tick = 100ns, 1 µs = 10 ticks.
    /// </summary>
    private TimeSpan ConvertWithDrift(DeviceSyncState state, ulong sdkTimestampMicros)
    {
        var baseOffsetUs = (long)sdkTimestampMicros + state.OffsetUs;

        var elapsedTicks = _systemClock.GetTimeSpan().Ticks - state.SyncQpcTicks;
        // Extrapolation from the last accepted sync. Example: 1e-6 µs/tick (10 ppm) over 10 s (1e8
        // ticks) adds 100µs.
        var driftAdjustmentUs = (long)(state.DriftRateUsPerTick * elapsedTicks);

        var adjustedHostUs = baseOffsetUs + driftAdjustmentUs;

        // Host µs are multiplied by 10 ticks per µs.
        return TimeSpan.FromTicks(adjustedHostUs * TimeSpan.TicksPerMicrosecond);
    }

    /// <summary>
    /// CRITICAL: SDK offset is SIGNED! Positive = SDK is ahead of host, Negative = SDK is behind host.
    /// Example: SDK at 5000 µs, Host at 10000 µs, Offset = +5000 µs → 5000 + 5000 = 10000 µs (correct)
    /// If we used abs() we would incorrectly (1) treat negative offsets as positive (2) cause timestamps to diverge (3) silently compute wrong timestamps (4) corrupt event data without any error
    /// </summary>
    private static TimeSpan ConvertWithStaticOffset(NtpDeviceSyncResult result, ulong sdkTimestampMicros)
    {
        return TimeSpan.FromTicks(((long)sdkTimestampMicros + result.OffsetUs) * TimeSpan.TicksPerMicrosecond);
    }

    /// <summary>
    /// Device marker times (T2/T3) get the same 2^26 us wrap correction that
    /// <see cref="AxioForceNativeWrapper" /> derives from the offset returned by <c>axf_api_request_clock_sync</c>.
    /// </summary>
    private static SdkSyncResult? DefaultSdkSyncFunc(string deviceName)
    {
        if (!AxioForceApi.axf_api_request_clock_sync(deviceName,
                out var t1Raw, out var t2Raw, out var t3Raw, out var t4Raw, out var offsetRaw, out var rtt))
            return null;

        // axf_api_request_clock_sync applies wrapping to the offset difference, not to individual markers.
        // Derive the wrap correction from the offset, then apply it to the device markers.
        var (correctedOffset, wrapCorrection) = AxioForceNativeWrapper.ApplyUint32WrapCorrection(offsetRaw);
        // Only T2 and T3 are device-clock markers, so only they receive the wrap correction. T1
        // and T4 stay raw.
        return new SdkSyncResult(t1Raw, t2Raw + wrapCorrection, t3Raw + wrapCorrection, t4Raw, correctedOffset, rtt);
    }

    /// <summary>
    /// Marks this strategy as disposed. Safe to call multiple times.
    /// </summary>
    public void Dispose()
    {
        if (_isDisposed)
        {
            return;
        }

        _isDisposed = true;
    }

    /// <summary>
    /// Per-device sync result in µs: the best sample's markers plus the estimated (blended) offset.
    /// </summary>
    public sealed record NtpDeviceSyncResult(
        long T1Us,
        long T2Us,
        long T3Us,
        long T4Us,
        long OffsetUs,
        long RttUs,
        long SdkOffsetUs);

    /// <summary>
    /// SDK <c>axf_api_request_clock_sync</c> sample (µs), with the wrap correction applied to T2/T3.
    /// </summary>
    public sealed record SdkSyncResult(
        long T1Us,
        long T2Us,
        long T3Us,
        long T4Us,
        long OffsetUs,
        long RttUs);

    /// <summary>
    /// Offset, QPC ticks and drift rate (µs of offset per QPC tick) from the last accepted sync.
    /// </summary>
    private sealed record DeviceSyncState(
        long OffsetUs,
        long SyncQpcTicks,
        double DriftRateUsPerTick);

    private const long RttWarningThresholdUs = 10_000;

    /// <summary>
    /// Weight of new sync data in the blended offset (0.25 = 25 % new, 75 % existing).
    /// Smooths out noise across re-syncs.
    /// </summary>
    private const double LerpBlendFactor = 0.25;

    private const long ResyncMaxRttUs = 5_000;
    private const int StaleOffsetWarningThreshold = 5;
    private const int ResyncDebugLogInterval = 20;

    /// <summary>
    /// One clock-sync measurement mapped into host time.
    /// </summary>
    private sealed record SyncSample(
        long OffsetUs,
        long RttUs,
        long ForwardDelayUs,
        long BackwardDelayUs,
        SdkSyncResult Sdk);
}
