/*
 * Describes one ProcAmp setting: a name, an enabled flag, an auto toggle and an int value, where
 * camera control uses a long value instead.
 */
namespace TelnoRen.ViewModel.Interfaces.Settings.Camera;

public interface ICameraConfigSettingsDirectshowProcAmpSettingVM
{
    SettingsEntryBoolVM Auto { get; }
    bool Enabled { get; set; }
    string Name { get; }
    SettingsEntryIntVM Value { get; }
}
