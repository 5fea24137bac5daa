using System;
using MelraLin.DomainModel.Video;
using MelraLin.Video.Core;

namespace MelraLin.Collect.Core.Video;

/// <summary>
/// Phone camera source; its status fields are reported by the device.
/// </summary>
[Serializable]
public class VideoSourceMobileCamera : VideoSource
{
    public VideoSourceMobileCamera()
    {
        Type = VideoSourceTypeEnum.MobileCamera;
        SettingsMobileCamera = new VideoSourceSettingsMobileCamera();
    }

    public VideoSourceMobileCamera(VideoSourceIdentifier identifier, string name)
    : base(identifier, name)
    {
        Type = VideoSourceTypeEnum.MobileCamera;
        SettingsMobileCamera = new VideoSourceSettingsMobileCamera();
    }

    public VideoSourceSettingsMobileCamera SettingsMobileCamera { get; set; }

    /// <summary>
    /// Gets or sets the device model identifier (e.g., "Moto Edge (2023)", "iPhone 13 Pro").
    /// </summary>
    public string DeviceModel { get; set; } = string.Empty;

    /// <summary>
    /// Gets or sets the compact numeric device ID.
    /// </summary>
    public ushort NumericDeviceId { get; set; }

    /// <summary>
    /// Gets or sets the battery level percentage.
    /// </summary>
    public float BatteryLevel { get; set; }

    /// <summary>
    /// Gets or sets the available storage space in bytes.
    /// </summary>
    public long StorageRemaining { get; set; }
}
