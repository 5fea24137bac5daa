using MelraLin.Collect.AxioForce.PInvoke;
using MelraLin.Collect.AxioForce.Wrappers.ClockSync;
using DynamicData;
using MotionCatalyst.Logging;
using System.Collections.Concurrent;
using System.Reactive.Disposables;
using System.Reactive.Linq;
using System.Reactive.Subjects;
using System.Runtime.InteropServices;
using TelnoRen.Utilities.Time;

namespace MelraLin.Collect.AxioForce.Wrappers;

/// <summary>
/// Device-agnostic wrapper using the unified axf_wrapper_api.
/// Architecture: 1 native poll thread -> ring buffer -> 1 managed poll thread.
/// Eliminates per-device callback thread transitions that caused starvation.
/// </summary>
public sealed class AxioForceNativeWrapper : IDisposable
{
    private readonly SourceCache<DeviceInfo, string> _devicesCache = new(d => d.Port);
    private readonly DynamicData.IObservableList<DeviceInfo> _devicesListObservable;
    private readonly ISubject<DataEvent> _dataSubject = Subject.Synchronize(new Subject<DataEvent>());
    private readonly ISubject<ErrorEvent> _errorSubject = Subject.Synchronize(new Subject<ErrorEvent>());
    private readonly CompositeDisposable _disposables = new();
    private readonly TimeProvider _timeProvider = TimeProvider.System;

    private readonly string? _storagePath;
    private readonly string? _configJson;
    private readonly string? _apiKey;
    private readonly WrapperClockSource _clockSource;
    private readonly string _logLevel;
    private readonly int _pollIntervalMs;
    private readonly int _bufferCapacity;
    private readonly IPrecisionClockFactory? _clockFactory;
    private readonly ClockSyncMethod _clockSyncMethod;

    private Thread? _pollingThread;
    private CancellationTokenSource? _pollingCts;

    // Pinned delegates (prevent GC of callback marshaling stubs)
    private GCHandle _deviceCallbackHandle;
    private readonly AxioForceWrapperApi.DeviceDiscoveryCallback _deviceCallback;
    private GCHandle _errorCallbackHandle;
    private readonly AxioForceWrapperApi.ErrorCallback _errorCallback;

    private readonly ConcurrentDictionary<string, bool> _runningDevices = new();
    private readonly ConcurrentDictionary<string, bool> _pausedDevices = new();
    private readonly ConcurrentDictionary<string, long> _streamingSince = new();
    private readonly ConcurrentDictionary<string, bool> _ntpAttemptCompleted = new();
    private readonly ConcurrentDictionary<string, bool> _filterConfigured = new();
    private AxioForceClockSync? _clockSync;

    // Abandoned and struck plates are only touched under _deviceListGate.
    private readonly Dictionary<string, AbandonedPlate> _abandonedDevices = new(StringComparer.Ordinal);
    private readonly HashSet<string> _struckDevices = new(StringComparer.Ordinal);
    private readonly Lock _deviceListGate = new();
    // Mirrors _struckDevices.Count so the sample path can check it without taking the lock.
    private int _struckDeviceCount;
    private readonly AxioForceSdkStatusMonitor _statusMonitor;

    private Task? _periodicSyncTask;
    private readonly PeriodicSyncScheduler _periodicSyncScheduler;
    private bool _isInitialized;
    private int _isDisposed;

    private const int PeriodicSyncIntervalSeconds = 30;
    internal const string FilterType = "gaussian";
    internal const int FilterWindow = 11;
    internal const int SampleRateHz = 1000;
    // The symmetric filter delays its output by half its window: (11 - 1) / 2 samples at 1000 Hz = 5 ms.
    internal static readonly TimeSpan FilterGroupDelay = TimeSpan.FromSeconds((FilterWindow - 1) / 2.0 / SampleRateHz);

    private long _transitDiagCount;
    private const double ArrivalNtpJumpThresholdMs = 3d;
    internal const long Uint32Us = 4294967296L;

    private readonly ConcurrentDictionary<string, (long LastSdk, long LastArr, long StartSdk, long StartArr, long SampleCount)> _driftTracker = new();
    private readonly ConcurrentDictionary<string, (double DeltaMs, long ArrTicks, long HoldoffRemaining)> _arrivalNtpBaseline = new();

    public AxioForceNativeWrapper(
        string? storagePath = null,
        WrapperClockSource clockSource = WrapperClockSource.QPC,
        bool debugLogging = false,
        int pollIntervalMs = 5,
        int bufferCapacity = 50000,
        string? configJson = null,
        string? apiKey = null,
        IPrecisionClockFactory? clockFactory = null,
        ClockSyncMethod clockSyncMethod = ClockSyncMethod.NtpSync)
    {
        _storagePath = storagePath;
        _clockSource = clockSource;
        _logLevel = debugLogging ? "debug" : "warning";
        _pollIntervalMs = pollIntervalMs;
        _bufferCapacity = bufferCapacity;
        _configJson = configJson;
        _apiKey = apiKey;
        _clockFactory = clockFactory;
        _clockSyncMethod = clockSyncMethod;

        // Create pinned delegates (strong references prevent GC)
        _deviceCallback = OnDeviceDiscovery;
        _errorCallback = OnError;
        _deviceCallbackHandle = GCHandle.Alloc(_deviceCallback);
        _errorCallbackHandle = GCHandle.Alloc(_errorCallback);

        _devicesListObservable = _devicesCache.Connect().RemoveKey().AsObservableList();

        // Each scheduled device runs one NTP round in turn. The round starts only if the device is
        // still streaming when its turn comes. With no clock sync, the result is Failed.
        _periodicSyncScheduler = new PeriodicSyncScheduler((deviceName, round, cancellationToken) =>
            _clockSync?.RequestNtpSyncInTurn(deviceName, () => IsStreaming(deviceName) && round.TryStart(), round.GiveUpWaiting, cancellationToken)
            ?? ClockSyncRoundOutcome.Failed);

        // License status is read through the SDK callback, and warnings go out on the same error
        // subject as native errors.
        _statusMonitor = new AxioForceSdkStatusMonitor(_errorSubject, ReadLicenseStatus);

        // Ensure resources are cleaned even if caller only disposes inner wrapper
        _disposables.Add(Disposable.Create(() =>
        {
            if (_deviceCallbackHandle.IsAllocated) _deviceCallbackHandle.Free();
            if (_errorCallbackHandle.IsAllocated) _errorCallbackHandle.Free();
        }));
    }

    /// <summary>Observable list of discovered devices.</summary>
    public DynamicData.IObservableList<DeviceInfo> Devices => _devicesListObservable;

    /// <summary>Observable stream of data events (from native ring buffer).</summary>
    public IObservable<DataEvent> DataStream => _dataSubject.AsObservable();

    /// <summary>Observable stream of error events.</summary>
    public IObservable<ErrorEvent> ErrorStream => _errorSubject.AsObservable();

    /// <summary>License-health warnings the SDK reported.</summary>
    public IObservable<AxioForceUserWarning> UserWarnings => _statusMonitor.Warnings;

    /// <summary>The active data tier as last reported by the SDK. Null until known.</summary>
    public AxioForceLicenseTier? LicenseTier => _statusMonitor.LicenseTier;

    /// <summary>Whether the native wrapper runtime has been initialized.</summary>
    public bool IsInitialized => _isInitialized;

    /// <summary>The active clock sync instance, if any.</summary>
    public AxioForceClockSync? ClockSync => _clockSync;

    /// <summary>Initialize the native wrapper runtime and start poll thread.</summary>
    public bool Initialize()
    {
        if (_isInitialized) return true;

        var initializedWrapper = false;

        try
        {
            // Register error callback before init so startup errors are captured by subscribers
            AxioForceWrapperApi.wrapper_register_error_callback(_errorCallback, IntPtr.Zero);

            if (!AxioForceWrapperApi.wrapper_init(
                _storagePath, _logLevel, _clockSource,
                (nuint)_bufferCapacity, _configJson, _apiKey))
            {
                Log.Collect.Error("Failed to initialize AxioForce native wrapper.");

                // Best-effort: clean up any partial state
                try { AxioForceWrapperApi.wrapper_shutdown(); } catch { }

                return false;
            }
            initializedWrapper = true;

            // Register device discovery callback
            AxioForceWrapperApi.wrapper_register_device_callback(_deviceCallback, IntPtr.Zero);

            _statusMonitor.CheckLicense("after initialization");

            // Start managed poll loop thread
            _pollingCts = new CancellationTokenSource();
            _pollingThread = new Thread(PollLoop)
            {
                Name = "AxioForceNativeWrapper.PollLoop",
                IsBackground = true,
                Priority = ThreadPriority.AboveNormal
            };
            _pollingThread.Start();

            // _isInitialized is set only after the poll thread starts. Clock sync creation below
            // happens after this, so a failure there goes to the catch, which stops the poll
            // thread, clears _isInitialized and shuts the wrapper down.
            _isInitialized = true;

            if (_clockFactory != null && _clockSyncMethod != ClockSyncMethod.None)
            {
                // The receiver clock is owned by this wrapper and released with _disposables.
                var receiverClock = _clockFactory.CreateClock(true);
                _disposables.Add(receiverClock);
                _clockSync = new AxioForceClockSync(receiverClock, _clockSyncMethod, WrapperSdkSyncFunc);
            }

            Log.Collect.Info($"Native wrapper clock sync mode: {_clockSyncMethod}");

            var versionBuffer = new System.Text.StringBuilder(64);
            var version = AxioForceWrapperApi.wrapper_get_version(versionBuffer, (nuint)64)
                ? versionBuffer.ToString()
                : "unknown";

            Log.Collect.Info($"AxioForce native wrapper initialized (version: {version}, " +
                           $"clockSource={_clockSource}, pollInterval={_pollIntervalMs}ms, " +
                           $"bufferCapacity={_bufferCapacity}).");

            // Start the periodic resync loop. Only meaningful for NTP mode.
            if (_clockSync != null && _clockSyncMethod == ClockSyncMethod.NtpSync)
            {
                // Periodic resync shares the poll thread's cancellation token, so Dispose stops
                // both with one Cancel.
                _periodicSyncTask = RunPeriodicSyncAsync(_pollingCts!.Token);
            }

            return true;
        }
        catch (DllNotFoundException ex)
        {
            Log.Collect.Error(ex, "AxioForce native wrapper DLL not found.");
            return false;
        }
        catch (Exception ex)
        {
            if (initializedWrapper)
            {
                _pollingCts?.Cancel();
                try { _pollingThread?.Join(TimeSpan.FromSeconds(2)); }
                catch { /* ignore */ }
                _isInitialized = false;
                AxioForceWrapperApi.wrapper_shutdown();
            }
            Log.Collect.Error(ex, "Failed to initialize AxioForce native wrapper.");
            return false;
        }
    }

    private void PollLoop()
    {
        // 1000 slots hold up to one second of samples at SampleRateHz in a single pull. The same
        // array is reused on every pass, so ProcessSamples must finish with it before the next
        // pull.
        var buffer = new WrappedSample[SampleRateHz]; // Pre-allocated, reused
        // The token is read once. Initialize creates _pollingCts before it starts this thread.
        var ct = _pollingCts!.Token;

        try
        {
            while (!ct.IsCancellationRequested)
            {
                try
                {
                    // Pull samples from native ring buffer
                    // Single FFI call per batch — no per-sample marshaling
                    int pulled = (int)AxioForceWrapperApi.wrapper_get_samples(buffer, (nuint)buffer.Length);

                    // The loop sleeps only when the ring buffer is empty. A full batch is followed
                    // straight away by another pull so a backlog drains.
                    if (pulled > 0)
                    {
                        ProcessSamples(buffer, pulled);
                    }
                    else
                    {
                        // No data available, sleep briefly
                        Thread.Sleep(_pollIntervalMs);
                    }
                }
                catch (Exception ex)
                {
                    Log.Collect.Error(ex, "Error in native wrapper poll loop.");
                    // A fixed 100 ms back-off keeps a repeating native failure from spinning the
                    // thread.
                    Thread.Sleep(100); // Back off on error
                }
            }
        }
        catch (OperationCanceledException)
        {
            // Expected on shutdown
        }
    }

    internal void ProcessSamples(WrappedSample[] buffer, int count)
    {
        var clockSync = _clockSync;

        for (int i = 0; i < count; i++)
        {
            ref var sample = ref buffer[i];

            // A device producing data is no longer struck. Gated on the unlocked count:
            // the lock is only taken while some device is struck.
            if (Volatile.Read(ref _struckDeviceCount) != 0)
                OnForceDataFrom(sample.DeviceName);

            // Convert sample directly to DataEvent
            var forceValues = new ForceValues
            {
                Fx = sample.Fx,
                Fy = sample.Fy,
                Fz = sample.Fz,
                Mx = sample.Mx,
                My = sample.My,
                Mz = sample.Mz
            };

            // Try SDK-based time conversion first. Falls back to the sample's
            // arrival ticks if sync hasn't run or failed.
            var systemTime = clockSync?.TryConvertToSystemTime(sample.DeviceName, sample.SdkTimestampUs);
            // The timestamp's meaning depends on whether conversion succeeded. It is either
            // converted system time or raw arrival ticks, and consumers cannot tell which from the
            // event.
            var timestamp = systemTime ?? TimeSpan.FromTicks(sample.ArrivalTicks);

            // Drift diagnostics inlined to eliminate LogDiagnostics call + SampleDiag allocation.
            // ConcurrentDictionary.AddOrUpdate replaces lock + SampleDiag per device.
            var sdkUs = (long)sample.SdkTimestampUs;
            var arrTicks = sample.ArrivalTicks;
            var devName = sample.DeviceName;

            // Track the arrival-vs-NTP gap over time. A sudden shift (>3ms) is logged as a
            // possible clock discontinuity, then further jumps are held off for a while.
            if (systemTime != null)
            {
                // A positive value means the arrival time is later than the converted SDK time,
                // which is the transit delay.
                var arrivalNtpDeltaMs = (TimeSpan.FromTicks(arrTicks) - systemTime.Value).TotalMilliseconds;

                _arrivalNtpBaseline.AddOrUpdate(
                    devName,
                    _ => (arrivalNtpDeltaMs, arrTicks, 0L),
                    (_, prev) =>
                    {
                        // ArrivalTicks are 100 ns ticks, so this gives seconds. Jumps are only
                        // compared once more than a second has passed since the stored baseline.
                        var dt = (arrTicks - prev.ArrTicks) / 10_000_000.0;
                        // While a holdoff is counting down, no new jump is reported. The baseline
                        // still moves to each new sample.
                        if (dt > 1d && prev.HoldoffRemaining <= 0)
                        {
                            var jump = arrivalNtpDeltaMs - prev.DeltaMs;
                            if (Math.Abs(jump) > ArrivalNtpJumpThresholdMs)
                            {
                                Log.Collect.Warn(
                                    $"Arrival-NTP jump [{devName}]: " +
                                    $"delta changed by {jump:+0.0;-0.0}ms over {dt:F1}s " +
                                    $"(was {prev.DeltaMs:F1}ms, now {arrivalNtpDeltaMs:F1}ms). " +
                                    $"Possible clock discontinuity or NTP re-sync anomaly.");
                                // A reported jump starts a holdoff of 10000 samples for this
                                // device. At SampleRateHz that is about 10 s of one plate's data.
                                return (arrivalNtpDeltaMs, arrTicks, 10000L);
                            }
                        }
                        // Each sample counts the holdoff down by one, and it never goes below
                        // zero.
                        var remaining = prev.HoldoffRemaining > 0 ? prev.HoldoffRemaining - 1 : 0L;
                        return (arrivalNtpDeltaMs, arrTicks, remaining);
                    });
            }

            var diag = _driftTracker.AddOrUpdate(
                devName,
                _ => (sdkUs, arrTicks, sdkUs, arrTicks, 1L),
                (_, prev) => sdkUs - prev.LastSdk > 1_000_000 // >1 second gap since last sample — reset
                    ? (sdkUs, arrTicks, sdkUs, arrTicks, 1L)
                    : (sdkUs, arrTicks, prev.StartSdk, prev.StartArr, prev.SampleCount + 1));

            // Log clock diagnostics every 10000 samples
            if (Interlocked.Increment(ref _transitDiagCount) % 10000 == 1)
            {
                long sdkDeltaUs = sdkUs - diag.StartSdk;
                // Ticks divided by 10 gives microseconds, so both deltas share one unit.
                long arrDeltaTicks = (arrTicks - diag.StartArr) / 10;
                long driftUs = sdkDeltaUs - arrDeltaTicks;
                double elapsedSec = arrDeltaTicks / 1_000_000.0;
                // Drift in µs per second of elapsed time is parts per million. Windows shorter
                // than 0.1 s report 0 so a tiny denominator cannot blow up the figure.
                double driftPpm = elapsedSec > 0.1 ? driftUs / elapsedSec : 0;
                // 1 ppm is 0.001 ms per second. For example, 50 ppm is 0.050 ms/s.
                double driftMsPerSec = driftPpm / 1000.0;
                var arrivalTime = TimeSpan.FromTicks(arrTicks);
                var arrivalNtp = systemTime.HasValue
                    ? $", Arrival-NTP={(arrivalTime - systemTime.Value).TotalMilliseconds:F1}ms"
                    : "";
                Log.Collect.Debug(
                    $"Clock diagnostic [{devName}]: " +
                    $"Fz={sample.Fz:F1}N{arrivalNtp}, " +
                    $"drift={driftUs}µs over {elapsedSec:F1}s ({driftPpm:F1}ppm, {driftMsPerSec:F3}ms/s), " +
                    $"sdkDelta={sdkDeltaUs}µs, arrDelta={arrDeltaTicks}µs, " +
                    $"samples={diag.SampleCount}");
            }

            // Create and emit DataEvent
            var dataEvent = new DataEvent(sample.DeviceName, forceValues, timestamp, sample.SensorCount);
            _dataSubject.OnNext(dataEvent);
        }
    }

    /// <summary>Connect to simulator for testing without hardware.</summary>
    public bool ConnectSimulator(string? csvFilePath = null)
    {
        if (!_isInitialized)
        {
            Log.Collect.Warn("Cannot connect simulator - native wrapper not initialized.");
            return false;
        }

        return AxioForceWrapperApi.wrapper_connect_simulator(csvFilePath);
    }

    /// <summary>Start collection for a specific device (name-based).</summary>
    public bool StartDevice(string deviceName)
    {
        if (!_isInitialized)
        {
            Log.Collect.Warn("Cannot start device - native wrapper not initialized.");
            return false;
        }

        // TryAdd makes a second StartDevice for the same name a no-op that returns true. It does
        // not retry or reconfigure.
        if (!_runningDevices.TryAdd(deviceName, true))
        {
            Log.Collect.Debug($"AxioForce device '{deviceName}' already running.");
            return true;
        }

        // Removing this entry makes IsDeviceReady report false until the new sync attempt for this
        // start finishes.
        _ntpAttemptCompleted.TryRemove(deviceName, out _);
        _pausedDevices.TryRemove(deviceName, out _);
        // This records when streaming began, for the sync-freshness grace period.
        _streamingSince[deviceName] = _timeProvider.GetTimestamp();

        // Make sure a clock synchronization has been attempted before the device streams.
        if (_clockSync != null && !_clockSync.IsSynchronized)
            _clockSync.Synchronize();

        // Configure filter BEFORE start: samples flow immediately once the device starts.
        ConfigureDeviceFilter(deviceName);

        // The native plate can fail to start right after a fresh discovery, so retry
        // the start with increasing delays before giving up on the device.
        var startDelays = new[]
        {
            TimeSpan.Zero,
            TimeSpan.FromMilliseconds(250),
            TimeSpan.FromMilliseconds(500),
            TimeSpan.FromMilliseconds(1000),
            TimeSpan.FromMilliseconds(2000)
        };
        var started = false;
        // The attempts are at 0, 250, 500, 1000 and 2000 ms, about 3.75 s in total. The delay
        // blocks the calling thread, and the device is recovered before each retry.
        for (int attempt = 0; attempt < startDelays.Length; attempt++)
        {
            if (attempt > 0)
            {
                Task.Delay(startDelays[attempt]).GetAwaiter().GetResult();
                AxioForceApi.axf_api_recover_device(deviceName);
                Log.Collect.Debug(
                    $"Retrying start for '{deviceName}' " +
                    $"(attempt {attempt + 1}/{startDelays.Length})...");
            }
            if (AxioForceWrapperApi.wrapper_start_device(deviceName))
            {
                started = true;
                break;
            }
        }

        if (!started)
        {
            // Undoes the running entry added above so a later StartDevice can try again. The
            // filter stays marked as configured.
            _runningDevices.TryRemove(deviceName, out _);
            _streamingSince.TryRemove(deviceName, out _);
            Log.Collect.Warn($"AxioForce device '{deviceName}' failed to start " +
                $"after {startDelays.Length} attempts.");
            return false;
        }

        Log.Collect.Debug($"AxioForce device '{deviceName}' started via native wrapper.");
        LogFzCalibration(deviceName);

        // Clock sync after start() returns, once streaming is active.
        if (_clockSyncMethod == ClockSyncMethod.NtpSync && _clockSync != null)
        {
            var token = _pollingCts?.Token ?? CancellationToken.None;
            // Startup sync runs off the caller's thread so StartDevice returns once the plate
            // streams. IsDeviceReady turns true only when this task finishes, whatever the result.
            _ = Task.Run(async () =>
            {
                var result = await RunStartupSyncAsync(StartupSyncDelays,
                    (delay, ct) => Task.Delay(delay, _timeProvider, ct),
                    () => _runningDevices.ContainsKey(deviceName),
                    () => _clockSync!.TryRequestNtpSync(deviceName, () => IsStreaming(deviceName), token),
                    token)
                    .ConfigureAwait(false);

                // Set before logging so readiness never waits on the log outcome. It is set even
                // after an abort.
                _ntpAttemptCompleted[deviceName] = true;

                var skipDetail = result.BusySkips == 0
                    ? ""
                    : $" {result.BusySkips} more tries found another plate's clock sync in the SDK, or the plate paused.";
                // A plate that stayed paused through startup never ran an attempt, so
                // "failed" would be wrong; the periodic re-sync covers it later.
                if (result.Aborted)
                    Log.Collect.Debug($"Clock sync aborted for '{deviceName}' — device no longer running.");
                else if (!result.Synced && !result.AnyRan && !IsStreaming(deviceName))
                    Log.Collect.Info($"Clock sync for '{deviceName}' did not run at startup because the plate was paused. The periodic re-sync syncs it once it streams again.");
                else if (result.Synced)
                    Log.Collect.Info($"Clock sync completed for '{deviceName}' " +
                        $"(native mode, attempt {result.Attempts}/{StartupSyncDelays.Length}).{skipDetail}");
                else
                    Log.Collect.Warn($"Clock sync failed for '{deviceName}' after {result.Attempts} attempts (native mode).{skipDetail} " +
                        $"Falling back to arrival ticks (~1-2ms transit delay added to timestamps).");
            }, token).ContinueWith(t =>
            {
                Log.Collect.Error(t.Exception!, "Unhandled exception in native clock sync task.");
            }, TaskContinuationOptions.OnlyOnFaulted);

            // Periodic resync runs on its own task (_periodicSyncTask), not
            // chained off this initial sync, so it survives the initial sync
            // aborting or failing.
        }
        else
        {
            // Without NTP startup sync there is nothing to wait for, so the device is ready at
            // once.
            _ntpAttemptCompleted[deviceName] = true;
        }

        return true;
    }

    // Indirection so a test can stub the SDK getter; real callers never set this.
    internal Func<string, double?> FzCalibrationReader { get; set; } = ReadFzCalibrationFromSdk;

    private void LogFzCalibration(string deviceName)
    {
        // Diagnostic only.
        var calibration = FzCalibrationReader(deviceName);

        if (calibration is { } factor)
            Log.Collect.Info($"AxioForce '{deviceName}' Fz field calibration factor: {factor:F4} (1.0000 is none).");
        else
            Log.Collect.Debug($"AxioForce '{deviceName}' Fz field calibration factor could not be read.");
    }

    private static double? ReadFzCalibrationFromSdk(string deviceName)
    {
        try
        {
            return AxioForceApi.axf_api_get_device_fz_calibration(deviceName, out var factor)
                ? factor
                : null;
        }
        catch (EntryPointNotFoundException ex)
        {
            Log.Collect.Warn(ex, "The AxioForce SDK has no Fz field calibration API.");
            return null;
        }
    }

    // Reads the SDK's license status; null when the SDK reports none.
    private static AxioForceLicenseStatus? ReadLicenseStatus()
    {
        var messageBuffer = new System.Text.StringBuilder(512);
        return AxioForceApi.axf_api_get_license_status(out var tier, messageBuffer, (nuint)messageBuffer.Capacity)
            ? new AxioForceLicenseStatus(tier, messageBuffer.ToString())
            : null;
    }

    // Sets the filter type and window once per device, before the first sample.
    private void ConfigureDeviceFilter(string deviceName)
    {
        // The filter is configured at most once per device name for the wrapper's lifetime,
        // whether from discovery or from StartDevice. A failed attempt is not retried.
        if (!_filterConfigured.TryAdd(deviceName, true)) return;

        var typeOk = AxioForceApi.axf_api_set_device_filter_type(deviceName, FilterType);
        var windowOk = AxioForceApi.axf_api_set_device_filter_window(deviceName, (nuint)FilterWindow);
        if (!typeOk || !windowOk)
        {
            Log.Collect.Warn($"AxioForce '{deviceName}' filter config failed: type={typeOk}, window={windowOk}.");
        }
    }

    /// <summary>Check if a device's clock sync attempt has completed.
    /// Used by the backend to avoid sampling before conversion is ready.</summary>
    public bool IsDeviceReady(string deviceName)
    {
        return _ntpAttemptCompleted.ContainsKey(deviceName);
    }

    /// <summary>Stop collection for a specific device (name-based).</summary>
    public bool StopDevice(string deviceName)
    {
        if (!_isInitialized) return false;
        // Stopping a device that is not running succeeds without calling native code.
        if (!_runningDevices.TryRemove(deviceName, out _))
        {
            return true; // Not running, nothing to do
        }
        // Local state is cleared before the native stop, so a failed stop still leaves the device
        // marked as not running.
        _pausedDevices.TryRemove(deviceName, out _);
        _streamingSince.TryRemove(deviceName, out _);
        if (!AxioForceWrapperApi.wrapper_stop_device(deviceName))
        {
            Log.Collect.Warn($"AxioForce device '{deviceName}' failed to stop.");
            return false;
        }
        Log.Collect.Debug($"AxioForce device '{deviceName}' stopped.");
        return true;
    }

    /// <summary>Pause collection for a specific device without disconnecting or shutting down poll loop.</summary>
    public bool PauseDevice(string deviceName)
    {
        if (!_isInitialized) return false;
        if (!AxioForceWrapperApi.wrapper_pause_device(deviceName))
        {
            // Native pause failed (e.g. partial init) — fall back to full stop
            Log.Collect.Warn($"AxioForce device '{deviceName}' failed to pause, falling back to full stop.");
            // After a failed pause the device is treated as stopped. The caller gets false and
            // must call StartDevice to stream again.
            AxioForceWrapperApi.wrapper_stop_device(deviceName);
            _runningDevices.TryRemove(deviceName, out _);
            _pausedDevices.TryRemove(deviceName, out _);
            _streamingSince.TryRemove(deviceName, out _);
            return false;
        }

        _pausedDevices[deviceName] = true;
        Log.Collect.Debug($"AxioForce device '{deviceName}' paused.");
        return true;
    }

    /// <summary>Resume a previously paused device.</summary>
    public bool ResumeDevice(string deviceName)
    {
        if (!_isInitialized) return false;
        if (!AxioForceWrapperApi.wrapper_resume_device(deviceName))
        {
            Log.Collect.Warn($"AxioForce device '{deviceName}' failed to resume.");
            return false;
        }

        // Resuming restarts the freshness grace window, so a long pause is not reported as stale
        // sync right away.
        _streamingSince[deviceName] = _timeProvider.GetTimestamp();
        _pausedDevices.TryRemove(deviceName, out _);
        Log.Collect.Debug($"AxioForce device '{deviceName}' resumed.");
        return true;
    }

    // Serializes native tare requests.
    private readonly Lock _tareCallLock = new();

    /// <summary>Apply plate tare for a device (zero-out offset).</summary>
    public bool RequestTare(string deviceId)
    {
        if (!_isInitialized) return false;
        // Only one native tare call runs at a time.
        lock (_tareCallLock)
        {
            return AxioForceWrapperApi.wrapper_tare_devices(new[] { deviceId }, 1);
        }
    }

    /// <summary>Get current device timestamp in microseconds.</summary>
    public ulong GetDeviceTime()
    {
        if (!_isInitialized) return 0;
        return AxioForceWrapperApi.wrapper_get_device_time();
    }

    /// <summary>Get native wrapper runtime statistics.</summary>
    public WrapperStats GetStats()
    {
        if (!_isInitialized) return default;
        AxioForceWrapperApi.wrapper_get_stats(out var stats);
        return stats;
    }

    /// <summary>Perform clock synchronization with AxioForce devices.</summary>
    public bool SynchronizeClock()
    {
        return _clockSync?.Synchronize() ?? false;
    }

    /// <summary>
    /// Background loop that periodically re-syncs the clock to keep the offset
    /// fresh against drift. Waits one interval before its first cycle, then runs every
    /// <see cref="PeriodicSyncIntervalSeconds"/> seconds.
    /// </summary>
    private Task RunPeriodicSyncAsync(CancellationToken token) => RunPeriodicSyncLoopAsync(
        TimeSpan.FromSeconds(PeriodicSyncIntervalSeconds),
        _timeProvider,
        ct =>
        {
            // Paused devices are left out of this cycle's sync and freshness check. The freshness
            // monitor keeps state for every running device, paused or not.
            var streamingDevices = _runningDevices.Keys.Where(d => !_pausedDevices.ContainsKey(d)).ToArray();
            // Devices that are no longer running are dropped from the freshness monitor, whether
            // or not clock sync exists.
            _freshnessMonitor.Retain(_runningDevices.Keys.ToArray());
            if (_clockSync == null)
                return Task.CompletedTask;

            _periodicSyncScheduler.StartCycle(streamingDevices, ct);
            CheckSyncFreshness(streamingDevices);
            return Task.CompletedTask;
        }, token);

    // Waits before each startup-sync attempt. A busy-skipped attempt retries after the first delay.
    private static readonly TimeSpan[] StartupSyncDelays =
    {
        TimeSpan.FromSeconds(1),
        TimeSpan.FromSeconds(2),
        TimeSpan.FromSeconds(3),
        TimeSpan.FromSeconds(5),
    };

    internal const int MaxStartupSyncBusySkips = 10;

    // ── Clock-sync freshness canary ───────────────────────────────────────────
    // Logs once per stale episode rather than once per missed round.
    private readonly ClockSyncFreshnessMonitor _freshnessMonitor =
        new(SyncStaleAfter, SyncStaleRepeatEvery);

    // Devices streaming for less than this are not checked yet.
    internal static readonly TimeSpan SyncFreshnessGrace = TimeSpan.FromSeconds(60);

    private static readonly TimeSpan SyncStaleAfter = TimeSpan.FromSeconds(150);

    // Repeat window for a continuing episode
    private static readonly TimeSpan SyncStaleRepeatEvery = TimeSpan.FromMinutes(10);

    /// <summary>
    /// Test seam for the startup sync-retry logic. Runs one attempt per delay; the loop
    /// stops as soon as an attempt returns <see cref="ClockSyncRoundOutcome.Succeeded"/>.
    /// A busy-skipped attempt (see <see cref="ClockSyncRoundOutcome.Skipped"/>) retries
    /// after the first delay without counting as an attempt, up to
    /// <see cref="MaxStartupSyncBusySkips"/> times. Aborts if the device stops.
    /// </summary>
    internal static async Task<StartupSyncResult> RunStartupSyncAsync(
        IReadOnlyList<TimeSpan> delays,
        Func<TimeSpan, CancellationToken, Task> wait,
        Func<bool> isRunning,
        Func<ClockSyncRoundOutcome> attempt,
        CancellationToken token)
    {
        var attempts = 0;
        var busySkips = 0;
        var anyRan = false;
        // A Skipped outcome does not use up an attempt while fewer than MaxStartupSyncBusySkips
        // have happened. It waits delays[0] again. Once the skip budget is spent, a Skipped
        // outcome counts as a normal attempt.
        var delay = delays[0];
        while (attempts < delays.Count)
        {
            await wait(delay, token).ConfigureAwait(false);
            // If the device stops during a wait, the result is aborted, carrying the attempts
            // counted so far.
            if (!isRunning()) return new StartupSyncResult(false, true, attempts, busySkips, anyRan);

            var outcome = attempt();
            if (outcome == ClockSyncRoundOutcome.Succeeded)
                return new StartupSyncResult(true, false, attempts + 1, busySkips, true);
            // AnyRan tells a plate that was paused the whole time, and never ran a round, apart
            // from a real failure.
            anyRan |= outcome != ClockSyncRoundOutcome.Skipped;
            if (outcome == ClockSyncRoundOutcome.Skipped && busySkips < MaxStartupSyncBusySkips)
            {
                ++busySkips;
                delay = delays[0];
            }
            else
            {
                ++attempts;
                // The final attempt has no next delay, so the loop exits through the while
                // condition.
                if (attempts < delays.Count)
                    delay = delays[attempts];
            }
        }

        return new StartupSyncResult(
            Synced: false,
            Aborted: false,
            Attempts: attempts,
            BusySkips: busySkips,
            AnyRan: anyRan);
    }

    /// <summary>Outcome of <see cref="RunStartupSyncAsync"/>.</summary>
    internal readonly record struct StartupSyncResult(
        bool Synced,
        bool Aborted,
        int Attempts,
        int BusySkips,
        bool AnyRan = false);

    private bool IsStreaming(string deviceName)
    {
        return _runningDevices.ContainsKey(deviceName) && !_pausedDevices.ContainsKey(deviceName);
    }

    private void CheckSyncFreshness(IReadOnlyCollection<string> streamingDevices)
    {
        if (_clockSync?.Strategy is not NtpClockSyncStrategy strategy)
            return;

        foreach (var deviceName in streamingDevices)
        {
            TimeSpan? sinceStreaming = _streamingSince.TryGetValue(deviceName, out var since)
                ? _timeProvider.GetElapsedTime(since)
                : null;
            var snapshot = strategy.GetDeviceSyncSnapshot(deviceName);
            CheckSyncFreshness(_freshnessMonitor, deviceName, sinceStreaming, snapshot?.SinceLastSync, snapshot?.LastSyncClockTicks);
        }
    }

    /// <summary>
    /// Test seam for the <see cref="SyncFreshnessGrace"/> check: returns without
    /// touching the monitor while <paramref name="sinceStreaming"/> is still inside
    /// the grace window, evaluates <paramref name="sinceLastAcceptedSync"/> only
    /// once the device has been streaming longer than it.
    /// </summary>
    internal static void CheckSyncFreshness(
        ClockSyncFreshnessMonitor monitor,
        string deviceName,
        TimeSpan? sinceStreaming,
        TimeSpan? sinceLastAcceptedSync,
        long? lastAcceptedSyncId = null)
    {
        // A null sinceStreaming, with no recorded start, skips the grace check and is evaluated at
        // once.
        if (sinceStreaming is { } streaming
            && streaming < SyncFreshnessGrace)
            return;

        monitor.Check(deviceName, sinceLastAcceptedSync, lastAcceptedSyncId);
    }

    /// <summary>
    /// Test seam for the periodic sync scheduler: waits one <paramref name="interval"/>,
    /// then runs a cycle, repeating. The first failure of a run is logged as a warning,
    /// later consecutive failures at debug level; a successful cycle resets the run.
    /// The loop only stops when cancelled.
    /// </summary>
    internal static async Task RunPeriodicSyncLoopAsync(
        TimeSpan interval,
        TimeProvider timeProvider,
        Func<CancellationToken, Task> runCycleAsync,
        CancellationToken token)
    {
        var consecutiveFailures = 0;
        while (!token.IsCancellationRequested)
        {
            try
            {
                // The first cycle runs only after one full interval, so startup sync has time to
                // go first.
                await Task.Delay(interval, timeProvider, token).ConfigureAwait(false);
                await runCycleAsync(token).ConfigureAwait(false);
                consecutiveFailures = 0;
            }
            catch (OperationCanceledException) when (token.IsCancellationRequested)
            {
                break;
            }
            catch (Exception ex)
            {
                consecutiveFailures++;
                // Only the first failure of a run is a warning, and continue skips the debug line
                // for it. Later failures log at debug until a cycle succeeds.
                if (consecutiveFailures == 1)
                {
                    Log.Collect.Warn(ex, "A periodic NTP sync round failed; the next round runs on schedule.");
                    continue;
                }
                Log.Collect.Debug(ex, "A periodic NTP sync round failed again.");
            }
        }
    }

    /// <summary>Refresh the device list.</summary>
    public void RefreshDevices()
    {
        // A fresh discovery pass lets abandoned plates come back as soon as they are listed.
        lock (_deviceListGate)
        {
            // Every abandoned plate is set to Gone before the refresh so any listing brings it
            // back. This happens even when not initialized or already disposed.
            foreach (var port in _abandonedDevices.Keys.ToArray())
                _abandonedDevices[port] = AbandonedPlate.Gone;
        }

        if (!_isInitialized || Volatile.Read(ref _isDisposed) == 1) return;
        AxioForceWrapperApi.wrapper_refresh_devices();
    }

    /// <summary>
    /// Moves the raw offset into the signed 32-bit microsecond range by whole uint32
    /// wraps, returning the corrected offset and the shift it applied.
    /// </summary>
    internal static (long CorrectedOffsetUs, long ShiftUs) ApplyUint32WrapCorrection(long rawOffset)
    {
        // Walks the offset into the window [-2^31, 2^31] µs one 2^32 µs wrap at a time. For
        // example, a raw offset of 4294967000 µs becomes -296 µs, and the returned shift is
        // -4294967296.
        var left = rawOffset;
        while (left < -2147483648L)
            left += Uint32Us;
        while (left > 2147483648L)
            left -= Uint32Us;
        return (left, left - rawOffset);
    }

    private static NtpClockSyncStrategy.SdkSyncResult? WrapperSdkSyncFunc(string deviceName)
    {
        var ok = AxioForceWrapperApi.wrapper_request_clock_sync(
            deviceName,
            out var t1, out var t2, out var t3, out var t4,
            out var timeOffsetUs, out var rttUs);

        if (!ok)
            return null;

        // This is the standard NTP round trip: total elapsed time on the host minus the device's
        // processing time. For example, T1=0, T2=500, T3=520, T4=1100 gives 1100-20 = 1080 µs.
        var rttComputed = (t4 - t1) - (t3 - t2);
        var delta = rttComputed - rttUs;
        // Only a gap of more than 100 µs between the computed RTT and the SDK's RTT is logged. The
        // SDK value is the one passed on.
        if (Math.Abs(delta) > 100)
        {
            Log.Collect.Warn($"NTP RTT mismatch [{deviceName}]: SDK reports {rttUs}µs, " +
                             $"(T4-T1)-(T3-T2) = {rttComputed}µs, delta {delta}µs");
        }

        // The SDK offset can be off by whole uint32 microsecond wraps. T2 and T3 get the same
        // shift so the four timestamps stay consistent with the corrected offset.
        var (left, shift) = ApplyUint32WrapCorrection(timeOffsetUs);

        return new NtpClockSyncStrategy.SdkSyncResult(t1, t2 + shift, t3 + shift, t4, left, rttUs);
    }

    // Invoked from the native device discovery thread.
    private void OnDeviceDiscovery(IntPtr devicesPtr, nuint count, IntPtr userData)
    {
        try
        {
            if (Volatile.Read(ref _isDisposed) == 1) return;

            var devices = new List<DeviceInfo>();

            if (count > 0 && devicesPtr != IntPtr.Zero)
            {
                var structSize = Marshal.SizeOf<AxioForceWrapperApi.WrapperDeviceInfo>();

                for (nuint i = 0; i < count; i++)
                {
                    // The byte offset is computed with an int cast, which assumes count times
                    // structSize fits in an int.
                    var itemPtr = devicesPtr + ((int)i * structSize);
                    var devInfo = Marshal.PtrToStructure<AxioForceWrapperApi.WrapperDeviceInfo>(itemPtr);

                    if (!string.IsNullOrEmpty(devInfo.Id))
                    {
                        var deviceInfoC = new DeviceInfoC
                        {
                            Port = devInfo.Id, // Stable identifier across field resets
                            Id = devInfo.Id,
                            Type = "AxioForce",
                            State = devInfo.State,
                            // A sensor count of 0 is reported as 1.
                            SensorCount = devInfo.SensorCount > 0 ? devInfo.SensorCount : 1
                        };
                        devices.Add(new DeviceInfo(deviceInfoC));
                    }
                }
            }

            // Filters are set only for devices that ApplyDiscoveredDevices lets through, not for
            // abandoned plates it hides.
            foreach (var device in ApplyDiscoveredDevices(devices))
            {
                // Set the filter as soon as the device is visible, before any start.
                if (!string.IsNullOrEmpty(device.Port))
                    ConfigureDeviceFilter(device.Port);
            }

            Log.Collect.Debug($"AxioForce native wrapper: {count} devices discovered.");
        }
        catch (Exception ex)
        {
            Log.Collect.Error(ex, "Error processing device discovery callback.");
        }
    }

    // Split out so the abandon/reconnect lifecycle can be tested without the native
    // discovery callback. Returns the devices that are listed as visible.
    //
    // For an abandoned plate:
    // - Gone (not listed since it was abandoned): let back in on any listing.
    // - AnyWorkingListing / RecoveryListedInError: let back in on a listing that is not in error.
    // - Recovery: stays hidden; a listing in error moves it to RecoveryListedInError.
    // A plate that comes back is marked struck until its data flows again.
    // Abandoned plates missing from the listing are marked Gone.
    internal List<DeviceInfo> ApplyDiscoveredDevices(IReadOnlyList<DeviceInfo> devices)
    {
        lock (_deviceListGate)
        {
            var visible = new List<DeviceInfo>(devices.Count);

            foreach (var device in devices)
            {
                if (_abandonedDevices.TryGetValue(device.Port, out var plate))
                {
                    var listingInError = device.State == DeviceStateC.Error;
                    var keep = plate switch
                    {
                        AbandonedPlate.Gone => true,
                        AbandonedPlate.AnyWorkingListing or AbandonedPlate.RecoveryListedInError => !listingInError,
                        _ => false
                    };

                    if (!keep)
                    {
                        // Only Recovery moves on a listing in error. It advances to
                        // RecoveryListedInError, and a later listing without error lets it back
                        // in.
                        if (plate == AbandonedPlate.Recovery && listingInError)
                            _abandonedDevices[device.Port] = AbandonedPlate.RecoveryListedInError;
                        continue;
                    }

                    _abandonedDevices.Remove(device.Port);
                    // A returning plate stays struck until OnForceDataFrom sees its first sample.
                    // If it is abandoned again while struck, it goes into Recovery.
                    if (_struckDevices.Add(device.Port))
                        Volatile.Write(ref _struckDeviceCount, _struckDevices.Count);
                    Log.Collect.Info($"AxioForce plate '{device.Port}' is back (state {device.State}).");
                }

                visible.Add(device);
            }

            // Any abandoned plate missing from this listing becomes Gone, so its next listing
            // brings it back whatever its state.
            foreach (var port in _abandonedDevices.Keys.ToArray())
            {
                if (!devices.Any(d => string.Equals(d.Port, port, StringComparison.Ordinal)))
                    _abandonedDevices[port] = AbandonedPlate.Gone;
            }

            // EditDiff uses the comparer, so only changed, added or removed devices are emitted to
            // subscribers.
            _devicesCache.EditDiff(visible, DeviceInfoEqualityComparer.Instance);
            return visible;
        }
    }

    internal void HandleError(ErrorEvent error)
    {
        // Subscribers see the error before the plate is abandoned.
        _errorSubject.OnNext(error);

        // 1003: device disconnected
        if (error.ErrorCode == 1003
            && !string.IsNullOrEmpty(error.DeviceName))
        {
            AbandonDevice(error.DeviceName);
        }
    }

    // Drops a disconnected plate from the device list and clears its running, paused,
    // streaming and clock-sync-attempt state until it is reconnected.
    private void AbandonDevice(string deviceName)
    {
        lock (_deviceListGate)
        {
            _runningDevices.TryRemove(deviceName, out _);
            _pausedDevices.TryRemove(deviceName, out _);
            _streamingSince.TryRemove(deviceName, out _);
            _ntpAttemptCompleted.TryRemove(deviceName, out _);
            var wasStruck = _struckDevices.Remove(deviceName);
            Volatile.Write(ref _struckDeviceCount, _struckDevices.Count);
            // A plate that dropped again before any data flowed since its last return goes into
            // Recovery, which is stricter. Otherwise it comes back on any listing that is not in
            // error. TryAdd keeps an existing abandoned state.
            _abandonedDevices.TryAdd(deviceName, wasStruck
                ? AbandonedPlate.Recovery
                : AbandonedPlate.AnyWorkingListing);
            // This is removed under the same lock as ApplyDiscoveredDevices, so a discovery pass
            // cannot put the plate back in between.
            _devicesCache.RemoveKey(deviceName);
        }

        Log.Collect.Info($"AxioForce plate '{deviceName}' removed from the device list until it is reconnected.");
    }

    private void OnForceDataFrom(string deviceName)
    {
        lock (_deviceListGate)
        {
            if (_struckDevices.Remove(deviceName))
                Volatile.Write(ref _struckDeviceCount, _struckDevices.Count);
        }
    }

    // Exposed for tests only.
    internal bool IsDeviceRunning(string deviceName) => _runningDevices.ContainsKey(deviceName);
    /// <summary>
    /// Adds the name to the running set only. No native start and no sync happen.
    /// </summary>
    internal void MarkDeviceRunningForTest(string deviceName) => _runningDevices[deviceName] = true;

    private void OnError(IntPtr errorPtr, IntPtr userData)
    {
        try
        {
            if (Volatile.Read(ref _isDisposed) == 1 || errorPtr == IntPtr.Zero) return;

            var error = Marshal.PtrToStructure<AxioForceWrapperApi.WrapperErrorInfo>(errorPtr);

            var errorEvent = new ErrorEvent(
                string.IsNullOrEmpty(error.DeviceName) ? null : error.DeviceName,
                error.ErrorCode,
                error.ErrorMessage,
                error.Timestamp,
                error.Severity);

            HandleError(errorEvent);
            // Surface SDK-reported device state changes and diagnostics in the application log.
            var source = errorEvent.DeviceName ?? "system";
            var severity = string.IsNullOrWhiteSpace(errorEvent.Severity) ? "error" : errorEvent.Severity;
            var reason = string.IsNullOrWhiteSpace(errorEvent.Message) ? "(no message)" : errorEvent.Message;
            var line = $"AxioForce SDK {severity} [{source}] code={errorEvent.ErrorCode}: {reason}";
            // Only severity "error", in any letter case, logs as a warning. Every other severity
            // logs at info.
            if (severity.Equals("error", StringComparison.OrdinalIgnoreCase))
                Log.Collect.Warn(line);
            else
                Log.Collect.Info(line);
        }
        catch (Exception ex)
        {
            Log.Collect.Error(ex, "Error processing AxioForce SDK error callback.");
        }
    }

    /// <summary>Dispose native wrapper and stop all running devices.</summary>
    public void Dispose()
    {
        // The exchange makes Dispose run once. Callbacks check the same flag and ignore native
        // events from then on.
        if (Interlocked.Exchange(ref _isDisposed, 1) == 1)
            return;

        // Stop polling thread first
        _pollingCts?.Cancel();
        // Joins with a 2 s cap. A poll thread stuck in a native call is left behind, and shutdown
        // continues.
        try { _pollingThread?.Join(TimeSpan.FromSeconds(2)); }
        catch { /* ignore */ }

        // Wait for the periodic sync work to observe the cancelled token before
        // wrapper_shutdown() invalidates the native state it reads.
        try
        {
            var periodicSync = _periodicSyncTask ?? Task.CompletedTask;
            // Sync rounds already in flight are given up to 2 s to finish before native shutdown.
            Task.WhenAll(periodicSync, _periodicSyncScheduler.RoundsInFlight)
                .Wait(TimeSpan.FromSeconds(2));
        }
        catch { /* ignore */ }
        _periodicSyncScheduler.Dispose();

        // Stop all devices.
        try
        {
            if (_isInitialized)
            {
                // Plates are stopped before wrapper_shutdown. Paused and other per-device maps are
                // not cleared here.
                foreach (var deviceName in _runningDevices.Keys)
                {
                    AxioForceWrapperApi.wrapper_stop_device(deviceName);
                }
                _runningDevices.Clear();
            }
        }
        catch (Exception ex)
        {
            Log.Collect.Warn(ex, "Error disposing AxioForce native wrapper.");
        }
        finally
        {
            // Shutdown wrapper runtime
            try
            {
                if (_isInitialized)
                {
                    AxioForceWrapperApi.wrapper_shutdown();
                }
            }
            catch (Exception ex)
            {
                Log.Collect.Warn(ex, "Error shutting down AxioForce native wrapper.");
            }

            // Cleanup sync instance
            _clockSync?.Dispose();
            _statusMonitor.Dispose();

            // Dispose CancellationTokenSource after the native DLL is shut down
            _pollingCts?.Dispose();
            (_dataSubject as IDisposable)?.Dispose();
            (_errorSubject as IDisposable)?.Dispose();
            _devicesCache.Dispose();
            // This frees the pinned callback handles last, after native shutdown, so the native
            // side no longer holds the delegates.
            _disposables.Dispose();
        }
    }

    /// <summary>
    /// The states of an abandoned plate. See ApplyDiscoveredDevices for the listing each one needs
    /// before the plate comes back.
    /// </summary>
    private enum AbandonedPlate
    {
        AnyWorkingListing = 0,
        Recovery = 1,
        RecoveryListedInError = 2,
        Gone = 3,
    }
}
