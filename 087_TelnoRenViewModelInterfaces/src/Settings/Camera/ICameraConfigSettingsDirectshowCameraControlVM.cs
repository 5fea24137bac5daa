/*
 * Groups the seven DirectShow camera-control settings (exposure, focus, iris, pan, roll, tilt and
 * zoom) with a restore-defaults command and an asynchronous UpdateAsync, whose optional flag
 * defaults to false.
 */
using System.Windows.Input;

namespace TelnoRen.ViewModel.Interfaces.Settings.Camera;

public interface ICameraConfigSettingsDirectshowCameraControlVM
{
    ICameraConfigSettingsDirectshowCameraControlSettingVM Exposure { get; }
    ICameraConfigSettingsDirectshowCameraControlSettingVM Focus { get; }
    ICameraConfigSettingsDirectshowCameraControlSettingVM Iris { get; }
    ICameraConfigSettingsDirectshowCameraControlSettingVM Pan { get; }
    ICommand RestoreDefaultsCommand { get; }
    ICameraConfigSettingsDirectshowCameraControlSettingVM Roll { get; }
    ICameraConfigSettingsDirectshowCameraControlSettingVM Tilt { get; }
    ICameraConfigSettingsDirectshowCameraControlSettingVM Zoom { get; }
    Task UpdateAsync(bool update = false);
}
