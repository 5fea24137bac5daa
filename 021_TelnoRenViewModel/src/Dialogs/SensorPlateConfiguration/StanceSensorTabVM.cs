/*
 * View model for a sensor plate settings tab that keeps calibration (definition) files current on
 * pressure pad devices, either from a file the user picks or from a download server. The
 * constructor subscribes to the device collection; each added pad gets its definition-file events
 * wired to handlers that update CalibrationStatus or show error dialogs, and each removed pad has
 * them unwired. Browse and download paths both end in InstallAndLoadCalibrationFile, which acts on
 * SelectedPressurePad, so that property must be set before any command is run. A download first
 * builds a query URL and reads a JSON reply, then fetches the file to a temp location on a pool
 * thread before installing it. Status strings, progress values and the dialogs service are shared
 * by all paths and are the only feedback to the user.
 */
using System;
using System.Diagnostics.CodeAnalysis;
using System.Linq.Expressions;
using System.Net;
using System.Net.Http;
using System.Reactive.Disposables;
using System.Reactive.Linq;
using System.Threading.Tasks;
using System.Windows;
using System.Windows.Input;
using DynamicData;
using DynamicData.Binding;
using MelraLin.Collect.Core.PressurePad;
using MelraLin.Utils.NetFx.IO;
using MelraLin.WpfFramework.VM;
using Newtonsoft.Json;
using ReactiveUI;
using TelnoRen.Collect.HardwareVersions;
using TelnoRen.Installation.Info;
using TelnoRen.Model.Collect;
using TelnoRen.Model.Interfaces;
using TelnoRen.Model.Notifications;
using TelnoRen.Model.ProgramSettings.Hardware;
using TelnoRen.Services.Logging;
using TelnoRen.ViewModel.Interfaces;
using TelnoRen.ViewModel.Interfaces.Hardware.SensorPlateConfigDialog;

namespace TelnoRen.ViewModel.Dialogs.SensorPlateConfiguration
{
    public class StanceSensorTabVM : ReactiveObject, IStanceSensorTabVM, IDisposable
    {
        /// <summary>
        /// Base address of the calibration lookup endpoint; DownloadCalibrationFileAsync appends
        /// the request's query string to it.
        /// </summary>
        private readonly string _apiBaseUrl;

        /// <summary>
        /// Holds the device-collection subscription made in the constructor, so Dispose stops
        /// add/remove callbacks.
        /// </summary>
        private readonly CompositeDisposable _cd = new CompositeDisposable();
        private readonly IDialogsVM _dialogsVM;
        private readonly HardwareSettings _hardwareSettings;
        private readonly IApplicationPaths _applicationPaths;
        private ICommand _browseCalibrationFileCommand;
        private string _calibrationFilePath;
        private string _calibrationStatus;
        private ICommand _clearCalibrationCommand;
        private ICommand _downloadCalibrationFileCommand;
        private double _downloadProgress;
        private string _downloadStatus;
        private string _installationProgressStatus;
        private bool _isDownloadProgressVisible;
        private bool _isDisposed;
        private ICommand _resetConfigurationDialogToDefaultsCommand;
        private IPressurePadDevice _selectedPressurePad;
      
        private ICommand _uninstallCalibrationFileCommand;
        /// <summary>
        /// Helper whose only job is to raise IsDeviceConnected change notifications while the
        /// current SelectedPressurePad's IsConnected changes; the value itself is read by the
        /// IsDeviceConnected getter.
        /// </summary>
        private ObservableAsPropertyHelper<bool> _isDeviceConnectedProp;
        /// <summary>
        /// Identifier given at construction, used for the per-pad hardware settings and
        /// IsDownloadEnabled, separate from whichever pad is selected.
        /// </summary>
        private readonly PressurePadIdentifier _pressurePadIdentifier;

        public StanceSensorTabVM(
            IDialogsVM dialogsVM,
            HardwareSettings hardwareSettings,
            IPressurePadDevicesModel pressurePadDevicesModel,
            IApplicationPaths applicationPaths,
            PressurePadIdentifier pressurePadIdentifier,
            string apiBaseUrl = "http://downloads.example/get_calibration.php")
        {
            // dialogsVM and hardwareSettings are not null-checked here, unlike applicationPaths,
            // so a null one only fails later when a dialog or setting is used.
            _dialogsVM = dialogsVM;
            _hardwareSettings = hardwareSettings;

            _applicationPaths = applicationPaths ?? throw new ArgumentNullException(nameof(applicationPaths));
            _apiBaseUrl = apiBaseUrl;
            _pressurePadIdentifier = pressurePadIdentifier;

            // DynamicData's Connect emits the current items first, so pads already in the
            // collection also go through OnAddedPressurePad, not only pads added later.
            _cd.Add(
                pressurePadDevicesModel.Devices.Connect().OnItemAdded(OnAddedPressurePad)
                    .OnItemRemoved(OnRemovedPressurePad).Subscribe());

            // Gives the download status line a starting text before any command has run.
            DownloadStatus = "Download not started.";
        }

        public void Dispose()
        {
            // Repeat calls return here, so the subscription is disposed once.
            if (_isDisposed)
            {
                return;
            }

            try
            {
                _cd.Dispose();
            }
            finally
            {
                // Set in finally so the object counts as disposed even if disposing the
                // subscription throws, and a later call does not retry.
                _isDisposed = true;
            }
        }

        public ICommand BrowseCalibrationFileCommand
        {
            get
            {
                // Commands are created on first read and cached, so every binding gets the same
                // instance.
                if (_browseCalibrationFileCommand == null)
                {
                    _browseCalibrationFileCommand = new DelegateCommand(BrowseCalibrationFile);
                }

                return _browseCalibrationFileCommand;
            }
        }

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


        public ICommand ClearCalibrationCommand
        {
            get
            {
                if (_clearCalibrationCommand == null)
                {
                    _clearCalibrationCommand = new DelegateCommand(ClearCalibration);
                }

                return _clearCalibrationCommand;
            }
        }

        public ICommand DownloadCalibrationFileCommand
        {
            get
            {
                if (_downloadCalibrationFileCommand == null)
                {
                    // Any command parameter is ignored; each execution awaits one full request,
                    // download and install cycle.
                    _downloadCalibrationFileCommand =
                        ReactiveCommand.CreateFromTask(_ => DownloadCalibrationFileAsync());
                }

                return _downloadCalibrationFileCommand;
            }
        }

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

        public string InstallationProgressStatus
        {
            get => _installationProgressStatus;
            set => this.RaiseAndSetIfChanged(ref _installationProgressStatus, value);
        }

        /// <summary>
        /// Computed on every read; notifications for it come from the SelectedPressurePad setter
        /// and the helper in _isDeviceConnectedProp.
        /// </summary>
        public bool IsDeviceConnected => SelectedPressurePad != null && SelectedPressurePad.IsConnected;

        /// <summary>
        /// False only when the construction-time identifier is a third-generation balance plate;
        /// the selected pad plays no part.
        /// </summary>
        public bool IsDownloadEnabled => !_pressurePadIdentifier.IsBalancePlate3();

        public bool IsDownloadProgressVisible
        {
            get => _isDownloadProgressVisible;
            set => this.RaiseAndSetIfChanged(ref _isDownloadProgressVisible, value);
        }

        public bool IsUsageDiagnosticsEnabled
        {
            // Reading with no identifier yields false without touching settings.
            get => _pressurePadIdentifier != null && 
                   _hardwareSettings.GetOrCreatePressurePadSettings(_pressurePadIdentifier).EnableUsageDiagnostics;
            set
            {
                // GetOrCreate means setting the flag can add a settings entry for this identifier
                // if none existed.
                var settings = _hardwareSettings.GetOrCreatePressurePadSettings(_pressurePadIdentifier);

                // Skipping unchanged values avoids a redundant PropertyChanged for two-way
                // bindings.
                if (settings.EnableUsageDiagnostics == value)
                {
                    return;
                }

                settings.EnableUsageDiagnostics = value;
                this.RaisePropertyChanged("IsUsageDiagnosticsEnabled");
            }
        }

        public ICommand ResetConfigurationDialogToDefaultsCommand
        {
            get
            {
                if (_resetConfigurationDialogToDefaultsCommand == null)
                {
                    _resetConfigurationDialogToDefaultsCommand = new DelegateCommand(ResetConfigurationDialogToDefaults);
                }

                return _resetConfigurationDialogToDefaultsCommand;
            }
        }

        public IPressurePadDevice SelectedPressurePad
        {
            get => _selectedPressurePad;
            set
            {
                // No equality check: assigning the same pad still rebuilds the helper and raises
                // both notifications.
                _selectedPressurePad = value;
                // The previous pad's helper is disposed first so its IsConnected changes stop
                // raising notifications for this view model.
                _isDeviceConnectedProp?.Dispose();

                if (value != null)
                {
                    // ToProperty raises PropertyChanged for IsDeviceConnected each time the new
                    // pad's IsConnected changes.
                    _isDeviceConnectedProp = value.WhenAnyValue(v => v.IsConnected).ToProperty(this, vm => vm.IsDeviceConnected);
                }

                this.RaisePropertyChanged(nameof(SelectedPressurePad));
                // Raised by hand because the helper only fires on later IsConnected changes, and a
                // null pad gets no helper at all.
                this.RaisePropertyChanged(nameof(IsDeviceConnected));
            }
        }


        public ICommand UninstallCalibrationFileCommand
        {
            get
            {
                if (_uninstallCalibrationFileCommand == null)
                {
                    _uninstallCalibrationFileCommand = new DelegateCommand(UninstallCalibrationFile);
                }

                return _uninstallCalibrationFileCommand;
            }
        }


        public void BrowseCalibrationFile()
        {
            try
            {
                InstallationProgressStatus = "Waiting for user to select file.";
                // A null result and an unsuccessful one are treated alike as a cancelled
                // selection.
                var fileBrowserResult = _dialogsVM.ShowBrowseFileDialog();

                if (fileBrowserResult == null || !fileBrowserResult.Success)
                {
                    InstallationProgressStatus = "No file selected.";
                    return;
                }

                // Installs onto SelectedPressurePad; if no pad is selected, the install and load
                // calls are skipped.
                InstallAndLoadCalibrationFile(fileBrowserResult.File);
            }
            catch (Exception e)
            {
                // Errors are only logged here; InstallationProgressStatus keeps whichever text was
                // last set.
                Log.VM.Error($"SensorPlateConfigurationDialogVM.BrowseCalibrationFile(): Unknown error installing selected calibration file: {e}");
            }
        }

        public async Task DownloadCalibrationFileAsync()
        {
            // No pad selected means nothing to request, and no status is shown.
            if (SelectedPressurePad == null)
            {
                return;
            }

            if (!SelectedPressurePad.IsDefinitionFileSupported)
            {
                InstallationProgressStatus = "Device does not support calibration files.";
                return;
            }

            try
            {
                InstallationProgressStatus = "Downloading.";
                // Progress is reset and shown before the request;
                // OnCalibrationFileDownloadCompleted hides it again.
                DownloadProgress = 0;
                IsDownloadProgressVisible = true;
                DownloadStatus = "Requesting calibration file.";

                // The serial, not the raw identifier, is what the server uses to find the pad's
                // calibration.
                var deviceSerialNumber = GetSerialForPressurePad(SelectedPressurePad);

                if (string.IsNullOrWhiteSpace(deviceSerialNumber))
                {
                    Log.VM.Warn("StanceSensorTabVM.DownloadCalibrationFileAsync(): Could not read serial number of pressure pad device.");
                    InstallationProgressStatus = "Could not read serial number of stance sensor.";
                    return;
                }

                // The hardware type is always MotionPlate and the version comes from hardware
                // settings, whatever pad is selected.
                var request = new HardwareCalibrationRequestVersion1(
                    HardwareType.MotionPlate,
                    _hardwareSettings.SensorPlateVersion,
                    deviceSerialNumber);

                // Example: request version 1, hardware type enum value 3, version 2 and serial
                // ABC123 give ?req_ver=1&hw_type=3&hw_ver=2&hw_dsn=ABC123; the enum is cast to int
                // so its number is sent rather than its name.
                var requestUrl =
                    $"{_apiBaseUrl}?req_ver={request.RequestVersion}&hw_type={(int) request.HardwareType}&hw_ver={request.HardwareVersion}&hw_dsn={request.ExclamationMarkSeparatedSerialNumbers}";

                Log.VM.Info($"StanceSensorTabVM.DownloadCalibrationFileAsync(): Requesting calibration file information. URL: {requestUrl}");
                using (var httpClient = new HttpClient())
                {
                    var response = await httpClient.GetAsync(requestUrl);

                    if (!response.IsSuccessStatusCode)
                    {
                        Log.VM.Error($"StanceSensorTabVM.DownloadCalibrationFileAsync(): Unable to download calibration file from URL {requestUrl}, status code is {response.StatusCode}");
                        // Thrown so the catch below both logs it and sets the error status, like
                        // any other failure in this method.
                        throw new System.Web.HttpException($"Unable to download calibration file from URL {requestUrl}, status code is {response.StatusCode}");
                    }

                    var responseContent = await response.Content.ReadAsStringAsync();

                    // Awaited so exceptions from the second stage, including a faulted Task.Run,
                    // reach the catch below.
                    await OnCalibrationInfoResponseAsync(responseContent);
                }
            }
            catch (Exception e)
            {
                Log.VM.Error(e, $"StanceSensorTabVM.DownloadCalibrationFileAsync()");
                InstallationProgressStatus = "Error downloading calibration file.";
            }
        }

        /// <summary>
        /// The only way to uniquely distinguish pressure pads is to use the serial number.
        /// Sticking with the pressure pad identifier isn't enough because that can be ambiguous for
        /// some pressure pad hardware from different manufacturers.
        /// </summary>
        /// <param name="pressurePad"></param>
        /// <returns></returns>
        private string GetSerialForPressurePad(IPressurePadDevice pressurePad)
        {
            // Returns the identifier text, trimmed for balance plates, to use as the serial sent
            // to the download server.
            var pressurePadId = pressurePad.Identifier;
            string deviceSerialNumber;

            // For a balance plate, for example "ABC123-R", only the text before the first hyphen,
            // "ABC123", is kept; an identifier with no hyphen comes back whole.
            if (pressurePadId.Type == PressurePadDeviceType.BalancePlate3)
            {
                // On balance plate in particular the other half of the identifier muddies the waters.
                deviceSerialNumber = pressurePadId.Identifier.Split('-')[0];
            }
            else
            {
                deviceSerialNumber = pressurePadId.Identifier;
            }

            return deviceSerialNumber;
        }

        protected void OnAddedPressurePad(IPressurePadDevice pressurePad)
        {
            Log.Model.Debug($"StanceSensortabVM.OnAddedPressurePad: Adding pressure pad {pressurePad.Identifier}. IsConnected: {pressurePad.IsConnected}");
            // Handlers are attached before the current state is read, so a change that lands in
            // between still reaches the view model.
            pressurePad.DefinitionFileChanged += PressurePadDeviceOnDefinitionFileChanged;
            pressurePad.ErrorInstallingDefinitionFile += PressurePadDeviceOnErrorInstallingDefinitionFile;
            pressurePad.ErrorLoadingDefinitionFile += PressurePadDeviceOnErrorLoadingDefinitionFile;

            // Sets CalibrationStatus from the pad's present file state; with several pads, the pad
            // that reported last decides the shared status.
            PressurePadDeviceOnDefinitionFileChanged(pressurePad.DefinitionFile);
        }

        protected void OnRemovedPressurePad(IPressurePadDevice pressurePad)
        {
            Log.Model.Debug($"StanceSensortabVM.OnAddedPressurePad: Removing pressure pad {pressurePad.Identifier}");
            // Detaching stops a removed pad from updating this view model, and stops its event
            // lists from keeping this view model referenced.
            pressurePad.DefinitionFileChanged -= PressurePadDeviceOnDefinitionFileChanged;
            pressurePad.ErrorInstallingDefinitionFile -= PressurePadDeviceOnErrorInstallingDefinitionFile;
            pressurePad.ErrorLoadingDefinitionFile -= PressurePadDeviceOnErrorLoadingDefinitionFile;
        }

        private void CalibrationFileDownloadProgressChanged(object sender,
            DownloadProgressChangedEventArgs args)
        {
            // Converts the 0 to 100 percentage to a 0 to 1 fraction; 45 percent becomes 0.45.
            DownloadProgress = args.ProgressPercentage / 100.0;
        }

        private void ClearCalibration()
        {
            try
            {
                // With no pad this is a no-op; the bool result of the uninstall is not checked
                // here, unlike in UninstallCalibrationFile.
                SelectedPressurePad?.UninstallDefinitionFile();
                
            }
            catch (Exception e)
            {
                Log.VM.Error(e, "SensorPlateConfigurationDialogVM.DisableCalibration()");
            }
        }

        private void InstallAndLoadCalibrationFile(System.IO.FileInfo selectedCalibrationFile)
        {
            try
            {
                InstallationProgressStatus = "Installing calibration file.";
                // Install must come before load, since load reads the installed file.
                SelectedPressurePad?.InstallDefinitionFile(selectedCalibrationFile);
                InstallationProgressStatus = "Loading calibration file.";
                SelectedPressurePad?.LoadInstalledDefinitionFile();
                Log.VM.Info(
                    "SensorPlateConfigurationDialogVM.BrowseCalibrationFile(): Successfully installed and loaded the selected calibration file.");
                // Shown only when neither call threw.
                _dialogsVM.ShowUserChoiceDialog("Calibration Installed",
                    $"The calibration file was successfully installed and loaded.",
                    MessageBoxButton.OK);
                InstallationProgressStatus = "Calibration loaded.";
            }
            catch (Exception e)
            {
                Log.VM.Error(e, "SensorPlateConfigurationDialogVM.InstallAndLoadCalibrationFile()");
                // On failure no dialog is shown from here; pads may also raise their own install
                // or load error events, which open dialogs through the handlers below.
                InstallationProgressStatus = "Error loading calibration file.";
            }
        }

        private void OnCalibrationFileDownloadCompleted(TemporaryFile tempFile)
        {
            try
            {
                // Runs on the pool thread started in OnCalibrationInfoResponseAsync, so these
                // property changes are raised off the UI thread.
                DownloadProgress = 100;
                // FileInfo caches existence and size from when it was built; Refresh makes Exists
                // reflect the file the download just wrote.
                tempFile.TempFile.Refresh();
                var downloadedCalibrationFile = tempFile.TempFile;

                if (!downloadedCalibrationFile.Exists)
                {
                    Log.VM.Error($"SensorPlateConfigurationDialogVM.OnCalibrationFileDownloadCompleted(): Downloaded definition file not found: {downloadedCalibrationFile.FullName}");
                    DownloadStatus = "Downloaded file not found.";
                    return;
                }

                Log.VM.Info("StanceSensorTabVM.DownloadCalibrationFileAsync(): Download completed.");
                DownloadStatus = "Download complete.";
                InstallAndLoadCalibrationFile(downloadedCalibrationFile);

                try
                {
                    Log.VM.Debug("StanceSensorTabVM.OnCalibrationFileDownloadCompleted(): Deleting downloaded definition file from temp folder.");
                    // The temp copy is removed once install and load have returned, whether or not
                    // they succeeded.
                    downloadedCalibrationFile.Delete();
                }
                catch (Exception e)
                {
                    Log.VM.Error(e, "StanceSensorTabVM.OnCalibrationFileDownloadCompleted(): Error deleting downloaded definition file.");
                    // A delete failure is logged only; the finally still hides the progress
                    // display.
                    return;
                }
            }
            finally
            {
                // Runs on every path, including a missing file, so the progress display is always
                // hidden and reset.
                IsDownloadProgressVisible = false;
                DownloadProgress = 0;
            }
        }

        private Task OnCalibrationInfoResponseAsync(string responseContent)
        {
            Log.VM.Info(
                "SensorPlateConfigurationDialogVM.CalibrationRequestDownloadStringCompleted(): Response received.");

            DownloadStatus = "Received response.";

            // The rest runs on a thread pool thread so the blocking WebClient download does not
            // hold the caller's thread; dialogs and property changes from here are therefore
            // raised off the UI thread.
            return Task.Run(() =>
                            {
                                HardwareCalibrationResponseVersion1 response;

                                try
                                {
                                    response = JsonConvert.DeserializeObject<HardwareCalibrationResponseVersion1>(responseContent);
                                }
                                catch (Exception e)
                                {
                                    // Malformed JSON ends the flow here with a dialog; the
                                    // returned task still completes normally.
                                    Log.VM.Error(
                                        $"SensorPlateConfigurationDialogVM.CalibrationRequestDownloadStringCompleted(): Error deserializing response: {e}");
                                    _dialogsVM.ShowUserChoiceDialog(
                                        "Download Error",
                                        "Could not understand the server response, the calibration file will not be downloaded. Please " +
                                        "contact support if the problem persists.",
                                        MessageBoxButton.OK);
                                    DownloadStatus = "Bad response.";
                                    return;
                                }
                                
                                // Only version 1 replies are understood; any other number stops
                                // before the file is fetched.
                                if (response.Version != 1)
                                {
                                    Log.VM.Error(
                                        "SensorPlateConfigurationDialogVM.OnCalibrationInfoResponseAsync(): Unsupported response version.");
                                    _dialogsVM.ShowUserChoiceDialog("Download Error",
                                        $"An error occurred downloading the calibration file. Please try again.\r\n\r\n" +
                                        $"Technical info:\r\n" +
                                        $"Response version {response.Version} is not supported.\r\n" +
                                        $"Return code: {response.ReturnCode}\r\n" +
                                        $"Message: {response.Message}",
                                        MessageBoxButton.OK);

                                    return;
                                }
                                
                                // A well-formed reply can still report failure, in which case the
                                // server's code and message are shown to the user.
                                if (response.ReturnCode != HardwareCalibrationRequestReturnCode.OK)
                                {
                                    Log.VM.Error(
                                        $"StanceSensorTabVM.OnCalibrationInfoResponseAsync(): Return code indicated error with request: {response.ReturnCode}");
                                    _dialogsVM.ShowUserChoiceDialog("Download Error",
                                        $"An error occurred downloading the calibration file. Please try again.\r\n\r\n" +
                                        $"Technical info:\r\n" +
                                        $"Return code: {response.ReturnCode}\r\n" +
                                        $"Message: {response.Message}",
                                        MessageBoxButton.OK);
                                    return;
                                }

                                try
                                {
                                    // Creates a temp path with a .calibration extension under the
                                    // application's temp directory; the using disposes the
                                    // TemporaryFile after installation finishes.
                                    using (var tempFile = TemporaryFile.WithExtension(
                                        ".calibration", _applicationPaths.TempDir,
                                        true))
                                    {
                                        Log.VM.Info($"StanceSensorTabVM.DownloadCalibrationFileAsync(): Starting download of calibration file.\r\n" +
                                                    $"URL: {response.Url}\r\n" +
                                                    $"Temp file: {tempFile.FullName}");
                                    
                                        DownloadStatus = "Downloading calibration file.";
                                    
                                        using (var downloadClient = new WebClient())
                                        {
                                            // The progress handler is attached only for this
                                            // download and removed afterwards so the client holds
                                            // no reference once done.
                                            downloadClient.DownloadProgressChanged += CalibrationFileDownloadProgressChanged;
                                            // Blocks until the file is written; the response's URL
                                            // comes from the server reply, not from _apiBaseUrl.
                                            downloadClient.DownloadFile(response.Url, tempFile.FullName);
                                            downloadClient.DownloadProgressChanged -= CalibrationFileDownloadProgressChanged;
                                        }
                                    
                                        // Called inside the using so the temp file still exists
                                        // while it is installed, loaded and then deleted.
                                        OnCalibrationFileDownloadCompleted(tempFile);
                                    }
                                }
                                catch (Exception e)
                                {
                                    // Catches failures from both the download and the install
                                    // step, shown with the exception's message.
                                    DownloadStatus = "An error occurred.";
                                    Log.VM.Error($"SensorPlateConfigurationDialogVM.CalibrationRequestDownloadStringCompleted(): Error downloading file: {e}");
                                    _dialogsVM.ShowUserChoiceDialog("Download Error",
                                        $"An error occurred downloading the calibration file. Please check you Internet connectivity and try again.\n\nTechnical info: {e.Message}",
                                        MessageBoxButton.OK);
                                }
                            });
        }

        private void PressurePadDeviceOnDefinitionFileChanged(DefinitionFileInfo definitionFileInfo)
        {
            // Maps each load result to the status text shown for the calibration.
            switch (definitionFileInfo.LoadResult)
            {
                case LoadDefinitionFileResult.FileLoaded:
                    CalibrationStatus = "Loaded";
                    break;
                case LoadDefinitionFileResult.FileError:
                    CalibrationStatus = "Error";
                    break;
                case LoadDefinitionFileResult.FileNotFound:
                    CalibrationStatus = "File not found";
                    break;
                case LoadDefinitionFileResult.DeviceNotReady:
                    CalibrationStatus = "Device not ready";
                    break;
                case LoadDefinitionFileResult.NotSupported:
                    CalibrationStatus = "Not supported";
                    break;
                case LoadDefinitionFileResult.FileNotLoaded:
                    CalibrationStatus = "Not loaded";
                    break;
                case LoadDefinitionFileResult.InvalidCalibrationFile:
                    CalibrationStatus = "Invalid calibration file";
                    break;
                default:
                    // Any result not listed throws, so a new enum member needs a case here; thrown
                    // from OnAddedPressurePad it reaches the device subscription.
                    throw new NotSupportedException($"LoadDefinitionFileResult: {definitionFileInfo.LoadResult}");
            }
        }

        private void PressurePadDeviceOnErrorInstallingDefinitionFile(object sender,
            ErrorInstallingDefinitionFileEventArgs args)
        {
            // The message text comes from the notification helper based on the install result in
            // the event arguments.
            _dialogsVM.ShowUserChoiceDialog("Calibration Install Error",
                PressurePadNotification.GetInstallCalibrationErrorMessage(args.InstallResult),
                MessageBoxButton.OK);
        }

        private void PressurePadDeviceOnErrorLoadingDefinitionFile(object sender, ErrorLoadingCalibrationEventArgs args)
        {
            // Same as the install handler, but for load failures, using the load result.
            _dialogsVM.ShowUserChoiceDialog("Calibration Load Error",
                PressurePadNotification.GetLoadCalibrationErrorMessage(args.LoadResult),
                MessageBoxButton.OK);
        }


        private void ResetConfigurationDialogToDefaults()
        {
            Log.VM.Error("SensorPlateConfigurationDialogVM.ResetConfigurationDialogToDefaults(): Not implemented.");
        }

        private void UninstallCalibrationFile()
        {
           
            // With no pad the uninstall is reported as failed rather than silently skipped, unlike
            // ClearCalibration.
            if (SelectedPressurePad == null)
            {
                InstallationProgressStatus = "Error uninstalling.";
                return;
            }

            InstallationProgressStatus = "Uninstalling.";

            // A false return counts as failure, so the status stops before CalibrationStatus is
            // changed.
            if (!SelectedPressurePad.UninstallDefinitionFile())
            {
                InstallationProgressStatus = "Error uninstalling.";
                return;
            }
          
            // Set directly rather than waiting for a DefinitionFileChanged event from the pad.
            CalibrationStatus = "Uninstalled.";
            InstallationProgressStatus = "Done.";
        }
    }
}
