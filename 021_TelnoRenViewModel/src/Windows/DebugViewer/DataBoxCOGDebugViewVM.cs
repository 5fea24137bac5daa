/*
 * Mirrors a COG box debug settings object into bindable properties for a debug view. The
 * constructor subscribes to the settings' change event, then calls the same handler once so the
 * initial values load without waiting for a change. The settings object itself is not kept.
 * Copying runs only from settings to view model: the property setters here raise change
 * notifications but write nothing back.
 */
using System;
using TelnoRen.Model.ProgramSettings.Hardware;
using TelnoRen.Common.Commands;
using TelnoRen.ViewModel.Interfaces;
using TelnoRen.ViewModel.Interfaces.DebugViewer;

namespace TelnoRen.ViewModel.Windows.DebugViewer
{
    public class DataBoxCOGDebugViewVM : ViewModelBase, IDataBoxCOGDebugViewVM
    {
        private SettingsEntryMinMaxValueVM<uint> _pressureColorLevels;
        private bool _disablePressureShader;
        private bool _disablePressureShaderColorStep;
        private bool _useCustomPressureShaderColorLevels;
        private uint _customPressureShaderColorLevels;
        private uint _customPressureShaderBlurSize;
        private bool _disablePressureShaderBlurStep;
        private bool _useCustomPressureShaderBlurSize;

        public DataBoxCOGDebugViewVM(COGBoxDebugSettings settings)
        {
            settings.SettingsChanged += OnSettingsChanged;
            // The settings must be passed as sender because the handler reads them from the
            // sender, not from a field; the null event args are never read.
            OnSettingsChanged(settings, null);
        }

        public SettingsEntryMinMaxValueVM<uint> PressureColorLevels
        {
            get { return _pressureColorLevels; }
            set { SetValue(ref _pressureColorLevels, value); }
        }

        public bool DisablePressureShader
        {
            get { return _disablePressureShader; }
            set { SetValue(ref _disablePressureShader, value); }
        }

        public bool DisablePressureShaderColorStep
        {
            get { return _disablePressureShaderColorStep; }
            set { SetValue(ref _disablePressureShaderColorStep, value); }
        }

        public bool UseCustomPressureShaderColorLevels
        {
            get { return _useCustomPressureShaderColorLevels; }
            set { SetValue(ref _useCustomPressureShaderColorLevels, value); }
        }

        public uint CustomPressureShaderColorLevels
        {
            get { return _customPressureShaderColorLevels; }
            set { SetValue(ref _customPressureShaderColorLevels, value); }
        }

        public uint CustomPressureShaderBlurSize
        {
            get { return _customPressureShaderBlurSize; }
            set { SetValue(ref _customPressureShaderBlurSize, value); }
        }

        public bool DisablePressureShaderBlurStep
        {
            get { return _disablePressureShaderBlurStep; }
            set { SetValue(ref _disablePressureShaderBlurStep, value); }
        }

        public bool UseCustomPressureShaderBlurSize
        {
            get { return _useCustomPressureShaderBlurSize; }
            set { SetValue(ref _useCustomPressureShaderBlurSize, value); }
        }

        private void OnSettingsChanged(object sender, EventArgs eventArgs)
        {
            // A sender of any other type is ignored, leaving the current values in place.
            var settings = sender as COGBoxDebugSettings;
            if (null == settings)
            {
                return;
            }
            // Each assignment goes through SetValue, so each copied value raises its own
            // notification; the flags are copied before the custom level and blur size values.
            DisablePressureShader = settings.DisablePressureShader;
            DisablePressureShaderColorStep = settings.DisablePressureShaderColorStep;
            DisablePressureShaderBlurStep = settings.DisablePressureShaderBlurStep;
            UseCustomPressureShaderColorLevels = settings.UseCustomPressureShaderColorLevels;
            UseCustomPressureShaderBlurSize = settings.UseCustomPressureShaderBlurSize;

            CustomPressureShaderColorLevels = settings.CustomPressureShaderColorLevels;
            CustomPressureShaderBlurSize = settings.CustomPressureShaderBlurSize;
        }
    }
}
