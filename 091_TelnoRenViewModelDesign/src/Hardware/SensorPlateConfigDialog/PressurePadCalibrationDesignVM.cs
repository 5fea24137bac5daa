/*
 * Supplies a pressure pad calibration model showing a loaded calibration, a download in progress
 * and a connected device that supports calibration. The constructor builds one real device from a
 * test identifier, an empty connectivity model, the hardware section of new default settings and
 * temp-directory paths. It puts that device in a source list and selects it. The command
 * properties have private setters and are never assigned, and both methods do nothing.
 */
using System.Threading.Tasks;
using System.Windows.Input;
using MelraLin.Collect.Core.PressurePad;
using MelraLin.Collect.PressurePad;
using MotionCatalyst.Settings;
using ReactiveUI;
using TelnoRen.Collect.HardwareVersions;
using TelnoRen.Installation.Info;
using TelnoRen.ViewModel.Interfaces.Hardware.SensorPlateConfigDialog;
using DynamicData;

namespace TelnoRen.ViewModel.Design.Hardware.SensorPlateConfigDialog;

public sealed class PressurePadCalibrationDesignVM : ReactiveObject, IPressurePadCalibrationVM
{
    public PressurePadCalibrationDesignVM()
    {
        CalibrationStatus = "Loaded";
        CalibrationFilePath = @"C:\SomeFolder\Test\BrisaVo_calibration_123456789ABCDEF.zip";
        IsDownloadProgressVisible = true;
        // Paired with the visible progress flag above, so a view shows 0.75 progress next to the
        // download status text.
        DownloadProgress = 0.75;
        DownloadStatus = "Downloading calibration file.";
        InstallationProgressStatus = "Installing calibration file.";
        IsDeviceConnected = true;
        IsDownloadEnabled = true;
        SupportsCalibration = true;
        IsUsageDiagnosticsEnabled = false;

        var deviceId = new PressurePadIdentifier("test", PressurePadDeviceType.BrisaVo);
        var connectivityModel = new PressureDeviceConnectivityModel([]);
        SettingsModel settings = new();
        IApplicationPaths applicationPaths = ApplicationPaths.FromTempDir();
        var device = new PressurePadDevice(deviceId, connectivityModel, settings.Hardware, applicationPaths);
        var pads = new DynamicData.SourceList<IPressurePadDevice>();
        pads.Add(device);

        // First throws on an empty list. The single device added above makes it return that
        // device, so IsPressurePadSelected starts true.
        SelectedPressurePad = pads.Items.First();
    }

    public ICommand BrowseCalibrationFileCommand { get; private set; }
    public string CalibrationFilePath { get; set; }
    public string CalibrationStatus { get; set; }
    public ICommand ClearCalibrationCommand { get; private set; }
    public ICommand DownloadCalibrationFileCommand { get; private set; }
    public double DownloadProgress { get; set; }
    public string DownloadStatus { get; set; }
    /// <summary>
    /// These four are get-only, so their constructor values cannot change later.
    /// </summary>
    public string InstallationProgressStatus { get; }
    public bool IsDeviceConnected { get; }
    public bool IsDownloadEnabled { get; }
    public bool SupportsCalibration { get; }
    public bool IsDownloadProgressVisible { get; set; }
    /// <summary>
    /// Recomputed on each read from SelectedPressurePad, so setting that property to null makes
    /// this false.
    /// </summary>
    public bool IsPressurePadSelected => SelectedPressurePad != null;
    public bool IsUsageDiagnosticsEnabled { get; set; }
    public ICommand ResetConfigurationDialogToDefaultsCommand { get; private set; }
    public IPressurePadDevice? SelectedPressurePad { get; set; }
    public ICommand UninstallCalibrationFileCommand { get; private set; }
    public void BrowseCalibrationFile()
    {
    }

    public Task DownloadCalibrationFileAsync()
    {
        return Task.CompletedTask;
    }


    public void Dispose()
    {
    }
}
