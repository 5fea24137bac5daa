/*
 * Supplies fixed values for the sensor plate configuration dialog so it can be shown without
 * hardware. The constructor sets an error state with its message and a visible "Starting.."
 * progress text, while preview is reported as not running. The nested device, status and data box
 * view models are design counterparts. The preview commands and the internal start and stop
 * methods do nothing and complete at once.
 */
using MelraLin.Collect.Core.PressurePad;
using MelraLin.Collect.PressurePad;
using MelraLin.MotionCatalyst.DomainModel.Utils;
using MelraLin.WpfFramework.VM;
using MotionCatalyst.Settings;
using TelnoRen.Installation.Info;
using TelnoRen.ViewModel.Design.Hardware;
using TelnoRen.ViewModel.Interfaces;
using TelnoRen.ViewModel.Interfaces.Hardware;
using TelnoRen.ViewModel.Interfaces.Settings.Hardware;
using System;
using System.Threading.Tasks;
using System.Windows.Input;
using DynamicData;
using TelnoRen.Collect.HardwareVersions;
namespace TelnoRen.ViewModel.Design.Settings.Hardware;

public class SensorPlateConfigurationDialogDesignVM : ViewModelDialogBase, ISensorPlateConfigurationDialogVM
{
    /// <summary>
    /// Both preview commands run an empty action, so invoking them changes no state. They have
    /// setters, so they can be replaced after construction.
    /// </summary>
    public ICommand StartPreviewCommand { get; set; } = ReactiveUI.ReactiveCommand.Create(() => { });
    public ICommand StopPreviewCommand { get; set; } = ReactiveUI.ReactiveCommand.Create(() => { });
    /// <summary>
    /// A single status entry is exposed, so any list bound to it shows exactly one device.
    /// </summary>
    public IHardwareDeviceStatusVM[] DevicesStatus { get; } = [
        new ForcePlateDeviceStatusDesignVM()];

    public ISensorPlateDeviceVM SensorPlateDeviceVM { get; } = new SensorPlateDeviceDesignVM();

    public bool HasStanceSensors { get; set; } = true;

    /// <summary>
    /// The get-only properties below can be assigned only here. HasError and
    /// IsStartStopInProgressTextVisible are both true, so the error message and the progress text
    /// render at the same time.
    /// </summary>
    public SensorPlateConfigurationDialogDesignVM()
    {
        StanceDataBox = new DataBoxPressureAndStanceDesignVM();
        IsPreviewRunning = false;
        SensorPlateName = "Motion Plate 5";
        HasError = true;
        ErrorMessage = "This is an example error message";
        StartStopInProgressText = "Starting..";
        IsStartStopInProgressTextVisible = true;
        
        var connModel = new PressureDeviceConnectivityModel(Array.Empty<MelraLin.Collect.Core.PressurePad.IHardwareSystemPressurePad>());
        var emptySettings = new SettingsModel();
        var paths = ApplicationPaths.FromTempDir();
        var pressureId = new PressurePadIdentifier("test", PressurePadDeviceType.TestDeviceMp4);
        var ppDev = new PressurePadDevice(pressureId, connModel, emptySettings.Hardware, paths);
        var pressureId2 = new PressurePadIdentifier("test", PressurePadDeviceType.TestDeviceMp4);
        var ppDev2 = new PressurePadDevice(pressureId2, connModel, emptySettings.Hardware, paths);
        
        var source = new SourceList<IPressurePadDevice>();
        source.Add(ppDev);
        source.Add(ppDev2);
    }

    public IDataBoxPressureAndStanceVM StanceDataBox { get; }
	/// <summary>
	/// Both return an already completed task, so awaiting callers continue at once and no preview
	/// is started or stopped.
	/// </summary>
	public Task StartPreviewInternalAsync() => Task.CompletedTask;
	public Task StopPreviewInternalAsync() => Task.CompletedTask;

	public bool IsPreviewRunning { get; }
    public string SensorPlateName { get; }
    public bool HasError { get; }
    public string ErrorMessage { get; }
    public string StartStopInProgressText { get; }
    public bool IsStartStopInProgressTextVisible { get; }
}
