/*
 * Contract for a tab that handles a pressure pad's calibration file: browsing for it, downloading,
 * clearing and uninstalling it. It exposes status text and download progress alongside these
 * actions.
 */
using MelraLin.Collect.Core.PressurePad;
using System;
using System.Threading.Tasks;
using System.Windows.Input;
using TelnoRen.Model.Interfaces.Settings;

namespace TelnoRen.ViewModel.Interfaces.Hardware.SensorPlateConfigDialog
{
    public interface IStanceSensorTabVM : IDisposable
    {
        ICommand BrowseCalibrationFileCommand { get; }
        string CalibrationFilePath { get; set; }
        string CalibrationStatus { get; set; }
        ICommand ClearCalibrationCommand { get; }
        ICommand DownloadCalibrationFileCommand { get; }
        /// <summary>
        /// DownloadProgress, DownloadStatus and IsDownloadProgressVisible have setters, so they can
        /// be assigned from outside the implementation.
        /// </summary>
        double DownloadProgress { get; set; }
        string DownloadStatus { get; set; }
        string InstallationProgressStatus { get; }
        bool IsDeviceConnected { get; }
        bool IsDownloadEnabled { get; }
        bool IsDownloadProgressVisible { get; set; }
        bool IsUsageDiagnosticsEnabled { get; set; }
        ICommand ResetConfigurationDialogToDefaultsCommand { get; }
        IPressurePadDevice SelectedPressurePad { get; set; }
        ICommand UninstallCalibrationFileCommand { get; }
        void BrowseCalibrationFile();
        /// <summary>
        /// Unlike BrowseCalibrationFile, downloading is asynchronous and returns a Task that
        /// callers can await to see completion or failure.
        /// </summary>
        Task DownloadCalibrationFileAsync();
    }
}
