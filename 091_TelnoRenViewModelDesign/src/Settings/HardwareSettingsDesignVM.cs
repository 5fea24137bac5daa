/*
 * Assembles the hardware settings tree from sample child objects for launch monitor, audio
 * trigger, lighting control and Qualisys Track Manager settings. It also sets every trigger use
 * and show flag to true. Inheriting ReactiveObject provides change-notification support, but these
 * auto-properties never raise it, so later assignments are not announced to bindings.
 */
using ReactiveUI;
using TelnoRen.ViewModel.Design.Settings.Hardware;
using TelnoRen.ViewModel.Design.Settings.Hardware.LightingControl;
using TelnoRen.ViewModel.Interfaces.LightingControlSettings;
using TelnoRen.ViewModel.Interfaces.Settings;
using TelnoRen.ViewModel.Interfaces.Settings.Hardware;

namespace TelnoRen.ViewModel.Design.Settings;

public sealed class HardwareSettingsDesignVM : ReactiveObject, IHardwareSettingsVM
{
    public HardwareSettingsDesignVM()
    {
        // Each child is a new instance, so this audio trigger settings object is separate from the
        // one ScreenSettingsDesignVM creates.
        LaunchMonitorSettings = new LaunchMonitorSettingsDesignVM();
        AudioTriggerDeviceSettings = new AudioTriggerDeviceSettingsDesignVM();
        LightingControlSettings = new LightingControlSettingsDesignVM();
        QualisysTrackManagerSettings = new QualisysTrackManagerSettingsDesignVM();
        
        UseJumpOffTrigger = true;
        ShowJumpOffTrigger = true;
        UseForcePeakTrigger = true;
        ShowForcePeakTrigger = true;
        UseCopDistributionShiftTrigger = true;
        ShowCopDistributionShiftTrigger = true;
    }

    #region Hardware settings
    public ILaunchMonitorSettingsVM LaunchMonitorSettings { get; set; }
    public IAudioTriggerDeviceSettingsVM AudioTriggerDeviceSettings { get; set; }
    public ILightingControlSettingsVM LightingControlSettings { get; set; }
    /// <summary>
    /// This property has no setter, unlike the three siblings above, so only the constructor can
    /// assign it.
    /// </summary>
    public IQualisysTrackManagerSettingsVM QualisysTrackManagerSettings { get; }
    #endregion // Hardware settings

    public void Dispose()
    {
    }
    public bool UseJumpOffTrigger { get; set; }
    /// <summary>
    /// The jump-off and force-peak show flags are getter-only, while their matching use flags are
    /// settable; ShowCopDistributionShiftTrigger does have a setter.
    /// </summary>
    public bool ShowJumpOffTrigger { get; }
    public bool UseForcePeakTrigger { get; set; }
    public bool ShowForcePeakTrigger { get; }
    public bool UseCopDistributionShiftTrigger { get; set; }
    public bool ShowCopDistributionShiftTrigger { get; set; }
}
