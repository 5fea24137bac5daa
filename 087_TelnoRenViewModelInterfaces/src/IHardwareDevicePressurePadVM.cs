/*
 * Specializes a hardware device for pressure pads. DataDevice is redeclared as IPressurePadDevice,
 * which hides the base property for callers of this interface. It adds a diagnostics command, an
 * edge diagnostics flag, a calibration view model, a transformation view model and sensor info
 * text.
 */
using MelraLin.Collect.Core.PressurePad;
using TelnoRen.ViewModel.Interfaces.Hardware.SensorPlateConfigDialog;
using System;
using System.Windows.Input;

namespace TelnoRen.ViewModel.Interfaces
{

    public interface IHardwareDevicePressurePadVM : IHardwareDeviceVM, IDisposable
    {
        ICommand DiagnosticsCommand { get; }

        bool EnableSensorEdgeDiagnostics { get; }

        IPressurePadCalibrationVM PressurePadCalibration { get; }

        IHardwareDeviceTransformationPressurePadVM TransformationVM { get; }

        IPressurePadDevice DataDevice { get; }

        string PressurePadSensorInfo { get; }
    }
}
