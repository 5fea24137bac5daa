/*
 * Design-time hardware status view model. It holds a calibration design view model and a fixed
 * list of three device status design entries, and disposes the calibration view model when it is
 * disposed.
 */
using System.Collections.ObjectModel;

using ReactiveUI;

using TelnoRen.ViewModel.Design.Hardware.SensorPlateConfigDialog;
using TelnoRen.ViewModel.Interfaces.DebugViewer;
using TelnoRen.ViewModel.Interfaces.Hardware.SensorPlateConfigDialog;

namespace TelnoRen.ViewModel.Design.DebugViewer;

public sealed class HardwareStatusDebugViewDesignVM : ReactiveObject, IHardwareStatusDebugViewVM
{
    public HardwareStatusDebugViewDesignVM()
    {
        PressurePadCalibration = new PressurePadCalibrationDesignVM();
        
        // The three entries differ only in their device type name. Each uses the other base
        // values, for example connected false and a yellow brush.
        var deviceVMs = new ObservableCollection<IDeviceStatusDebugViewVM>
        {
            new DeviceStatusDebugViewDesignVM("Force plate 1"),
            new DeviceStatusDebugViewDesignVM("Force plate 2"), 
            new DeviceStatusDebugViewDesignVM("Pressure pad"),
        };
        DevicesStatusDebugVMs = new ReadOnlyObservableCollection<IDeviceStatusDebugViewVM>( deviceVMs );
    }
    
    public ReadOnlyObservableCollection<IDeviceStatusDebugViewVM> DevicesStatusDebugVMs { get;}

    public IPressurePadCalibrationVM PressurePadCalibration { get; }

    /// <summary>
    /// Only the calibration view model is disposed. The device entries are left as they are.
    /// </summary>
    public void Dispose()
    {
        PressurePadCalibration.Dispose();
    }
}
