/*
 * Keeps the lighting control mode in a shared settings object and mirrors it as three mutually
 * exclusive flags, one per mode, that a view can bind to. The constructor reads the stored mode
 * into the flags. Each of the three commands goes through SetControlMode, which writes the
 * settings first and then sets exactly one flag true. It also owns view models for the automatic
 * and semi-automatic mode details and passes ResetToDefaults on to both.
 */
using System;
using System.Windows.Input;
using MotionCatalyst.Settings.Hardware.Lights;
using ReactiveUI;
using TelnoRen.Model.Hardware.Lights;
using TelnoRen.ViewModel.Interfaces.LightingControlSettings;


namespace TelnoRen.ViewModel.Settings.Hardware.LightingControl
{
    public sealed class LightingAutomationVM : ReactiveObject, ILightingAutomationVM
    {
        /// <summary>
        /// Held by reference and written on each mode change, so anything else holding the same
        /// settings object sees the new mode without a separate save step.
        /// </summary>
        private readonly LightingControlSettings _settings;
        private bool _isManualModeEnabled;
        private bool _isSemiAutomaticModeEnabled;
        private bool _isAutomaticModeEnabled;
        private ICommand _setManualModeCommand;
        private ICommand _setSemiAutomaticModeCommand;
        private ICommand _setAutomaticModeCommand;

        public LightingAutomationVM(LightingControlSettings settings, LightingControlModel lightingControl)
        {
            _settings = settings;

            // A stored mode that matches none of the three comparisons leaves every flag false
            // rather than throwing.
            IsManualModeEnabled = _settings.ControlMode == LightingControlMode.Manual;
            IsSemiAutomaticModeEnabled = _settings.ControlMode == LightingControlMode.SemiAutomatic;
            IsAutomaticModeEnabled = _settings.ControlMode == LightingControlMode.Automatic;
            
            LightingAutomaticMode = new LightingAutomaticModeVM(settings.AutomaticMode);
            LightingSemiAutomaticMode = new LightingSemiAutomaticModeVM(lightingControl);
        }

        public ILightingAutomaticModeVM LightingAutomaticMode { get; }
        public ILightingSemiAutomaticModeVM LightingSemiAutomaticMode { get; }
        
        /// <summary>
        /// Each command is built on first read and cached by ??=, so later reads return the same
        /// instance.
        /// </summary>
        public ICommand SetManualModeCommand => _setManualModeCommand ??= ReactiveCommand.Create(SetManualMode);
        public ICommand SetSemiAutomaticModeCommand => _setSemiAutomaticModeCommand ??= ReactiveCommand.Create(SetSemiAutomaticMode);
        public ICommand SetAutomaticModeCommand => _setAutomaticModeCommand ??= ReactiveCommand.Create(SetAutomaticMode);
        
        public void ResetToDefaults()
        {
            // A freshly constructed settings object supplies the default mode, so the default is
            // defined by the settings type rather than here.
            var defaults = new LightingControlSettings();
            SetControlMode(defaults.ControlMode);
            LightingAutomaticMode.ResetToDefaults();
            LightingSemiAutomaticMode.ResetToDefaults();
        }

        public bool IsManualModeEnabled
        {
            get => _isManualModeEnabled;
            // A change notification fires only when the value actually changes.
            set => this.RaiseAndSetIfChanged(ref _isManualModeEnabled, value);
        }

        public bool IsSemiAutomaticModeEnabled
        {
            get => _isSemiAutomaticModeEnabled;
            set => this.RaiseAndSetIfChanged(ref _isSemiAutomaticModeEnabled, value);
        }

        public bool IsAutomaticModeEnabled
        {
            get => _isAutomaticModeEnabled;
            set => this.RaiseAndSetIfChanged(ref _isAutomaticModeEnabled, value);
        }
        
        private void SetAutomaticMode() => SetControlMode(LightingControlMode.Automatic);
        private void SetSemiAutomaticMode() => SetControlMode(LightingControlMode.SemiAutomatic);
        private void SetManualMode() => SetControlMode(LightingControlMode.Manual);
        
        /// <summary>
        /// Example: going from Manual to Automatic raises notifications for IsManualModeEnabled and
        /// IsAutomaticModeEnabled only, because IsSemiAutomaticModeEnabled stays false. An unknown
        /// mode throws NotSupportedException after the settings value has already been written.
        /// </summary>
        private void SetControlMode(LightingControlMode mode)
        {
            _settings.ControlMode = mode;

            switch (mode)
            {
                case LightingControlMode.Manual:
                    IsManualModeEnabled = true;
                    IsSemiAutomaticModeEnabled = false;
                    IsAutomaticModeEnabled = false;
                    break;
                case LightingControlMode.SemiAutomatic:
                    IsManualModeEnabled = false;
                    IsSemiAutomaticModeEnabled = true;
                    IsAutomaticModeEnabled = false;
                    break;
                case LightingControlMode.Automatic:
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
