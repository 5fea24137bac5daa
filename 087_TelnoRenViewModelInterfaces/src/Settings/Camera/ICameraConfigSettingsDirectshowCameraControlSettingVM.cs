/*
 * Describes one camera-control setting: a name, an enabled flag, an auto toggle and a long value.
 */
namespace TelnoRen.ViewModel.Interfaces.Settings.Camera;

public interface ICameraConfigSettingsDirectshowCameraControlSettingVM
{
    SettingsEntryBoolVM Auto { get; }
    bool Enabled { get; set; }
    string Name { get; }
    SettingsEntryLongVM Value { get; }
}
