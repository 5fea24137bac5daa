/*
 * Presents the lighting control mode as three on/off flags for manual, semi-automatic and fully
 * automatic control, and writes the chosen mode into the shared `LightingControlSettings`
 * instance. The constructor seeds the flags from `ControlMode` and builds the two child mode view
 * models. Each mode command funnels into `SetControlMode`, which stores the mode first and then
 * sets exactly one flag true. `ResetToDefaults` takes the mode from a newly constructed settings
 * object, applies it the same way, then asks both child view models to reset themselves.
 */
using MelraLin.WPF.VM;

using MotionCatalyst.Settings.Hardware.Lights;

using TelnoRen.Model.Hardware.Lights;
using TelnoRen.ViewModel.Interfaces.LightingControlSettings;

using System;
using System.Windows.Input;

namespace TelnoRen.ViewModel.Settings.Hardware.LightingControl
{
    public sealed class LightingAutomationVM : ViewModelBase, ILightingAutomationVM
    {
        private readonly LightingControlSettings _settings;
        private bool _isManualModeEnabled;
        private bool _isSemiAutomaticModeEnabled;
        private bool _isAutomaticModeEnabled;
        private DelegateCommand _setManualModeCommand;
        private DelegateCommand _setSemiAutomaticModeCommand;
        private DelegateCommand _setAutomaticModeCommand;

        public LightingAutomationVM(LightingControlSettings settings, LightingControlModel lightingControl)
        {
            _settings = settings;

            // If the stored mode matches none of the three values, all flags start false and
            // nothing throws here, unlike `SetControlMode`.
            IsManualModeEnabled = _settings.ControlMode == LightingControlMode.ManualMode;
            IsSemiAutomaticModeEnabled = _settings.ControlMode == LightingControlMode.SemiAutomatic;
            IsAutomaticModeEnabled = _settings.ControlMode == LightingControlMode.FullyAutomatic;

            // The automatic child works on the `AutomaticMode` part of the same settings object,
            // while the semi-automatic child is driven by the lighting model instead.
            LightingAutomaticMode = new LightingAutomaticModeVM(settings.AutomaticMode);
            LightingSemiAutomaticMode = new LightingSemiAutomaticModeVM(lightingControl);
        }

        public ILightingAutomaticModeVM LightingAutomaticMode { get; }
        public ILightingSemiAutomaticModeVM LightingSemiAutomaticMode { get; }

        /// <summary>
        /// Each command is created on first read and cached, so every later read returns the same
        /// instance.
        /// </summary>
        public ICommand SetManualModeCommand =>
            _setManualModeCommand ?? (_setManualModeCommand = new DelegateCommand(SetManualMode));

        public ICommand SetSemiAutomaticModeCommand =>
            _setSemiAutomaticModeCommand ??
            (_setSemiAutomaticModeCommand = new DelegateCommand(SetSemiAutomaticMode));

        public ICommand SetAutomaticModeCommand =>
            _setAutomaticModeCommand ?? (_setAutomaticModeCommand = new DelegateCommand(SetAutomaticMode));

        public void ResetToDefaults()
        {
            // The default mode is whatever a fresh `LightingControlSettings` initialises
            // `ControlMode` to.
            var defaults = new LightingControlSettings();

            // Going through `SetControlMode` keeps the settings value and the three flags in step.
            SetControlMode(defaults.ControlMode);

            LightingAutomaticMode.ResetToDefaults();
            LightingSemiAutomaticMode.ResetToDefaults();
        }

        public bool IsManualModeEnabled
        {
            get => _isManualModeEnabled;
            set => SetValue(ref _isManualModeEnabled, value);
        }

        public bool IsSemiAutomaticModeEnabled
        {
            get => _isSemiAutomaticModeEnabled;
            set => SetValue(ref _isSemiAutomaticModeEnabled, value);
        }

        public bool IsAutomaticModeEnabled
        {
            get => _isAutomaticModeEnabled;
            set => SetValue(ref _isAutomaticModeEnabled, value);
        }

        private void SetAutomaticMode()
        {
            SetControlMode(LightingControlMode.FullyAutomatic);
        }

        private void SetSemiAutomaticMode()
        {
            SetControlMode(LightingControlMode.SemiAutomatic);
        }

        private void SetManualMode()
        {
            SetControlMode(LightingControlMode.ManualMode);
        }

        /// <summary>
        /// The mode is written to settings before the switch runs, so an unrecognised value is
        /// already stored when the default branch throws `NotSupportedException`.
        /// </summary>
        private void SetControlMode(LightingControlMode mode)
        {
            _settings.ControlMode = mode;

            switch (mode)
            {
                // Each branch assigns all three flags, so the previously selected flag is cleared;
                // for example, `SemiAutomatic` yields false, true, false.
                case LightingControlMode.ManualMode:
                    IsManualModeEnabled = true;
                    IsSemiAutomaticModeEnabled = false;
                    IsAutomaticModeEnabled = false;
                    break;

                case LightingControlMode.SemiAutomatic:
                    IsManualModeEnabled = false;
                    IsSemiAutomaticModeEnabled = true;
                    IsAutomaticModeEnabled = false;
                    break;

                case LightingControlMode.FullyAutomatic:
                    IsManualModeEnabled = false;
                    IsSemiAutomaticModeEnabled = false;
                    IsAutomaticModeEnabled = true;
                    break;

                default:
                    throw new NotSupportedException($"LightingControlMode: {mode}");
            }
        }
    }
}
