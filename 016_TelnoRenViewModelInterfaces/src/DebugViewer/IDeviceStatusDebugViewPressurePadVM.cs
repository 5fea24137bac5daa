/*
 * Disposable debug view of a pressure pad that exposes its calibration view model.
 */
using System;
using TelnoRen.ViewModel.Interfaces.Hardware.SensorPlateConfigDialog;

namespace TelnoRen.ViewModel.Interfaces.DebugViewer;

public interface IDeviceStatusDebugViewPressurePadVM : IDisposable
{
    IPressurePadCalibrationVM PressurePadCalibrationVM { get; }
}
