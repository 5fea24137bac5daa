/*
 * Design-time device status with fixed rates, a yellow monitor brush and set status strings. It is
 * used on its own and as the base class for the force plate design view model.
 */
using System.Windows.Input;
using System.Windows.Media;
using TelnoRen.ViewModel.Interfaces.DebugViewer;
using ReactiveUI;

namespace TelnoRen.ViewModel.Design.DebugViewer;

public class DeviceStatusDebugViewDesignVM : ReactiveObject, IDeviceStatusDebugViewVM
{
    /// <summary>
    /// A null argument falls back to "Pressure Pad". HardwareStatusDebugViewDesignVM passes names
    /// such as "Force plate 1".
    /// </summary>
    public DeviceStatusDebugViewDesignVM( string? deviceTypeName = null )
    {
        DataMonitorColorBrush = new SolidColorBrush( Colors.Yellow );
        // These rates are consistent with each other: about 11 batches per second at 10 samples
        // per batch gives roughly 110 samples, close to the 120 per second shown.
        AverageBatchesPerSecond = 11;
        AverageSamplesPerSecond = 120;
        AverageSamplesPerBatch = 10;

        IsEnabled = true;
        IsConnected = false;
        DeviceTypeName = deviceTypeName ?? "Pressure Pad";
        DeviceIdentifier = "BrisaVo abc";
        CalibrationStatus = "Calibration all OK";
        InstallationProgressStatus = "All OK";
    }

    /// <summary>
    /// The brush and samples-per-second properties have setters so derived classes can override
    /// them. ForcePlateDebugDesignVM sets the rate to 5.
    /// </summary>
    public Brush DataMonitorColorBrush { get; set; }

    public double AverageSamplesPerSecond { get; set; }

    public double AverageSamplesPerBatch { get; }

    public double AverageBatchesPerSecond { get; }

    public bool IsEnabled { get; set; }

    public bool IsConnected { get; }

    public string DeviceTypeName { get; }

    public string DeviceIdentifier { get; }

    public ICommand? BrowseCalibrationFileCommand { get; set; }
    public ICommand? DownloadCalibrationFileCommand { get; set; }

    public string CalibrationStatus { get; }
    
    public string InstallationProgressStatus { get; }

    public void Dispose()
    {
    }
}
