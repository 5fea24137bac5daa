/*
 * Backs the lighting configuration dialog by grouping four child view models. It builds the
 * automation view model itself from the settings and lighting model, and receives the dimming,
 * device and manual-control view models ready-made. Its reset command resets the automation,
 * dimming and device children in that order, then has the lighting model reload from settings so
 * the model picks up the values the children just wrote.
 */
using MelraLin.WPF.VM;

using MotionCatalyst.Settings.Hardware.Lights;

using TelnoRen.Model.Hardware.Lights;
using TelnoRen.ViewModel.Interfaces.LightingControlSettings;

using System;
using System.Windows.Input;

namespace TelnoRen.ViewModel.Settings.Hardware.LightingControl
{
    public sealed class LightingConfigureDialogVM : ViewModelBase, ILightingConfigureDialogVM
    {
        private readonly LightingControlModel _lightingControlModel;
        private DelegateCommand _resetConfigurationDialogToDefaultsCommand;

        public LightingConfigureDialogVM(LightingControlSettings settings,
                                         LightingControlModel lightingControlModel,
                                         ILightingDimmingVM lightingDimmingVM,
                                         ILightingControlDeviceVM lightingControlDeviceVM,
                                         ILightingManualControlsVM manualControls)
        {
            // The settings object is used only to build the automation view model, so it is
            // checked here before that happens.
            if (settings is null) { throw new ArgumentException(nameof(settings)); }

            _lightingControlModel = lightingControlModel ?? throw new ArgumentException(nameof(lightingControlModel));

            // The automation view model shares this settings and model instance, so mode changes
            // made there land in the settings the model later reloads from.
            AutomationSettings = new LightingAutomationVM(settings, lightingControlModel);
            DimmingSettings = lightingDimmingVM;
            Device = lightingControlDeviceVM;
            ManualControls = manualControls;
        }

        public ILightingAutomationVM AutomationSettings { get; }
        public ILightingDimmingVM DimmingSettings { get; }
        public ILightingControlDeviceVM Device { get; }
        public ILightingManualControlsVM ManualControls { get; }

        public ICommand ResetConfigurationDialogToDefaultsCommand =>
            _resetConfigurationDialogToDefaultsCommand ??
            (_resetConfigurationDialogToDefaultsCommand = new DelegateCommand(ResetConfigurationDialogToDefaults));

        private void ResetConfigurationDialogToDefaults()
        {
            // Manual controls are not part of this reset; only automation, dimming and device
            // return to defaults.
            AutomationSettings.ResetToDefaults();
            DimmingSettings.ResetToDefaults();
            Device.ResetToDefaults();

            // The reload comes last so it reads settings after every child has written its
            // defaults.
            _lightingControlModel.ReloadFromSettings();
        }
    }
}
