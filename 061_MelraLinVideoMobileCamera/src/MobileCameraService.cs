using System.Collections.Concurrent;
using System.Linq;
using System.Runtime.CompilerServices;
using System.Security.Cryptography;
using System.Text.Json;
using MotionCatalyst.Logging;
using TelnoRen.Utilities.Time;
using MelraLin.Collect.Core.Video;
using MelraLin.Video.MobileCamera.Models;
using MelraLin.Video.MobileCamera.Protocol;
using MelraLin.Video.MobileCamera.Security;
using MelraLin.Video.MobileCamera.Services;
using MelraLin.Video.MobileCamera.Transport;
using MelraLin.Video.Core;


namespace MelraLin.Video.MobileCamera;

public sealed class MobileCameraService : IDisposable
{
    public const int DefaultPort = 8765;
    private const int StatusRequestDelayMs = 100;

    private readonly ConnectivityService _connectivityService;
    private readonly FrameDeliveryService _frameDeliveryService;
    private readonly RecordingService _recordingService;
    private readonly Connectivity _connectivity;
    private readonly TimeProvider _timeProvider;
    private readonly ConcurrentDictionary<string, byte> _welcomeSentDevices = new();
    private readonly ConcurrentDictionary<string, DeviceConnection> _welcomeSentByConnection = new();
    private readonly ConcurrentDictionary<DeviceConnection, CancellationTokenSource> _pingCtsPerConnection = new();
    private readonly ConditionalWeakTable<DeviceConnection, object> _staleFrameSourcesReported = new();
    private static readonly object StaleFrameSourceReportedMarker = new();
    private static readonly JsonSerializerOptions _jsonIndented = new() { WriteIndented = true };

    private bool _isDisposed;

    // Continuous background ping cadence used to keep the clock offset estimate
    // adapted to drift between snapshots. ClockSyncFilter takes the minimum-RTT
    // sample per epoch, so the residual uncertainty is roughly RTT/2 of the best
    // sample in the current window. A 500 ms cadence keeps the per-epoch best
    // sample within a few hundred microseconds even in noisy Wi-Fi conditions.
    // ±50 ms jitter decorrelates the periodic ping stream from any consistent
    // off-by-one bias on the device's echo path.
    private const int PeriodicPingIntervalMs = 500;
    private const int PeriodicPingJitterMs = 50;

    // Pings per epoch in steady-state. 3 keeps low steady-state queue depth so
    // the best-RTT min-filter reliably finds enough uncongested samples per epoch.
    private const int PeriodicPingsPerEpoch = 3;

    // Spacing between pings within a single periodic epoch.
    private const int PeriodicPingSpacingMs = 25;

    // Burst pings fired when the filter reports it has lost lock (Unsynced or
    // Stale). Spread across ~200 ms to catch device throttle transitions.
    private const int ReacquireBurstPings = 6;
    private const int ReacquireBurstSpacingMs = 40;

    // Events raised to application
    public event EventHandler<MobileDevice>? DeviceConnected;
    public event EventHandler<string>? DeviceDisconnected;
    public event EventHandler<PairingRequestMessage>? PairingRequested;
    public event EventHandler<string>? StatusChanged;
    public event EventHandler<Exception>? Error;
    public event EventHandler<FileTransferProgressEventArgs>? FileTransferProgress;
    public event EventHandler<FileTransferCompleteEventArgs>? FileTransferComplete;
    public event EventHandler<FileTransferFailedEventArgs>? FileTransferFailed;
    public event EventHandler<AudioTriggerEventArgs>? AudioTriggerReceived;
    public event EventHandler<AudioLevelEventArgs>? AudioLevelReceived;

    /// <summary>iOS mDNS advertising needs attention in Windows Settings (or legacy nssm without SYSTEM).</summary>
    public event EventHandler? AppleDevicesRequired;

    /// <summary>iOS mDNS advertising was recovered after a warning.</summary>
    public event EventHandler? AppleDevicesResolved;

    /// <summary>Raised when a random pairing code is generated for the current process session.</summary>
    public event EventHandler<PairingCodeEventArgs>? PairingCodeGenerated;

    /// <summary>True when server runs (nssm service or Task Scheduler) but iOS mDNS still needs user action.</summary>
    public bool IsAppleDevicesRequired => _connectivityService.IsAppleDevicesRequired;

    public bool IsQuicSupported => _connectivityService.IsQuicSupported;

    public Task RecheckAppleDevicesSetupAsync() => _connectivityService.RecheckAppleDevicesSetupAsync();
    public bool IsServerRunning => _connectivityService.IsServerRunning;
    public int QuicPort => _connectivityService.QuicPort;
    public PairingSettings PairingSettings => _connectivityService.PairingSettings;

    public MobileCameraConnectionInfo CreateConnectionInfo() => _connectivityService.CreateConnectionInfo();

    public MobileCameraService(
        Connectivity connectivity,
        IPrecisionClockFactory clockFactory,
        int port = DefaultPort,
        string? outputDirectory = null,
        ushort usbPort = ConnectivityService.DefaultUsbPort,
        TimeProvider? timeProvider = null)
    {
        _connectivity = connectivity ?? throw new ArgumentNullException(nameof(connectivity));
        ArgumentNullException.ThrowIfNull(clockFactory);
        _timeProvider = timeProvider ?? TimeProvider.System;

        _connectivityService = new ConnectivityService(connectivity, clockFactory, port, usbPort, outputDirectory);
        _frameDeliveryService = new FrameDeliveryService();
        _recordingService = new RecordingService(_connectivityService, connectivity, outputDirectory);

        _frameDeliveryService.KeyframeNeeded += OnKeyframeNeeded;

        // Wire up ConnectivityService events
        _connectivityService.DeviceConnected += (_, device) => DeviceConnected?.Invoke(this, device);
        // The decoder is removed before the app is told, so a reconnecting device starts with a
        // fresh decoder.
        _connectivityService.DeviceDisconnected += (_, deviceId) => {
            _frameDeliveryService.RemoveDecoder(deviceId);
            DeviceDisconnected?.Invoke(this, deviceId);
        };
        _connectivityService.PairingRequested += (_, request) => PairingRequested?.Invoke(this, request);
        _connectivityService.StatusChanged += (_, msg) => StatusChanged?.Invoke(this, msg);
        _connectivityService.Error += (_, ex) => Error?.Invoke(this, ex);
        _connectivityService.PairingCodeGenerated += (_, args) => PairingCodeGenerated?.Invoke(this, args);
        _connectivityService.AppleDevicesRequired += (_, e) => AppleDevicesRequired?.Invoke(this, e);
        _connectivityService.AppleDevicesResolved += (_, e) => AppleDevicesResolved?.Invoke(this, e);
        _connectivityService.ConnectionEstablished += OnConnectionEstablished;
    }

    /// <summary>
    /// Load paired devices for auto-connection (auto-accept pairing requests).
    /// Can be empty initially; devices will be added as they reconnect.
    /// </summary>
    /// <param name="devices">Collection of (deviceId, deviceName, pairingCode, usbMuxId)</param>
    public void LoadPairedDevices(IEnumerable<(string deviceId, string deviceName, string? pairingCode, ushort usbMuxId)> devices)
    {
        _connectivityService.LoadPairedDevices(devices);
    }

    /// <summary>
    /// Restarts the service with a new port. Useful when changing the QUIC transport port for network refresh.
    /// Stops current server, updates port, and restarts.
    /// </summary>
    public Task RestartAsync(int quicPort, ushort usbPort) => _connectivityService.RestartAsync(quicPort, usbPort);

    public async Task StartAsync()
    {
        // The output directory must exist before the server can accept transfers into it.
        _recordingService.EnsureOutputDirectoryExists();
        await _connectivityService.StartAsync();
    }

    public async Task StopAsync()
    {
        await _connectivityService.StopAsync();
        // Streamers are cleared only after the server stops, so no frame is routed to a cleared
        // map mid-shutdown.
        _frameDeliveryService.ClearStreamers();
    }

    public void RegisterStreamer(string deviceId, Streamer streamer)
    {
        _frameDeliveryService.RegisterStreamer(deviceId, streamer);
    }

    public void UnregisterStreamer(string deviceId)
    {
        _frameDeliveryService.UnregisterStreamer(deviceId);
    }

    public Streamer? GetStreamer(string deviceId)
    {
        return _frameDeliveryService.GetStreamer(deviceId);
    }

    /// <summary>
    /// Starts streaming from a device: opens VideoSource, creates buffer pool, and starts streamer.
    /// Call this after the device has connected and a Streamer has been registered.
    /// </summary>
    public async Task StartStreamingAsync(string deviceId, TimeSpan bufferDuration)
    {
        var streamer = GetStreamer(deviceId);
        if (streamer == null)
        {
            Log.Video.Warn($"No streamer found for device: {deviceId}");
            return;
        }

        var device = _connectivity.GetDevice(deviceId);
        if (device == null)
        {
            Log.Video.Warn($"Device not found in connectivity: {deviceId}");
            return;
        }

        var videoSource = _connectivity.CreateVideoSource(device.Identifier);
        if (videoSource == null)
        {
            Log.Video.Warn($"Failed to create VideoSource for device: {deviceId}");
            return;
        }

        try
        {
            await streamer.OpenAsync(videoSource);

            // The pool is disposed when this method returns; the streamer keeps its own share from
            // Share(), so the pool stays alive for it.
            using var bufferPool = streamer.CreateVideoBufferPool(bufferDuration);
            await streamer.StartAsync(bufferDuration, bufferPool.Share());
        }
        catch (Exception ex)
        {
            Log.Video.Error(ex, $"Failed to start streamer for {device.DeviceName}");
            // The error is logged with the device name and rethrown, so callers still see the
            // failure.
            throw;
        }
    }

    /// <summary>
    /// Stops streaming from a device.
    /// </summary>
    public async Task StopStreamingAsync(string deviceId)
    {
        var streamer = GetStreamer(deviceId);
        if (streamer == null) return;

        try
        {
            // Stop failures are logged and not rethrown, so shutdown of other devices can
            // continue.
            await streamer.StopAsync();
        }
        catch (Exception ex)
        {
            Log.Video.Error(ex, $"Failed to stop streamer for device: {deviceId}");
        }
    }

    /// <summary>Sends startPreview to the device so it streams live frames.</summary>
    public async Task SendStartPreviewAsync(string deviceId, CancellationToken ct = default)
    {
        var connection = _connectivityService.GetConnectionByDeviceId(deviceId);
        if (connection == null)
        {
            Log.Video.Warn($"Connection not found for device {deviceId}");
            return;
        }
        await connection.SendCommandAsync(CommandType.StartPreview, null, ct);
        Log.Video.Info($"Sent startPreview to {deviceId}");
    }

    /// <summary>Sends acceptPairing to the device that sent a pairing request.</summary>
    public Task AcceptPairingAsync(string connectionId) => _connectivityService.AcceptPairingAsync(connectionId);

    /// <summary>Sends rejectPairing to the device that sent a pairing request.</summary>
    public Task RejectPairingAsync(string connectionId, string? reason = null) => _connectivityService.RejectPairingAsync(connectionId, reason);

    /// <summary>Looks up the pending pairing connection ID for a device.</summary>
    public string? GetPendingConnectionId(string deviceId) => _connectivityService.GetPendingConnectionId(deviceId);

    public Task SetRingBufferParamsAsync(TimeSpan beforeTrigger, TimeSpan afterTrigger)
        => _recordingService.SetRingBufferParamsAsync(beforeTrigger, afterTrigger);

    public Task SetRingBufferParamsAsync(string deviceId, TimeSpan beforeTrigger, TimeSpan afterTrigger, CancellationToken ct = default)
        => _recordingService.SetRingBufferParamsAsync(deviceId, beforeTrigger, afterTrigger, ct);


    /// <summary>
    /// Sets audio trigger parameters for audio-based video triggering.
    /// </summary>
    /// <param name="deviceId">Target device identifier</param>
    /// <param name="enabled">Enable or disable audio trigger</param>
    /// <param name="thresholdPercent">Threshold as percentage (0-100) of max amplitude</param>
    public async Task SetAudioTriggerParamsAsync(string deviceId, bool enabled, double thresholdPercent)
    {
        var connection = _connectivityService.GetConnectionByDeviceId(deviceId);
        if (connection == null)
        {
            Log.Video.Warn($"Connection not found for device {deviceId}");
            return;
        }

        var message = SetAudioTriggerParamsMessage.Create(enabled, thresholdPercent);
        await connection.SendMessageAsync(message);
    }

    /// <summary>
    /// Sets audio trigger parameters for all connected devices.
    /// </summary>
    public async Task SetAudioTriggerParamsAsync(bool enabled, double thresholdPercent)
    {
        var devices = _connectivity.ConnectedDevices.Items;
        foreach (var device in devices)
        {
            // Devices are handled one after another; one throwing stops the rest, while a missing
            // connection only logs.
            await SetAudioTriggerParamsAsync(device.DeviceId, enabled, thresholdPercent);
        }
    }

    public Task StartRecordingAsync(string deviceId, string sessionId)
        => _recordingService.StartRecordingAsync(deviceId, sessionId);

    public Task StartRecordingAllAsync(string sessionId)
        => _recordingService.StartRecordingAllAsync(sessionId);

    public Task StopRecordingAsync(string deviceId)
        => _recordingService.StopRecordingAsync(deviceId);

    public Task TriggerAsync(string deviceId, string sessionId, long? triggerDesktopTimeUs = null)
        => _recordingService.TriggerAsync(deviceId, sessionId, triggerDesktopTimeUs);

    /// <summary>Gets the current clock offset in milliseconds (positive means phone clock is ahead).</summary>
    public long GetClockOffset(string deviceId)
    {
        // A missing connection reads as 0 offset, which looks the same as a perfectly synced
        // clock.
        return _connectivityService.GetConnectionByDeviceId(deviceId)?.ClockOffsetMs ?? 0;
    }

    /// <summary>Gets the last measured roundtrip time in milliseconds.</summary>
    public long GetRoundTripTime(string deviceId)
    {
        return _connectivityService.GetConnectionByDeviceId(deviceId)?.RoundTripMs ?? 0;
    }

    // MARK: Image Controls

    /// <summary>
    /// Sets exposure mode and parameters on a device.
    /// </summary>
    /// <param name="deviceId">Device identifier</param>
    /// <param name="mode">"auto" or "locked"</param>
    /// <param name="duration">Shutter speed in seconds (e.g. 0.004 for 1/250s)</param>
    /// <param name="iso">ISO value (e.g. 200)</param>
    public async Task SetExposureAsync(string deviceId, string mode, double? duration = null, float? iso = null)
    {
        var connection = _connectivityService.GetConnectionByDeviceId(deviceId);
        if (connection == null)
        {
            Log.Video.Warn($"Connection not found for device {deviceId}");
            return;
        }
        await connection.SendSetExposureAsync(mode, duration, iso);
    }

    /// <summary>
    /// Sets white balance mode and parameters on a device.
    /// </summary>
    /// <param name="deviceId">Device identifier</param>
    /// <param name="mode">"auto" or "locked"</param>
    /// <param name="temperature">Color temperature in Kelvin</param>
    /// <param name="tint">Green-magenta tint adjustment</param>
    public async Task SetWhiteBalanceAsync(string deviceId, string mode, float? temperature = null, float? tint = null)
    {
        var connection = _connectivityService.GetConnectionByDeviceId(deviceId);
        if (connection == null)
        {
            Log.Video.Warn($"Connection not found for device {deviceId}");
            return;
        }
        await connection.SendSetWhiteBalanceAsync(mode, temperature, tint);
    }

    /// <summary>Selects the video codec for a device's recording pipeline.</summary>
    public async Task SelectCodecAsync(string deviceId, string codec)
    {
        var connection = _connectivityService.GetConnectionByDeviceId(deviceId);
        if (connection == null)
        {
            Log.Video.Warn($"Connection not found for device {deviceId}");
            return;
        }
        await connection.SendSelectCodecAsync(codec);
    }

    private void OnConnectionEstablished(object? sender, DeviceConnection connection)
    {
        // Wire up per-connection events
        Log.Video.Info($"Connection established connId={connection.ConnectionId} deviceId={connection.DeviceId ?? "(null)"}");
        connection.PairingRequestReceived += OnPairingRequest;
        connection.FrameReceived += OnFrameReceived;
        connection.Disconnected += OnDeviceDisconnected;
        connection.FirstFrameReceived += OnFirstFrameReceived;
        connection.StatusReceived += OnStatusReceived;
        connection.FileTransferProgress += OnFileTransferProgress;
        connection.FileTransferComplete += OnFileTransferComplete;
        connection.FileTransferFailed += OnFileTransferFailed;
        connection.DeviceInfoUpdated += OnDeviceInfoUpdated;
        connection.RingBufferReadyChanged += OnRingBufferReadyChanged;
        connection.AudioTriggerReceived += OnAudioTriggerReceived;
        connection.AudioLevelReceived += OnAudioLevelReceived;
        connection.TimeSyncUpdated += OnTimeSyncUpdated;

        // Wire up clock sync filter for Streamer drift compensation
        if (connection.DeviceId != null)
        {
            _frameDeliveryService.GetStreamer(connection.DeviceId)?.SetClockSyncFilter(connection.ClockSyncFilter);
        }

        // One token per connection drives both the delayed status request and the ping loops;
        // OnDeviceDisconnected and Dispose cancel it.
        var pingCts = new CancellationTokenSource();
        _pingCtsPerConnection.TryAdd(connection, pingCts);
        // Fire-and-forget: both tasks catch their own exceptions, so the discarded tasks never
        // fault unobserved.
        _ = RequestStatusAsync(connection, pingCts.Token);
        _ = StartBurstThenPeriodicPingAsync(connection, pingCts.Token);
    }

    /// <summary>
    /// Continuously pings a connected device to keep the clock offset estimator
    /// adapted to drift between snapshots. Each tick fires a small batch; the
    /// filter takes the minimum RTT pair per epoch, so a single uncongested
    /// ping every few seconds is enough to keep the estimate within a few hundred
    /// microseconds of truth on a typical Wi-Fi link.
    /// </summary>
    private async Task StartPeriodicPingAsync(DeviceConnection connection, CancellationToken ct)
    {
        try
        {
            while (!ct.IsCancellationRequested && !_isDisposed)
            {
                // Delay is uniform over 450–550 ms inclusive, since Random.Next's upper bound is
                // exclusive.
                var delayMs = PeriodicPingIntervalMs + Random.Shared.Next(-PeriodicPingJitterMs, PeriodicPingJitterMs + 1);
                await Task.Delay(TimeSpan.FromMilliseconds(delayMs), _timeProvider, ct);
                // The connection can be disposed before the disconnect event cancels the token;
                // stop rather than ping a dead connection.
                if (connection.IsDisposed) break;

                if (connection.DeviceId != null)
                {
                    // Adapt the burst size to the filter's current state. In the
                    // steady Locked state a small batch per cadence tick is enough
                    // because the filter already has fresh samples in its buffer.
                    // Out of lock, fire several pings in quick succession so the
                    // filter can reconverge quickly.
                    var syncState = connection.ClockSyncFilter.SyncState;
                    var outOfLock = syncState is ClockSyncState.Unsynced
                        or ClockSyncState.Stale;
                    // Out of lock: 6 pings 40 ms apart (about 200 ms); locked: 3 pings 25 ms apart
                    // (about 50 ms).
                    var pings = outOfLock ? ReacquireBurstPings : PeriodicPingsPerEpoch;
                    var spacing = outOfLock ? ReacquireBurstSpacingMs : PeriodicPingSpacingMs;
                    if (outOfLock)
                    {
                        Log.Video.Debug((FormattableString)$"Clock sync out of lock ({connection.ClockSyncFilter.SyncState}), firing {pings}-ping reacquisition burst");
                    }
                    // Cancellation and disposal are checked between pings so a long reacquisition
                    // burst stops promptly.
                    for (int i = 0; i < pings && !ct.IsCancellationRequested && !_isDisposed; i++)
                    {
                        try
                        {
                            await connection.SendPingAsync();
                        }
                        catch (Exception ex) when (ex is not OperationCanceledException)
                        {
                            Log.Video.Debug(ex, (StringIfNotFormattableStringAdapter)"Periodic ping send failed, continuing");
                        }
                        // No spacing delay after the last ping of a batch; the cadence delay at
                        // the top of the loop follows.
                        if (i < pings - 1)
                            await Task.Delay(TimeSpan.FromMilliseconds(spacing), _timeProvider, ct);
                    }
                }
            }
        }
        catch (OperationCanceledException) { }
        catch (Exception ex)
        {
            Log.Video.Warn(ex, (StringIfNotFormattableStringAdapter)"Periodic ping stopped");
        }
    }

    /// <summary>
    /// Burst probe of 8 pings at ~50ms intervals, then FinalizeBurst for warmup
    /// window selection, followed by the periodic ping loop.
    /// </summary>
    private async Task StartBurstThenPeriodicPingAsync(DeviceConnection connection, CancellationToken ct)
    {
        try
        {
            await StartBurstProbeAsync(connection, ct);
            await StartPeriodicPingAsync(connection, ct);
        }
        catch (OperationCanceledException) { }
        catch (Exception ex)
        {
            Log.Video.Warn(ex, (StringIfNotFormattableStringAdapter)"Clock sync ping loop failed");
        }
    }

    private async Task StartBurstProbeAsync(DeviceConnection connection, CancellationToken ct)
    {
        const int burstCount = 8;
        // The burst reuses the 50 ms jitter constant as its base interval, plus ±15 ms of its own
        // jitter (35–65 ms).
        Log.Video.Trace((FormattableString)$"Starting burst probe: {burstCount} pings at {PeriodicPingJitterMs}ms intervals");
        var sent = 0;
        for (var i = 0; i < burstCount; i++)
        {
            if (ct.IsCancellationRequested || _isDisposed) break;
            try
            {
                await connection.SendPingAsync();
                sent++;
                if (i < burstCount - 1)
                    await Task.Delay(TimeSpan.FromMilliseconds(PeriodicPingJitterMs + Random.Shared.Next(-15, 16)), _timeProvider, ct);
            }
            catch (OperationCanceledException) { break; }
            catch (Exception ex)
            {
                Log.Video.Warn(ex, (FormattableString)$"Burst probe ping {i + 1} failed");
            }
        }

        // Wait for the pongs of the sent pings to arrive (with timeout),
        // tolerating up to two lost ones.
        var waited = 0;
        // Waits at most about 1 s for pongs, done once sent − 2 burst samples are in. If fewer
        // than 3 pings were sent, the threshold is ≤ 0 and there is no wait.
        while (waited < 1000 && connection.ClockSyncFilter.BurstSampleCount < sent - 2
               && !ct.IsCancellationRequested && !_isDisposed)
        {
            try
            {
                await Task.Delay(TimeSpan.FromMilliseconds(20), _timeProvider, ct);
                waited += 20;
            }
            catch (OperationCanceledException) { break; }
        }

        // Finalize burst — select best samples for fast warmup
        connection.ClockSyncFilter.FinalizeBurst();

        // Fewer than half the burst sent means warmup rests on few samples; warn so clock-offset
        // quality issues can be traced.
        if (sent < 4)
            Log.Video.Warn((FormattableString)$"Burst probe: only {sent}/{burstCount} pings sent");
        else
            Log.Video.Trace((FormattableString)$"Burst probe complete: {sent} pings sent");
    }

    /// <summary>
    /// async void event handler: the send is wrapped so a failure is logged rather than thrown into
    /// the event source.
    /// </summary>
    private async void OnKeyframeNeeded(object? sender, string deviceId)
    {
        var connection = _connectivityService.GetConnectionByDeviceId(deviceId);
        if (connection != null)
        {
            try
            {
                await connection.SendCommandAsync(CommandType.RequestKeyframe, null, default);
            }
            catch (Exception ex)
            {
                Log.Video.Warn(ex, (FormattableString)$"Failed to request keyframe for device {deviceId}");
            }
        }
        else
        {
            Log.Video.Warn((FormattableString)$"Cannot request keyframe: no connection for device {deviceId}");
        }
    }

    private void OnFirstFrameReceived(object? sender, string deviceId)
    {
        var connection = sender as DeviceConnection;
        if (connection == null) return;

        // Status is requested again only when this frame caused a new registration, reusing the
        // connection's ping token so a disconnect cancels it.
        if (_connectivityService.AutoRegisterDevice(connection, deviceId) != null)
        {
            // Wire up auto-registered streamer to clock sync filter
            var streamer = _frameDeliveryService.GetStreamer(deviceId);
            if (streamer != null)
            {
                var conn = sender as DeviceConnection;
                if (conn != null)
                    streamer.SetClockSyncFilter(conn.ClockSyncFilter);
            }

            if (_pingCtsPerConnection.TryGetValue(connection, out var cts))
            {
                _ = RequestStatusAsync(connection, cts.Token);
            }
        }
    }

    private async Task RequestStatusAsync(DeviceConnection connection, CancellationToken ct)
    {
        try
        {
            // Give the device a moment to finish setup before requesting status
            await Task.Delay(TimeSpan.FromMilliseconds(StatusRequestDelayMs), _timeProvider, ct);
            await connection.SendCommandAsync(CommandType.RequestStatus, null, ct);
        }
        catch (OperationCanceledException)
        {
            // Expected when device disconnects before the request completes
        }
        catch (Exception ex)
        {
            Log.Video.Error(ex, (FormattableString)$"Failed to request status for device {connection.DeviceId ?? "unknown"}");
        }
    }

    private void OnDeviceInfoUpdated(object? sender, (string DeviceName, string AppVersion) info)
    {
        var connection = sender as DeviceConnection;
        if (connection == null) return;
        var deviceId = connection.DeviceId;
        // A connection without a device ID yet cannot be mapped to a device, so info is dropped.
        if (string.IsNullOrEmpty(deviceId)) return;

        _connectivityService.UpdateDeviceInfo(deviceId, info.DeviceName, info.AppVersion);
    }

    private void OnRingBufferReadyChanged(object? sender, bool isReady)
    {
        var connection = sender as DeviceConnection;
        if (connection == null) return;
        var deviceId = connection.DeviceId;
        if (string.IsNullOrEmpty(deviceId)) return;

        _connectivityService.UpdateRingBufferReady(deviceId, isReady);
    }

    private async void OnStatusReceived(object? sender, StatusMessage status)
    {
        var connection = sender as DeviceConnection;
        if (connection == null) return;

        Log.Video.Trace((FormattableString)$"Status received deviceId={status.DeviceId} name={status.DeviceName} connId={connection.ConnectionId}");

        try
        {
            // First welcome for a connection: capture state and send setup before preview starts.
            if (!string.IsNullOrEmpty(status.DeviceId))
            {
                _connectivityService.AutoRegisterDevice(connection, status.DeviceId);

                // Only clear state for a genuinely new connection (reconnect).
                // When a second connection for the same device arrives, "claim" the
                // device so its frames flow immediately — the old connection's
                // disconnect handler (OnDeviceDisconnected) checks _welcomeSentByConnection
                // and bails out for stale connections.
                if (_welcomeSentByConnection.TryGetValue(status.DeviceId, out var existing)
                    && existing != connection)
                {
                    // Remove so a new welcome cycle runs for the replacement connection.
                    _welcomeSentDevices.TryRemove(status.DeviceId, out var _);
                }

                // TryAdd makes the welcome sequence run once per device per owning connection,
                // even when status messages arrive repeatedly or concurrently.
                if (_welcomeSentDevices.TryAdd(status.DeviceId, 0))
                {
                    // Ownership is recorded before any awaited send, so frames arriving during the
                    // welcome sequence already pass the stale-connection check in OnFrameReceived.
                    _welcomeSentByConnection[status.DeviceId] = connection;
                    await _connectivityService.SendWelcomeToTrustedDeviceAsync(connection, status.DeviceId);

                    // Auto-negotiate codec: always select H265 if supported, otherwise fall back to H264
                    if (status.SupportedCodecs is { Count: > 0 } && connection.NegotiatedCodec is null)
                    {
                        var preferredCodec = status.SupportedCodecs.Contains("h265") ? "h265" : "h264";
                        Log.Video.Info((FormattableString)$"Auto-negotiating codec: {preferredCodec} (device supports: {string.Join(", ", status.SupportedCodecs)})");
                        await connection.SendSelectCodecAsync(preferredCodec);
                    }

                    await connection.SendMessageAsync(SetHealthThresholdsMessage.Create());

                    // Update filter on the (potentially new) streamer too
                    _frameDeliveryService.GetStreamer(status.DeviceId)?.SetClockSyncFilter(connection.ClockSyncFilter);
                }
            }

            // Update recording FPS if the device reports it, and refresh the
            // in-memory device so the UI reflects the latest health state.
            if (!string.IsNullOrEmpty(status.DeviceId))
            {
                // Only positive FPS values reach the streamer; null or zero leaves the previous
                // rate.
                if (status.RecordingFps is > 0 and var fps)
                {
                    _frameDeliveryService.GetStreamer(status.DeviceId)?.UpdateRecordingFps(fps);
                }

                var device = _connectivity.GetDevice(status.DeviceId);
                if (device != null)
                {
                    // A missing thermal state is shown as "nominal" rather than left null.
                    device.ThermalState = status.ThermalState ?? "nominal";
                    device.IsThrottled = status.IsThrottled;
                    device.BatteryLevel = status.BatteryLevel;
                    device.StorageRemaining = status.StorageRemaining;
                    _connectivity.UpdateDevice(device);
                }
            }
        }
        catch (Exception ex)
        {
            Log.Video.Warn(ex, (FormattableString)$"Failed to send welcome to trusted device {status.DeviceId} ({status.DeviceName})");
        }
    }

    private void OnPairingRequest(object? sender, PairingRequestMessage request)
    {
        var connection = sender as DeviceConnection;
        if (connection == null) return;

        _connectivityService.HandlePairingRequest(connection, request);
    }

    private void OnFrameReceived(object? sender, EncodedVideoFrame frame)
    {
        var connection = sender as DeviceConnection;
        if (connection == null) return;

        var deviceId = connection.DeviceId;
        if (string.IsNullOrEmpty(deviceId))
        {
            Log.Video.Warn("Received frame with null/empty deviceId");
            return;
        }

        // Drop frames from a superseded connection. When a device reconnects,
        // connections that haven't closed still deliver frames through the
        // old receive loop — forwarding those to the shared Streamer overwrites
        // its codec parameter sets with the old connection's stream, which
        // eventually decodes as a green / solid-colour screen.
        if (_welcomeSentByConnection.TryGetValue(deviceId, out var current) && current != connection)
        {
            if (_staleFrameSourcesReported.TryAdd(connection, StaleFrameSourceReportedMarker))
            {
                Log.Video.Warn((FormattableString)$"Ignoring preview frames for device {deviceId} from connection {connection.ConnectionId}; connection {current.ConnectionId} is the device's current connection");
                return;
            }
            Log.Video.Trace((FormattableString)$"Ignored preview frame seq={frame.Sequence} for device {deviceId} from connection {connection.ConnectionId}");
            return;
        }

        _frameDeliveryService.ProcessFrame(deviceId, frame, connection.ConnectionId);
    }

    private void OnFileTransferProgress(object? sender, FileTransferProgressEventArgs e)
        => FileTransferProgress?.Invoke(this, e);

    private void OnFileTransferComplete(object? sender, FileTransferCompleteEventArgs e)
    {
        // The sidecar is written before subscribers hear of the completed transfer, so a handler
        // that opens the file's metadata sees it already on disk.
        WriteClockSyncSidecar(e);
        FileTransferComplete?.Invoke(this, e);
    }

    private void OnFileTransferFailed(object? sender, FileTransferFailedEventArgs e)
        => FileTransferFailed?.Invoke(this, e);

    private static void WriteClockSyncSidecar(FileTransferCompleteEventArgs e)
    {
        try
        {
            // Frame 0 desktop time = Frame0AbsoluteTimeUs - phoneMinusDesktopOffsetUs.
            // Frame 0 offset from trigger = Frame0AbsoluteTimeUs - phoneMinusDesktopOffsetUs - triggerDesktopTimeUs - ptsSystemOffsetUs.
            // Negative => phone started recording before desktop pressed REC.
            var frame0OffsetFromTriggerUs = e.Frame0AbsoluteTimeUs > 0 && e.TriggerDesktopTimeUs > 0 && e.PhoneMinusDesktopOffsetUs != 0
                ? e.Frame0AbsoluteTimeUs - e.PhoneMinusDesktopOffsetUs - e.TriggerDesktopTimeUs - e.PtsSystemOffsetUs
                : 0L;
            var sidecar = new
            {
                phoneMinusDesktopOffsetUs = e.PhoneMinusDesktopOffsetUs,
                frame0AbsoluteTimeUs = e.Frame0AbsoluteTimeUs,
                triggerDesktopTimeUs = e.TriggerDesktopTimeUs,
                triggerReceivedPhoneTimeUs = e.TriggerReceivedPhoneTimeUs,
                ptsSystemOffsetUs = e.PtsSystemOffsetUs,
                frame0OffsetFromTriggerUs = frame0OffsetFromTriggerUs,
                frame0OffsetFromTriggerMs = Math.Round(frame0OffsetFromTriggerUs / 1000.0, 2),
                frame0DesktopQpcUs = e.Frame0AbsoluteTimeUs > 0 && e.PhoneMinusDesktopOffsetUs != 0
                    ? e.Frame0AbsoluteTimeUs - e.PhoneMinusDesktopOffsetUs
                    : 0L,
                offsetUncertaintyUs = e.OffsetUncertaintyUs,
                skewPpm = Math.Round(e.SkewPpm, 2),
            };
            var json = JsonSerializer.Serialize(sidecar, _jsonIndented);
            // The sidecar sits beside the recording with a fixed suffix, so readers can find it
            // from the video path alone. An existing sidecar with that name is overwritten.
            var sidecarPath = e.FilePath + ".clocksync.json";
            System.IO.File.WriteAllText(sidecarPath, json);
            Log.Video.Info((FormattableString)$"Wrote clock sync sidecar: {sidecarPath}");
        }
        catch (Exception ex)
        {
            Log.Video.Warn(ex, (StringIfNotFormattableStringAdapter)"Failed to write clock sync sidecar metadata");
        }
    }

    private void OnDeviceDisconnected(object? sender, EventArgs e)
    {
        var connection = sender as DeviceConnection;
        if (connection == null) return;

        // Unsubscribe
        connection.PairingRequestReceived -= OnPairingRequest;
        connection.FrameReceived -= OnFrameReceived;
        connection.Disconnected -= OnDeviceDisconnected;
        connection.FirstFrameReceived -= OnFirstFrameReceived;
        connection.StatusReceived -= OnStatusReceived;
        connection.FileTransferProgress -= OnFileTransferProgress;
        connection.FileTransferComplete -= OnFileTransferComplete;
        connection.FileTransferFailed -= OnFileTransferFailed;
        connection.DeviceInfoUpdated -= OnDeviceInfoUpdated;
        connection.RingBufferReadyChanged -= OnRingBufferReadyChanged;
        connection.AudioTriggerReceived -= OnAudioTriggerReceived;
        connection.AudioLevelReceived -= OnAudioLevelReceived;
        connection.TimeSyncUpdated -= OnTimeSyncUpdated;

        // Cancel pending ping before connectivity event cleanup
        if (_pingCtsPerConnection.TryRemove(connection, out var pingCts))
        {
            // Cancel and Dispose are guarded individually so a failure in one still lets the other
            // and the rest of the cleanup run.
            try { pingCts.Cancel(); } catch { }
            try { pingCts.Dispose(); } catch { }
        }
        if (!string.IsNullOrEmpty(connection.DeviceId))
        {
            // Only clear device-level state if this is the current connection for this device.
            // When the device gives up on connection A and opens connection B,
            // A's disconnect event fires after B is already established. Without this guard,
            // A's cleanup clears _welcomeSentDevices and _welcomeSentByConnection, making B
            // think it's a new connection and potentially creating a loop.
            if (_welcomeSentByConnection.TryGetValue(connection.DeviceId, out var currentConnection)
                && currentConnection != connection)
            {
                Log.Video.Debug((FormattableString)$"Stale disconnect for device {connection.DeviceId} (connection {connection.ConnectionId}); connection {currentConnection.ConnectionId} owns the device state");
                _connectivityService.HandleDisconnection(connection, false);
                return;
            }

            // From here on, this was the owning connection, so the device state is fully cleared
            // and the next status message starts a new welcome cycle.
            _welcomeSentDevices.TryRemove(connection.DeviceId, out _);
            _welcomeSentByConnection.TryRemove(connection.DeviceId, out _);
            // Clear filter reference on the streamer
            _frameDeliveryService.GetStreamer(connection.DeviceId)?.SetClockSyncFilter(null);
        }

        // Handle connectivity cleanup
        _connectivityService.HandleDisconnection(connection, true);
    }

    private void OnAudioTriggerReceived(object? sender, AudioTriggerEventArgs e)
        => AudioTriggerReceived?.Invoke(this, e);

    private void OnAudioLevelReceived(object? sender, AudioLevelEventArgs e)
        => AudioLevelReceived?.Invoke(this, e);

    private void OnTimeSyncUpdated(object? sender, (long OffsetMs, long RttMs) args)
    {
        var connection = sender as DeviceConnection;
        if (connection == null) return;

        // Store roundTripMs in MobileDevice for UI display
        var deviceId = connection.DeviceId;
        // RTT is stored only on the in-memory device; UpdateDevice is not called here, unlike in
        // OnStatusReceived.
        if (deviceId == null) return;

        var device = _connectivity.GetDevice(deviceId);
        if (device != null)
        {
            device.RoundTripMs = args.RttMs;
        }
    }

    // Test helpers
    internal void SimulateConnectionEstablishedForTesting(DeviceConnection connection)
    {
        OnConnectionEstablished(this, connection);
    }

    internal bool WasWelcomeSentForTesting(string deviceId) => _welcomeSentDevices.ContainsKey(deviceId);

    internal DeviceConnection? GetWelcomeConnectionForTesting(string deviceId)
        => _welcomeSentByConnection.TryGetValue(deviceId, out var conn) ? conn : null;

    internal void RegisterConnectionForTesting(DeviceConnection connection)
        => _connectivityService.RegisterConnectionForTesting(connection);

    internal MobileDevice? GetDeviceForTesting(string deviceId) => _connectivity.GetDevice(deviceId);

    internal bool HasPingCtsForTesting(DeviceConnection connection) => _pingCtsPerConnection.ContainsKey(connection);

    internal ConnectivityService ConnectivityServiceForTesting => _connectivityService;

    internal FrameDeliveryService FrameDeliveryServiceForTesting => _frameDeliveryService;

    internal void SimulateFileTransferFailedForTesting(FileTransferFailedEventArgs e)
        => OnFileTransferFailed(this, e);

    public void Dispose()
    {
        // Dispose runs once; _isDisposed also stops ping loops at their next check.
        if (_isDisposed) return;
        _isDisposed = true;

        // Cancel periodic ping loops so they can't hang Dispose
        foreach (var cts in _pingCtsPerConnection.Values.ToArray())
        {
            try { cts.Cancel(); } catch { }
            try { cts.Dispose(); } catch { }
        }
        _pingCtsPerConnection.Clear();

        // Ping loops are cancelled first so they stop sending on connections that
        // ConnectivityService is about to dispose.
        _connectivityService.Dispose();
        _frameDeliveryService.Dispose();
    }
}
