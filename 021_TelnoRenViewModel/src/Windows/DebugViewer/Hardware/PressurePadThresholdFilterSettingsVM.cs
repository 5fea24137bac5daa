/*
 * Edits the custom threshold filter of one pressure pad in its HardwareSettings entry. It saves
 * after each change and raises notification through the caller's member name.
 */
using MelraLin.Collect.Core.PressurePad;
using MotionCatalyst.Settings.Hardware;
using ReactiveUI;
using Splat;
using TelnoRen.ViewModel.Interfaces.DebugViewer;
using System;
using System.Runtime.CompilerServices;

namespace TelnoRen.ViewModel.Windows.DebugViewer.Hardware
{
    public sealed class PressurePadThresholdFilterSettingsVM : ReactiveObject, IPressurePadThresholdFilterSettingsVM
    {
        private readonly PressurePadDeviceSettings _deviceSettings;
        private readonly HardwareSettings _hardwareSettings;

        public PressurePadThresholdFilterSettingsVM(IPressurePadDevice device, HardwareSettings hardwareSettings)
        {
            _hardwareSettings = hardwareSettings ?? throw new ArgumentNullException(nameof(hardwareSettings));
            _deviceSettings = hardwareSettings.GetPressurePadSettings(device.Identifier);
        }

        public bool Enable
        {
            get => _deviceSettings.UseCustomFilterThreshold;
            set
            {
                // Enabling sets the filter type to KilogramsForce and disabling sets it to None,
                // keeping the type in step with the flag. The getter reads only the flag.
                _deviceSettings.CustomFilterTypeThreshold = value ? PressureThresholdFilterTypeEnum.KilogramsForce : PressureThresholdFilterTypeEnum.None;
                _deviceSettings.UseCustomFilterThreshold = value;
                _hardwareSettings.Save();
                this.RaisePropertyChanged();
            }
        }

        public double Value
        {
            get => _deviceSettings.CustomFilterValueThreshold;
            set
            {
                // Changing the value leaves the flag and filter type alone, so the value can be
                // set while the filter is disabled.
                _deviceSettings.CustomFilterValueThreshold = value;
                _hardwareSettings.Save();
                this.RaisePropertyChanged();
            }
        }
    }
}
