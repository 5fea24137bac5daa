/*
 * Design-time hardware device in a calibrate-warning state. The device is enabled and connected,
 * carries one error message and allows calibration and sensor-plate setup. It owns a Subject and
 * sample calibration and status view models. Dispose disposes only the Subject.
 */
using ReactiveUI;
using TelnoRen.Model.Interfaces.Interaction.Enums;
using TelnoRen.ViewModel.Design.Hardware.SensorPlateConfigDialog;
using TelnoRen.ViewModel.Interfaces;
using TelnoRen.ViewModel.Interfaces.Hardware;
using TelnoRen.ViewModel.Interfaces.Hardware.SensorPlateConfigDialog;
using HardwareDeviceStatusVM = TelnoRen.ViewModel.Design.Hardware.ForcePlateDeviceStatusDesignVM;

namespace TelnoRen.ViewModel.Design;

public class HardwareDeviceDesignVM : ReactiveObject, IHardwareDeviceVM
{
    /// <summary>
    /// Disposed in Dispose.
    /// </summary>
    private readonly System.Reactive.Subjects.Subject<bool> _deviceUpdated;

    public HardwareDeviceDesignVM ()
    {
        EnableSensorEdgeDiagnostics = true;
        CanCalibrate                = true;
        CanConfigureSensorPlate     = true;
        IsEnabled                   = true;
        IsConnected                 = true;
        // Warning means the device sits between calibrated and not calibrated.
        IsCalibrated                = ThreeState.Warning;
        // One message, so HasError starts out true.
        ErrorMessages               = ["Not calibrated. Click 'Calibrate' and follow instructions."];
        Name                        = "My Hardware Device";

        _deviceUpdated              = new System.Reactive.Subjects.Subject<bool> ();
        // A plain Subject holds no value, so this false reaches only observers already subscribed,
        // and there are none at this point.
        this._deviceUpdated.OnNext (false);

        PressurePadCalibration      = new PressurePadCalibrationDesignVM ();
        // The sampling rate is a display string, not a number.
        DeviceStatus                = new HardwareDeviceStatusVM { ErrorMessage = "Error", SamplingRate = "1000"};
    }

    public MelraLin.Collect.Core.IDataDeviceModel?      DataDevice { get; set; }
    public IHardwareDeviceStatusVM       DeviceStatus { get; }
    public bool                          CanConfigureSensorPlate { get; }
    public bool                          EnableSensorEdgeDiagnostics { get; }
    public string[]                      ErrorMessages { get; }
    /// <summary>
    /// Turning IsEnabled off hides errors. With the sample data, enabled and one message give true,
    /// and disabled gives false.
    /// </summary>
    public bool                          HasError => IsEnabled && ErrorMessages.Length != 0;
    public ThreeState                    IsCalibrated { get; }
    /// <summary>
    /// A fixed text that does not change with IsCalibrated.
    /// </summary>
    public string                        IsCalibratedText => "Calibration OK";
    public bool                          IsConnected { get; }
    public string                        IsConnectedText => IsConnected == false ? "Not connected" : "Connected";
    public bool                          IsEnabled { get; set; }
    public string                        Name { get; }
    public IPressurePadCalibrationVM     PressurePadCalibration { get; }
    public bool                          CanCalibrate { get; }
    public void Dispose ()
    {
        this._deviceUpdated.Dispose();
    }
}
