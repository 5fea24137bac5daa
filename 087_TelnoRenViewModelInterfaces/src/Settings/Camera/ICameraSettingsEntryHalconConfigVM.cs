/*
 * Exposes device settings as read-only observable collections of open overrides and device
 * settings, a visibility filter chosen from a string list, a show-only-enabled flag and Save.
 */
using System.Collections.ObjectModel;

namespace TelnoRen.ViewModel.Interfaces.Settings.Camera;

public interface ICameraSettingsEntryHalconConfigVM : IDisposable
{
    ReadOnlyObservableCollection<ISettingOverrideVM> OpenSettings { get; }
    ReadOnlyObservableCollection<ISettingExVM> DeviceSettings { get; }
    string DeviceSettingsVisibilitySelected { get; set; }
    ObservableCollection<string> DeviceSettingsVisibility { get; }
    bool ShowOnlyEnabled { get; set; }

    void Save();
}
