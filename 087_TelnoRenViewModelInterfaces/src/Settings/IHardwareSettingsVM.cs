/*
 * Declares the hardware settings view model as a reactive, disposable set of child view models for
 * audio trigger, launch monitor, lighting, Qualisys track manager and sensor plates. It adds
 * trigger options for jump-off and CoP distribution shift.
 */
using ReactiveUI;
using TelnoRen.ViewModel.Interfaces.LightingControlSettings;
using TelnoRen.ViewModel.Interfaces.Settings.Hardware;

namespace TelnoRen.ViewModel.Interfaces.Settings;

public interface IHardwareSettingsVM : IReactiveObject, IDisposable
{
    IAudioTriggerDeviceSettingsVM AudioTriggerDeviceSettings { get; }
    ILaunchMonitorSettingsVM LaunchMonitorSettings { get; }
    ILightingControlSettingsVM LightingControlSettings { get; }
    IQualisysTrackManagerSettingsVM QualisysTrackManagerSettings { get; }
    bool UseJumpOffTrigger { get; set; }
    bool ShowJumpOffTrigger { get; }
    bool UseCopDistributionShiftTrigger { get; set; }
    /// <summary>
    /// Unlike ShowJumpOffTrigger, this Show flag also has a setter.
    /// </summary>
    bool ShowCopDistributionShiftTrigger { get; set; }
    ISensorPlateSettingsVM SensorPlateSettings { get; }
}
