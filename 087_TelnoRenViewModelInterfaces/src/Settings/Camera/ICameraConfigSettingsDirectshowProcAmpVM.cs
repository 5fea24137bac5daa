/*
 * Groups the nine DirectShow ProcAmp settings (backlight compensation, brightness, contrast, gain,
 * gamma, hue, saturation, sharpness and white balance) with a restore-defaults command and a
 * synchronous Update, whose optional flag defaults to false, unlike the asynchronous
 * camera-control counterpart.
 */
using System.Windows.Input;

namespace TelnoRen.ViewModel.Interfaces.Settings.Camera;

public interface ICameraConfigSettingsDirectshowProcAmpVM
{
    ICameraConfigSettingsDirectshowProcAmpSettingVM BacklightCompensation { get; }
    ICameraConfigSettingsDirectshowProcAmpSettingVM Brightness { get; }
    ICameraConfigSettingsDirectshowProcAmpSettingVM Contrast { get; }
    ICameraConfigSettingsDirectshowProcAmpSettingVM Gain { get; }
    ICameraConfigSettingsDirectshowProcAmpSettingVM Gamma { get; }
    ICameraConfigSettingsDirectshowProcAmpSettingVM Hue { get; }
    ICommand RestoreDefaultsCommand { get; }
    ICameraConfigSettingsDirectshowProcAmpSettingVM Saturation { get; }
    ICameraConfigSettingsDirectshowProcAmpSettingVM Sharpness { get; }
    ICameraConfigSettingsDirectshowProcAmpSettingVM WhiteBalance { get; }

    void Update(bool update = false);
}
