/*
 * Groups the lighting dialog's four sub view models (automation, dimming, device and manual
 * controls) under one object, with a command that resets the dialog.
 */
using System.Windows.Input;

namespace TelnoRen.ViewModel.Interfaces.LightingControlSettings;

public interface ILightingConfigureDialogVM
{
    ILightingAutomationVM AutomationSettings { get; }
    ILightingDimmingVM DimmingSettings { get; }
    ILightingControlDeviceVM Device { get; }
    ILightingManualControlsVM ManualControls { get; }
    
    ICommand ResetConfigurationDialogToDefaultsCommand { get; }
}
