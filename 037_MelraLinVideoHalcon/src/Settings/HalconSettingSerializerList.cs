/*
 * Keeps serialized settings in memory. Each Serialize call replaces its list with a new one, and
 * each Deserialize call returns that live list without copying it.
 */
using System.Collections.Generic;
using System.Linq;

namespace MelraLin.Video.Halcon.Settings;

public sealed class HalconSettingSerializerList : IHalconSettingSerializer
{
    public HalconSettingSerializerList()
    {
        DeviceSettings = new List<SerializedDeviceSetting>();
        OpenSettings = new List<SerializedOpenSetting>();
    }
        
    public List<SerializedDeviceSetting> DeviceSettings { get; private set; }
    public List<SerializedOpenSetting> OpenSettings { get; private set; }

    public IReadOnlyList<SerializedOpenSetting> DeserializeOpenSettings()
    {
        return OpenSettings;
    }
    
    /// <summary>
    /// Regular settings come first. The generic ones follow, built with the extra flag set to true,
    /// and the order is kept.
    /// </summary>
    public void SerializeOpenSettings(IEnumerable<HSettingOpenBase> settings, IEnumerable<HSettingOpenBase> settingsGeneric)
    {
        OpenSettings = settings.Select(v => new SerializedOpenSetting(v))
            .Concat(settingsGeneric.Select(s => new SerializedOpenSetting(s, true)))
            .ToList();
    }

    public IReadOnlyList<SerializedDeviceSetting> DeserializeDeviceSettings()
    {
        return DeviceSettings;
    }
        
    public void SerializeDeviceSettings(IEnumerable<HSetting> settings)
    {
        DeviceSettings = settings.Select(v => new SerializedDeviceSetting(v)).ToList();
    }
}
