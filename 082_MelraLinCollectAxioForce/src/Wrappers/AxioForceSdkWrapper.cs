using System.Collections.Concurrent;
using System.Reactive.Disposables;
using System.Reactive.Linq;
using System.Reactive.Subjects;
using System.Runtime.InteropServices;
using System.Threading.Channels;
using DynamicData;
using MelraLin.Collect.AxioForce.PInvoke;
using MelraLin.Collect.AxioForce.Wrappers.ClockSync;
using TelnoRen.Utilities.Time;
using Log = MotionCatalyst.Logging.Log;

namespace MelraLin.Collect.AxioForce.Wrappers;

public sealed class AxioForceSdkWrapper : IDisposable
{
    private readonly IObservableList<DeviceInfo> _devicesListObservable;
    private readonly SourceList<DeviceInfo> _devicesList = new();
    private readonly ISubject<DataEvent> _dataSubject = Subject.Synchronize(new Subject<DataEvent>());
    private readonly ISubject<ErrorEvent> _errorSubject = Subject.Synchronize(new Subject<ErrorEvent>());
    private readonly CompositeDisposable _disposables = new();

    // Off-thread processing (data consumer thread)
    private AxioForceDataQueue? _dataQueue;
    private CancellationTokenSource? _dataConsumerCts;
    private Task? _dataConsumerTask;

    // Clock and timing
    private readonly IPrecisionClockFactory _clockFactory;
    private readonly ClockSyncMethod _clockSyncMethod;
    private readonly bool _useBatchedProcessing;
    private readonly bool _debugLogging;

    // Native callback delegates (prevent GC collection while native code holds the pointer)
    private readonly AxioForceApi.DeviceDiscoveryCallbackC _deviceCallback;
    private readonly AxioForceApi.ErrorCallbackC _errorCallback;

    // Listener handles for unregistration
    private nuint _dataListenerHandle;
    private nuint _errorListenerHandle;
    private DateTime _lastOffsetCaptureTime = DateTime.MinValue;
    private static readonly TimeSpan OffsetRecaptureInterval = TimeSpan.FromSeconds(30);
    private static readonly TimeSpan ResetCooldownPeriod = TimeSpan.FromSeconds(5);
    private DateTime _lastResetTime = DateTime.MinValue;

    private readonly ConcurrentDictionary<long, string> _deviceNameCache = new();
    private readonly ConcurrentDictionary<string, bool> _runningDevices = new();
    private readonly ConcurrentDictionary<string, bool> _filterConfigured = new();
    private readonly ConcurrentDictionary<string, bool> _ntpAttemptCompleted = new();

    private AxioForceClockSync? _clockSync;
    private IPrecisionClock? _systemClock;

    private volatile bool _isInitialized;
    private int _isDisposed;

    private const int MaxDeviceNameLength = 256;

    // No-op callback registered during disposal so the native side keeps a valid function pointer
    private static readonly AxioForceApi.DeviceDiscoveryCallbackC NoOpDeviceCallback =
        static (_, _, _) => { };

    /// <summary>
    /// Initializes a new instance of the <see cref="AxioForceSdkWrapper"/> class.
    /// </summary>
    /// <param name="clockFactory">Factory for creating shared precision clocks across all devices.</param>
    /// <param name="clockSyncMethod">Clock synchronization method to use.</param>
    /// <param name="useBatchedProcessing">Use batched collection instead of individual callbacks.</param>
    /// <param name="debugLogging">Enable verbose SDK-internal logging (waveform counts, queue sizes, delivery rates).</param>
    public AxioForceSdkWrapper(
        IPrecisionClockFactory clockFactory,
        ClockSyncMethod clockSyncMethod = ClockSyncMethod.NtpSync,
        bool useBatchedProcessing = false,
        bool debugLogging = false)
    {
        _clockFactory = clockFactory ?? throw new ArgumentNullException(nameof(clockFactory));
        _clockSyncMethod = clockSyncMethod;
        _useBatchedProcessing = useBatchedProcessing;
        _debugLogging = debugLogging;

        // Pin native callback delegates for the wrapper's lifetime, preventing GC collection
        // while native code still holds function pointers.
        _deviceCallback = OnDeviceDiscovery;
        _errorCallback = OnErrorEvent;

        // The handles are kept only in the disposal closure below and freed in the last disposal
        // step, after the native side has been shut down.
        var deviceCallbackHandle = GCHandle.Alloc(_deviceCallback);
        var errorCallbackHandle = GCHandle.Alloc(_errorCallback);

        _devicesListObservable = _devicesList.AsObservableList();

        // This runs in _disposables.Dispose, which Dispose calls last, after shutdown and cleanup,
        // so the delegates stay alive while native code may still call them.
        _disposables.Add(Disposable.Create(() =>
        {
            if (deviceCallbackHandle.IsAllocated) deviceCallbackHandle.Free();
            if (errorCallbackHandle.IsAllocated) errorCallbackHandle.Free();
        }));
    }

    #region Public Properties

    public IObservableList<DeviceInfo> Devices => _devicesListObservable;

    public IObservable<DataEvent> DataStream => _dataSubject.AsObservable();

    /// <summary>
    /// The queue receiving raw data events from the native fast listener.
    /// </summary>
    internal AxioForceDataQueue? DataQueue => _dataQueue;

    public IObservable<ErrorEvent> ErrorStream => _errorSubject.AsObservable();

    public bool IsInitialized => _isInitialized;

    public AxioForceClockSync? ClockSync => _clockSync;

    #endregion

    #region Public Methods

    /// <summary>
    /// Initializes the AxioForce SDK.
    /// </summary>
    /// <param name="storagePath">Optional directory for storage.</param>
    /// <param name="apiKey">Optional API key for production.</param>
    /// <returns>True if successful, false otherwise.</returns>
    public unsafe bool Initialize(string? storagePath = null, string? apiKey = "")
    {
        if (_isInitialized) return true;

        // Build SDK config
        var logLevel = _debugLogging ? "debug" : "info";
        var resolvedStoragePath = string.IsNullOrEmpty(storagePath) ? "" : storagePath;
        var resolvedConfigPath = AxioForceSdkConfig.BuildJson(logLevel, _useBatchedProcessing);

        if (!string.IsNullOrEmpty(storagePath))
        {
            EnsureConfigFileExists(storagePath, logLevel, _useBatchedProcessing);
        }

        // The config travels as inline JSON; the file written above holds the same content for the
        // SDK to find in the storage path.
        if (!AxioForceApi.axf_api_initialize(apiKey, resolvedStoragePath, logLevel, resolvedConfigPath))
        {
            Log.Collect.Error("Failed to initialize AxioForce SDK.");
            
            // Explicit cleanup
            try { AxioForceApi.axf_api_shutdown(); } catch { }
            try { AxioForceApi.axf_api_cleanup(); } catch { }
            
            return false;
        }

        try
        {
            // Callbacks are registered before the queue exists, so a discovery or error callback
            // may arrive while the data path is still being set up.
            AxioForceApi.axf_api_register_device_callback(_deviceCallback, (nint)0);
            _errorListenerHandle = AxioForceApi.axf_api_register_error_listener(_errorCallback, (nint)0);

            // The data listener is registered only after the queue exists, because the fast native
            // listener writes straight into it.
            _dataQueue = new AxioForceDataQueue(10000);
            _dataListenerHandle = AxioForceApi.axf_api_register_data_listener_fast(AxioForceDataQueue.CallbackFunctionPointer, (nint)0);

            _dataConsumerCts = new CancellationTokenSource();
            // The task captures the token from the field, and that field is set just above, before
            // the task starts.
            _dataConsumerTask = Task.Run(() => ConsumeDataEventsAsync(_dataConsumerCts.Token));

            // Clock sync for NTP mode (none for ArrivalTicks, which keeps the arrival time)
            if (_clockSyncMethod != ClockSyncMethod.ArrivalTicks)
            {
                _systemClock = _clockFactory.CreateClock(true);
                _clockSync = new AxioForceClockSync(_systemClock, _clockSyncMethod, null);
                _disposables.Add((IDisposable)_systemClock);
            }
            Log.Collect.Info($"AxioForce clock sync mode: {_clockSyncMethod}");

            // This is set before the version query, which is only informational, so a missing
            // version entry point cannot fail initialization.
            _isInitialized = true;

            var sdkVersion = "unknown";
            try
            {
                var versionBuffer = new System.Text.StringBuilder(MaxDeviceNameLength);
                // The version buffer reuses the name length limit of 256 characters.
                if (AxioForceApi.axf_api_get_version_info(versionBuffer, (nuint)MaxDeviceNameLength))
                    sdkVersion = versionBuffer.ToString();
            }
            catch (EntryPointNotFoundException) { }
            Log.Collect.Info($"AxioForce SDK initialized successfully (version: {sdkVersion}, clockSync={_clockSyncMethod}, batching={_useBatchedProcessing}, debug={_debugLogging}).");

            return true;
        }
        catch (Exception ex)
        {
            try { AxioForceApi.axf_api_shutdown(); } catch { }
            try { AxioForceApi.axf_api_cleanup(); } catch { }
            Log.Collect.Error(ex, "Failed to initialize AxioForce SDK.");
            return false;
        }
    }

    // Async consumer: reads raw events from the native queue channel, resolves device names,
    // converts the timebase, normalizes forces and publishes to the public observable.
    private async Task ConsumeDataEventsAsync(CancellationToken cancellationToken)
    {
        if (_dataQueue == null) return;

        try
        {
            await foreach (var ev in _dataQueue.Reader.ReadAllAsync(cancellationToken))
            {
                try
                {
                    var devName = GetDeviceNameFromHash(ev.DeviceNameHash);
                    var rawForces = NormalizeAxioForceToTorbetroV2(ev.Fx, ev.Fy, ev.Fz, ev.Mx, ev.My, ev.Mz);

                    // Raw device timestamp is µs counter
                    var hostTimestamp = _clockSync?.TryConvertToSystemTime(devName, ev.TimestampMicros)
                        ?? TimeSpan.FromSeconds((double)ev.ArrivalTicks / System.Diagnostics.Stopwatch.Frequency);

                    // Subtract the filter group delay
                    hostTimestamp -= AxioForceNativeWrapper.FilterGroupDelay;

                    // Build public DataEvent from rest of native struct + converted time + normalized vector
                    var normalizedEvent = new DataEvent(
                        devName,
                        rawForces,
                        hostTimestamp,
                        ev.SensorCount,
                        ev.InternalData);

                    // Errors are caught per event, so one bad event is logged and the loop keeps
                    // reading the queue instead of ending the consumer task.
                    _dataSubject.OnNext(normalizedEvent);
                }
                catch (Exception ex)
                {
                    Log.Collect.Error(ex, "Error processing data event from queue.");
                }
            }
        }
        catch (OperationCanceledException) 
        {
            // Expected during wrapper shutdown — no action needed.
        }
        catch (Exception ex)
        { 
            Log.Collect.Error(ex, "Data consumer task failed unexpectedly."); 
        }
    }

    private string GetDeviceNameFromHash(long hash)
    {
        if (_deviceNameCache.TryGetValue(hash, out var name)) return name;
        
        // An unknown hash gets a stable placeholder, for example "device_00000000000000FF" for
        // hash 255, and it stays cached until a discovery callback overwrites that hash with the
        // real id.
        var deviceName = $"device_{hash:X16}";
        _deviceNameCache.TryAdd(hash, deviceName);
        return deviceName;
    }

    /// <summary>
    /// Synchronizes the system clock with all AxioForce streaming devices.
    /// Should be called before starting devices to ensure accurate timestamps.
    /// </summary>
    /// <returns>True if clock sync succeeded or clock sync is disabled, false otherwise.</returns>
    public bool SynchronizeClock()
    {
        ThrowIfDisposed();
        ThrowIfNotInitialized();

        if (_clockSync == null)
            return true; // Clock sync disabled, assume success

        return _clockSync.Synchronize();
    }

    /// <summary>
    /// Backward-compatible convenience method that delegates to SynchronizeClock.
    /// New code should call SynchronizeClock() directly.
    /// </summary>
    /// <param name="referenceTimeMicros">Deprecated. Ignored. Use SynchronizeClock() instead.</param>
    /// <returns>True if clock sync succeeded, false otherwise.</returns>
    [Obsolete("Use SynchronizeClock() for clock calibration instead of SetReferenceTime.")]
    public bool SetReferenceTime(ulong referenceTimeMicros = ulong.MaxValue) => SynchronizeClock();

    /// <summary>
    /// Connects to a simulator device (for testing without hardware).
    /// </summary>
    /// <param name="csvFilePath">Path to CSV fixture file (optional, uses default if null).</param>
    /// <returns>True if successful, false otherwise.</returns>
    public bool ConnectSimulator(string? csvFilePath = null)
    {
        ThrowIfDisposed();
        ThrowIfNotInitialized();
        return AxioForceApi.axf_api_connect_simulator_device(csvFilePath);
    }

    /// <summary>
    /// Starts streaming from the specified device, or resumes it if it is paused.
    /// </summary>
    public bool StartDevice(string deviceName)
    {
        ThrowIfDisposed();
        ThrowIfNotInitialized();

        // Reset session tracking when the last capture is older than 30s and no reset happened in the last 5s
        var now = DateTime.UtcNow;
        // While _lastOffsetCaptureTime is still MinValue, the first start always counts as stale
        // and resets both timestamps.
        var offsetAge = now - _lastOffsetCaptureTime;
        var shouldRecapture = offsetAge > OffsetRecaptureInterval
            && (now - _lastResetTime) > ResetCooldownPeriod;

        if (shouldRecapture)
        {
            ResetInterDeviceOffsets();
        }

        // TryAdd decides between a first start and a resume, so two concurrent starts of one
        // device send only one start call to the SDK.
        if (_runningDevices.TryAdd(deviceName, true))
        {
            ConfigureDeviceFilter(deviceName);
            // The filter is configured before start; ConfigureDeviceFilter returns at once if
            // discovery already configured this device.
            if (!AxioForceApi.axf_api_start_device(deviceName))
            {
                // The entry is removed on failure so a later StartDevice tries a fresh start again
                // rather than a resume.
                _runningDevices.TryRemove(deviceName, out _);
                return false;
            }
            Log.Collect.Debug($"AxioForce device '{deviceName}' started via SDK.");

            // Start NTP clock sync in background (non-blocking).
            if (_clockSyncMethod == ClockSyncMethod.NtpSync && _clockSync != null)
            {
                // The sync uses the consumer token, so Dispose cancels pending NTP syncs along
                // with the consumer.
                var token = _dataConsumerCts?.Token ?? CancellationToken.None;
                Task.Run(() =>
                {
                    try
                    {
                        var result = _clockSync.RequestNtpSync(deviceName, token);
                        if (result) Log.Collect.Info($"Clock sync completed for '{deviceName}'.");
                        else if (!token.IsCancellationRequested)
                            Log.Collect.Warn($"Clock sync failed for '{deviceName}'.");
                    }
                    finally
                    {
                        // Mark NTP attempt complete regardless of outcome so UI doesn't hang
                        _ntpAttemptCompleted.TryAdd(deviceName, true);
                    }
                }, token).ContinueWith(t =>
                {
                    // This continuation only runs on fault, so a canceled or completed sync is not
                    // logged here.
                    Log.Collect.Error(t.Exception!, "Unhandled exception in clock sync task.");
                }, TaskContinuationOptions.OnlyOnFaulted);
            }
            else
            {
                // No NTP sync — mark as ready immediately
                _ntpAttemptCompleted.TryAdd(deviceName, true);
            }

            return true;
        }

        // A device already tracked as running is resumed only if the SDK reports it paused;
        // otherwise the call does nothing and returns true.
        if (AxioForceApi.axf_api_is_device_paused(deviceName))
        {
            if (!AxioForceApi.axf_api_resume_device(deviceName))
            {
                Log.Collect.Warn($"AxioForce device '{deviceName}' failed to resume.");
                return false;
            }

            Log.Collect.Debug($"AxioForce device '{deviceName}' resumed via SDK.");
            return true;
        }

        Log.Collect.Debug($"AxioForce device '{deviceName}' already running.");
        return true;
    }

    private void ConfigureDeviceFilter(string deviceName)
    {
        // TryAdd makes configuration run once per device name for the wrapper's lifetime, even
        // across stop and start.
        if (!_filterConfigured.TryAdd(deviceName, true)) return;
        // Gaussian filter, window=11, configured once per device.
        AxioForceApi.axf_api_set_device_filter_type(deviceName, "gaussian");
        AxioForceApi.axf_api_set_device_filter_window(deviceName, (nuint)11);
        Log.Collect.Debug($"AxioForce '{deviceName}' SDK filter: type=gaussian, window=11.");
    }

    /// <summary>
    /// Returns true once the first NTP clock sync attempt has completed for this device.
    /// Use this to gate "device ready" UI state without blocking data collection.
    /// </summary>
    public bool IsDeviceReady(string deviceName) => _ntpAttemptCompleted.ContainsKey(deviceName);

    /// <summary>
    /// Normalizes raw Axio device forces to Torbetro V2 model orientation.
    /// </summary>
    /// <param name="fx">Raw device Fx (Newtons).</param>
    /// <param name="fy">Raw device Fy (Newtons).</param>
    /// <param name="fz">Raw device Fz (Newtons).</param>
    /// <param name="mx">Raw device Mx (Newton-meters).</param>
    /// <param name="my">Raw device My (Newton-meters).</param>
    /// <param name="mz">Raw device Mz (Newton-meters).</param>
    /// <returns>A normalized force vector compatible with the V2 model.</returns>
    public static ForceValues NormalizeAxioForceToTorbetroV2(float fx, float fy, float fz, float mx, float my, float mz)
    {
        //   Device_X -> Model FY
        //   Device_Y -> Model FX
        //   Device_Z -> Model FZ
        //   torque axes swapped identically
        return new ForceValues { Fx = fy, Fy = fx, Fz = fz, Mx = my, My = mx, Mz = mz };
    }

    /// <summary>
    /// Resets the capture session tracking timestamps.
    /// </summary>
    private void ResetInterDeviceOffsets()
    {
        var now = DateTime.UtcNow;
        _lastResetTime = now;
        _lastOffsetCaptureTime = now;
        Log.Collect.Info("AxioForce capture session tracking reset.");
    }

    /// <summary>
    /// Stops streaming from the specified device.
    /// </summary>
    public bool StopDevice(string deviceName)
    {
        ThrowIfDisposed();
        ThrowIfNotInitialized();

        // Try to pause first (SDK-native, preserves state)
        if (AxioForceApi.axf_api_pause_device(deviceName))
        {
            Log.Collect.Debug($"AxioForce device '{deviceName}' paused.");
            return true;
        }

        // Fall back to full stop if pause fails
        Log.Collect.Warn($"AxioForce device '{deviceName}' failed to pause, falling back to full stop.");
        // The result of the stop is ignored and the method returns true even on this fallback
        // path.
        AxioForceApi.axf_api_stop_device(deviceName);
        _runningDevices.TryRemove(deviceName, out _);
        return true;
    }

    /// <summary>
    /// Internal method for full stop, used during disposal.
    /// </summary>
    private bool StopDeviceInternal(string deviceName)
    {
        if (!_runningDevices.TryRemove(deviceName, out _))
        {
            return true;
        }

        Log.Collect.Debug($"AxioForce device '{deviceName}' stopping via SDK.");
        return AxioForceApi.axf_api_stop_device(deviceName);
    }

    /// <summary>
    /// Tares (zero-references) all devices or specific devices.
    /// </summary>
    /// <param name="deviceIds">Array of device IDs to tare, or null to tare all devices.</param>
    /// <returns>True if taring request was successful, false otherwise.</returns>
    public bool TareDevices(string[]? deviceIds = null)
    {
        ThrowIfDisposed();
        ThrowIfNotInitialized();

        // A null list passes count 0, which the SDK takes as "all devices" per the parameter
        // contract.
        var count = (nuint)(deviceIds?.Length ?? 0);
        return AxioForceApi.axf_api_tare_devices(deviceIds, count);
    }

    /// <summary>
    /// Waits for taring to complete on specified devices or all devices.
    /// </summary>
    /// <param name="deviceIds">Array of device IDs to wait for, or null to wait for all devices.</param>
    /// <param name="timeoutSeconds">Maximum time to wait in seconds (default 10).</param>
    /// <returns>True if taring completed successfully, false on timeout or error.</returns>
    public bool WaitForTaringCompletion(string[]? deviceIds = null, int timeoutSeconds = 10)
    {
        ThrowIfDisposed();
        ThrowIfNotInitialized();

        var count = (nuint)(deviceIds?.Length ?? 0);
        var success = AxioForceApi.axf_api_wait_for_taring_completion(deviceIds, count, timeoutSeconds);
        // After a successful wait the listed devices are dropped from running tracking, so the
        // next StartDevice issues a full start again; with a null list nothing is removed.
        if (success && deviceIds is not null)
        {
            foreach (var id in deviceIds) _runningDevices.TryRemove(id, out _);
        }

        return success;
    }

    public bool RecoverDevice(string deviceName)
    {
        ThrowIfDisposed();
        ThrowIfNotInitialized();
        return AxioForceApi.axf_api_recover_device(deviceName);
    }

    #endregion

    #region Private Helpers

    private void ThrowIfDisposed()
    {
        ObjectDisposedException.ThrowIf(_isDisposed != 0, this);
    }

    private void ThrowIfNotInitialized()
    {
        if (!_isInitialized)
        {
            throw new InvalidOperationException("SDK has not been initialized. Call Initialize() first.");
        }
    }

    #endregion

    #region Private Callbacks

    /// <summary>
    /// Called by native code on device discovery. Parses all device info, caches names by hash,
    /// and updates the observable source list.
    /// </summary>
    private unsafe void OnDeviceDiscovery(nint devicesPtr, nuint deviceCount, nint userData)
    {
        try
        {
            // An empty discovery leaves the list unchanged, because devices that disappear are
            // never removed from it.
            if (devicesPtr == IntPtr.Zero || deviceCount == 0)
            {
                Log.Collect.Debug("AxioForce device discovery callback with no devices.");
                return;
            }

            // Parse the device array
            var devices = new List<DeviceInfo>();
            var structSize = Marshal.SizeOf<DeviceInfoC>();
            for (nuint i = 0; i < deviceCount; i++)
            {
                // The offset is cast to int, so the array must stay under 2 GB for the pointer
                // arithmetic to hold.
                var devicePtr = devicesPtr + (int)(i * (nuint)structSize);
                var deviceInfo = Marshal.PtrToStructure<DeviceInfoC>(devicePtr);
                devices.Add(new DeviceInfo(deviceInfo));

                // Cache the device name by hash for data callback lookup
                CacheDeviceName(deviceInfo.Id);
                ConfigureDeviceFilter(deviceInfo.Id);
            }

            // Clock sync is prepared only on the first discovery that finds devices, while the
            // public list is still empty.
            if (_clockSync is not null && !_clockSync.IsSynchronized && _devicesList.Count == 0 && devices.Count > 0)
            {
                if (_clockSync.Synchronize())
                    Log.Collect.Info($"AxioForce clock sync prepared on first device discovery (mode: {_clockSyncMethod}).");
                else
                    Log.Collect.Warn("Failed to prepare AxioForce clock sync on device discovery.");
            }

            // Update the observable list
            _devicesList.Edit(list =>
            {
                foreach (var device in devices)
                {
                    // Check if device already exists
                    var existingIndex = list.ToList().FindIndex(d => d.Port == device.Port);
                    if (existingIndex >= 0)
                    {
                        var existing = list[existingIndex];
                        // An unchanged entry is left alone, so subscribers see no change
                        // notification for repeated discoveries.
                        if (existing.Id != device.Id || existing.State != device.State || existing.SensorCount != device.SensorCount)
                        {
                            list.RemoveAt(existingIndex);
                            list.Insert(existingIndex, device);
                        }
                    }
                    else
                    {
                        list.Add(device);
                    }
                }

                // Note: Devices that disappear from discovery are not removed here.
            });

            Log.Collect.Debug($"AxioForce device discovery: {deviceCount} devices found, total: {_devicesList.Count}.");
        }
        catch (Exception ex)
        {
            Log.Collect.Error(ex, "Error processing device discovery callback.");
            // Exceptions must not escape back into native code, so failures go to ErrorStream
            // instead.
            PropagateCallbackError("DeviceDiscovery", ex);
        }
    }

    /// <summary>
    /// Caches a device name by its hash for later lookup in data callbacks.
    /// </summary>
    private void CacheDeviceName(string deviceId)
    {
        if (string.IsNullOrEmpty(deviceId)) return;

        var hash = ComputeNameHashFromString(deviceId);
        _deviceNameCache[hash] = deviceId;
    }

    /// <summary>
    /// Computes the hash of a device name: first 16 characters as two 64-bit words, FNV-1a style mix.
    /// </summary>
    private static long ComputeNameHashFromString(string name)
    {
        // Only the first 16 characters take part and each char is cut to its low byte, so ids that
        // agree in those 16 low bytes share a hash and the later cached name wins.
        Span<byte> padded = stackalloc byte[16];
        padded.Clear();
        var copyLen = Math.Min(name.Length, 16);
        for (int i = 0; i < copyLen; i++) padded[i] = (byte)name[i];

        // BitConverter reads in host byte order, so h1 and h2 hold the padded bytes as
        // little-endian words on the usual x64 and ARM64 hosts.
        ulong h1 = BitConverter.ToUInt64(padded);
        ulong h2 = BitConverter.ToUInt64(padded.Slice(8));

        const ulong offset = 0xcbf29ce484222325UL;
        const ulong fnvPrime = 0x100000001b3UL;
        // The multiplications wrap silently outside a checked context, and this value must stay
        // bit-for-bit equal to the hash the data events carry in DeviceNameHash or
        // GetDeviceNameFromHash falls back to a synthetic name.
        return (long)(((offset ^ h1) * fnvPrime) ^ h2) * (long)fnvPrime;
    }

    /// <summary>
    /// Called by native code on error events (hardware disconnection, stream errors, etc.).
    /// </summary>
    private void OnErrorEvent(nint errorPtr, nint userData)
    {
        try
        {
            var errorEvent = Marshal.PtrToStructure<ErrorEventC>(errorPtr);
            var normalizedError = new ErrorEvent(errorEvent);

            Log.Collect.Warn($"AxioForce error: [{normalizedError.Severity}] {normalizedError.Message} (Device: {normalizedError.DeviceName ?? "System"})");

            _errorSubject.OnNext(normalizedError);
        }
        catch (Exception ex)
        {
            Log.Collect.Error(ex, "Error processing error event callback.");
            PropagateCallbackError("ErrorEvent", ex);
        }
    }

    /// <summary>
    /// Propagates a callback exception as an ErrorEvent to observers, so failures don't disappear
    /// when a native callback throws.
    /// </summary>
    private void PropagateCallbackError(string callbackName, Exception ex)
    {
        try
        {
            var errorEvent = new ErrorEvent(
                null,
                -1,
                $"Internal callback error in {callbackName}: {ex.Message}",
                (ulong)(DateTimeOffset.UtcNow.ToUnixTimeMilliseconds() * 1000),
                "critical");
            _errorSubject.OnNext(errorEvent);
        }
        catch
        {
            // Last resort: if even error event propagation fails, let the caller continue.
        }
    }

    /// <summary>
    /// Ensures the SDK config file exists in the storage path, writing the provided configuration.
    /// </summary>
    private static void EnsureConfigFileExists(string storagePath, string logLevel, bool useBatchedProcessing)
    {
        try
        {
            Directory.CreateDirectory(storagePath);
            var configPath = Path.Combine(storagePath, "dynamo-config.cfg");
            var configJson = AxioForceSdkConfig.BuildJson(logLevel, useBatchedProcessing);
            File.WriteAllText(configPath, configJson);
            Log.Collect.Debug($"AxioForce SDK config written to: {configPath} (batching={useBatchedProcessing})");
        }
        catch (Exception ex)
        {
            Log.Collect.Warn(ex, $"Failed to create AxioForce SDK config in {storagePath}. SDK will use defaults.");
        }
    }

    #endregion

    #region Disposal

    /// <summary>
    /// Disposes the SDK wrapper, stopping all devices and releasing resources.
    /// </summary>
    public void Dispose()
    {
        // Atomically claim shutdown to prevent double-entry
        if (Interlocked.Exchange(ref _isDisposed, 1) == 1) return;

        // Stop consuming new data events before touching other system state
        _dataConsumerCts?.Cancel();

        if (_isInitialized)
        {
            // Stop all running devices
            foreach (var deviceName in _runningDevices.Keys)
            {
                try { StopDeviceInternal(deviceName); }
                catch (Exception ex) { Log.Collect.Debug(ex, $"Error stopping device {deviceName} during dispose."); }
            }

            // Register a no-op device callback before cleanup so a late discovery
            // callback from the SDK never calls into a released delegate.
            try { AxioForceApi.axf_api_register_device_callback(NoOpDeviceCallback, (nint)0); }
            catch (Exception ex) { Log.Collect.Debug(ex, "Error clearing device callback during dispose."); }

            try
            {
                if (_dataListenerHandle != 0)
                    AxioForceApi.axf_api_unregister_data_listener(_dataListenerHandle);
            }
            catch (Exception ex) { Log.Collect.Debug(ex, "Error unregistering data listener during dispose."); }

            try
            {
                if (_errorListenerHandle != 0)
                    AxioForceApi.axf_api_unregister_error_listener(_errorListenerHandle);
            }
            catch (Exception ex) { Log.Collect.Debug(ex, "Error unregistering error listener during dispose."); }
        }

        try { AxioForceApi.axf_api_shutdown(); }
        catch (Exception ex) { Log.Collect.Debug(ex, "Error during SDK shutdown."); }

        try { AxioForceApi.axf_api_cleanup(); }
        catch (Exception ex) { Log.Collect.Debug(ex, "Error during SDK cleanup."); }

        // Wait for the consumer task to drain before releasing its queue
        try { _dataConsumerTask?.Wait(TimeSpan.FromSeconds(2)); }
        catch (AggregateException) { }
        catch (Exception ex) { Log.Collect.Debug(ex, "Error waiting for data consumer task."); }

        try { _dataQueue?.Dispose(); } catch { }
        try { _dataConsumerCts?.Dispose(); } catch { }
        try { _clockSync?.Dispose(); } catch { }

        // Subjects are completed before being disposed so subscribers get OnCompleted rather than
        // losing the stream without notice.
        try { _dataSubject.OnCompleted(); } catch { }
        try { _errorSubject.OnCompleted(); } catch { }
        try { (_dataSubject as IDisposable)?.Dispose(); } catch { }
        try { (_errorSubject as IDisposable)?.Dispose(); } catch { }
        try { _devicesList.Dispose(); } catch { }
        try { _disposables.Dispose(); } catch { }
    }

    #endregion
}
