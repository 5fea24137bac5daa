/*
 * Builds ILightingConfigureDialogVM from four newly created child models, one for each section, so
 * every dialog instance gets its own independent children.
 */
using System.Windows.Input;
using TelnoRen.ViewModel.Interfaces.LightingControlSettings;

namespace TelnoRen.ViewModel.Design.Settings.Hardware.LightingControl;

public class LightingConfigureDialogDesignVM : ILightingConfigureDialogVM
{
    public LightingConfigureDialogDesignVM()
    {
        AutomationSettings = new LightingAutomationDesignVM();
        DimmingSettings = new LightingDimmingDesignVM();
        Device = new LightingControlDeviceDesignVM();
        ManualControls = new LightingManualControlsDesignVM();
    }
    public ILightingAutomationVM AutomationSettings { get; }
    public ILightingDimmingVM DimmingSettings { get; }
    public ILightingControlDeviceVM Device { get; }
    public ILightingManualControlsVM ManualControls { get; }

    /// <summary>
    /// The private setter has no caller in this class, so the reset command stays null.
    /// </summary>
    public ICommand? ResetConfigurationDialogToDefaultsCommand { get; private set; }

}
