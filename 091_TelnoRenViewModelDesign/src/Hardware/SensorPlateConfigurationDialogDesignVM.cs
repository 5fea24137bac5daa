/*
 * Design-time sensor plate configuration dialog that shows a named plate, an example error and a
 * "Starting.." in-progress text. The constructor also builds a scheduler provider, pressure pad
 * connectivity over an empty hardware system array, a settings model, temp-directory application
 * paths and two pressure pad devices. It holds all of these only in local variables.
 */
using MelraLin.Collect.Core.PressurePad;
using MelraLin.Collect.PressurePad;
using MelraLin.WPF.VM;
using TelnoRen.Installation.Info;
using TelnoRen.Model;
using TelnoRen.Model.ProgramSettings;
using TelnoRen.ViewModel.Interfaces.Hardware;
using System;
using System.Windows.Input;
using DynamicData;
using TelnoRen.ViewModel.Interfaces;

namespace TelnoRen.ViewModel.Design.Hardware;

public class SensorPlateConfigurationDialogDesignVM : ViewModelDialogBase, ISensorPlateConfigurationDialogVM
{
    public IDataBoxPressureAndStanceVM StanceDataBox { get; }
    public bool IsPreviewRunning { get; }
    public string SensorPlateName { get; }
    /// <summary>
    /// Both commands default to a DelegateCommand with an empty action, so invoking them from the
    /// designer does nothing.
    /// </summary>
    public ICommand StartPreviewCommand { get; set; } = new DelegateCommand(() => { });
    public ICommand StopPreviewCommand { get; set; } = new DelegateCommand(() => { });
    public ISensorPlateDeviceVM SensorPlateDeviceVM { get; } = new SensorPlateDeviceDesignVM();
    public bool HasError { get; }
    public string ErrorMessage { get; }
    public string StartStopInProgressText { get; }
    public bool IsStartStopInProgressTextVisible { get; }

    /// <summary>
    /// Holds exactly one device status, a force plate design model.
    /// </summary>
    public IHardwareDeviceStatusVM[] DevicesStatus { get; } = 
        new IHardwareDeviceStatusVM[]
        {
            new ForcePlateDeviceStatusDesignVM()
        };
        
    public bool HasStanceSensors { get; set; } = true;

    public SensorPlateConfigurationDialogDesignVM()
    {
       
        StanceDataBox = new DataBoxPressureAndStanceDesignVM();
        IsPreviewRunning = false;
        SensorPlateName = "Motion Plate 5";
        HasError = true;
        ErrorMessage = "This is an example error message";
        StartStopInProgressText = "Starting..";
        IsStartStopInProgressTextVisible = true;
        // The one scheduler provider is passed both to the connectivity object and to each device,
        // and each device also receives settingsModel.Hardware and the same application paths.
        SchedulerProvider schedulers = new SchedulerProvider();
        var connectivity = new DeviceConnectivityPressurePad(schedulers, Array.Empty<IHardwareSystemPressurePad>());
        SettingsModel settingsModel = new SettingsModel();
        IApplicationPaths applicationPaths = ApplicationPaths.FromTempDir(null, true);
        // Both identifiers use the same id string and the same device type.
        var leftPressurePad = new PressurePadIdentifier("test", TelnoRen.Collect.HardwareVersions.PressurePadDeviceType.MotionProX);
        var rightPressurePad = new PressurePadIdentifier("test", TelnoRen.Collect.HardwareVersions.PressurePadDeviceType.MotionProX);
        var lp = new PressurePadDevice(connectivity, settingsModel.Hardware,applicationPaths, leftPressurePad, schedulers);
        var rp = new PressurePadDevice(connectivity, settingsModel.Hardware,applicationPaths, rightPressurePad, schedulers);
        SourceList<IPressurePadDevice> PressurePlates = new SourceList<IPressurePadDevice>();
        PressurePlates.Add(lp);
        PressurePlates.Add(rp);
    }
}
