/*
 * Sensor plate configuration dialog built from an array of device status view models, the plate
 * device and a stance data box. Preview start and stop exist both as commands and as awaitable
 * methods. Read-only flags and text report preview state, errors and whether a start or stop is in
 * progress.
 */
using System.Threading.Tasks;
using System.Windows.Input;
using TelnoRen.ViewModel.Interfaces.Settings.Hardware;

namespace TelnoRen.ViewModel.Interfaces.Hardware;

public interface ISensorPlateConfigurationDialogVM : IDialogVM
{
    IHardwareDeviceStatusVM[] DevicesStatus { get; }
    ISensorPlateDeviceVM SensorPlateDeviceVM { get; }
    IDataBoxPressureAndStanceVM StanceDataBox { get; }

    ICommand StartPreviewCommand { get; }
    ICommand StopPreviewCommand { get; }

    bool IsPreviewRunning { get; }

    bool HasError { get; }
    string ErrorMessage { get; }
    string SensorPlateName { get; }
    string StartStopInProgressText { get; }
    bool IsStartStopInProgressTextVisible { get; }

    bool HasStanceSensors { get; }

    Task StartPreviewInternalAsync();
    Task StopPreviewInternalAsync();
}
