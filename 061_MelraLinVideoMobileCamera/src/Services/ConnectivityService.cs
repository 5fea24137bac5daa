/*
 * Accepts mobile camera connections over two transports: QUIC clients arrive through the server's
 * ClientConnected event, and USB streams are opened through the usbmuxd device manager. Each one
 * is wrapped in a DeviceConnection and tracked by its connection id. Pairing decisions turn a
 * connection into a MobileDevice registered with the Connectivity context, either at once or after
 * a generated code is confirmed through AcceptPairingAsync or RejectPairingAsync. Disconnections
 * go through HandleDisconnection: unexpected WiFi drops keep the device Reconnecting for a grace
 * period, while USB drops start a background retry loop keyed by serial. StartAsync brings up
 * monitoring, the QUIC server and mDNS advertising; StopAsync notifies and disposes live
 * connections, and Dispose tears down every owned component.
 */
using System;
using System.Collections.Concurrent;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using System.Net.Quic;
using System.Threading;
using System.Threading.Tasks;
using MelraLin.Video.MobileCamera.Discovery;
using MelraLin.Video.MobileCamera.Models;
using MelraLin.Video.MobileCamera.Protocol;
using MelraLin.Collect.Core.Video;
using MotionCatalyst.Logging;
using MelraLin.Video.MobileCamera.Security;
using MelraLin.Video.MobileCamera.Transport;
using TelnoRen.Utilities.Time;

namespace MelraLin.Video.MobileCamera.Services;

public sealed class ConnectivityService : IDisposable
{
    /// <summary>
    /// Default for the constructor's usbPort parameter, which is handed to UsbDeviceManager and
    /// later to the firewall rules in StartAsync.
    /// </summary>
    public const ushort DefaultUsbPort = 8766;

    private readonly QuicServer _quicServer;
    /// <summary>
    /// Live connections keyed by ConnectionId. QUIC connections are added as soon as they arrive;
    /// USB ones are added only after their transport has started. HandleDisconnection uses a
    /// successful removal from here as its gate, so a second call for the same connection does
    /// nothing.
    /// </summary>
    private readonly ConcurrentDictionary<string, DeviceConnection> _connections = new();
    /// <summary>
    /// Connections waiting for a pairing code, keyed by device id rather than connection id.
    /// HandlePairingRequest overwrites an existing entry, while AutoRegisterDevice uses TryAdd and
    /// leaves the first one in place.
    /// </summary>
    private readonly ConcurrentDictionary<string, DeviceConnection> _pendingPairingConnections = new();
    /// <summary>
    /// Reverse map from usbmuxd serial to connection id. A present entry means that serial already
    /// has a live USB connection, which ConnectOrRetryUsbAsync and the retry loop check before
    /// connecting again.
    /// </summary>
    private readonly ConcurrentDictionary<string, string> _usbSerialToConnectionId = new();
    /// <summary>
    /// Used as a concurrent set (the byte value is ignored); TryAdd lets at most one
    /// connect-or-retry sequence run per serial at a time.
    /// </summary>
    private readonly ConcurrentDictionary<string, byte> _usbRetryInProgress = new();
    /// <summary>
    /// One cancellation source per device id that is inside its reconnect window. Whichever side
    /// removes the entry first wins: the expiring timer removes the device, while
    /// CancelReconnectGracePeriod keeps it.
    /// </summary>
    private readonly ConcurrentDictionary<string, CancellationTokenSource> _reconnectGracePeriods = new();
    /// <summary>
    /// Tracks the server-assigned order in which connections were sent their welcome.
    /// Incremented via <c>Interlocked.Increment</c> because multiple threads can process
    /// welcomes concurrently. <see cref="GetConnectionByDeviceId"/> uses this map to return the
    /// newest connection for a device. Assigned in <see cref="SendWelcomeToTrustedDeviceAsync"/>;
    /// entries are dropped on <see cref="HandleDisconnection"/>.
    /// </summary>
    private readonly ConcurrentDictionary<string, long> _welcomeOrderByConnection = new();
    /// <summary>
    /// Starts at 0, so the first welcome gets order 1 and any welcomed connection outranks an
    /// unwelcomed one, which counts as 0.
    /// </summary>
    private long _lastWelcomeOrder;
    /// <summary>
    /// Milliseconds a WiFi device stays Reconnecting after an unexpected drop before it is removed
    /// from the Connectivity context.
    /// </summary>
    private const int ReconnectGracePeriodMs = 15_000;
    private readonly UsbDeviceManager _usbDeviceManager;
    private readonly AppleDeviceDetector _appleDeviceDetector = new();
    private readonly ServiceAdvertiser _serviceAdvertiser;
    private readonly PairingStore _pairedDevices;
    private readonly PairingSettings _pairingSettings = new();
    private readonly Connectivity _connectivity;
    private readonly IPrecisionClock _clock;
    private readonly string _outputDirectory;
    /// <summary>
    /// Latch that makes AppleDevicesRequired and AppleDevicesResolved alternate, so neither event
    /// fires twice in a row.
    /// </summary>
    private bool _appleDevicesRequiredRaised;
    private bool _isDisposed;

    /// <summary>
    /// Replaceable delegate called first in StartAsync with the QUIC port and the USB port.
    /// </summary>
    internal Action<int, int> EnsureFirewallRules = FirewallHelper.EnsureFirewallRulesExist;

    /// <summary>Test seam: when non-null, invoked instead of <see cref="ServiceAdvertiser.Start"/>.</summary>
    internal Action? ServiceAdvertiserStartOverride;

    /// <summary>Test seam: when non-null, invoked instead of <see cref="QuicServer.StartAsync"/>.</summary>
    internal Func<Task>? QuicServerStartOverride;

    /// <summary>Test seam: when non-null, invoked instead of constructing a real <see cref="TcpClientConnection"/> in <see cref="EstablishUsbConnectionAsync"/>.</summary>
    internal Func<Stream, TcpClientConnection>? TcpConnectionFactoryOverride;

    public event EventHandler<MobileDevice>? DeviceConnected;
    public event EventHandler<string>? DeviceDisconnected;
    public event EventHandler<PairingRequestMessage>? PairingRequested;
    public event EventHandler<string>? StatusChanged;
    public event EventHandler<Exception>? Error;
    public event EventHandler<PairingCodeEventArgs>? PairingCodeGenerated;
    public event EventHandler<DeviceConnection>? ConnectionEstablished;
    public event EventHandler? AppleDevicesRequired;
    public event EventHandler? AppleDevicesResolved;

    /// <summary>
    /// True only when the detector sees an attached device while the usbmuxd service is
    /// unavailable, which is the case in which USB connections cannot be made.
    /// </summary>
    public bool IsAppleDevicesRequired => !_usbDeviceManager.IsUsbmuxdAvailable && _appleDeviceDetector.IsAppleDeviceConnected;

    /// <summary>
    /// Probes usbmuxd again after the user may have installed the service. If it is now available,
    /// raises AppleDevicesResolved (a no-op if Required was never raised) and starts a
    /// fire-and-forget connection attempt for each device already attached. ConnectOrRetryUsbAsync
    /// skips serials that are already mapped or retrying, so repeated calls do not open duplicate
    /// connections.
    /// </summary>
    public async Task RecheckAppleDevicesSetupAsync()
    {
        await _usbDeviceManager.CheckUsbmuxdServiceAsync().ConfigureAwait(false);

        if (!_usbDeviceManager.IsUsbmuxdAvailable)
            return;

        RaiseAppleDevicesResolved();

        foreach (var device in _usbDeviceManager.GetConnectedDevices())
            _ = ConnectOrRetryUsbAsync(device);
    }

    public bool IsServerRunning => _quicServer.IsRunning;
    public int QuicPort => _quicServer.Port;
    public PairingSettings PairingSettings => _pairingSettings;

    /// <summary>
    /// Creates a new ConnectivityService with the specified configuration.
    /// </summary>
    /// <param name="connectivity">The connectivity context for managing mobile devices.</param>
    /// <param name="clockFactory">The precision clock factory used to create the service's <see cref="IPrecisionClock"/>. Must not be null.</param>
    /// <param name="port">The QUIC server port for mobile camera connections.</param>
    /// <param name="usbPort">The TCP port for USB device connections via usbmuxd.</param>
    /// <param name="outputDirectory">
    /// Directory where video files from mobile devices are saved.
    /// If <c>null</c> or empty, a default storage location is used.
    /// </param>
    public ConnectivityService(Connectivity connectivity, IPrecisionClockFactory clockFactory, int port = 8765, ushort usbPort = DefaultUsbPort, string? outputDirectory = null)
    {
        _connectivity = connectivity ?? throw new ArgumentNullException(nameof(connectivity));
        ArgumentNullException.ThrowIfNull(clockFactory);
        // The clock is created here and owned by this service; it is shared with every
        // DeviceConnection and disposed last in Dispose.
        _clock = clockFactory.CreateClock(true);
        _outputDirectory = MobileCameraStorage.ResolveOutputDirectory(outputDirectory);
        _quicServer = new QuicServer(port);
        _usbDeviceManager = new UsbDeviceManager(usbPort);
        // The int port is cast to ushort in the default unchecked context, so values outside
        // 0–65535 would wrap (70000 becomes 4464) and the advertised port would no longer match
        // the QUIC listener.
        _serviceAdvertiser = new ServiceAdvertiser(Environment.MachineName, (ushort)port);
        _pairedDevices = new PairingStore();

        // Server and advertiser events are re-raised with this service as sender. USB attach
        // events start a fire-and-forget connect; detach events go through
        // OnUsbDeviceDisconnected.
        _quicServer.ClientConnected += OnClientConnected;
        _quicServer.StatusChanged += (_, msg) => StatusChanged?.Invoke(this, msg);
        _quicServer.Error += (_, ex) => Error?.Invoke(this, ex);
        _serviceAdvertiser.StatusChanged += (_, msg) => StatusChanged?.Invoke(this, msg);
        _usbDeviceManager.DeviceConnected += (_, device) => _ = ConnectOrRetryUsbAsync(device);
        _usbDeviceManager.DeviceDisconnected += (_, device) => OnUsbDeviceDisconnected(device);
        _appleDeviceDetector.AppleDeviceConnectionChanged += OnAppleDeviceConnectionChanged;
    }

    /// <summary>
    /// Restores stored pairings together with their numeric ids. The IsPaired checks in
    /// HandlePairingRequest, AutoRegisterDevice and SendWelcomeToTrustedDeviceAsync only recognize
    /// devices loaded here or added later by pairing.
    /// </summary>
    public void LoadPairedDevices(IEnumerable<(string DeviceId, string DeviceName, string DeviceModel, ushort NumericDeviceId)> devices)
    {
        foreach (var (deviceId, deviceName, deviceModel, numericDeviceId) in devices)
            _pairedDevices.AddPairedDeviceWithId(deviceId, deviceName, deviceModel, numericDeviceId);
    }

    /// <summary>
    /// Creates the connection info object for pairing requests.
    /// </summary>
    public MobileCameraConnectionInfo CreateConnectionInfo()
    {
        var mdnsHostname = Environment.MachineName + ".local";
        // Falls back to the mDNS host name when no primary IPv4 address is found, so the
        // connection info always carries some host to reach.
        var ipAddress = LocalNetworkInfo.GetPrimaryIPv4()?.ToString() ?? mdnsHostname;

        return QRCodeService.CreateConnectionInfo(
            ipAddress: ipAddress,
            port: QuicPort,
            serviceName: "MotionCatalyst",
            mdnsHostname: mdnsHostname
        );
    }

    /// <summary>
    /// Stops everything before changing ports, so the old listeners and monitors are closed before
    /// the components are reconfigured and started again on the new ports.
    /// </summary>
    public async Task RestartAsync(int quicPort, ushort usbPort)
    {
        await StopAsync().ConfigureAwait(false);

        _quicServer.UpdatePort(quicPort);
        _usbDeviceManager.UpdatePort(usbPort);
        _serviceAdvertiser.UpdatePort((ushort)quicPort);

        await StartAsync().ConfigureAwait(false);
    }

    public bool IsQuicSupported => QuicServer.IsSupported;

    /// <summary>
    /// Order matters here. Firewall rules come first; the usbmuxd check runs before monitoring
    /// starts, so IsUsbmuxdAvailable is current when devices are reported. QUIC and mDNS failures
    /// are logged rather than thrown, so USB connectivity keeps working if either one fails.
    /// </summary>
    public async Task StartAsync()
    {
        // The USB port is a ushort on the manager and is widened to int for the firewall delegate.
        EnsureFirewallRules(QuicPort, (int)_usbDeviceManager.Port);

        await _usbDeviceManager.CheckUsbmuxdServiceAsync().ConfigureAwait(false);
        _usbDeviceManager.StartMonitoring();
        await _appleDeviceDetector.StartMonitoringAsync().ConfigureAwait(false);

        if (IsAppleDevicesRequired)
            RaiseAppleDevicesRequired();

        if (QuicServer.IsSupported)
        {
            try
            {
                // When the override is set, it replaces the real server start.
                await (QuicServerStartOverride?.Invoke() ?? _quicServer.StartAsync()).ConfigureAwait(false);
            }
            catch (ObjectDisposedException) when (_isDisposed)
            {
                Log.Video.Debug($"QUIC pairing server start skipped: disposed during startup");
            }
            catch (Exception ex)
            {
                DiskFull.ErrorUnlessDiskFull(Log.Video, ex, "Failed to start QUIC server, mobile camera WiFi connections will not work");
            }
        }
        else
        {
            Log.Video.Warn($"QUIC is not supported on this platform, mobile camera WiFi connections will not work");
        }

        try
        {
            // When the override is set, it runs instead of the real advertiser start.
            if (ServiceAdvertiserStartOverride is { } advertiserStart) advertiserStart();
            else _serviceAdvertiser.Start();
        }
        catch (ObjectDisposedException) when (_isDisposed)
        {
            Log.Video.Debug($"mDNS advertising start skipped: disposed during startup");
        }
        catch (Exception ex)
        {
            Log.Video.Error(ex, $"Failed to start mDNS advertising, mobile devices will need to use QR code to connect");
        }
    }

    /// <summary>
    /// Advertising and monitoring stop first so no new devices are picked up. ServerShutdown is
    /// sent while connections are still open, and only then are they disposed and the welcome
    /// ordering cleared.
    /// </summary>
    public async Task StopAsync()
    {
        _serviceAdvertiser.Stop();
        _usbDeviceManager.StopMonitoring();
        _appleDeviceDetector.StopMonitoring();

        await SendServerShutdownToAllAsync().ConfigureAwait(false);

        foreach (var connection in _connections.Values)
        {
            connection.Dispose();
        }
        _connections.Clear();
        _welcomeOrderByConnection.Clear();

        await _quicServer.StopAsync().ConfigureAwait(false);
    }

    /// <summary>
    /// Sends ServerShutdown to each connection in parallel and swallows per-connection failures.
    /// The wait is capped at 2 seconds in total; sends still running after that keep going in the
    /// background while shutdown proceeds.
    /// </summary>
    private async Task SendServerShutdownToAllAsync()
    {
        // Select is lazy: the sends start when Task.WhenAll enumerates the sequence, not here.
        var tasks = _connections.Values.Select(async connection =>
        {
            try
            {
                await connection.SendCommandAsync(CommandType.ServerShutdown).ConfigureAwait(false);
            }
            catch (Exception)
            {
                // Ignore - connection may already be closed
            }
        });

        try
        {
            await Task.WhenAll(tasks).WaitAsync(TimeSpan.FromSeconds(2)).ConfigureAwait(false);
        }
        catch (TimeoutException)
        {
            // Proceed with shutdown even if some connections don't respond
        }
    }

    public DeviceConnection? GetConnection(string connectionId)
    {
        _connections.TryGetValue(connectionId, out var connection);
        return connection;
    }

    /// <summary>
    /// Linear scan over all connections. Example: connections for the same device with orders 3, 0
    /// (not yet welcomed) and 5 yield the one with 5. When none has been welcomed, the first one
    /// enumerated is kept, because a tie does not replace the current best.
    /// </summary>
    public DeviceConnection? GetConnectionByDeviceId(string deviceId)
    {
        // Pick the connection with the newest welcome order; connections that have not
        // been welcomed yet count as order 0.
        DeviceConnection? best = null;
        var bestOrder = 0L;
        foreach (var connection in _connections.Values)
        {
            if (connection.DeviceId != deviceId) continue;
            _welcomeOrderByConnection.TryGetValue(connection.ConnectionId, out var order);
            if (best is null || order > bestOrder)
            {
                best = connection;
                bestOrder = order;
            }
        }
        return best;
    }

    /// <summary>
    /// Completes a pending pairing after user confirmation. The connection is found by connection
    /// id, which GetPendingConnectionId supplies. A new numeric id is assigned from the store, the
    /// acceptance is awaited, the device is registered and announced, and only then is the pending
    /// entry dropped.
    /// </summary>
    public async Task AcceptPairingAsync(string connectionId)
    {
        if (!_connections.TryGetValue(connectionId, out var connection))
        {
            Log.Video.Warn($"Cannot accept pairing: connection not found: {connectionId}");
            return;
        }

        // The store and the device record both need a device id; without one, nothing is sent and
        // the request stays pending.
        if (string.IsNullOrEmpty(connection.DeviceId))
        {
            Log.Video.Warn($"Cannot accept pairing: device ID not available: {connectionId}");
            return;
        }

        var numericId = _pairedDevices.AddPairedDevice(
            connection.DeviceId,
            connection.DeviceName ?? "Unknown",
            connection.DeviceModel ?? "Unknown");

        await connection.SendPairingResponseAsync(true, numericId).ConfigureAwait(false);

        var device = new MobileDevice(connection.DeviceId, connection.DeviceName ?? "Unknown", numericId)
        {
            DeviceModel = connection.DeviceModel ?? "Unknown",
            ConnectionType = connection.ConnectionType
        };
        _connectivity.AddDevice(device);

        DeviceConnected?.Invoke(this, device);

        _pendingPairingConnections.TryRemove(connection.DeviceId, out _);
    }

    /// <summary>
    /// Sends a refusal with numeric id 0 and a default reason. The connection itself stays in
    /// _connections; only the pending-pairing entry is removed.
    /// </summary>
    public async Task RejectPairingAsync(string connectionId, string? reason = null)
    {
        if (!_connections.TryGetValue(connectionId, out var connection))
        {
            Log.Video.Warn($"Cannot reject pairing: connection not found: {connectionId}");
            return;
        }

        await connection.SendPairingResponseAsync(false, 0, reason ?? "Rejected by user").ConfigureAwait(false);

        // ConcurrentDictionary rejects a null key with ArgumentNullException, so an empty string
        // is used when the connection has no device id yet.
        _pendingPairingConnections.TryRemove(connection.DeviceId ?? "", out _);
    }

    /// <summary>
    /// Bridges the device id carried by the pairing events to the connection id that
    /// AcceptPairingAsync and RejectPairingAsync expect. Returns null when the device is not
    /// waiting for a code.
    /// </summary>
    public string? GetPendingConnectionId(string deviceId)
    {
        if (_pendingPairingConnections.TryGetValue(deviceId, out var connection))
            return connection.ConnectionId;
        return null;
    }

    /// <summary>
    /// Decides on a pairing request in a fixed order. An already paired device is accepted with its
    /// stored numeric id. A valid QR token pairs the device; an invalid one is only logged and
    /// falls through. Auto mode pairs any device. A supplied pairing code either pairs the device
    /// or is rejected. Otherwise a code is generated, the connection is recorded as pending, both
    /// events are raised and the phone is told a code is required. All sends are fire-and-forget,
    /// with failures logged by a faulted continuation.
    /// </summary>
    public void HandlePairingRequest(DeviceConnection connection, PairingRequestMessage request)
    {
        if (_pairedDevices.IsPaired(request.DeviceId))
        {
            // Preserve the numeric id that was assigned when this device was first paired.
            var existingNumericId = _pairedDevices.GetDevice(request.DeviceId)?.NumericDeviceId ?? 0;
            AcceptDevice(connection, request, existingNumericId);
            return;
        }

        if (!string.IsNullOrEmpty(request.QrCodeToken))
        {
            if (_pairingSettings.ValidateQrCodeToken(request.QrCodeToken))
            {
                var numericId = _pairedDevices.AddPairedDevice(
                    request.DeviceId,
                    request.DeviceName,
                    request.DeviceModel);
                AcceptDevice(connection, request, numericId);
                return;
            }
            else
            {
                Log.Video.Warn($"Invalid QR code token from: {request.DeviceName}");
            }
        }

        if (_pairingSettings.Mode == PairingMode.Auto)
        {
            // Open mode: accept the pairing request from any device without code verification.
            var numericId = _pairedDevices.AddPairedDevice(
                request.DeviceId,
                request.DeviceName,
                request.DeviceModel);
            AcceptDevice(connection, request, numericId);
            return;
        }

        if (!string.IsNullOrEmpty(request.PairingCode))
        {
            if (_pairingSettings.ValidatePairingCode(request.PairingCode))
            {
                var numericId = _pairedDevices.AddPairedDevice(
                    request.DeviceId,
                    request.DeviceName,
                    request.DeviceModel);
                AcceptDevice(connection, request, numericId);
                return;
            }
            else
            {
                Log.Video.Warn($"Invalid pairing code from: {request.DeviceName}");
                // The send is not awaited; OnlyOnFaulted makes the continuation run only on
                // failure, so t.Exception is non-null there.
                connection.SendPairingResponseAsync(false, 0, "Invalid pairing code")
                    .ContinueWith(t => LogPairingSendFailure(t.Exception!, "Failed to send pairing rejection"), TaskContinuationOptions.OnlyOnFaulted);
                return;
            }
        }

        var generatedCode = _pairingSettings.GeneratePairingCode(5);
        // The indexer replaces any earlier pending connection, so GetPendingConnectionId returns
        // the latest connection for this device.
        _pendingPairingConnections[request.DeviceId] = connection;

        PairingCodeGenerated?.Invoke(this, new PairingCodeEventArgs(
            request.DeviceId,
            request.DeviceName,
            request.DeviceModel,
            generatedCode));

        PairingRequested?.Invoke(this, request);

        connection.SendPairingCodeRequiredAsync(request.DeviceId)
            .ContinueWith(t => LogPairingSendFailure(t.Exception!, "Failed to send pairing code required"), TaskContinuationOptions.OnlyOnFaulted);
    }

    /// <summary>
    /// Cancels any reconnect window first, so a timer about to expire cannot remove the device that
    /// is being registered. The device is registered and announced right away without waiting for
    /// the pairing response to be sent.
    /// </summary>
    private void AcceptDevice(DeviceConnection connection, PairingRequestMessage request, ushort numericId)
    {
        CancelReconnectGracePeriod(request.DeviceId);

        connection.SendPairingResponseAsync(true, numericId)
            .ContinueWith(t => LogPairingSendFailure(t.Exception!, "Failed to send pairing response"), TaskContinuationOptions.OnlyOnFaulted);

        var device = new MobileDevice(request.DeviceId, request.DeviceName, numericId)
        {
            DeviceModel = request.DeviceModel,
            ConnectionType = connection.ConnectionType,
            State = MobileDeviceState.Connected
        };
        _connectivity.AddDevice(device);
        DeviceConnected?.Invoke(this, device);
    }

    /// <summary>
    /// A single inner QuicException with StreamAborted means the phone closed the control stream
    /// and is logged as a warning. Any other failure, including several inner exceptions, is logged
    /// as an error with the whole aggregate.
    /// </summary>
    internal static void LogPairingSendFailure(AggregateException ex, string message)
    {
        // Unwrap a single inner exception to detect an aborted control stream.
        var innerEx = ex.InnerExceptions.Count == 1 ? ex.InnerExceptions[0] : null;
        if (innerEx is QuicException qe && qe.QuicError == QuicError.StreamAborted)
        {
            Log.Video.Warn(qe, $"{message}: the phone aborted the control stream");
        }
        else
        {
            Log.Video.Error(ex, message);
        }
    }

    /// <summary>
    /// Resolves a connection to a device, checking in order: a known numeric id, an already
    /// registered device, a stored pairing, Auto mode, and finally a new pending pairing. Returns
    /// the device when it is usable, and null when a pairing code is now required or one is already
    /// pending for this device id.
    /// </summary>
    public MobileDevice? AutoRegisterDevice(DeviceConnection connection, string deviceId)
    {
        // Only ids that parse as a nonzero ushort take this path. Example: "42" matching a
        // registered device with numeric id 42 rewrites the connection's device id to that
        // device's own id; "0" or "abc" skip straight to the lookup by source identifier.
        if (ushort.TryParse(deviceId, out var parsedNumericId) && parsedNumericId > 0)
        {
            var existingByNumericId = _connectivity.GetDeviceByNumericId(parsedNumericId);
            if (existingByNumericId is not null)
            {
                CancelReconnectGracePeriod(existingByNumericId.DeviceId);
                connection.SetDeviceId(existingByNumericId.DeviceId);
                existingByNumericId.State = MobileDeviceState.Connected;
                return existingByNumericId;
            }
        }

        var videoSourceId = new VideoSourceIdentifier(deviceId, MelraLin.DomainModel.Video.VideoSourceTypeEnum.MobileCameraScanner);
        var existingDevice = _connectivity.GetDevice(videoSourceId);
        if (existingDevice != null)
        {
            CancelReconnectGracePeriod(deviceId);
            existingDevice.State = MobileDeviceState.Connected;
            return existingDevice;
        }

        // Example: an id of "0123456789ab" gives the name "Mobile Camera 01234567".
        // UpdateDeviceInfo later replaces only names that start with this prefix.
        var shortId = deviceId.Length > 8 ? deviceId[..8] : deviceId;
        var deviceName = $"Mobile Camera {shortId}";

        if (_pairedDevices.IsPaired(deviceId))
        {
            var pairedDevice = _pairedDevices.GetDevice(deviceId);
            var numericId = pairedDevice?.NumericDeviceId ?? 0;
            // Names reported on the connection take precedence over stored ones, and the
            // placeholder name is the last resort.
            var device = new MobileDevice(deviceId, connection.DeviceName ?? pairedDevice?.DeviceName ?? deviceName, numericId)
            {
                DeviceModel = connection.DeviceModel ?? pairedDevice?.DeviceModel ?? "Unknown",
                ConnectionType = connection.ConnectionType,
                State = MobileDeviceState.Connected
            };
            _connectivity.AddDevice(device);
            DeviceConnected?.Invoke(this, device);
            return device;
        }

        if (_pairingSettings.Mode == PairingMode.Auto)
        {
            // Open mode: auto-register the device without any code verification.
            var numericId = _pairedDevices.AddPairedDevice(deviceId, connection.DeviceName ?? deviceName, connection.DeviceModel ?? "Unknown");
            var device = new MobileDevice(deviceId, connection.DeviceName ?? deviceName, numericId)
            {
                DeviceModel = connection.DeviceModel ?? "Unknown",
                ConnectionType = connection.ConnectionType,
                State = MobileDeviceState.Connected
            };
            _connectivity.AddDevice(device);
            DeviceConnected?.Invoke(this, device);
            return device;
        }

        // TryAdd lets only the first connection for a device id trigger code generation; while
        // that one is pending, later connections get null without any events or messages.
        if (_pendingPairingConnections.TryAdd(deviceId, connection))
        {
            var generatedCode = _pairingSettings.GeneratePairingCode(5);

            var actualDeviceName = connection.DeviceName ?? deviceName;
            var actualDeviceModel = connection.DeviceModel ?? "Unknown";

            PairingCodeGenerated?.Invoke(this, new PairingCodeEventArgs(
                deviceId,
                actualDeviceName,
                actualDeviceModel,
                generatedCode));

            var request = new PairingRequestMessage
            {
                DeviceId = deviceId,
                DeviceName = actualDeviceName,
                DeviceModel = actualDeviceModel
            };
            PairingRequested?.Invoke(this, request);

            connection.SendPairingCodeRequiredAsync(deviceId)
                .ContinueWith(t => LogPairingSendFailure(t.Exception!, "Failed to send pairing code required"), TaskContinuationOptions.OnlyOnFaulted);
        }

        return null;
    }

    /// <summary>
    /// The model is replaced whenever a non-empty, different value arrives. The name is replaced
    /// only while the current one starts with "Mobile Camera" (case-insensitive), so names obtained
    /// elsewhere are kept. Changes are pushed to the Connectivity context and written back to the
    /// pairing store.
    /// </summary>
    public void UpdateDeviceInfo(string deviceId, string? deviceName, string? deviceModel)
    {
        if (string.IsNullOrEmpty(deviceId)) return;

        var videoSourceId = new VideoSourceIdentifier(deviceId, MelraLin.DomainModel.Video.VideoSourceTypeEnum.MobileCameraScanner);
        var device = _connectivity.GetDevice(videoSourceId);
        if (device is null) return;

        var updated = false;

        if (!string.IsNullOrEmpty(deviceModel) && device.DeviceModel != deviceModel)
        {
            device.DeviceModel = deviceModel;
            updated = true;
        }

        if (!string.IsNullOrEmpty(deviceName) && device.DeviceName.StartsWith("Mobile Camera", StringComparison.OrdinalIgnoreCase))
        {
            device.DeviceName = deviceName;
            updated = true;
        }

        if (updated)
        {
            _connectivity.UpdateDevice(device);
            _pairedDevices.AddPairedDevice(deviceId, device.DeviceName, deviceModel);
        }
    }

    /// <summary>
    /// Only sets the flag on the registered device; unlike UpdateDeviceInfo, it does not call
    /// UpdateDevice. Unknown or empty ids are ignored.
    /// </summary>
    public void UpdateRingBufferReady(string deviceId, bool isReady)
    {
        if (string.IsNullOrEmpty(deviceId)) return;

        var videoSourceId = new VideoSourceIdentifier(deviceId, MelraLin.DomainModel.Video.VideoSourceTypeEnum.MobileCameraScanner);
        var device = _connectivity.GetDevice(videoSourceId);
        if (device is not null)
        {
            device.RingBufferReady = isReady;
        }
    }

    /// <summary>
    /// A failed removal from _connections means the connection was already handled, which makes
    /// repeated calls harmless. With ownsDeviceState false, the connection is only disposed and the
    /// device and its pending pairing are left untouched. An unintended WiFi drop with a known
    /// device id starts a grace period instead of removing the device. Every other case removes and
    /// announces the device, disposes the connection and, for USB, starts reconnecting if the
    /// serial was still mapped.
    /// </summary>
    public void HandleDisconnection(DeviceConnection connection, bool ownsDeviceState = true)
    {
        if (!_connections.TryRemove(connection.ConnectionId, out var removedConnection))
            return;
        _welcomeOrderByConnection.TryRemove(connection.ConnectionId, out _);
        var deviceId = connection.DeviceId;
        // Reverse lookup by scanning the map; when no entry matches, the default pair has a null
        // Key, so usbSerial stays null.
        var usbSerial = _usbSerialToConnectionId.FirstOrDefault(x => x.Value == connection.ConnectionId).Key;

        if (!string.IsNullOrEmpty(usbSerial))
            _usbSerialToConnectionId.TryRemove(usbSerial, out _);

        if (!ownsDeviceState)
        {
            try { connection.Dispose(); }
            catch (Exception ex) { Log.Video.Error(ex, "Failed to dispose connection during disconnection"); }
            return;
        }

        if (!string.IsNullOrEmpty(deviceId))
            _pendingPairingConnections.TryRemove(deviceId, out _);

        if (connection.ConnectionType == ConnectionType.WiFi && !connection.WasIntentionalDisconnect && !string.IsNullOrEmpty(deviceId))
        {
            // Dispose the dropped connection and keep the device in a reconnecting state
            // until the grace period expires or the device reconnects.
            try { connection.Dispose(); }
            catch (Exception ex) { Log.Video.Error(ex, "Failed to dispose connection during disconnection"); }

            StartReconnectGracePeriod(deviceId);
            return;
        }

        if (!string.IsNullOrEmpty(deviceId))
        {
            _connectivity.RemoveDevice(deviceId);
            DeviceDisconnected?.Invoke(this, deviceId);
        }

        try { connection.Dispose(); }
        catch (Exception ex) { Log.Video.Error(ex, "Failed to dispose connection during disconnection"); }

        // When the call comes from OnUsbDeviceDisconnected, the serial mapping was already removed
        // there, so usbSerial is null and no reconnection starts for an unplugged device.
        if (connection.ConnectionType == ConnectionType.USB && !string.IsNullOrEmpty(usbSerial))
            _ = StartUsbReconnectionAsync(usbSerial);
    }

    /// <summary>
    /// Keeps one timer per device by cancelling any earlier one first. The device is marked
    /// Reconnecting at once; after ReconnectGracePeriodMs it is removed and DeviceDisconnected is
    /// raised, unless CancelReconnectGracePeriod (on re-pairing or re-registration) or Dispose
    /// cancels the token before then.
    /// </summary>
    private void StartReconnectGracePeriod(string deviceId)
    {
        CancelReconnectGracePeriod(deviceId);

        var videoSourceId = new VideoSourceIdentifier(deviceId, MelraLin.DomainModel.Video.VideoSourceTypeEnum.MobileCameraScanner);
        var device = _connectivity.GetDevice(videoSourceId);
        if (device is not null)
        {
            device.State = MobileDeviceState.Reconnecting;
            _connectivity.UpdateDevice(device);
        }

        var cts = new CancellationTokenSource();
        _reconnectGracePeriods[deviceId] = cts;

        _ = Task.Run(async () =>
        {
            try
            {
                await Task.Delay(ReconnectGracePeriodMs, cts.Token).ConfigureAwait(false);

                // Removal succeeds only if no cancel has taken the entry since, so an expiry that
                // races a reconnect cannot remove the device that just came back.
                if (_reconnectGracePeriods.TryRemove(deviceId, out _))
                {
                    Log.Video.Info($"Reconnect grace period expired for device {deviceId}");
                    _connectivity.RemoveDevice(deviceId);
                    DeviceDisconnected?.Invoke(this, deviceId);
                }
            }
            catch (OperationCanceledException)
            {
                // Grace period cancelled (device reconnected)
            }
        });
    }

    /// <summary>
    /// Removing the entry before cancelling makes the timer's own TryRemove fail, so the device is
    /// kept. Exceptions from Cancel or Dispose are ignored.
    /// </summary>
    private void CancelReconnectGracePeriod(string deviceId)
    {
        if (_reconnectGracePeriods.TryRemove(deviceId, out var cts))
        {
            try { cts.Cancel(); cts.Dispose(); }
            catch { }
        }
    }

    /// <summary>
    /// The welcome order is recorded before the pairing check, so even unpaired connections rank in
    /// GetConnectionByDeviceId. The welcome itself is sent only to paired devices whose stored
    /// numeric id is greater than 0.
    /// </summary>
    public async Task SendWelcomeToTrustedDeviceAsync(DeviceConnection connection, string deviceId)
    {
        _welcomeOrderByConnection[connection.ConnectionId] = Interlocked.Increment(ref _lastWelcomeOrder);

        if (_pairedDevices.IsPaired(deviceId))
        {
            var pairedDevice = _pairedDevices.GetDevice(deviceId);

            if (pairedDevice is not null && pairedDevice.NumericDeviceId > 0)
                await connection.SendWelcomeAsync(pairedDevice.NumericDeviceId).ConfigureAwait(false);
        }
    }

    /// <summary>
    /// Skips serials that already have a connection. When usbmuxd is missing, it raises
    /// AppleDevicesRequired instead of connecting. The retry guard is held through one direct
    /// attempt and, after an IOException, through the whole retry loop, and it is released at the
    /// end. Other exception types propagate to the caller's discarded task.
    /// </summary>
    private async Task ConnectOrRetryUsbAsync(Netimobiledevice.Usbmuxd.UsbmuxdDevice device)
    {
        if (_usbSerialToConnectionId.ContainsKey(device.Serial))
            return;

        if (!_usbDeviceManager.IsUsbmuxdAvailable)
        {
            Log.Video.Warn($"Skipping USB connection to {device.Serial}: Apple Mobile Device Service not available");
            RaiseAppleDevicesRequired();
            return;
        }

        if (!_usbRetryInProgress.TryAdd(device.Serial, 0))
            return;

        try
        {
            await ConnectViaUsbAsync(device).ConfigureAwait(false);
        }
        catch (IOException)
        {
            await RetryUsbConnectionLoopAsync(device.Serial).ConfigureAwait(false);
        }
        finally
        {
            _usbRetryInProgress.TryRemove(device.Serial, out _);
        }
    }

    private async Task ConnectViaUsbAsync(Netimobiledevice.Usbmuxd.UsbmuxdDevice device)
    {
        // A null stream is turned into an IOException so it takes the same retry path as transport
        // failures.
        var stream = await _usbDeviceManager.ConnectToDeviceAsync(device).ConfigureAwait(false);
        if (stream is null)
            throw new IOException($"Failed to connect to USB device: {device.Serial}");

        await EstablishUsbConnectionAsync(device.Serial, stream).ConfigureAwait(false);
    }

    /// <summary>
    /// Establishes a USB-tunneled connection from an already-opened usbmuxd stream, starts it,
    /// and registers it in the tracking dictionaries. On a start failure the connection is
    /// closed, disposed and the exception is rethrown.
    /// </summary>
    /// <param name="serial">USB device serial used as the key into <c>_usbSerialToConnectionId</c>.</param>
    /// <param name="stream">The opened usbmuxd stream to wrap in a <see cref="TcpClientConnection"/>.</param>
    internal async Task EstablishUsbConnectionAsync(string serial, Stream stream)
    {
        // ConnectionEstablished fires, and the DeviceConnection is started, before the transport
        // starts, so subscribers are attached before any messages flow. The connection is
        // registered only after the transport start succeeds; a failure clears any tracking under
        // this connection id and serial, notifies and disposes, then rethrows so an IOException
        // can trigger a retry.
        var tcpConnection = TcpConnectionFactoryOverride?.Invoke(stream) ?? new TcpClientConnection(stream);
        var connection = new DeviceConnection(tcpConnection, _outputDirectory, _clock);

        ConnectionEstablished?.Invoke(this, connection);

        connection.Start();

        try
        {
            await tcpConnection.StartAsync().ConfigureAwait(false);
        }
        catch
        {
            _connections.TryRemove(connection.ConnectionId, out _);
            _welcomeOrderByConnection.TryRemove(connection.ConnectionId, out _);
            _usbSerialToConnectionId.TryRemove(serial, out _);
            connection.NotifyClosed();
            connection.Dispose();
            throw;
        }

        // Registration happens here, at the end, so a connection whose transport failed to start
        // is never visible through GetConnection or the serial map.
        _connections[connection.ConnectionId] = connection;
        _usbSerialToConnectionId[serial] = connection.ConnectionId;
    }

    /// <summary>
    /// Test-only helper: returns true when the ConnectivityService has a tracked DeviceConnection
    /// with the given id.
    /// </summary>
    internal bool HasConnectionForTesting(string connectionId) => _connections.ContainsKey(connectionId);

    /// <summary>
    /// Test-only helper: injects a DeviceConnection directly into the _connections dictionary,
    /// registered under its own ConnectionId.
    /// </summary>
    internal void RegisterConnectionForTesting(DeviceConnection connection)
    {
        _connections[connection.ConnectionId] = connection;
    }

    /// <summary>Test-only helper: returns whether a usbSerialToConnectionId mapping exists for the given serial.</summary>
    internal bool IsUsbSerialMappedForTesting(string serial) => _usbSerialToConnectionId.ContainsKey(serial);

    /// <summary>
    /// Used after an established USB connection drops. The guard keeps it from running alongside a
    /// ConnectOrRetryUsbAsync for the same serial, and it is always released when the loop ends.
    /// </summary>
    private async Task StartUsbReconnectionAsync(string serial)
    {
        if (!_usbRetryInProgress.TryAdd(serial, 0))
            return;

        try
        {
            await RetryUsbConnectionLoopAsync(serial).ConfigureAwait(false);
        }
        finally
        {
            _usbRetryInProgress.TryRemove(serial, out _);
        }
    }

    /// <summary>
    /// Waits 3 seconds before each attempt. It stops on dispose, when the serial was connected by
    /// another path, when the manager no longer lists the device, or after a successful connect. An
    /// IOException leads to the next attempt; any other exception ends the loop and propagates.
    /// There is no cap on attempts while the device stays listed.
    /// </summary>
    private async Task RetryUsbConnectionLoopAsync(string serial)
    {
        var attempt = 0;

        while (!_isDisposed)
        {
            await Task.Delay(3000).ConfigureAwait(false);
            if (_isDisposed) return;

            if (_usbSerialToConnectionId.ContainsKey(serial)) return;

            var device = _usbDeviceManager.GetConnectedDevices().FirstOrDefault(d => d.Serial == serial);
            if (device is null) return;

            attempt++;
            try
            {
                await ConnectViaUsbAsync(device).ConfigureAwait(false);
                break;
            }
            catch (IOException)
            {
                continue;
            }
        }
    }

    /// <summary>
    /// Drops the retry guard so a later reattach can start fresh. The serial mapping is removed
    /// before HandleDisconnection runs, which keeps that method from starting a reconnection for a
    /// device that is gone.
    /// </summary>
    private void OnUsbDeviceDisconnected(Netimobiledevice.Usbmuxd.UsbmuxdDevice device)
    {
        _usbRetryInProgress.TryRemove(device.Serial, out _);

        if (_usbSerialToConnectionId.TryRemove(device.Serial, out var connectionId) &&
            _connections.TryGetValue(connectionId, out var connection))
        {
            HandleDisconnection(connection);
        }
    }

    /// <summary>
    /// Unlike USB, QUIC connections are registered right away, before the event fires and before
    /// Start, so they are tracked even if a handler throws.
    /// </summary>
    private void OnClientConnected(object? sender, QuicClientConnection quicConnection)
    {
        var connection = new DeviceConnection(quicConnection, _outputDirectory, _clock);
        _connections[connection.ConnectionId] = connection;

        ConnectionEstablished?.Invoke(this, connection);

        connection.Start();
    }

    /// <summary>
    /// An attach while usbmuxd is missing raises Required. A detach after Required was raised
    /// clears it, since no attached device needs the service any more.
    /// </summary>
    private void OnAppleDeviceConnectionChanged(object? sender, bool isConnected)
    {
        if (isConnected && !_usbDeviceManager.IsUsbmuxdAvailable)
        {
            Log.Video.Warn($"Apple USB device detected but usbmuxd service is not available. Apple Devices app may need to be installed.");
            RaiseAppleDevicesRequired();
        }
        else if (!isConnected && _appleDevicesRequiredRaised)
        {
            RaiseAppleDevicesResolved();
        }
    }

    /// <summary>
    /// The latch makes repeated calls raise the event only once until RaiseAppleDevicesResolved
    /// resets it.
    /// </summary>
    private void RaiseAppleDevicesRequired()
    {
        if (_appleDevicesRequiredRaised)
            return;

        _appleDevicesRequiredRaised = true;
        AppleDevicesRequired?.Invoke(this, EventArgs.Empty);
    }

    private void RaiseAppleDevicesResolved()
    {
        if (!_appleDevicesRequiredRaised)
            return;

        _appleDevicesRequiredRaised = false;
        AppleDevicesResolved?.Invoke(this, EventArgs.Empty);
    }

    /// <summary>
    /// The flag is set first, so retry loops and the startup catch filters see it. Grace timers are
    /// cancelled so none fires after teardown. Each component is disposed in its own try, so one
    /// failure does not skip the rest, and the clock goes last. Unlike StopAsync, no ServerShutdown
    /// is sent here.
    /// </summary>
    public void Dispose()
    {
        if (_isDisposed) return;
        _isDisposed = true;

        // ConcurrentDictionary allows removing entries while it is being enumerated, so each entry
        // is taken out before its source is cancelled.
        foreach (var kvp in _reconnectGracePeriods)
        {
            if (_reconnectGracePeriods.TryRemove(kvp.Key, out var cts))
            {
                try { cts.Cancel(); cts.Dispose(); }
                catch { }
            }
        }

        try { _serviceAdvertiser.Dispose(); } catch (Exception ex) { Log.Video.Error(ex, "Failed to dispose service advertiser"); }
        foreach (var connection in _connections.Values)
        {
            try { connection.Dispose(); } catch (Exception ex) { Log.Video.Error(ex, "Failed to dispose connection"); }
        }
        _connections.Clear();
        _welcomeOrderByConnection.Clear();
        try { _usbDeviceManager.Dispose(); } catch (Exception ex) { Log.Video.Error(ex, "Failed to dispose USB device manager"); }
        try { _appleDeviceDetector.Dispose(); } catch (Exception ex) { Log.Video.Error(ex, "Failed to dispose Apple device detector"); }
        try { _quicServer.Dispose(); } catch (Exception ex) { Log.Video.Error(ex, "Failed to dispose QUIC server"); }
        _clock.Dispose();
    }
}
