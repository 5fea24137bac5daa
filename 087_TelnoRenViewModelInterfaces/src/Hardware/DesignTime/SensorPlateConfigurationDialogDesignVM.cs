/*
 * Shows the sensor plate configuration dialog in the designer with a loaded calibration, sample
 * serial numbers, and a download at 0.75 with status texts for downloading and installing. All
 * commands are left null and DownloadFailed stays false. IsDeviceConnected always returns true, so
 * bindings see a connected device.
 */
using System.Windows.Input;

namespace TelnoRen.ViewModel.Interfaces.Hardware.DesignTime
{
    public class SensorPlateConfigurationDialogDesignVM : ISensorPlateConfigurationDialogVM
    {
        public SensorPlateConfigurationDialogDesignVM()
        {
            CalibrationStatus = "Loaded";
            // The file name embeds the same serial as PressurePadSerialNumber below, so the sample
            // path and serial match.
            CalibrationFilePath = @"C:\SomeFolder\Test\BrisaVo_calibration_123456789ABCDEF.zip";
            PressurePadSerialNumber = "123456789ABCDEF";
            ForcePlateVerticalSerialNumber = "343241235";
            ForcePlateHorizontalSerialNumber = "234545153";
            IsCalibrationEnabled = true;
            IsDownloadProgressVisible = true;
            DownloadProgress = 0.75;
            DownloadStatus = "Downloading calibration file.";
            InstallationProgressStatus = "Installing calibration file.";
            UseInstalledTransformation = true;
        }

        public string CalibrationStatus { get; set; }
        public string CalibrationFilePath { get; set; }
        public string PressurePadSerialNumber { get; set; }
        public bool IsCalibrationEnabled { get; set; }
        public bool DownloadFailed { get; set; }
        public ICommand BrowseCalibrationFileCommand { get; private set; }
        public ICommand DownloadCalibrationFileCommand { get; private set; }
        public ICommand ClearCalibrationCommand { get; private set; }
        public ICommand ResetConfigurationDialogToDefaultsCommand { get; private set; }
        public bool IsDownloadProgressVisible { get; set; }
        public double DownloadProgress { get; set; }
        public string DownloadStatus { get; set; }
        public string ForcePlateVerticalSerialNumber { get; private set; }
        public string ForcePlateHorizontalSerialNumber { get; private set; }
        public string InstallationProgressStatus { get; private set; }
        public bool UseInstalledTransformation { get; set; }
        public ICommand UninstallCalibrationFileCommand { get; private set; }
        public bool IsDeviceConnected
        {
            get { return true; }
        }
    }
}
