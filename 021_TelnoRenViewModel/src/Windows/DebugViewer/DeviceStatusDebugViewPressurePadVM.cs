/*
 * Builds the pressure pad's status panel on the shared base, observing connection on the data
 * device itself, and also exposes the device's calibration view model for the debug view.
 */
using ReactiveUI;
using TelnoRen.ViewModel.Interfaces;
using MelraLin.Collect.Core.PressurePad;

// ReSharper disable once CheckNamespace
namespace TelnoRen.ViewModel.Windows.DebugViewer;

public sealed class DeviceStatusDebugViewPressurePadVM : DeviceStatusDebugViewVM,
    Interfaces.DebugViewer.IDeviceStatusDebugViewPressurePadVM
{
    public DeviceStatusDebugViewPressurePadVM(IHardwareDevicePressurePadVM deviceVM)
        : base(
            deviceVM.DataDevice.DataMonitor,
            deviceVM,
            deviceVM.DataDevice.WhenAnyValue(v => v.IsConnected),
            deviceVM.DataDevice.Identifier.Identifier)
    {
        // The calibration view model is taken once at construction, so later replacement on the
        // device view model is not picked up.
        PressurePadCalibrationVM = deviceVM.PressurePadCalibration;
    }

    public Interfaces.Hardware.SensorPlateConfigDialog.IPressurePadCalibrationVM PressurePadCalibrationVM { get; }
}
