/*
 * Declares the hardware status debug view. It is a read-only observable collection of per-device
 * view models, each reporting averaged batch and sample rates, a brush, identity strings,
 * connection state and a settable enabled flag. A force plate variant adds zeroing, start and stop
 * commands, graph settings and a live frame.
 */
using System.Collections.ObjectModel;
using System.Windows.Input;
using System.Windows.Media;
using TelnoRen.ViewModel.Interfaces.Hardware.SensorPlateConfigDialog;

namespace TelnoRen.ViewModel.Interfaces.DebugViewer;

public interface IHardwareStatusDebugViewVM : IDisposable
{
    ReadOnlyObservableCollection<IDeviceStatusDebugViewVM> DevicesStatusDebugVMs { get; }
}

public interface IDeviceStatusDebugViewVM : IDisposable
{
    double AverageBatchesPerSecond { get; }
    double AverageSamplesPerBatch { get; }
    double AverageSamplesPerSecond { get; }
    Brush DataMonitorColorBrush { get; }
    string DeviceIdentifier { get; }
    string DeviceTypeName { get; }
    bool IsConnected { get; }
    bool IsEnabled { get; set; }
}

/// <summary>
/// Does not extend IDeviceStatusDebugViewVM, so it cannot be an item of DevicesStatusDebugVMs by
/// itself.
/// </summary>
public interface IDeviceStatusDebugViewPressurePadVM : IDisposable
{
    IPressurePadCalibrationVM PressurePadCalibrationVM { get; }
}

public interface IForcePlateDebugVM : IDeviceStatusDebugViewVM
{
    ICommand ClearZeroCommand { get; }
    TimeSpan HistoryInterval { get; set; }
    int InvalidateFlag { get; set; }
    int InvalidateFlagCoP { get; set; }
    ForceDataFrameV2VM LiveFrame { get; }
    uint MaxGraphSampleRate { get; set; }
    ICommand StartCommand { get; }
    ICommand StopCommand { get; }
    ICommand ZeroSetCommand { get; }
}
