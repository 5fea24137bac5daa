/*
 * Calibration panel for a pressure pad. Browse, download, clear, uninstall and reset are commands,
 * while browsing and the asynchronous download can also be called directly. Path, status text and
 * download progress are writable. Installation status, connection and download availability are
 * read-only. It is disposable.
 */
using System;
using System.Threading.Tasks;
using System.Windows.Input;

namespace TelnoRen.ViewModel.Interfaces.Hardware.SensorPlateConfigDialog;

public interface IPressurePadCalibrationVM : IDisposable
{
    ICommand BrowseCalibrationFileCommand { get; }
    string CalibrationFilePath { get; set; }
    string CalibrationStatus { get; set; }
    ICommand ClearCalibrationCommand { get; }
    ICommand DownloadCalibrationFileCommand { get; }
    double DownloadProgress { get; set; }
    string DownloadStatus { get; set; }
    string InstallationProgressStatus { get; }
    bool IsDeviceConnected { get; }
    bool IsDownloadEnabled { get; }
    bool IsDownloadProgressVisible { get; set; }
    bool IsUsageDiagnosticsEnabled { get; set; }
    ICommand ResetConfigurationDialogToDefaultsCommand { get; }
    ICommand UninstallCalibrationFileCommand { get; }

    void BrowseCalibrationFile();
    Task DownloadCalibrationFileAsync();
}
