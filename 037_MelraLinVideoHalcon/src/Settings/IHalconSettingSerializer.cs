/*
 * Contract for saving and loading Halcon settings in two groups, open settings and device
 * settings; deserializing open settings returns a read-only list whose entries may be null.
 */
using System.Collections;
using System.Collections.Generic;
using System.Runtime.CompilerServices;
using HalconDotNet;
using MelraLin.Video.Halcon.Settings;

namespace MelraLin.Video.Halcon.Settings
{
  public interface IHalconSettingSerializer
  {
    IReadOnlyList<SerializedOpenSetting?> DeserializeOpenSettings();
    void SerializeOpenSettings(IEnumerable<HSettingOpenBase> hSettingOpenBases, IEnumerable<HSettingOpenBase> settings);
    IReadOnlyList<SerializedDeviceSetting> DeserializeDeviceSettings();
    void SerializeDeviceSettings(IEnumerable<HSetting> settings);
  }
}
