/*
 * Pairs one pressure-pad device with noise and threshold filter view models built from that device
 * and the shared hardware settings, and displays as the device's own text.
 */
using System;
using ReactiveUI;
using TelnoRen.ViewModel.Interfaces.DebugViewer;
using MelraLin.Collect.Core.PressurePad;
using MotionCatalyst.Settings.Hardware;

namespace TelnoRen.ViewModel.Windows.DebugViewer.Hardware
{
    public sealed class PressurePlateDebugSettingsVM : ReactiveObject, IPressurePlateDebugSettingsVM
    {
        public PressurePlateDebugSettingsVM(IPressurePadDevice device, HardwareSettings hardwareSettings)
        {
            // A null device throws before either filter view model is built; hardwareSettings is
            // passed on without a null check here.
            Device = device ?? throw new ArgumentNullException(nameof(device));

            FilterSettingsNoise = new PressurePadNoiseFilterSettingsVM(device, hardwareSettings);
            FilterSettingsThreshold = new PressurePadThresholdFilterSettingsVM(device, hardwareSettings);

        }

        public IPressurePadDevice Device { get; }

        public IPressurePadNoiseFilterSettingsVM FilterSettingsNoise { get; }

        public IPressurePadThresholdFilterSettingsVM FilterSettingsThreshold { get; }

        public override string ToString()
        {
            // Device is never null after construction.
            return $"{Device}";
        }
    }
}
