using DynamicData;
using DynamicData.Binding;
using DynamicData.Kernel;

using MotionCatalyst.Logging;

using MelraLin.Collect.Core.Video;
using MelraLin.DomainModel.Video;
using MelraLin.Video.MobileCamera.Models;

namespace MelraLin.Video.MobileCamera;

/// <summary>
/// Connectivity service for Mobile Camera (iOS iPhone/iPad) video sources.
/// </summary>
public sealed class Connectivity : IHardwareSystemConnectivityServiceVideo, IDisposable
{
  private const VideoSourceTypeEnum VideoSourceType = VideoSourceTypeEnum.MobileCamera;

  /// <summary>
  /// Devices are keyed by their VideoSourceIdentifier, so adding a device with an existing
  /// identifier replaces the entry instead of duplicating it.
  /// </summary>
  private readonly SourceCache<MobileDevice, VideoSourceIdentifier> _devices = new(d => d.Identifier);
  private readonly Func<string, VideoSourceMobileCamera?>? _getPersistedDevice;
  private readonly object _syncRoot = new();
  private bool _isDisposed;

  /// <summary>
  /// Initializes a new instance of the <see cref="Connectivity"/> class.
  /// </summary>
  public Connectivity(Func<string, VideoSourceMobileCamera?>? getPersistedDevice = null)
  {
    _getPersistedDevice = getPersistedDevice;

    // The three views below all derive from the same cache, so they see every add, update and
    // removal, and each must be disposed before the cache.
    Devices = _devices
      .Connect()
      .Transform(d => d.Identifier)
      .RemoveKey()
      .AsObservableList();

    ConnectedDevices = _devices
      .Connect()
      .RemoveKey()
      .AsObservableList();

    ConnectedDevicesCache = _devices.AsObservableCache();
  }

  /// <inheritdoc />
  public IObservableList<VideoSourceIdentifier> Devices { get; }

  /// <summary>
  /// Gets the observable list of connected devices.
  /// </summary>
  public IObservableList<MobileDevice> ConnectedDevices { get; }

  /// <inheritdoc />
  public IObservableCache<MobileDevice, VideoSourceIdentifier> ConnectedDevicesCache { get; }

  /// <inheritdoc />
  public VideoSourceTypeEnum[] Types => [VideoSourceType];

  /// <inheritdoc />
  public VideoSource? CreateVideoSource(VideoSourceIdentifier identifier)
  {
    // Identifiers of other source types are never served here, even if a device with the same id
    // string exists.
    if (identifier.Type != VideoSourceType)
    {
      return null;
    }

    lock (_syncRoot)
    {
      var existing = _devices.Lookup(identifier);
      if (existing.HasValue)
      {
        return existing.Value.VideoSource;
      }
    }

    // Only sources already registered via AddDevice are returned; nothing is created for unknown
    // identifiers.
    return null;
  }

  /// <inheritdoc />
  public VideoSourceAddress? TryGetAddress(VideoSourceIdentifier identifier)
  {
    // Mobile devices connect to the server themselves, so no address is tracked for them.
    return null;
  }

  /// <inheritdoc />
  public Task UpdateVideoSourceAsync(VideoSource vs, bool deepUpdate)
  {
    if (vs is not VideoSourceMobileCamera mobileCamera)
    {
      throw new ArgumentException("VideoSource is not of type VideoSourceMobileCamera");
    }

    lock (_syncRoot)
    {
      var identifier = new VideoSourceIdentifier(mobileCamera.Identifier, VideoSourceType);

      var lookup = _devices.Lookup(identifier);
      if (lookup.HasValue)
      {
        var device = lookup.Value;
        // Replacing only a different instance keeps the stored source untouched when a caller
        // passes back the object it already holds.
        if (ReferenceEquals(device.VideoSource, vs))
        {
          // Same object instance - nothing to update
        }
        else
        {
          device.VideoSource = mobileCamera;
        }
      }
    }

    return Task.CompletedTask;
  }

  /// <summary>
  /// Adds a new device to the connectivity service.
  /// </summary>
  /// <param name="device">The device to add.</param>
  public void AddDevice(MobileDevice device)
  {
    lock (_syncRoot)
    {
      // Checked before AddOrUpdate, because afterwards the lookup would always succeed and every
      // call would be logged as an update.
      var isUpdate = _devices.Lookup(device.Identifier).HasValue;

      // A source already attached to the device is kept, so re-adding a device does not reset its
      // enabled state.
      if (device.VideoSource == null)
      {
        var persisted = _getPersistedDevice?.Invoke(device.DeviceId);
        var wasPersisted = persisted != null;
        // A device with no saved settings defaults to auto-connect, but is still left disabled
        // below because it was not persisted.
        var autoConnect = persisted?.SettingsMobileCamera.AutoConnect ?? true;

        device.VideoSource = new VideoSourceMobileCamera(device.Identifier, device.DisplayName)
        {
          IsConnected = true,
          IsAvailable = true,
          IsLicensed = true,
          CanBeEnabled = true,
          IsEnabled = wasPersisted && autoConnect,
          NumericDeviceId = device.NumericDeviceId,
          DeviceModel = device.DeviceModel
        };
      }

      _devices.AddOrUpdate(device);
      // Renumbering runs after every add so two devices with the same name and model get distinct
      // indices.
      UpdateDuplicateIndices();

      var action = isUpdate ? "updated" : "added";
      Log.Video.Info($"Mobile device {action}: {device.DisplayName} ({device.DeviceId}), total devices: {_devices.Count}");
    }
  }

  /// <summary>
  /// Removes a device from the connectivity service.
  /// </summary>
  /// <param name="deviceId">The device ID to remove.</param>
  public void RemoveDevice(string deviceId)
  {
    lock (_syncRoot)
    {
      var identifier = new VideoSourceIdentifier(deviceId, VideoSourceType);
      _devices.Remove(identifier);
      UpdateDuplicateIndices();
      Log.Video.Info($"Mobile device removed: {deviceId}");
    }
  }

  /// <summary>
  /// Updates DuplicateIndex values for devices with matching DisplayName values.
  /// Called after add/remove operations with lock already held.
  /// </summary>
  private void UpdateDuplicateIndices()
  {
    // Copied to a list so the grouping reads a fixed snapshot while indices are assigned.
    var devices = _devices.Items.ToList();
    var grouped = devices.GroupBy(d => GetBaseName(d));

    foreach (var group in grouped)
    {
      var groupList = group.ToList();
      // A unique name gets index 0; duplicates are numbered from 1, e.g. two identical iPads get 1
      // and 2 and neither gets 0.
      if (groupList.Count == 1)
      {
        groupList[0].DuplicateIndex = 0;
      }
      else
      {
        for (var i = 0; i < groupList.Count; i++)
        {
          groupList[i].DuplicateIndex = i + 1;
        }
      }
    }
  }

  private static string GetBaseName(MobileDevice device)
  {
    // The model is part of the grouping key, so devices sharing a name but differing in model are
    // not treated as duplicates.
    if (!string.IsNullOrEmpty(device.DeviceModel))
    {
      return $"{device.DeviceName} ({device.DeviceModel})";
    }
    return device.DeviceName;
  }

  /// <summary>
  /// Updates an existing device in the connectivity service.
  /// </summary>
  /// <param name="device">The device to update.</param>
  public void UpdateDevice(MobileDevice device)
  {
    lock (_syncRoot)
    {
      _devices.Edit(innerCache =>
      {
        innerCache.AddOrUpdate(device);
        // Refresh emits a change even when the same instance is re-added, so subscribers
        // re-evaluate properties mutated in place.
        innerCache.Refresh(device.Identifier);
      });
    }
  }

  /// <summary>
  /// Gets the MobileDevice wrapper for a video source identifier.
  /// </summary>
  /// <param name="identifier">The video source identifier.</param>
  /// <returns>The MobileDevice wrapper, or null if not found.</returns>
  public MobileDevice? GetDevice(VideoSourceIdentifier identifier)
  {
    lock (_syncRoot)
    {
      var lookup = _devices.Lookup(identifier);
      return lookup.HasValue ? lookup.Value : null;
    }
  }

  /// <summary>
  /// Gets the MobileDevice for a device ID (string).
  /// </summary>
  /// <param name="deviceId">The device ID string.</param>
  /// <returns>The MobileDevice, or null if not found.</returns>
  public MobileDevice? GetDevice(string deviceId)
  {
    lock (_syncRoot)
    {
      // Linear scan by string id; returns the first match if several devices share an id.
      return _devices.Items.FirstOrDefault(d => d.DeviceId == deviceId);
    }
  }

  /// <summary>
  /// Gets the MobileDevice for a device by its numeric frame tagging ID.
  /// </summary>
  /// <param name="numericDeviceId">The numeric device ID.</param>
  /// <returns>The MobileDevice, or null if not found.</returns>
  public MobileDevice? GetDeviceByNumericId(ushort numericDeviceId)
  {
    lock (_syncRoot)
    {
      // Linear scan; returns null when no device carries this numeric id.
      return _devices.Items.FirstOrDefault(d => d.NumericDeviceId == numericDeviceId);
    }
  }

  /// <inheritdoc />
  public void Dispose()
  {
    if (_isDisposed)
    {
      return;
    }

    try
    {
      // Derived views are disposed before the source cache they subscribe to.
      ConnectedDevicesCache.Dispose();
      ConnectedDevices.Dispose();
      Devices.Dispose();
      _devices.Dispose();
    }
    finally
    {
      // Set in finally so a failing disposal is not attempted a second time.
      _isDisposed = true;
    }
  }
}
