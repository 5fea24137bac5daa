using System;
using MelraLin.Collect.Core.Video;
using TelnoRen.Model.Interfaces.Capture;

namespace MelraLin.Video.MobileCamera.Models;

/// <summary>
/// Represents a connected mobile device.
/// </summary>
public sealed class MobileDevice : IMobileDeviceHealth
{
    /// <summary>
    /// deviceId and deviceName must not be null; Identifier is built once from deviceId here and
    /// never changes, even if DeviceName is renamed later.
    /// </summary>
    public MobileDevice(string deviceId, string deviceName, ushort numericDeviceId)
    {
        DeviceId = deviceId ?? throw new ArgumentNullException(nameof(deviceId));
        DeviceName = deviceName ?? throw new ArgumentNullException(nameof(deviceName));
        NumericDeviceId = numericDeviceId;
        Identifier = new VideoSourceIdentifier(deviceId, DomainModel.Video.VideoSourceTypeEnum.MobileCamera);
    }

    /// <summary>
    /// Unique device identifier.
    /// </summary>
    public string DeviceId { get; }

    /// <summary>
    /// Friendly display name.
    /// </summary>
    public string DeviceName { get; set; }

    /// <summary>
    /// Device model, e.g. "iPhone 14 Pro".
    /// </summary>
    public string DeviceModel { get; set; } = string.Empty;

    /// <summary>
    /// Platform type.
    /// </summary>
    public MobilePlatform Platform { get; set; } = MobilePlatform.iOS;

    /// <summary>
    /// Numeric device ID.
    /// </summary>
    public ushort NumericDeviceId { get; set; }

    /// <summary>
    /// Video source identifier for frame routing.
    /// </summary>
    public VideoSourceIdentifier Identifier { get; }

    /// <summary>
    /// Video source instance for this device.
    /// </summary>
    public VideoSourceMobileCamera? VideoSource { get; set; }

    /// <summary>
    /// Current connection state.
    /// </summary>
    public MobileDeviceState State { get; set; }

    /// <summary>
    /// Battery level 0-100.
    /// </summary>
    public double BatteryLevel { get; set; }

    /// <summary>
    /// Storage remaining in bytes.
    /// </summary>
    public long StorageRemaining { get; set; }

    /// <summary>
    /// Last measured round-trip time in milliseconds.
    /// </summary>
    public long RoundTripMs { get; set; }

    /// <summary>
    /// Current connection type.
    /// </summary>
    public ConnectionType ConnectionType { get; set; }

    /// <summary>
    /// Whether preview is currently streaming.
    /// </summary>
    public bool IsStreaming { get; set; }

    /// <summary>
    /// Current file transfer progress 0.0-1.0, or 0 if not transferring.
    /// </summary>
    public double TransferProgress { get; set; }

    /// <summary>
    /// Whether the device is currently throttling frame rate.
    /// </summary>
    public bool IsThrottled { get; set; }

    /// <summary>
    /// Current preview frame rate reported by the device.
    /// </summary>
    public double CurrentFrameRate { get; set; }

    /// <summary>
    /// Whether the ring buffer is populated and armed.
    /// </summary>
    public bool RingBufferReady { get; set; }

    /// <summary>
    /// 1-based index among devices sharing the same name.
    /// 0 or 1 = no suffix. 2+ = disambiguate.
    /// </summary>
    public int DuplicateIndex { get; set; }

    /// <summary>
    /// Display name for UI with device model and optional ordinal for duplicates.
    /// Format: "DeviceName (Model)" or "DeviceName (Model) #2"
    /// </summary>
    public string DisplayName
    {
        // With DeviceName "Mobile Camera 3", Platform iOS, DeviceModel "iPhone 14 Pro" and
        // DuplicateIndex 2, this yields "iPhone (iPhone 14 Pro) #2".
        get
        {
            // Compute effective device name (handles non-renamed devices)
            string effectiveName = GetEffectiveDeviceName();
            // An empty DeviceModel drops the parentheses entirely rather than showing "()".
            string baseName = string.IsNullOrEmpty(DeviceModel)
                ? effectiveName
                : $"{effectiveName} ({DeviceModel})";
            // Index 0 and 1 both mean no suffix, so the first device of a name never shows "#1".
            return DuplicateIndex > 1 ? $"{baseName} #{DuplicateIndex}" : baseName;
        }
    }

    /// <summary>
    /// Names starting with "Mobile Camera" in any letter case count as not renamed and are replaced
    /// by a platform label.
    /// </summary>
    private string GetEffectiveDeviceName()
    {
        // If device was renamed, use the custom name
        if (!string.IsNullOrEmpty(DeviceName) &&
            !DeviceName.StartsWith("Mobile Camera", StringComparison.OrdinalIgnoreCase))
        {
            // A custom name is used as it stands, with no platform label added.
            return DeviceName;
        }

        // Non-renamed device - use platform-specific default
        return Platform switch
        {
            MobilePlatform.iOS => "iPhone",
            MobilePlatform.Android => "Android",
            _ => DeviceName  // Fallback for unknown platforms
        };
    }

    #region IMobileDeviceHealth

    /// <summary>
    /// Last time a health update was received.
    /// </summary>
    public DateTime LastUpdate { get; set; } = DateTime.Now;

    /// <summary>
    /// Thermal state reported by the device.
    /// </summary>
    public string ThermalState { get; set; } = "nominal";

    #endregion
}
