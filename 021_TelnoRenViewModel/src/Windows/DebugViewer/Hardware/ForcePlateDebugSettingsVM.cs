/*
 * Wraps one force plate device and exposes its constant delay to subtract as whole milliseconds.
 * Changes are written into that device's entry in the shared HardwareSettings, which is then
 * saved.
 */
using System;
using System.Runtime.CompilerServices;
using MelraLin.Collect.Core.ForcePlate;
using MotionCatalyst.Settings.Hardware;
using ReactiveUI;
using Splat;
using TelnoRen.ViewModel.Interfaces.DebugViewer;

namespace TelnoRen.ViewModel.Windows.DebugViewer.Hardware
{
    public sealed class ForcePlateDebugSettingsVM : ReactiveObject, IForcePlateDebugSettingsVM
    {
        private readonly HardwareSettings _hardwareSettings;
        private readonly ForcePlateDeviceSettings _deviceSettings;

        public ForcePlateDebugSettingsVM(IForcePlateDevice device, HardwareSettings hardwareSettings)
        {
            _hardwareSettings = hardwareSettings ?? throw new ArgumentNullException(nameof(hardwareSettings));
            Device = device ?? throw new ArgumentNullException(nameof(device));
            // The per-device settings object is looked up once by identifier and kept. Setters
            // change it in place and then save the owning HardwareSettings.
            _deviceSettings = hardwareSettings.GetForcePlateSettings(device.Identifier);
        }

        public int ConstantDelayMillisecondsToSubtract
        {
            // TotalMilliseconds is truncated by the cast, so a delay of 12.7 ms reads as 12.
            get => (int)_deviceSettings.ConstantDelayToSubtract.TotalMilliseconds;
            set
            {
                _deviceSettings.ConstantDelayToSubtract = TimeSpan.FromMilliseconds(value);
                _hardwareSettings.Save();
                this.RaisePropertyChanged();
            }
        }
        public IForcePlateDevice Device { get; }

        public override string ToString() => Device.ToString() ?? string.Empty;
    }
}
