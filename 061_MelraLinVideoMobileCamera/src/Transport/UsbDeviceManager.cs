using System;
using System.Collections.Generic;
using System.IO;
using System.Net;
using System.Net.Sockets;
using System.Threading;
using System.Threading.Tasks;
using MotionCatalyst.Logging;
using Netimobiledevice.Usbmuxd;
using NetUsbmux = Netimobiledevice.Usbmuxd.Usbmux;

namespace MelraLin.Video.MobileCamera.Transport;

/// <summary>
/// Manages USB device detection and connection via usbmuxd.
/// usbmuxd is the macOS/iOS multiplexing daemon that tunnels TCP over USB.
/// </summary>
public sealed class UsbDeviceManager : IDisposable
{
    /// <summary>
    /// Default TCP port for camera connections.
    /// </summary>
    public const ushort DefaultPort = 8766;

    /// <summary>
    /// Default usbmuxd service port on Windows.
    /// </summary>
    private const int UsbmuxdPort = 27015;

    private readonly Lock _lock = new();
    private ushort _port;
    private bool _isMonitoring;
    private bool _isDisposed;

    /// <summary>
    /// Indicates whether the usbmuxd service is available.
    /// Set to true if the service responds to connection attempts.
    /// </summary>
    public bool IsUsbmuxdAvailable { get; private set; }

    /// <summary>
    /// Creates a new UsbDeviceManager instance.
    /// </summary>
    /// <param name="port">TCP port to connect to on the device.</param>
    public UsbDeviceManager(ushort port = DefaultPort)
    {
        _port = port;
    }

    /// <summary>
    /// Updates the TCP port used for new connections.
    /// </summary>
    /// <param name="port">New TCP port.</param>
    internal void UpdatePort(ushort port)
    {
        // No lock is taken here. A connect already in progress keeps the port it has read, and
        // only later connects use the new value.
        _port = port;
    }

    /// <summary>
    /// Port used for new connections. <see cref="ConnectToDeviceAsync" /> reads
    /// <see cref="_port" /> at each connect, so a connect uses the value in
    /// effect at that time.
    /// </summary>
    public ushort Port => _port;

    /// <summary>
    /// Event raised when a USB device connects.
    /// </summary>
    public event EventHandler<UsbmuxdDevice>? DeviceConnected;

    /// <summary>
    /// Event raised when a USB device disconnects.
    /// </summary>
    public event EventHandler<UsbmuxdDevice>? DeviceDisconnected;

    /// <summary>
    /// Gets the list of currently connected USB devices.
    /// </summary>
    /// <returns>List of connected iOS devices.</returns>
    public List<UsbmuxdDevice> GetConnectedDevices()
    {
        try
        {
            return NetUsbmux.GetDeviceList();
        }
        catch (Exception ex)
        {
            Log.Video.Warn(ex, "Error getting USB devices");
            // Re-check usbmuxd state in case it just became unavailable
            _ = CheckUsbmuxdServiceAsync();
            return new List<UsbmuxdDevice>();
        }
    }

    /// <summary>
    /// Starts monitoring for USB device connections/disconnections.
    /// </summary>
    public void StartMonitoring()
    {
        lock (_lock)
        {
            // The flag is set under the lock before subscribing, so two concurrent callers cannot
            // both subscribe. If Subscribe fails, the flag is cleared so a later call can
            // retry.
            if (_isMonitoring)
                return;
            _isMonitoring = true;
        }

        var subscribed = false;
        try
        {
            // Subscription comes before the device list, so a device plugged in between the two
            // steps is not missed, but it may be reported twice.
            NetUsbmux.Subscribe(OnDeviceEvent);
            subscribed = true;

            // Report already connected devices
            var devices = GetConnectedDevices();
            foreach (var device in devices)
            {
                DeviceConnected?.Invoke(this, device);
            }
        }
        catch (Exception ex)
        {
            Log.Video.Warn(ex, "Error starting USB monitoring");
            if (!subscribed)
            {
                lock (_lock)
                {
                    _isMonitoring = false;
                }
            }
            // Re-check usbmuxd state in case it just became unavailable
            _ = CheckUsbmuxdServiceAsync();
        }
    }

    /// <summary>
    /// Stops monitoring for USB device connections.
    /// </summary>
    public void StopMonitoring()
    {
        lock (_lock)
        {
            if (!_isMonitoring)
                return;
            _isMonitoring = false;
        }

        try
        {
            NetUsbmux.Unsubscribe();
        }
        catch (Exception ex)
        {
            Log.Video.Warn(ex, "Error stopping USB monitoring");
        }
    }

    private void OnDeviceEvent(UsbmuxdDevice device, UsbmuxdConnectionEventType eventType)
    {
        switch (eventType)
        {
            case UsbmuxdConnectionEventType.Connected:
                DeviceConnected?.Invoke(this, device);
                break;
            case UsbmuxdConnectionEventType.Disconnected:
                DeviceDisconnected?.Invoke(this, device);
                break;
        }
    }

    /// <summary>
    /// Connects to a device on the configured port.
    /// Opens a new TCP connection through usbmuxd for each call.
    /// </summary>
    /// <param name="device">The device to connect to.</param>
    /// <returns>A stream for reading/writing TCP data, or null if connection failed.</returns>
    public async Task<Stream?> ConnectToDeviceAsync(UsbmuxdDevice device)
    {
        try
        {
            // device.Connect blocks, so it runs on the thread pool. _port is read inside the
            // lambda when the connect runs.
            var backingSocket = await Task.Run(() => device.Connect(_port, string.Empty, null));
            // The stream owns the socket, so disposing the stream also closes the tunnel.
            return new NetworkStream(backingSocket, ownsSocket: true);
        }
        catch (Exception ex)
        {
            Log.Video.Warn(ex, $"Failed to connect to device {device.Serial}");
            return null;
        }
    }

    /// <summary>
    /// Probes the usbmuxd service socket and updates <see cref="IsUsbmuxdAvailable" />.
    /// Logs a warning when the service is not reachable.
    /// </summary>
    public async Task CheckUsbmuxdServiceAsync()
    {
        try
        {
            using var client = new TcpClient();
            // The 2-second token bounds only the TCP connect. A timeout arrives as
            // OperationCanceledException.
            using var cts = new CancellationTokenSource(TimeSpan.FromSeconds(2));
            await client.ConnectAsync(IPAddress.Loopback, UsbmuxdPort, cts.Token).ConfigureAwait(false);
            IsUsbmuxdAvailable = true;
        }
        catch (OperationCanceledException)
        {
            Log.Video.Warn("usbmuxd socket probe timed out");
            IsUsbmuxdAvailable = false;
        }
        catch (SocketException sx)
        {
            Log.Video.Warn($"usbmuxd socket probe failed: {sx.SocketErrorCode}");
            IsUsbmuxdAvailable = false;
        }
        catch (Exception ex)
        {
            Log.Video.Warn(ex, "Error probing usbmuxd socket");
            IsUsbmuxdAvailable = false;
        }
        // This runs after every probe outcome, so each failed probe logs twice: the specific cause
        // and this setup hint.
        if (!IsUsbmuxdAvailable)
        {
            Log.Video.Warn($"usbmuxd not available on 127.0.0.1:{UsbmuxdPort}. " +
                           "USB connections to iOS devices will not work. " +
                           "Install Apple Devices from Microsoft Store.");
        }
    }

    public void Dispose()
    {
        if (_isDisposed)
            return;
        _isDisposed = true;

        // Dispose only unsubscribes. The event handlers stay attached.
        StopMonitoring();
    }
}
