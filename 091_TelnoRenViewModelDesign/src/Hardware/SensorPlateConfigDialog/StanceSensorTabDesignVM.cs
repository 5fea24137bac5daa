/*
 * Fills the stance sensor tab with fixed sample values: a loaded calibration and its file path, a
 * visible download at 0.75 progress, a connected device and download enabled. It then builds a
 * real PressurePadDevice for a test device type. The device gets an empty connectivity model,
 * default hardware settings and paths from ApplicationPaths.FromTempDir. It is put into a
 * DynamicData SourceList and selected, so IsPressurePadSelected starts true. The commands are
 * never assigned and stay null, and the browse, download and dispose members do nothing.
 */
using MelraLin.Collect.Core.PressurePad;
using MelraLin.Collect.PressurePad;
using ReactiveUI;
using TelnoRen.Collect.HardwareVersions;
using TelnoRen.Installation.Info;
using TelnoRen.Model;
using TelnoRen.Model.ProgramSettings;
using TelnoRen.ViewModel.Interfaces.Hardware.SensorPlateConfigDialog;
using System.Linq;
using System.Windows.Input;
using DynamicData;

namespace TelnoRen.ViewModel.Design.Hardware.SensorPlateConfigDialog
{
	public class StanceSensorTabDesignVM : ReactiveObject, IStanceSensorTabVM, System.IDisposable
	{
		public StanceSensorTabDesignVM()
		{
			this.CalibrationStatus = "Loaded";
			this.CalibrationFilePath = @"C:\SomeFolder\Test\BrisaVo_calibration_123456789ABCDEF.zip";
			this.IsDownloadProgressVisible = true;
			this.DownloadProgress = 0.75d;
			this.DownloadStatus = "Downloading calibration file.";
			this.InstallationProgressStatus = "Installing calibration file.";
			this.IsDeviceConnected = true;
			this.IsDownloadEnabled = true;
			this.IsUsageDiagnosticsEnabled = false;

			// Connectivity is given an empty connectivity list, so it has no real pad to reach.
			var conn = new PressureDeviceConnectivityModel([]);
			var settings = new MotionCatalyst.Settings.SettingsModel();
			IApplicationPaths paths = ApplicationPaths.FromTempDir();

			var deviceId = new PressurePadIdentifier("test", PressurePadDeviceType.TestDeviceMp4);
			var pressurePad = new PressurePadDevice(deviceId, conn, settings.Hardware, paths);
			var allPressurePads = new DynamicData.SourceList<MelraLin.Collect.Core.PressurePad.IPressurePadDevice>();
			allPressurePads.Add(pressurePad);
			// The list holds exactly the one pad just added, so First returns it and cannot throw
			// here.
			this.SelectedPressurePad = allPressurePads.Items.First();
		}

		public ICommand BrowseCalibrationFileCommand { get; private set; }

		public string CalibrationFilePath { get; set; }

		public string CalibrationStatus { get; set; }

		public ICommand ClearCalibrationCommand { get; private set; }

		public ICommand DownloadCalibrationFileCommand { get; private set; }

		public double DownloadProgress { get; set; }

		public string DownloadStatus { get; set; }

		public string InstallationProgressStatus { get; }

		public bool IsDeviceConnected { get; }

		public bool IsDownloadEnabled { get; }

		public bool IsDownloadProgressVisible { get; set; }

		public bool IsPressurePadSelected
		{
			get
			{
				// Is true for any non-null value and false only once SelectedPressurePad is set to
				// null through its setter.
				return (this.SelectedPressurePad is object);
			}
		}

		public bool IsUsageDiagnosticsEnabled { get; set; }

		public ICommand ResetConfigurationDialogToDefaultsCommand { get; private set; }

		public IPressurePadDevice SelectedPressurePad { get; set; }

		public ICommand UninstallCalibrationFileCommand { get; private set; }

		/// <summary>
		/// Design-time instance browses and downloads nothing.
		/// </summary>
		public void BrowseCalibrationFile()
		{
		}

		/// <summary>
		/// Returns an already completed task, so awaiting callers continue at once without any
		/// download.
		/// </summary>
		public System.Threading.Tasks.Task DownloadCalibrationFileAsync() => System.Threading.Tasks.Task.CompletedTask;

		public void Dispose()
		{
		}
	}
}
