using MelraLin.MotionCatalyst.DomainModel.Utils;
using ReactiveUI;
using TelnoRen.Model.Interfaces;
using TelnoRen.Model.Interfaces.Interaction.Enums;
using System;
using System.Collections.ObjectModel;
using System.Reactive;
using System.Windows.Input;

namespace TelnoRen.ViewModel.Interfaces.Settings.Hardware
{
    /// <summary>
    /// One sensor plate within a multi-plate layout, covering connection, calibration and zero set.
    /// </summary>
    public interface ISensorPlateDeviceVM : IMultiPlateLayoutVM
    {
        ICommand ConfigureHardwareDeviceCommand { get; }

        ReadOnlyCollection<IHardwareDeviceVM> HardwareDevices { get; }

        string Name { get; }

        bool CanCalibrate { get; }

        /// <summary>
        /// IsCalibrated is three-valued, so calibration state can also be unknown.
        /// </summary>
        ThreeState IsCalibrated { get; }

        string IsCalibratedText { get; }

        bool IsEnabled  { get; set; }

        bool IsConnected { get; }

        string IsConnectedText { get; }

        bool CanConfigureSensorPlate { get; }

        ICommand CalibrateCommand { get; }

        bool EnableSensorEdgeDiagnostics { get; }

        ICommand DiagnosticsCommand { get; }

        bool HasWarnings { get; }

        Warning[] Warnings { get; }

        SensorPlateDeviceWithHardwareDevices DescAndDevices { get; }

        /// <summary>
        /// Command to set a zero set baseline for this sensor plate.
        /// </summary>
        ICommand SetZeroSetBaselineCommand { get; }

        /// <summary>
        /// Command to clear the baseline for this sensor plate.
        /// </summary>
        ICommand ClearZeroSetBaselineCommand { get; }

        /// <summary>
        /// Status text showing current zero set state.
        /// </summary>
        string ZeroSetStatusText { get; }

        /// <summary>
        /// Whether zero set operation is in progress.
        /// </summary>
        bool ZeroSetInProgress { get; }

        /// <summary>
        /// Progress of the zero set operation.
        /// </summary>
        double ZeroSetProgress { get; }

        string SetBaselineButtonText { get; }

        bool CanSetBaseline { get; }

        string PositionLabel { get; set; }

        PositionKey PositionKey { get; }

        string DeviceIdentifierText { get; }

        /// <summary>
        /// Observable stream of the calibrating state, unlike the plain boolean properties.
        /// </summary>
        IObservable<bool> IsCalibrating { get; }
    }

    /// <summary>
    /// Builds a plate view model from a descriptor paired with its hardware devices.
    /// </summary>
    public interface ISensorPlateDeviceVMFactory
    {
        ISensorPlateDeviceVM CreateSensorPlateDeviceVM( SensorPlateDeviceWithHardwareDevices descAndDevices );
    }
}
