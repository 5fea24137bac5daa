using ReactiveUI;
using TelnoRen.ViewModel.Interfaces.LightingControlSettings;
using TelnoRen.ViewModel.Interfaces.Settings.Hardware;
using System;

namespace TelnoRen.ViewModel.Interfaces.Settings;

/// <summary>
/// Hardware settings page grouping lighting, audio trigger, launch monitor and motion capture.
/// </summary>
public interface IHardwareSettingsVM : IReactiveObject, IDisposable
{
    IAudioTriggerDeviceSettingsVM AudioTriggerDeviceSettings { get; }

    ILaunchMonitorSettingsVM LaunchMonitorSettings { get; }

    ILightingControlSettingsVM LightingControlSettings { get; }

    IQualisysTrackManagerSettingsVM QualisysTrackManagerSettings { get; }

    bool UseJumpOffTrigger { get; set; }

    /// <summary>
    /// Show flags decide whether the matching option appears in the view.
    /// </summary>
    bool ShowJumpOffTrigger { get; }

    /// <summary>
    /// Indicates whether users should be warned if their COP is biased
    /// to one side of the plate.
    /// </summary>
    bool UseCopDistributionShiftTrigger { get; set; }

    bool ShowCopDistributionShiftTrigger { get; set; }
}
