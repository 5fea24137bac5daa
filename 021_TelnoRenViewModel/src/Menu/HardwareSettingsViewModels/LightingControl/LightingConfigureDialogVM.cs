/*
 * Backs the lighting configuration dialog by grouping four sub-view-models: automation, dimming,
 * device and manual controls. Only the automation view-model is created here, over the shared
 * settings and model; the other three are passed in. The reset command resets automation, dimming
 * and device, then makes the lighting model reload from the updated settings.
 */
using System;
using System.Windows.Input;

using MelraLin.WpfFramework.VM;

using TelnoRen.Model.Hardware.Lights;
using TelnoRen.Model.Interfaces;
using TelnoRen.Model.ProgramSettings.Hardware.Lights;
using TelnoRen.ViewModel.Interfaces.LightingControlSettings;

namespace TelnoRen.ViewModel.Menu.HardwareSettingsViewModels.LightingControl
{
    public class LightingConfigureDialogVM : ViewModelBase, ILightingConfigureDialogVM
    {
        public LightingConfigureDialogVM(LightingControlSettings settings, LightingControlModel lightingControlModel, ILightingDimmingVM lightingDimmingVM, ILightingControlDeviceVM lightingControlDeviceVM, ILightingManualControlsVM manualControls)
        {
            // Both the settings and the model are required, and either one being null throws
            // before any sub-view-model is built.
            if (settings == null)
            {
                throw new ArgumentException(nameof(settings));
            }
            _lightingControlModel = lightingControlModel ?? throw new ArgumentException(nameof(lightingControlModel));

            // A new automation view-model is created for each dialog, but it writes into the same
            // settings object the caller holds, so mode changes take effect on the shared settings
            // directly.
            AutomationSettings = new LightingAutomationVM(settings, lightingControlModel);
            DimmingSettings    = lightingDimmingVM;
            Device             = lightingControlDeviceVM;
            ManualControls     = manualControls;
        }

        public ILightingAutomationVM       AutomationSettings { get; }
        public ILightingDimmingVM          DimmingSettings    { get; }
        public ILightingControlDeviceVM    Device             { get; }
        public ILightingManualControlsVM   ManualControls     { get; }
        public ICommand                    ResetConfigurationDialogToDefaultsCommand => _resetConfigurationDialogToDefaultsCommand ?? ( _resetConfigurationDialogToDefaultsCommand = new DelegateCommand(ResetConfigurationDialogToDefaults));

        private void ResetConfigurationDialogToDefaults()
        {
            AutomationSettings.ResetToDefaults();
            DimmingSettings.ResetToDefaults();
            Device.ResetToDefaults();
            // The reload runs last so that the model picks up the values the reset calls have just
            // written into the settings.
            _lightingControlModel.ReloadFromSettings();
        }

        private DelegateCommand              _resetConfigurationDialogToDefaultsCommand;
        private readonly LightingControlModel _lightingControlModel;
    }
}
