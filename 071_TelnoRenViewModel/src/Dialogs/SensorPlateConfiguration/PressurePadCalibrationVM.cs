/*
 * Drives a calibration dialog for one pressure pad. It shows the connection and calibration-file
 * status of the device it was built with, and lets the user install a calibration file picked from
 * disk or fetched from a web service, or remove the installed one. A download first asks the
 * service for a JSON answer, using a query built from hardware type, plate version and serial. It
 * then streams the file at the returned URL into a temporary file, installs it on the bound device
 * and loads it into whichever device is live for the same pad. A reconnect can dispose the bound
 * device, so load and uninstall go through FindLiveDevice, which searches the optional devices
 * model by type and serial. Device events are subscribed in the constructor and removed in
 * Dispose.
 */
using MotionCatalyst.Logging;
using Newtonsoft.Json;
using MelraLin.Collect;
using MelraLin.Collect.Core;
using MelraLin.Collect.Core.PressurePad;
using MelraLin.Utils;
using MelraLin.Utils.IO;

using TelnoRen.Collect;
using TelnoRen.Collect.HardwareVersions;
using TelnoRen.Installation.Info;
using TelnoRen.Model.Interfaces;
using TelnoRen.Model.Interfaces.Messages;
using TelnoRen.Model.Interfaces.Platform;
using TelnoRen.Model.Notifications;
using TelnoRen.Utilities;
using TelnoRen.ViewModel;
using TelnoRen.ViewModel.Interfaces;
using TelnoRen.ViewModel.Interfaces.Hardware.SensorPlateConfigDialog;

using System;
using System.IO;
using System.Linq;
using System.Net.Http;
using System.Reactive.Linq;
using System.Threading.Tasks;
using System.Windows.Input;

using MotionCatalyst.Settings.Hardware;

using ReactiveUI;

namespace TelnoRen.ViewModel.Dialogs.SensorPlateConfiguration
{
	/// <summary>
	/// Status text lives in three properties: CalibrationStatus mirrors the device's load result,
	/// InstallationProgressStatus follows the install, load or uninstall step in progress, and
	/// DownloadStatus follows the web request and file transfer.
	/// </summary>
	public sealed class PressurePadCalibrationVM : ReactiveObject, IPressurePadCalibrationVM, IDisposable
	{
		/// <summary>
		/// DownloadCalibrationFileAsync appends a query starting with '?' directly to this value.
		/// </summary>
		readonly string _apiBaseUrl;
		/// <summary>
		/// When null, each request uses a new default HttpClient; when set, each request wraps this
		/// handler in a client created with disposeHandler false, so one handler serves every
		/// request.
		/// </summary>
		readonly HttpMessageHandler _httpMessageHandler;

		public PressurePadCalibrationVM(IPressurePadDevice device, IDialogsVM dialogsVM, HardwareSettings hardwareSettings, IApplicationPaths applicationPaths, IMessageDialogService messageDialogService, string apiBaseUrl = "http://downloads.calibration.example/get_calibration.php", IPressurePadDevicesModel pressurePadDevicesModel = null, HttpMessageHandler httpMessageHandler = null)
		{
			// May be null; FindLiveDevice then finds no replacement once the bound device is
			// disposed, and install ends by reporting that the file loads with the next device.
			_pressurePadDevicesModel = pressurePadDevicesModel;
			_messageDialogService = messageDialogService;
			_device = device ?? throw new ArgumentNullException(nameof(device));
			_dialogsVM = dialogsVM ?? throw new ArgumentNullException(nameof(dialogsVM));
			_hardwareSettings = hardwareSettings;
			_applicationPaths = applicationPaths ?? throw new ArgumentNullException(nameof(applicationPaths));
			_apiBaseUrl = apiBaseUrl;
			_httpMessageHandler = httpMessageHandler;
			// Captured once, so IsDownloadEnabled and IsUsageDiagnosticsEnabled keep using the
			// original device's identifier even after a reconnect replaces the device.
			_pressurePadIdentifier = device.Identifier;
			// Errors from the IsConnected stream are logged and replaced by an empty sequence, so
			// the stream ends and IsDeviceConnected keeps its last value instead of the error
			// reaching the property helper.
			_isDeviceConnectedProp = device.WhenAnyValue(v => v.IsConnected)
				.Catch<bool, Exception>(e =>
				{
					Log.VM.Error(e, "Error when determining whether the pressure pad is connected or not");
					return Observable.Empty<bool>();
				})
				.ToProperty(this, vm => vm.IsDeviceConnected);

			// These handlers keep this instance referenced from the device until Dispose removes
			// them.
			device.DefinitionFileChanged += PressurePadDeviceOnDefinitionFileChanged;
			device.ErrorInstallingDefinitionFile += PressurePadDeviceOnErrorInstallingDefinitionFile;
			device.ErrorLoadingDefinitionFile += PressurePadDeviceOnErrorLoadingDefinitionFile;

			// Update VM with info about the currently installed definition file
			if (device.DefinitionFile != null)
				PressurePadDeviceOnDefinitionFileChanged(device.DefinitionFile);

			DownloadStatus = Loc.Service.GetString("SensorPlate.Calibration.DownloadNotStarted");
		}

		public void Dispose()
		{
			// The guard makes Dispose idempotent; the flag is set in finally, so if an
			// unsubscription throws, a later call does nothing rather than retrying.
			if (_isDisposed) return;
			try
			{
				_device.DefinitionFileChanged -= PressurePadDeviceOnDefinitionFileChanged;
				_device.ErrorInstallingDefinitionFile -= PressurePadDeviceOnErrorInstallingDefinitionFile;
				_device.ErrorLoadingDefinitionFile -= PressurePadDeviceOnErrorLoadingDefinitionFile;
				_isDeviceConnectedProp.Dispose();
				_cd.Dispose();
			}
			finally
			{
				_isDisposed = true;
			}
		}

		/// <summary>
		/// Each command is created on first access with ??= and reused afterwards, so bindings
		/// always receive the same instance.
		/// </summary>
		public ICommand BrowseCalibrationFileCommand => _browseCalibrationFileCommand ??= ReactiveCommand.Create(BrowseCalibrationFile);
		public string CalibrationFilePath
		{
			get => _calibrationFilePath;
			set => this.RaiseAndSetIfChanged(ref _calibrationFilePath, value);
		}
		public string CalibrationStatus
		{
			get => _calibrationStatus;
			set => this.RaiseAndSetIfChanged(ref _calibrationStatus, value);
		}
		public ICommand ClearCalibrationCommand => _clearCalibrationCommand ??= ReactiveCommand.Create(ClearCalibration);
		/// <summary>
		/// The command runs until the whole chain finishes, because DownloadCalibrationFileAsync
		/// awaits OnCalibrationInfoResponseAsync, which covers parsing, file transfer, install and
		/// load.
		/// </summary>
		public ICommand DownloadCalibrationFileCommand => _downloadCalibrationFileCommand ??= ReactiveCommand.CreateFromTask(_ => DownloadCalibrationFileAsync());
		public double DownloadProgress
		{
			get => _downloadProgress;
			set => this.RaiseAndSetIfChanged(ref _downloadProgress, value);
		}
		public string DownloadStatus
		{
			get => _downloadStatus;
			set => this.RaiseAndSetIfChanged(ref _downloadStatus, value);
		}
		public string InstallationProgressStatus { get => _installationProgressStatus; private set => this.RaiseAndSetIfChanged(ref _installationProgressStatus, value); }
		public bool IsDeviceConnected => _isDeviceConnectedProp.Value;
		/// <summary>
		/// A null identifier short-circuits to false without consulting the version detector.
		/// </summary>
		public bool IsDownloadEnabled => _pressurePadIdentifier != null && BalancePlateVersionDetector.AllowsDownload(_pressurePadIdentifier);
		public bool SupportsCalibration => _device.IsDefinitionFileSupported;
		public bool IsDownloadProgressVisible
		{
			get => _isDownloadProgressVisible;
			set => this.RaiseAndSetIfChanged(ref _isDownloadProgressVisible, value);
		}
		public bool IsUsageDiagnosticsEnabled
		{
			// A null identifier reads as false; otherwise the flag comes from the per-pad settings
			// entry for this identifier.
			get => _pressurePadIdentifier != null && _hardwareSettings.GetOrCreatePressurePadSettings(_pressurePadIdentifier).EnableUsageDiagnostics;
			set
			{
				var ps = _hardwareSettings.GetOrCreatePressurePadSettings(_pressurePadIdentifier);
				// Change notification is raised only when the stored flag actually differs, in the
				// same way RaiseAndSetIfChanged works on the other properties.
				if (ps.EnableUsageDiagnostics != value)
				{
					ps.EnableUsageDiagnostics = value;
					this.RaisePropertyChanged();
				}
			}
		}
		public ICommand ResetConfigurationDialogToDefaultsCommand => _resetConfigurationDialogToDefaultsCommand ??= ReactiveCommand.Create(ResetConfigurationDialogToDefaults);
		public ICommand UninstallCalibrationFileCommand => _uninstallCalibrationFileCommand ??= ReactiveCommand.Create(UninstallCalibrationFile);

		/// <summary>
		/// An unsupported device returns silently with no status change. Measuring stops before the
		/// file dialog opens, and a null or unsuccessful dialog result ends with the
		/// no-file-selected status.
		/// </summary>
		public void BrowseCalibrationFile()
		{
			try
			{
				if (!_device.IsDefinitionFileSupported)
					return;

				_device.StopIfMeasuring();
				InstallationProgressStatus = Loc.Service.GetString("SensorPlate.Calibration.WaitingForFileSelection");
				FileBrowserResult result = _dialogsVM.ShowBrowseFileDialog();
				if (result == null || !result.Success)
				{
					InstallationProgressStatus = Loc.Service.GetString("SensorPlate.Calibration.NoFileSelected");
					return;
				}

				InstallAndLoadCalibrationFile(result.File);
			}
			catch (Exception e)
			{
				Log.VM.Error("Unknown error installing selected calibration file: " + e);
			}
		}
		public async Task DownloadCalibrationFileAsync()
		{
			// Measuring is stopped before the support check, so even an unsupported device leaves
			// measuring when a download is requested.
			_device.StopIfMeasuring();

			if (!_device.IsDefinitionFileSupported)
			{
				InstallationProgressStatus = Loc.Service.GetString("SensorPlate.Calibration.DeviceNotSupported");
				return;
			}

			try
			{
				InstallationProgressStatus = Loc.Service.GetString("SensorPlate.Calibration.Downloading");
				DownloadProgress = 0;
				IsDownloadProgressVisible = true;
				// The progress bar is shown here and hidden again in
				// OnCalibrationFileDownloadCompleted once a file transfer completes.
				DownloadStatus = Loc.Service.GetString("SensorPlate.Calibration.RequestingFile");

				// An empty or whitespace serial stops the download before any request is made.
				var serialString = GetSerialForPressurePad(_device);
				if (string.IsNullOrWhiteSpace(serialString))
				{
					Log.VM.Warn("Could not read serial number of pressure pad device.");
					InstallationProgressStatus = Loc.Service.GetString("SensorPlate.Calibration.SerialNumberReadError");
					return;
				}

				var requestInfo = new HardwareCalibrationRequestVersion1(
					HardwareType.Sensora,
					_hardwareSettings.SensorPlateVersion,
					serialString);


				// Request calibration file info for this device
				string url = $"{_apiBaseUrl}?req_ver={requestInfo.RequestVersion}&hw_type={(int)requestInfo.HardwareType}&hw_ver={requestInfo.HardwareVersion}&hw_dsn={requestInfo.ExclamationMarkSeparatedSerialNumbers}";


				Log.VM.Info($"Requesting calibration file information. URL: {url}");
				using HttpClient c = CreateHttpClient();
				var response = await c.GetAsync(url);
				// A non-success status becomes an exception so that the catch below logs it and
				// sets the ErrorDownloading status.
				if (!response.IsSuccessStatusCode)
				{
					Log.VM.Error($"Unable to download calibration file from URL {url}, status code is {response.StatusCode}");
					throw new Exception($"Unable to download calibration file from URL {url}, status code is {response.StatusCode}");
				}

				string responseContent = await response.Content.ReadAsStringAsync();
				// Parsing, file transfer and install all continue inside this awaited call. Their
				// failures are reported through dialogs and DownloadStatus inside that call rather
				// than reaching the catch below.
				await OnCalibrationInfoResponseAsync(responseContent);
			}
			catch (Exception e)
			{
				Log.VM.Error(e);
				InstallationProgressStatus = Loc.Service.GetString("SensorPlate.Calibration.ErrorDownloading");
			}
		}

		/// <summary>
		/// Each call returns a new client that the caller must dispose.
		/// </summary>
		private HttpClient CreateHttpClient()
		{
			// Use the injected handler when provided; otherwise fall back to the default.
			return _httpMessageHandler != null
				? new HttpClient(_httpMessageHandler, disposeHandler: false)
				: new HttpClient();
		}
		/// <summary>
		/// Without an injected handler the static helper performs the transfer; otherwise a
		/// short-lived client over the shared handler uses the same DownloadToFile extension.
		/// </summary>
		private async Task DownloadToFileAsync(Uri uri, FileInfo saveToFile, IProgress<float> progress)
		{
			if (_httpMessageHandler == null)
				await HttpClientHelpers.DownloadToFile(uri, saveToFile, progress);
			else
				using (var client = new HttpClient(_httpMessageHandler, disposeHandler: false))
					await client.DownloadToFile(uri, saveToFile, progress);
		}
		/// <summary>
		/// For Balance devices only the part before the first '-' is sent: for example, "A17-2"
		/// gives "A17", and an identifier without '-' is returned whole. Other device types send
		/// the whole identifier.
		/// </summary>
		private string GetSerialForPressurePad(IPressurePadDevice pressurePad)
		{
			var ident = pressurePad.Identifier;
			string r;
			if (ident.Type == PressurePadDeviceType.Balance)
				r = ident.Identifier.Split('-')[0];
			else
				r = ident.Identifier;
			return r;
		}
		/// <summary>
		/// Receives values from the Progress&lt;float&gt; passed to the transfer and copies each
		/// one straight into DownloadProgress.
		/// </summary>
		private void CalibrationFileDownloadProgressChanged(object sender, float f)
		{
			DownloadProgress = f;
		}
		/// <summary>
		/// Ends silently in every case: the uninstall result is not checked, and exceptions are
		/// only logged, unlike UninstallCalibrationFile, which reports a false result through
		/// InstallationProgressStatus.
		/// </summary>
		private void ClearCalibration()
		{
			try
			{
				// Prefer the live device (picked up across a reconnect), else the original device.
				var target = FindLiveDevice() ?? _device;
				target.StopIfMeasuring();
				target.UninstallDefinitionFile();
			}
			catch (Exception e)
			{
				Log.VM.Error(e);
			}
		}
		/// <summary>
		/// Install always goes through _device; only the load step follows the live device. A null
		/// install result counts as success, because only a non-null result other than Success
		/// stops here.
		/// </summary>
		private void InstallAndLoadCalibrationFile(FileInfo selectedCalibrationFile)
		{
			try
			{
				InstallationProgressStatus = Loc.Service.GetString("SensorPlate.Calibration.Installing");
				var installResult = _device.InstallDefinitionFile(selectedCalibrationFile);
				if (installResult != null && installResult.Result != InstallDefinitionFileResultType.Success)
				{
					Log.VM.Warn($"The calibration file was not installed: {installResult.Result}");
					InstallationProgressStatus = Loc.Service.GetString("SensorPlate.Calibration.ErrorLoading");
					return;
				}

				// The calibration file is per device. The device we started with can be disposed while the file was being
				// chosen and downloaded (a reconnect replaces it). Load into whatever device is live for this pressure pad now;
				// if there is none, report that the calibration was installed and will load with the next device.
				var liveDevice = FindLiveDevice();
				if (liveDevice == null)
				{
					ReportInstalledWithoutLiveDevice();
					return;
				}

				InstallationProgressStatus = Loc.Service.GetString("SensorPlate.Calibration.Loading");
				var loadResult = liveDevice.LoadInstalledDefinitionFile();
				if (loadResult != LoadDefinitionFileResult.Success)
				{
					// A load failure on a device that was disposed during the call is handled like
					// having no live device, since the file is already installed for the next
					// device.
					if (liveDevice.IsDisposed)
					{
						ReportInstalledWithoutLiveDevice();
						return;
					}

					// FileNotFound and FileForOtherDevice are logged as warnings, and every other
					// failure as an error; all of them then show the same dialog and status.
					if (loadResult == LoadDefinitionFileResult.FileNotFound || loadResult == LoadDefinitionFileResult.FileForOtherDevice)
						Log.VM.Warn($"Could not load the installed calibration file: {loadResult}");
					else
						Log.VM.Error("Error loading the installed calibration file");

					_messageDialogService.ShowInfoDialog("Error", "Error loading the calibration file.");
					InstallationProgressStatus = Loc.Service.GetString("SensorPlate.Calibration.ErrorLoading");
					return;
				}

				// If it loaded into a different device than the one this dialog was bound to, update the dialog's view of it.
				if (!ReferenceEquals(liveDevice, _device) && liveDevice.DefinitionFile != null)
					PressurePadDeviceOnDefinitionFileChanged(liveDevice.DefinitionFile);

				Log.VM.Info("Successfully installed and loaded the selected calibration file.");
				_messageDialogService.ShowInfoDialog("Calibration Installed", "The calibration file was successfully installed and loaded.");
				InstallationProgressStatus = Loc.Service.GetString("SensorPlate.Calibration.Loaded");
			}
			catch (Exception e)
			{
				Log.VM.Error(e);
				InstallationProgressStatus = Loc.Service.GetString("SensorPlate.Calibration.ErrorLoading");
			}
		}

		// After a reconnect the devices in the collection are replaced, so the device this dialog was bound to may be
		// disposed. Find the device that is live for the same pressure pad now.
		IPressurePadDevice FindLiveDevice()
		{
			// The bound device is returned while it is alive, so the devices model is searched
			// only after that device has been disposed.
			if (!_device.IsDisposed)
				return _device;

			var serial = SerialOf(_device.Identifier);
			// A match must be undisposed, have the same device type and share the serial prefix;
			// the first match wins, and a null model yields null.
			return _pressurePadDevicesModel?.Devices.Items.FirstOrDefault(d =>
				!d.IsDisposed && d.Identifier.Type == _device.Identifier.Type && SerialOf(d.Identifier) == serial);
		}

		/// <summary>
		/// Unlike GetSerialForPressurePad, this splits on '-' for every device type and maps a null
		/// identifier string to "". For example, a bound "A17-2" and a replacement "A17-3" both
		/// give "A17" and so match.
		/// </summary>
		static string SerialOf(PressurePadIdentifier identifier)
		{
			return identifier.Identifier?.Split('-')[0] ?? "";
		}

		/// <summary>
		/// Called both when no live device is found and when the live device is disposed during
		/// loading. The same localized message goes to the dialog and to
		/// InstallationProgressStatus.
		/// </summary>
		void ReportInstalledWithoutLiveDevice()
		{
			Log.VM.Info("Installed the calibration file, but no live device exists for the pressure pad; it loads with the next device.");
			var message = Loc.Service.GetString("SensorPlate.Calibration.InstalledReconnectToLoad");
			_messageDialogService.ShowInfoDialog(Loc.Service.GetString("SensorPlate.Calibration.InstalledTitle"), message);
			InstallationProgressStatus = message;
		}
		private void OnCalibrationFileDownloadCompleted(TemporaryFile tempFile)
		{
			try
			{
				DownloadProgress = 100;
				// Refresh re-reads the file state from disk, so Exists reflects what the download
				// wrote rather than state cached earlier.
				tempFile.TempFile.Refresh();
				var tempFileInfo = tempFile.TempFile;
				if (!tempFileInfo.Exists)
				{
					Log.VM.Error("Downloaded definition file not found: " + tempFileInfo.FullName);
					DownloadStatus = Loc.Service.GetString("SensorPlate.Calibration.FileNotFound");
					return;
				}

				Log.VM.Info("Download completed.");
				DownloadStatus = Loc.Service.GetString("SensorPlate.Calibration.DownloadComplete");
				// InstallAndLoadCalibrationFile returns before the temp file is deleted below. A
				// failed delete is only logged and does not change the reported result.
				InstallAndLoadCalibrationFile(tempFileInfo);

				try
				{
					Log.VM.Debug("Deleting downloaded definition file from temp folder.");
					tempFileInfo.Delete();
				}
				catch (Exception e)
				{
					Log.VM.Error(e, "Error deleting downloaded definition file.");
				}
			}
			finally
			{
				// Runs on every path, including the missing-file return, so the progress bar is
				// hidden and reset to 0 after each completed transfer.
				IsDownloadProgressVisible = false;
				DownloadProgress = 0;
			}
		}
		/// <summary>
		/// Sets the received-response status on the calling thread, then runs the rest on the
		/// thread pool. The checks run in order: deserialize, require a non-null object, require
		/// version 1, require an OK return code, then transfer and install. Each failed check ends
		/// with a dialog; only the parse failure also sets DownloadStatus.
		/// </summary>
		private Task OnCalibrationInfoResponseAsync(string responseContent)
		{
			Log.VM.Info("Response received.");
			DownloadStatus = Loc.Service.GetString("SensorPlate.Calibration.ReceivedResponse");

			return Task.Run(async () =>
			{
				HardwareCalibrationResponseVersion1 calibrationFileInfo;
				try
				{
					calibrationFileInfo = JsonConvert.DeserializeObject<HardwareCalibrationResponseVersion1>(responseContent);

					// JsonConvert can return null, for example for the literal null, so that case
					// is handled like a parse error.
					if (calibrationFileInfo == null)
						throw new ArgumentException("json response does not have any valid json", "response");
				}
				catch (Exception e)
				{
					Log.VM.Error("Error deserializing response: " + e);
					_dialogsVM.ShowUserChoiceDialog("Download Error", "Could not understand the server response, the calibration file will not be downloaded.", MessageBoxButton.OK);
					DownloadStatus = Loc.Service.GetString("SensorPlate.Calibration.BadResponse");
					return;
				}

				// Only response version 1 is accepted; the dialog shows the received version,
				// return code and message.
				if (calibrationFileInfo.Version != 1)
				{
					Log.VM.Error("Unsupported response version.");
					_dialogsVM.ShowUserChoiceDialog("Download Error", $"An error occurred downloading the calibration file. Please try again.\r\n\r\nTechnical info:\r\nResponse version {calibrationFileInfo.Version} is not supported.\r\nReturn code: {calibrationFileInfo.ReturnCode}\r\nMessage: {calibrationFileInfo.Message}", MessageBoxButton.OK);
					return;
				}

				if (calibrationFileInfo.ReturnCode != HardwareCalibrationRequestReturnCode.OK)
				{
					Log.VM.Error("Return code indicated error with request: " + calibrationFileInfo.ReturnCode);
					_dialogsVM.ShowUserChoiceDialog("Download Error", $"An error occurred downloading the calibration file. Please try again.\r\n\r\nTechnical info:\r\nReturn code: {calibrationFileInfo.ReturnCode}\r\nMessage: {calibrationFileInfo.Message}", MessageBoxButton.OK);
					return;
				}

				try
				{
					// The temp file is created with a ".calibration" extension in the application
					// temp folder. The using declaration disposes the wrapper after
					// OnCalibrationFileDownloadCompleted has run.
					using var tempFile = TemporaryFile.WithExtension(".calibration", _applicationPaths.TempDir);
					Log.VM.Info($"Starting download of calibration file.\r\nURL: {calibrationFileInfo.Url}\r\nTemp file: {tempFile.FullName}");
					DownloadStatus = Loc.Service.GetString("SensorPlate.Calibration.DownloadingFile");
					var progress = new Progress<float>();
					progress.ProgressChanged += CalibrationFileDownloadProgressChanged;
					// The Uri constructor runs inside this try, so a malformed URL in the response
					// lands in the catch below, just like a transfer failure.
					await DownloadToFileAsync(new Uri(calibrationFileInfo.Url), tempFile.TempFile, progress);
					OnCalibrationFileDownloadCompleted(tempFile);
				}
				catch (Exception e)
				{
					// DownloadStatus shows the error, and the exception message is appended to the
					// dialog text.
					DownloadStatus = Loc.Service.GetString("SensorPlate.Calibration.ErrorOccurred");
					Log.VM.Error("Error downloading file: " + e);
					_dialogsVM.ShowUserChoiceDialog("Download Error", "An error occurred downloading the calibration file. Please check you Internet connectivity and try again.\n\nTechnical info: " + e.Message, MessageBoxButton.OK);
				}
			});
		}
		private void PressurePadDeviceOnDefinitionFileChanged(DefinitionFileInfo definitionFileInfo)
		{
			// Maps the device's load result to CalibrationStatus; Success sets the fixed text
			// "Loaded", and the other listed results use localized strings. Any unlisted value
			// throws, and because the constructor calls this handler, such a value there fails
			// construction.
			switch (definitionFileInfo.LoadResult)
			{
				case LoadDefinitionFileResult.Success:
					CalibrationStatus = "Loaded";
					break;
				case LoadDefinitionFileResult.Exception:
					CalibrationStatus = Loc.Service.GetString("SensorPlate.CalibrationStatus.Error");
					break;
				case LoadDefinitionFileResult.FileNotFound:
					CalibrationStatus = Loc.Service.GetString("SensorPlate.CalibrationStatus.FileNotFound");
					break;
				case LoadDefinitionFileResult.DeviceNotReady:
					CalibrationStatus = Loc.Service.GetString("SensorPlate.CalibrationStatus.DeviceNotReady");
					break;
				case LoadDefinitionFileResult.UnsupportedByDevice:
					CalibrationStatus = Loc.Service.GetString("SensorPlate.CalibrationStatus.NotSupported");
					break;
				case LoadDefinitionFileResult.NotLoaded:
					CalibrationStatus = Loc.Service.GetString("SensorPlate.CalibrationStatus.NotLoaded");
					break;
				case LoadDefinitionFileResult.ErrorParsingXml:
					CalibrationStatus = Loc.Service.GetString("SensorPlate.CalibrationStatus.InvalidFile");
					break;
				case LoadDefinitionFileResult.FileForOtherDevice:
					CalibrationStatus = Loc.Service.GetString("SensorPlate.CalibrationStatus.FileForOtherDevice");
					break;
				default:
					throw new NotSupportedException("LoadDefinitionFileResult: " + definitionFileInfo.LoadResult);
			}
		}
		/// <summary>
		/// Raised by the device; shows a modal OK dialog whose text comes from the install result.
		/// </summary>
		private void PressurePadDeviceOnErrorInstallingDefinitionFile(object sender, ErrorInstallingDefinitionFileEventArgs args)
		{
			_dialogsVM.ShowUserChoiceDialog("Calibration Install Error", PressurePadNotification.GetInstallCalibrationErrorMessage(args.InstallResult), MessageBoxButton.OK);
		}
		/// <summary>
		/// Raised by the device; shows a modal OK dialog whose text comes from the load result.
		/// </summary>
		private void PressurePadDeviceOnErrorLoadingDefinitionFile(object sender, ErrorLoadingCalibrationEventArgs args)
		{
			_dialogsVM.ShowUserChoiceDialog("Calibration Load Error", PressurePadNotification.GetLoadCalibrationErrorMessage(args.LoadResult), MessageBoxButton.OK);
		}
		private void ResetConfigurationDialogToDefaults()
		{
			Log.VM.Error("Not implemented.");
		}
		/// <summary>
		/// Unlike ClearCalibration, this does not stop measuring first and does not catch
		/// exceptions. A false result from the device sets the error status and leaves
		/// CalibrationStatus unchanged.
		/// </summary>
		private void UninstallCalibrationFile()
		{
			InstallationProgressStatus = "Uninstalling.";
			var target = FindLiveDevice() ?? _device;
			if (!target.UninstallDefinitionFile())
			{
				InstallationProgressStatus = Loc.Service.GetString("SensorPlate.Calibration.ErrorUninstalling");
				return;
			}

			CalibrationStatus = "Uninstalled.";
			InstallationProgressStatus = Loc.Service.GetString("SensorPlate.Calibration.Done");
		}

		private string _calibrationFilePath;
		private string _calibrationStatus;
		private readonly DisposableGroup _cd = new(Array.Empty<IDisposable>());
		private readonly IPressurePadDevice _device;
		private readonly IDialogsVM _dialogsVM;
		private readonly HardwareSettings _hardwareSettings;
		private readonly IApplicationPaths _applicationPaths;
		private ICommand _browseCalibrationFileCommand;
		private ICommand _clearCalibrationCommand;
		private ICommand _downloadCalibrationFileCommand;
		private double _downloadProgress;
		private string _downloadStatus;
		private string _installationProgressStatus;
		private bool _isDownloadProgressVisible;
		private ICommand _resetConfigurationDialogToDefaultsCommand;
		private ICommand _uninstallCalibrationFileCommand;
		private bool _isDisposed;
		/// <summary>
		/// Backs IsDeviceConnected; Dispose disposes it, which ends the subscription to the
		/// device's IsConnected changes.
		/// </summary>
		readonly ObservableAsPropertyHelper<bool> _isDeviceConnectedProp;
		private readonly PressurePadIdentifier _pressurePadIdentifier;
		private readonly IMessageDialogService _messageDialogService;
		private readonly IPressurePadDevicesModel _pressurePadDevicesModel;
	}
}
