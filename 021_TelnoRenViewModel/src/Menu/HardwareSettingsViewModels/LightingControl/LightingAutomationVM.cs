/*
 * Shows which of three lighting control modes is active as three mutually exclusive flags, and
 * switches that mode through commands. The flags start from the mode stored in the shared settings
 * object. Every later change goes through SetControlMode, which writes the mode back into those
 * settings and then updates the flags. The automatic and semi-automatic sub-view-models are built
 * once in the constructor, and ResetToDefaults resets them after restoring the default mode.
 */
using System;
using System.Windows.Input;

using MelraLin.WpfFramework.VM;

using TelnoRen.Model.Hardware.Lights;
using TelnoRen.Model.ProgramSettings.Hardware.Lights;
using TelnoRen.ViewModel.Interfaces.LightingControlSettings;

namespace TelnoRen.ViewModel.Menu.HardwareSettingsViewModels.LightingControl
{
    public class LightingAutomationVM : ViewModelBase, ILightingAutomationVM
    {
        public ILightingAutomaticModeVM     LightingAutomaticMode      { get; }
        public ILightingSemiAutomaticModeVM LightingSemiAutomaticMode  { get; }

        /// <summary>
        /// Each command is created on first read and then cached, so the view always binds to the
        /// same instance.
        /// </summary>
        public ICommand SetManualModeCommand => _setManualModeCommand ?? ( _setManualModeCommand = new DelegateCommand(SetManualMode));
        public ICommand SetSemiAutomaticModeCommand => _setSemiAutomaticModeCommand ?? ( _setSemiAutomaticModeCommand = new DelegateCommand(SetSemiAutomaticMode));
        public ICommand SetAutomaticModeCommand => _setAutomaticModeCommand ?? ( _setAutomaticModeCommand = new DelegateCommand(SetAutomaticMode));

        public LightingAutomationVM(LightingControlSettings settings, LightingControlModel lightingControl)
        {
            _settings = settings;
            // Each flag is true only when the stored mode matches it; a stored mode outside these
            // three leaves all three flags false until a command sets one.
            IsManualModeEnabled = _settings.ControlMode == LightingControlMode.Manual;
            IsSemiAutomaticModeEnabled = _settings.ControlMode == LightingControlMode.SemiAutomatic;
            IsAutomaticModeEnabled = _settings.ControlMode == LightingControlMode.DynamicallyAutomated;

            // The automatic sub-view-model works on the AutomaticMode part of the settings, while
            // the semi-automatic one is given the live lighting model.
            LightingAutomaticMode = new LightingAutomaticModeVM(settings.AutomaticMode);
            LightingSemiAutomaticMode = new LightingSemiAutomaticModeVM(lightingControl);
        }

        public void ResetToDefaults()
        {
            // A fresh settings instance is built only to read its default ControlMode; passing
            // that through SetControlMode writes the default into the shared settings rather than
            // replacing the settings object.
            LightingControlSettings settings = new LightingControlSettings();
            SetControlMode(settings.ControlMode);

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
            SetControlMode(LightingControlMode.DynamicallyAutomated);
        }

        private void SetSemiAutomaticMode()
        {
            SetControlMode(LightingControlMode.SemiAutomatic);
        }

        private void SetManualMode()
        {
            SetControlMode(LightingControlMode.Manual);
        }

        private void SetControlMode(LightingControlMode mode)
        {
            // The mode is stored before the switch runs, so an unsupported value is already
            // written to the settings when the exception is thrown.
            _settings.ControlMode = mode;

            // Each case sets all three flags, so after any supported mode exactly one flag is true
            // and the view's exclusive selection stays consistent.
            switch(mode)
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
                case LightingControlMode.DynamicallyAutomated:
                    IsManualModeEnabled = false;
                    IsSemiAutomaticModeEnabled = false;
                    IsAutomaticModeEnabled = true;
                    break;
                default:
                    throw new NotSupportedException("LightingControlMode: " + mode);
            }
        }

        private readonly LightingControlSettings _settings;

        private bool _isManualModeEnabled;
        private bool _isSemiAutomaticModeEnabled;
        private bool _isAutomaticModeEnabled;

        private DelegateCommand _setManualModeCommand;
        private DelegateCommand _setSemiAutomaticModeCommand;
        private DelegateCommand _setAutomaticModeCommand;
    }
}
