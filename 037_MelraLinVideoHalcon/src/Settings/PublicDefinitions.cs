/*
 * Declares two public enums: a setting visibility level and a short list of GenApi SFNC feature
 * names.
 */
using MelraLin.Video.Halcon.Settings;
using MelraLin.Video.Halcon.Standards;

namespace MelraLin.Video.Halcon.Settings
{
  public enum HSettingVisibility : int
  {
    /// <summary>
    /// Unknown is the default value, zero.
    /// </summary>
    Unknown,
    Beginner,
    Expert,
    Guru,
  }
}

namespace MelraLin.Video.Halcon.Standards
{
  public enum GenApiSFNC
  {
    DeviceVendorName,
    DeviceModelName,
    DeviceFamilyName,
  }
}
