using System.Collections.Generic;
using System.Linq;
using MotionCatalyst.Settings.Hardware.Lights;
using MelraLin.MotionCatalyst.DomainModel.Utils;
using MelraLin.WPF.VM;
using TelnoRen.Model.Hardware.Lights;
using TelnoRen.ViewModel.Interfaces;
using TelnoRen.ViewModel.Interfaces.Settings.Camera;
using TelnoRen.ViewModel.Interfaces.LightingControlSettings;
using TelnoRen.ViewModel.Settings.Camera;

namespace TelnoRen.ViewModel.Settings.Hardware.LightingControl
{
    /// <summary>
    /// Dimming settings. The percentage is snapped to a fixed set of steps and written straight
    /// into the shared settings object.
    /// </summary>
    public sealed class LightingDimmingVM : ViewModelBase, ILightingDimmingVM
    {
        private readonly LightingControlSettings _settings;
        private readonly LightingControlModel _lightingControlModel;
        /// <summary>
        /// These are the only percentages that reach the settings. Above 25 the steps stop being 5
        /// apart, so a spinner step of 5 alone cannot enforce them.
        /// </summary>
        private readonly List<uint> _validValues = new List<uint> { 0, 5, 10, 15, 20, 25, 50, };

        private SettingsEntryMinMaxValueVM<uint> _dimPercentage;

        public LightingDimmingVM(LightingControlSettings settings, LightingControlModel lightingControlModel)
        {
            _settings = settings;
            _lightingControlModel = lightingControlModel;

            // if the dimmable lights are connected, lets tell the mediator, the UI will follow soon enough
            lightingControlModel.IsConnectedChanged += (_, _) =>
            {
                RaisePropertyChanged(() => IsDimmableLightsConnected);
            };

            // set the values from settings
            _settings.CanDimLights = settings.CanDimLights;
            DimPercentage = new SettingsEntryUIntVM { Enabled = true, Increment = 5, Max = 50, Min = 0, Value = settings.DimPercentage, };

            // subscribe to the DimPercentage, we in turn will set rounded value for click like experience
            DimPercentage.ValueChanged += DimPercentageOnValueChanged;
        }

        public void ResetToDefaults()
        {
            var defaultSettings = new LightingControlSettings();

            IsDimmingEnabled = defaultSettings.CanDimLights;
            DimPercentage.Value = defaultSettings.DimPercentage;
        }

        /// <summary>
        /// Snaps to the nearest allowed step, for example 7 to 5 and 40 to either 25 or 50
        /// depending on how BinarySearchNearest breaks ties. The snapped value is stored, then
        /// written back to the entry.
        /// </summary>
        private void DimPercentageOnValueChanged(uint value, bool updating)
        {
            // the dimPercetange uses uint beware while MinChange is 5
            // value of 7 would be accepted by the VM, so we'll have no other choice but to implement our own MinChange logic
            if (!_validValues.Contains(value))
            {
                value = BinarySearchUtils.BinarySearchNearest(_validValues, value);
            }

            _settings.DimPercentage = value;

            // Writing back only when the value differs stops the ValueChanged handler from
            // re-entering without end.
            if (DimPercentage.Value != value)
                DimPercentage.Value = value;
        }

        public bool IsDimmingEnabled
        {
            get => _settings.CanDimLights;
            set
            {
                _settings.CanDimLights = value;

                // raise is enabled
                RaisePropertyChanged(() => IsDimmingEnabled);

                // raise visible
                RaisePropertyChanged(() => IsDimmableLightsConnected);
            }
        }

        /// <summary>
        /// Depends on the model's connection as well as the setting, so both the connection event
        /// and IsDimmingEnabled raise this property.
        /// </summary>
        public bool IsDimmableLightsConnected => IsDimmingEnabled && _lightingControlModel.IsConnected;

        public SettingsEntryMinMaxValueVM<uint> DimPercentage
        {
            get => _dimPercentage;
            set => SetValue(ref _dimPercentage, value);
        }
    }
}
