/*
 * Edits the custom noise filter of one pressure pad, stored in that pad's entry of
 * HardwareSettings. The entry is found by device identifier once at construction and then changed
 * in place. Every setter writes to it, saves the whole HardwareSettings and raises change
 * notification under the caller's member name. Enable switches use of the custom filter on or off
 * without touching the four filter values.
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
    public sealed class PressurePadNoiseFilterSettingsVM : ReactiveObject, IPressurePadNoiseFilterSettingsVM
    {
        private readonly HardwareSettings _hardwareSettings;
        private readonly PressurePadDeviceSettings _deviceSettings;

        public PressurePadNoiseFilterSettingsVM(IPressurePadDevice device, HardwareSettings hardwareSettings)
        {
            _hardwareSettings = hardwareSettings ?? throw new ArgumentNullException(nameof(hardwareSettings));
            // Only the device identifier is used; the device itself is not kept.
            _deviceSettings = hardwareSettings.GetPressurePadSettings(device.Identifier);
        }

        public bool Enable
        {
            get => _deviceSettings.UseCustomFilterNoise;
            set
            {
                _deviceSettings.UseCustomFilterNoise = value;
                _hardwareSettings.Save();
                this.RaisePropertyChanged();
            }
        }

        public int T1
        {
            // T1 and T2 are cast to int on read, so any fractional part of a stored value is
            // dropped.
            get => (int)_deviceSettings.CustomFilterValueNoise.T1;
            set
            {
                // The with expression copies the filter value with T1 replaced. Assigning the copy
                // back is what stores the change.
                _deviceSettings.CustomFilterValueNoise = _deviceSettings.CustomFilterValueNoise with
                {
                    T1 = value
                };
                _hardwareSettings.Save();
                this.RaisePropertyChanged();
            }
        }

        public int T2
        {
            get => (int)_deviceSettings.CustomFilterValueNoise.T2;
            set
            {
                _deviceSettings.CustomFilterValueNoise = _deviceSettings.CustomFilterValueNoise with
                {
                    T2 = value
                };
                _hardwareSettings.Save();
                this.RaisePropertyChanged();
            }
        }

        public int MaxDistanceCentimeters
        {
            // The value is rounded, not truncated: 0.123 m reads as 12, and writing 12 back stores
            // 0.12 m, so detail below a centimetre is lost once the field is edited.
            get => (int)Math.Round(_deviceSettings.CustomFilterValueNoise.AreaSizeMeters * 100d);
            set
            {
                _deviceSettings.CustomFilterValueNoise = _deviceSettings.CustomFilterValueNoise with
                {
                    AreaSizeMeters = value / 100d
                };
                _hardwareSettings.Save();
                this.RaisePropertyChanged();
            }
        }

        public int MinCount
        {
            get => _deviceSettings.CustomFilterValueNoise.MinAboveThresholdCount;
            set
            {
                _deviceSettings.CustomFilterValueNoise = _deviceSettings.CustomFilterValueNoise with
                {
                    MinAboveThresholdCount = value
                };
                _hardwareSettings.Save();
                this.RaisePropertyChanged();
            }
        }
    }
}
