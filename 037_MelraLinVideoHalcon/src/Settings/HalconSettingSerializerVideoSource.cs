/*
 * Stores serialized settings in the VideoSourceSettingsHalcon attached to a video source. It
 * creates that object and assigns it to the source when missing. Device settings are built through
 * a HalconSettingSerializerList and then converted to the video-source form. Each Deserialize call
 * builds new serialized objects from the stored ones.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using MelraLin.Collect.Core.Video;
using MelraLin.Video.Core;

namespace MelraLin.Video.Halcon.Settings;

public sealed class HalconSettingSerializerVideoSource : IHalconSettingSerializer
{
    private readonly HalconSettingSerializerList _listSerializer;
    private readonly VideoSourceSettingsHalcon _videoSourceSettings;

    public HalconSettingSerializerVideoSource(VideoSourceHalcon videoSource)
    {
        ArgumentNullException.ThrowIfNull(videoSource);

        _videoSourceSettings = videoSource.SettingsHalcon ??
                               (videoSource.SettingsHalcon = new VideoSourceSettingsHalcon());
        _listSerializer = new HalconSettingSerializerList();
    }

    public IReadOnlyList<SerializedDeviceSetting> DeserializeDeviceSettings()
    {
        return _videoSourceSettings.DeviceSettings.Select(s => new SerializedDeviceSetting(s)).ToList();
    }

    /// <summary>
    /// The stored list is cleared before the new entries are built. An exception while building
    /// leaves it empty.
    /// </summary>
    public void SerializeDeviceSettings(IEnumerable<HSetting> settings)
    {
        _videoSourceSettings.DeviceSettings.Clear();

        _listSerializer.SerializeDeviceSettings(settings);

        var serializedSettings = _listSerializer.DeviceSettings
                                                .Select(s => s.ToVideoSourceSetting()).ToList();

        _videoSourceSettings.DeviceSettings.AddRange(serializedSettings);
    }

    public IReadOnlyList<SerializedOpenSetting> DeserializeOpenSettings()
    {
        return _videoSourceSettings.OpenSettings.Select(s => new SerializedOpenSetting(s)).ToList();
    }

    /// <summary>
    /// The order matches HalconSettingSerializerList: regular settings first, then generic ones
    /// flagged true.
    /// </summary>
    public void SerializeOpenSettings(IEnumerable<HSettingOpenBase> settings,
        IEnumerable<HSettingOpenBase> settingsGeneric)
    {
        _videoSourceSettings.OpenSettings.Clear();

        var s = settings.Select(s => new SerializedOpenSetting(s))
                        .Concat(settingsGeneric.Select(s => new SerializedOpenSetting(s, true)));

        _videoSourceSettings.OpenSettings.AddRange(s.Select(s => s.ToVideoSourceSetting()));
    }
}
