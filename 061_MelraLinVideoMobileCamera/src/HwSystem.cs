using System.Collections.Concurrent;

using MelraLin.MotionCatalyst.DomainModel.Collect;
using MelraLin.Collect.Core;
using MelraLin.Collect.Core.Video;
using MelraLin.DomainModel.Video;
using MelraLin.Utils.Rx;
using MelraLin.Video.MobileCamera.Models;
using MelraLin.Video.MobileCamera.Security;
using MotionCatalyst.Logging;
using MotionCatalyst.Settings;
using TelnoRen.Installation.Info;
using TelnoRen.Utilities.Time;

using System.IO;

namespace MelraLin.Video.MobileCamera;

/// <summary>
/// Mobile Camera hardware system implementation.
/// Handles connection, streaming, and capture from iOS iPhone/iPad devices.
/// </summary>
public sealed class HwSystem : HardwareSystemVideoBase
{
  private readonly ConcurrentDictionary<VideoSourceIdentifier, Streamer> _activeStreamers = new();
  private readonly Connectivity _connectivity;
  private readonly Initializer _initializer;
  private readonly VideoSystemStreamerFactory _streamerFactory;
  private readonly MobileCameraService _service;
  private bool _isDisposed;

  /// <summary>
  /// Initializes a new instance of the HwSystem class.
  /// </summary>
  /// <param name="clockFactory">The clock factory for creating precision clocks.</param>
  /// <param name="timerFactory">The timer factory for creating precision timers.</param>
  /// <param name="schedulers">Reactive scheduler provider used to build throttled async pipelines.</param>
  /// <param name="applicationPaths">Centralized path configuration for all file system locations.</param>
  /// <param name="settings">Optional settings for port configuration.</param>
  public HwSystem(
    IPrecisionClockFactory clockFactory,
    IPrecisionTimerFactory timerFactory,
    ISchedulers schedulers,
    IApplicationPaths applicationPaths,
    ISettingsModel? settings = null)
    : base([VideoSourceTypeEnum.MobileCamera])
  {
    ArgumentNullException.ThrowIfNull(clockFactory);
    ArgumentNullException.ThrowIfNull(timerFactory);
    ArgumentNullException.ThrowIfNull(schedulers);
    ArgumentNullException.ThrowIfNull(applicationPaths);

    // 8765 and 8766 are used when no settings are supplied.
    var port = settings?.Video.MobileCameraPort ?? 8765;
    var usbPort = (ushort)(settings?.Video.MobileCameraUsbPort ?? 8766);

    var frameStorePath = Path.Combine(applicationPaths.TempDir.FullName, "MobileCamera");

    // Configure TLS certificate storage location for persistence across reinstalls
    TlsCertificateManager.CertificatesDirectory = applicationPaths.TlsCertificatesDir.FullName;

    _initializer = new Initializer();
    // Only saved sources with a positive numeric id count as persisted, matching the paired-device
    // filter below.
    _connectivity = new Connectivity(deviceId =>
      settings?.Video.VideoSourcesMobileCamera
        .FirstOrDefault(vs => vs.NumericDeviceId > 0 && vs.Identifier == deviceId));
    _service = new MobileCameraService(_connectivity, clockFactory, port, frameStorePath, usbPort);

    // Bridge iOS companion events to presentation layer properties
    _service.AppleDevicesRequired += (_, e) => AppleDevicesRequired?.Invoke(this, e);
    // Forwarded with this system as sender, so handlers never see the inner service.
    _service.AppleDevicesResolved += (_, e) => AppleDevicesResolved?.Invoke(this, e);

    // Load paired devices from settings before starting discovery
    if (settings?.Video.VideoSourcesMobileCamera != null)
    {
      // Paired devices are loaded before the server starts, so known devices are recognised on
      // first connect.
      var pairedDevices = settings.Video.VideoSourcesMobileCamera
          .Where(vs => vs.NumericDeviceId > 0)
          .Select(vs => (vs.Identifier, vs.Name, vs.DeviceModel, vs.NumericDeviceId));
      _service.LoadPairedDevices(pairedDevices);
    }

    // Create streamer factory with device lookup
    _streamerFactory = new VideoSystemStreamerFactory(
      id =>
      {
        // An identifier gets at most one streamer; later requests reuse it until it is disposed.
        if (_activeStreamers.TryGetValue(id, out var existing))
        {
          return existing;
        }

        // The device must already be registered in connectivity; otherwise streamer creation
        // fails.
        var device = _connectivity.GetDevice(id)
          ?? throw new ArgumentException($"Device not found: {id}");

        var streamer = new Streamer(
          id,
          device,
          clockFactory,
          timerFactory,
          _initializer,
          _connectivity,
          schedulers,
          disposedId =>
          {
            // Runs when the streamer is disposed, freeing the slot so the next request builds a
            // new streamer.
            _activeStreamers.TryRemove(disposedId, out _);
            var disposedDevice = _connectivity.GetDevice(disposedId);

            if (disposedDevice != null)
            {
              _service.UnregisterStreamer(disposedDevice.DeviceId);
            }
          });

        // Stored before service registration so a lookup during a frame callback finds this
        // streamer.
        _activeStreamers[id] = streamer;

        // Register streamer with service for frame callbacks
        _service.RegisterStreamer(device.DeviceId, streamer);

        return streamer;
      },
      _connectivity);

    // The most recently constructed instance becomes Current, replacing any earlier one.
    Current = this;
  }

  /// <summary>
  /// Gets the singleton instance of the Mobile Camera hardware system.
  /// </summary>
  public static HwSystem? Current { get; private set; }

  /// <inheritdoc />
  public event EventHandler? AppleDevicesRequired;

  /// <inheritdoc />
  public event EventHandler? AppleDevicesResolved;

  /// <inheritdoc />
  public bool IsAppleDevicesRequired => _service.IsAppleDevicesRequired;

  /// <inheritdoc />
  public bool IsQuicSupported => _service.IsQuicSupported;

  /// <inheritdoc />
  public Task RecheckAppleDevicesSetupAsync() => _service.RecheckAppleDevicesSetupAsync();

  /// <inheritdoc />
  protected override void OnPostInitialization()
  {
    // Fire-and-forget; failures are only logged, since StartServerAsync rethrows errors other than
    // disposal.
    _ = StartServerAsync()
      .ContinueWith(t => Log.Video.Error(t.Exception, "Failed to auto-start mobile camera server"),
        TaskContinuationOptions.OnlyOnFaulted);
  }

  /// <inheritdoc />
  public override IHardwareSystemConnectivityService<VideoSourceTypeEnum, VideoSourceIdentifier, VideoSourceAddress> ConnectivityService => _connectivity;

  /// <inheritdoc />
  public override IHardwareSystemInitializer Initializer => _initializer;

  /// <inheritdoc />
  public override MelraLin.Collect.Core.IHardwareSystemStreamerFactory<VideoSourceIdentifier, IVideoSourceStreamer> StreamerFactory => _streamerFactory;

  /// <summary>
  /// Gets the mobile camera connectivity service.
  /// </summary>
  public Connectivity Connectivity => _connectivity;

  /// <summary>
  /// Gets the mobile camera service for server operations.
  /// </summary>
  public MobileCameraService Service => _service;

  /// <summary>
  /// Restarts the server with new configuration.
  /// </summary>
  /// <param name="quicPort">Port for QUIC protocol.</param>
  /// <param name="usbPort">Port for USB (usbmuxd) connections.</param>
  public async Task RestartServerAsync(int quicPort, ushort usbPort)
  {
    try
    {
      // Restart failures are logged and swallowed, so callers cannot tell a restart failed.
      await _service.RestartAsync(quicPort, usbPort).ConfigureAwait(false);
    }
    catch (Exception ex)
    {
      Log.Video.Error(ex, "Failed to restart mobile camera server");
    }
  }

  /// <inheritdoc />
  public async Task StartServerAsync()
  {
    if (_isDisposed)
    {
      return;
    }

    try
    {
      await _service.StartAsync().ConfigureAwait(false);
    }
    catch (ObjectDisposedException)
    {
      // Disposal racing with startup is expected and is not reported as an error.
      Log.Video.Debug("Mobile camera server start skipped: disposed during startup");
    }
    catch (Exception ex)
    {
      Log.Video.Error(ex, "Failed to start mobile camera server");
      throw;
    }
  }

  /// <inheritdoc />
  public async Task StopServerAsync()
  {
    try
    {
      await _service.StopAsync().ConfigureAwait(false);
    }
    catch (Exception ex)
    {
      Log.Video.Error(ex, "Failed to stop mobile camera server");
    }
  }

  /// <inheritdoc />
  public override void Dispose()
  {
    if (_isDisposed)
    {
      return;
    }

    try
    {
      // Only unregisters from the service; the streamers themselves are not disposed here.
      foreach (var kvp in _activeStreamers)
      {
        var device = _connectivity.GetDevice(kvp.Key);

        if (device != null)
        {
          _service.UnregisterStreamer(device.DeviceId);
        }
      }

      _activeStreamers.Clear();

      // The service is disposed before connectivity, which it was constructed with.
      _service.Dispose();
      _connectivity.Dispose();

      // Cleared only if Current still points here, so a newer instance is not unset.
      if (Current == this)
      {
        Current = null;
      }
    }
    finally
    {
      _isDisposed = true;
    }
  }
}
