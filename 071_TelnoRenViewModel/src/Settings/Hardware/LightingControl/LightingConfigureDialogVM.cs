/*
 * Assembles the lighting configuration dialog from automation, dimming, device and manual-control
 * sections. It builds the automation section itself from the settings and model, and takes the
 * other three ready-made. One command resets the sections and then has the model reload from the
 * settings.
 */
using System;
using MotionCatalyst.Settings.Hardware.Lights;
using ReactiveUI;
using TelnoRen.Model.Hardware.Lights;
using TelnoRen.ViewModel.Interfaces.LightingControlSettings;
using System.Windows.Input;

namespace TelnoRen.ViewModel.Settings.Hardware.LightingControl
{
    public sealed class LightingConfigureDialogVM : ReactiveObject, ILightingConfigureDialogVM

    {
        private readonly LightingControlModel _lightingControlModel;
        private ICommand _resetConfigurationDialogToDefaultsCommand;

        public LightingConfigureDialogVM(
            LightingControlSettings settings, 
            LightingControlModel lightingControlModel,
            ILightingDimmingVM lightingDimmingVM,
            ILightingControlDeviceVM lightingControlDeviceVM,
            ILightingManualControlsVM manualControls)
        {
            // Both settings and model are checked before any section is built, so a null fails
            // here with ArgumentException rather than inside LightingAutomationVM.
            if (settings == null)
            {
                throw new ArgumentException("settings");
            }
            _lightingControlModel = lightingControlModel ?? throw new ArgumentException("lightingControlModel");

            // Built here rather than injected, so it uses the same settings and model instances
            // that were passed to this dialog.
            AutomationSettings = new LightingAutomationVM(settings, lightingControlModel);
            DimmingSettings = lightingDimmingVM;
            Device = lightingControlDeviceVM;
            ManualControls = manualControls;
        }

        public ILightingAutomationVM AutomationSettings { get; }
        public ILightingDimmingVM DimmingSettings { get; }
        public ILightingControlDeviceVM Device { get; }
        public ILightingManualControlsVM ManualControls { get; }

        public ICommand ResetConfigurationDialogToDefaultsCommand 
            => _resetConfigurationDialogToDefaultsCommand ??= ReactiveCommand.Create(ResetConfigurationDialogToDefaults);

        /// <summary>
        /// The sections reset first so that the model's reload sees their default values; the
        /// manual controls are not reset.
        /// </summary>
        private void ResetConfigurationDialogToDefaults()
        {
            AutomationSettings.ResetToDefaults();
            DimmingSettings.ResetToDefaults();
            Device.ResetToDefaults();
            _lightingControlModel.ReloadFromSettings();
        }
    }
}
