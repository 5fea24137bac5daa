/*
 * Contract for a sensor plate device view model that is reactive, disposable and multi-plate
 * aware. It exposes its hardware devices, calibration state, enabled and connected status,
 * commands for calibration, diagnostics and hardware configuration, and error messages.
 * DescAndDevices returns the description object the view model is built from.
 */
using TelnoRen.Model.Interfaces.Interaction.Enums;
using ReactiveUI;
using TelnoRen.Model.Interfaces;
using System;
using System.Collections.ObjectModel;
using System.Windows.Input;

namespace TelnoRen.ViewModel.Interfaces
{
    public interface ISensorPlateDeviceVM : IMultiPlateLayoutVM, IReactiveObject, IDisposable
    {
        ICommand ConfigureHardwareDeviceCommand { get; }

        ReadOnlyCollection<IHardwareDeviceVM> HardwareDevices { get; }
        string Name { get; }
        bool CanCalibrate { get; }
        /// <summary>
        /// Calibration uses a three-valued state instead of a bool, and IsCalibratedText is the
        /// matching display string.
        /// </summary>
        ThreeState IsCalibrated { get; }
        string IsCalibratedText { get; }
        bool IsEnabled { get; set; }
        bool IsConnected { get; }
        string IsConnectedText { get; }
        bool CanConfigureSensorPlate { get; }
        ICommand CalibrateCommand { get; }
        bool EnableSensorEdgeDiagnostics { get; }
        ICommand DiagnosticsCommand { get; }
        bool HasError { get; }
        /// <summary>
        /// Read together with HasError; the array holds the messages to show when there is an
        /// error.
        /// </summary>
        string[] ErrorMessages { get; }
        SensorPlateDeviceWithHardwareDevices DescAndDevices { get; }
    }
}
