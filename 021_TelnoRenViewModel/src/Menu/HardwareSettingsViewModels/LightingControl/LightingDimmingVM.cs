/*
 * A view model for the light-dimming settings. It keeps a dim percentage and an on/off switch for
 * dimming in the shared LightingControlSettings object. The percentage is shown as a 0–50 entry
 * with a step of 5, but every change is moved to one of the allowed values and written to the
 * settings right away. The model's connection event updates the combined "dimmable lights
 * connected" flag, which is true only when dimming is on and the lights are connected.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using EltaZa.LightingControl;
using MelraLin.MotionCatalyst.DomainModel.Utils;
using MelraLin.WpfFramework.VM;
using TelnoRen.Model.Hardware.Lights;
using TelnoRen.Model.ProgramSettings.Hardware.Lights;
using TelnoRen.ViewModel.Interfaces;
using TelnoRen.ViewModel.Interfaces.LightingControlSettings;

namespace TelnoRen.ViewModel.Menu.HardwareSettingsViewModels.LightingControl
{
    public class LightingDimmingVM : ViewModelBase, ILightingDimmingVM
    {
        private readonly LightingControlSettings _settings;
        private readonly LightingControlModel _lightingControlModel;
        private SettingsEntryMinMaxValueVM<uint> _dimPercentage;

        /// <summary>
        /// This list is sorted in ascending order, which BinarySearchNearest relies on. 30, 35, 40
        /// and 45 are reachable on the 5-step entry but are not in the list.
        /// </summary>
        private readonly List<uint> _validValues = new List<uint> { 0, 5, 10, 15, 20, 25, 50 };

        public LightingDimmingVM(LightingControlSettings settings, LightingControlModel lightingControlModel)
        {
            _settings = settings;
            _lightingControlModel = lightingControlModel;

            // The lambda keeps this view model subscribed to the model for as long as the model is
            // alive.
            lightingControlModel.IsConnectedChanged += (sender, args) =>
            {
                RaisePropertyChanged(() => IsDimmableLightsConnected);
            };

            _settings.CanDimLights = settings.CanDimLights;

            DimPercentage = new SettingsEntryMinMaxValueVM<uint>
            {
                Enabled = true,
                Increment = 5,
                Max = 50,
                Min = 0,
                Value = settings.DimPercentage
            };

            DimPercentage.ValueChanged += DimPercentageOnValueChanged;
        }

        /// <summary>
        /// Both values are set through their setters, so change notifications and the snapping in
        /// DimPercentageOnValueChanged run as they would for user input.
        /// </summary>
        public void ResetToDefaults()
        {
            LightingControlSettings defaultSettings = new LightingControlSettings();

            IsDimmingEnabled = defaultSettings.CanDimLights;
            DimPercentage.Value = defaultSettings.DimPercentage;

        }

        /// <summary>
        /// A value not in _validValues is replaced by the list entry that BinarySearchNearest
        /// returns, and the settings always get the value after this step.
        /// </summary>
        private void DimPercentageOnValueChanged(uint value, bool updating)
        {
            if (!_validValues.Contains(value))
            {
                value = BinarySearchUtils.BinarySearchNearest(_validValues, value);
            }

            // Keep settings updated immediately
            _settings.DimPercentage = value;

            // The value is written back only when it changed. A repeated call then sees an allowed
            // value equal to the current one and stops there.
            if (DimPercentage.Value != value)
            {
                DimPercentage.Value = value;
            }
        }

        /// <summary>
        /// The value is read from and written to the settings object. Both notifications are raised
        /// because IsDimmableLightsConnected depends on this value.
        /// </summary>
        public bool IsDimmingEnabled
        {
            get => _settings.CanDimLights;
            set
            {
                _settings.CanDimLights = value;
                RaisePropertyChanged(() => IsDimmingEnabled);
                RaisePropertyChanged(() => IsDimmableLightsConnected);
            }
        }

        public bool IsDimmableLightsConnected => (IsDimmingEnabled && _lightingControlModel.IsConnected);

        public SettingsEntryMinMaxValueVM<uint> DimPercentage
        {
            get => _dimPercentage;
            set => SetValue(ref _dimPercentage, value);
        }
    }
}
