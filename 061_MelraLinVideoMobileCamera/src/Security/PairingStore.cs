using global::MotionCatalyst.Logging;

namespace MelraLin.Video.MobileCamera.Security;

/// <summary>
/// Represents a paired mobile device
/// </summary>
public sealed class PairedDevice
{
    public string DeviceId { get; set; } = string.Empty;
    public string DeviceName { get; set; } = string.Empty;
    public string DeviceModel { get; set; } = string.Empty;
    public ushort NumericDeviceId { get; set; }
    public long PairedAt { get; set; }
    public long LastConnected { get; set; }
}

/// <summary>
/// Keeps track of paired mobile devices
/// </summary>
public sealed class PairingStore
{
    private readonly Lock _syncRoot = new();
    /// <summary>
    /// Keyed by DeviceId with the default ordinal, case-sensitive string comparer.
    /// </summary>
    private readonly Dictionary<string, PairedDevice> _devices = new();

    /// <summary>
    /// Gets the next available device ID (1, 2, 3, ...)
    /// </summary>
    public ushort GetNextDeviceId()
    {
        lock (_syncRoot)
        {
            // Numbering starts at 1, so 0 is not handed out on this path.
            if (_devices.Count == 0)
                return 1;

            // Gaps are not filled. With IDs 1, 2 and 5 the next is 6. After removing 5 the next is
            // 3, so a removed maximum is reused.
            var maxId = _devices.Values.Max(d => d.NumericDeviceId);
            // The sum is computed as int and the cast keeps the low 16 bits, so a maximum of 65535
            // yields 0.
            return (ushort)(maxId + 1);
        }
    }

    /// <summary>
    /// Checks if a device is paired
    /// </summary>
    public bool IsPaired(string deviceId)
    {
        lock (_syncRoot)
        {
            return _devices.ContainsKey(deviceId);
        }
    }

    /// <summary>
    /// Gets a paired device by ID
    /// </summary>
    public PairedDevice? GetDevice(string deviceId)
    {
        lock (_syncRoot)
        {
            // Returns the stored instance itself, the same object later updated by AddPairedDevice
            // and UpdateLastConnected.
            return _devices.TryGetValue(deviceId, out var device) ? device : null;
        }
    }

    /// <summary>
    /// Adds or updates a paired device
    /// </summary>
    /// <returns>The assigned numeric device ID</returns>
    public ushort AddPairedDevice(string deviceId, string deviceName, string deviceModel)
    {
        lock (_syncRoot)
        {
            ushort numericId;

            // Re-pairing a known device keeps its numeric ID and PairedAt, refreshing only name,
            // model and LastConnected.
            if (_devices.TryGetValue(deviceId, out var device))
            {
                numericId = device.NumericDeviceId;
                device.DeviceName = deviceName;
                device.DeviceModel = deviceModel;
                device.LastConnected = DateTimeOffset.UtcNow.ToUnixTimeMilliseconds();
            }
            else
            {
                // GetNextDeviceId takes _syncRoot again; Lock permits re-entry by the holding
                // thread.
                numericId = GetNextDeviceId();
                _devices[deviceId] = new PairedDevice
                {
                    DeviceId = deviceId,
                    DeviceName = deviceName,
                    DeviceModel = deviceModel,
                    NumericDeviceId = numericId,
                    PairedAt = DateTimeOffset.UtcNow.ToUnixTimeMilliseconds(),
                    LastConnected = DateTimeOffset.UtcNow.ToUnixTimeMilliseconds()
                };
            }

            Log.Video.Info($"Paired device: {deviceName} ({deviceModel}) with ID {numericId}");
            return numericId;
        }
    }

    /// <summary>
    /// Adds or updates a paired device with an explicit ID (for server-assigned IDs)
    /// </summary>
    public void AddPairedDeviceWithId(string deviceId, string deviceName, string deviceModel, ushort numericId)
    {
        lock (_syncRoot)
        {
            // The whole entry is replaced, so PairedAt resets. numericId is stored as given even
            // if another device holds it, and GetNextDeviceId then counts from it.
            _devices[deviceId] = new PairedDevice
            {
                DeviceId = deviceId,
                DeviceName = deviceName,
                DeviceModel = deviceModel,
                NumericDeviceId = numericId,
                PairedAt = DateTimeOffset.UtcNow.ToUnixTimeMilliseconds(),
                LastConnected = DateTimeOffset.UtcNow.ToUnixTimeMilliseconds()
            };
        }
    }

    /// <summary>
    /// Updates the last connected timestamp for a device
    /// </summary>
    public void UpdateLastConnected(string deviceId)
    {
        lock (_syncRoot)
        {
            if (_devices.TryGetValue(deviceId, out var device))
            {
                device.LastConnected = DateTimeOffset.UtcNow.ToUnixTimeMilliseconds();
            }
        }
    }

    /// <summary>
    /// Removes a paired device
    /// </summary>
    public void RemovePairedDevice(string deviceId)
    {
        lock (_syncRoot)
        {
            if (_devices.Remove(deviceId))
            {
                Log.Video.Info($"Removed paired device: {deviceId}");
            }
        }
    }

    /// <summary>
    /// Gets all paired devices
    /// </summary>
    public IReadOnlyList<PairedDevice> GetAllDevices()
    {
        lock (_syncRoot)
        {
            // Returns a new list, so later adds and removes do not change it. The device objects
            // in it are shared with the store.
            return _devices.Values.ToList();
        }
    }

    /// <summary>
    /// Clears all paired devices
    /// </summary>
    public void Clear()
    {
        lock (_syncRoot)
        {
            _devices.Clear();
            Log.Video.Info("Cleared all paired devices");
        }
    }
}
