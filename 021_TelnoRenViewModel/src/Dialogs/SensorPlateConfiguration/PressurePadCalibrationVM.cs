/*
 * Drives the pressure pad calibration dialog. It shows whether the device is connected and the
 * state of its calibration (definition) file, and lets the user install a file chosen from disk,
 * download one from a server, or uninstall it. A download runs in this order:
 * DownloadCalibrationFileAsync sends a query built from hardware type, sensor plate version and
 * serial. OnCalibrationInfoResponseAsync parses the JSON reply and fetches the file into a
 * temporary file. OnCalibrationFileDownloadCompleted then hands it to
 * InstallAndLoadCalibrationFile, the same step the browse path uses. The constructor subscribes to
 * device events that update CalibrationStatus or show error dialogs, and Dispose removes those
 * subscriptions.
 */
using System;
using System.IO;
using System.Net.Http;
using System.Reactive.Linq;
using System.Threading.Tasks;
using System.Windows.Input;
using MelraLin.Collect;
using MelraLin.Collect.Core.PressurePad;
using MelraLin.Utils.IO;
using MelraLin.WPF.Dialogs;
using MelraLin.WPF.VM;
using TelnoRen.Installation.Info;
using MotionCatalyst.Logging;
using MotionCatalyst.Settings.Hardware;
using Newtonsoft.Json;
using ReactiveUI;
using TelnoRen.Model.Interfaces.Messages;
using TelnoRen.Model.Notifications;
using TelnoRen.ViewModel.Interfaces;
using TelnoRen.ViewModel.Interfaces.Hardware.SensorPlateConfigDialog;
using TelnoRen.Utilities;
using SystemEx;
using TelnoRen.Installation;

namespace TelnoRen.ViewModel.Dialogs.SensorPlateConfiguration
{
   /// <summary>
   /// Implements the ViewModel data binding for the configuration dialog displayed when the user
   /// clicks the pressure plate sensor on the sensor plate gauge.
   /// </summary>
   public sealed class PressurePadCalibrationVM : ReactiveObject, IPressurePadCalibrationVM
   {
      /// <summary>
      /// The device whose definition file is installed, loaded and uninstalled; its three events
      /// are subscribed in the constructor and removed in Dispose.
      /// </summary>
      private readonly IPressurePadDevice _device;
      private readonly IDialogsVM _dialogsVM;
      /// <summary>
      /// Supplies the sensor plate version sent with download requests and the per-pad usage
      /// diagnostics setting.
      /// </summary>
      private readonly HardwareSettings _hardwareSettings;
      /// <summary>
      /// Provides the temp directory where a downloaded calibration file is written before it is
      /// installed.
      /// </summary>
      private readonly IApplicationPaths _applicationPaths;
      /// <summary>
      /// Base address of the calibration lookup service; DownloadCalibrationFileAsync appends the
      /// query string to it.
      /// </summary>
      private readonly string _apiBaseUrl;
      private ICommand _browseCalibrationFileCommand;
      private string _calibrationFilePath;
      private string _calibrationStatus;
      private ICommand _clearCalibrationCommand;
      private ICommand _downloadCalibrationFileCommand;
      /// <summary>
      /// Set to 0 when a download starts, fed by the Progress&lt;float&gt; callback, set to 100 on
      /// completion and reset to 0 in the completion handler's finally.
      /// </summary>
      private double _downloadProgress;
      private string _downloadStatus;
      private string _installationProgressStatus;
      private bool _isDownloadProgressVisible;
      private ICommand _resetConfigurationDialogToDefaultsCommand;
      private ICommand _uninstallCalibrationFileCommand;
      /// <summary>
      /// Lets Dispose run its unsubscription only once.
      /// </summary>
      private bool _isDisposed;
      private readonly ObservableAsPropertyHelper<bool> _isDeviceConnectedProp;
      /// <summary>
      /// Captured once at construction; when null, downloading is disabled and the usage
      /// diagnostics getter returns false.
      /// </summary>
      private readonly PressurePadIdentifier _pressurePadIdentifier;

      private readonly DisposableGroup _cd = new DisposableGroup();

      public PressurePadCalibrationVM(
         IPressurePadDevice device,
         IDialogsVM dialogsVM,
         HardwareSettings hardwareSettings,
         IApplicationPaths applicationPaths,
         string apiBaseUrl = "http://downloads.example/get_calibration.php")
      {
         // device, dialogsVM and applicationPaths are required; hardwareSettings and apiBaseUrl
         // are stored without a check.
         if (device == null)
            throw new ArgumentNullException(nameof(device));

         if (dialogsVM == null)
            throw new ArgumentNullException(nameof(dialogsVM));

         if (applicationPaths == null)
            throw new ArgumentNullException(nameof(applicationPaths));
         
         _device = device;
         _dialogsVM = dialogsVM;
         _hardwareSettings = hardwareSettings;
         _applicationPaths = applicationPaths;
         _apiBaseUrl = apiBaseUrl;

         _pressurePadIdentifier = device.Identifier;
         
         // If reading IsConnected throws, the error is logged and the sequence ends empty, so the
         // property keeps its last value (false if none arrived) instead of the error reaching the
         // property helper.
         _isDeviceConnectedProp = device.WhenAnyValue(v => v.IsConnected)
            .Catch((Exception e) =>
         {
            Log.VM.Error(e, "Error when determining whether the pressure pad is connected or not");
            return Observable.Empty<bool>();
         }).ToProperty(this, vm => vm.IsDeviceConnected);

         device.DefinitionFileChanged += PressurePadDeviceOnDefinitionFileChanged;
         device.ErrorInstallingDefinitionFile += PressurePadDeviceOnErrorInstallingDefinitionFile;
         device.ErrorLoadingDefinitionFile += PressurePadDeviceOnErrorLoadingDefinitionFile;
         
         // The handlers only see later changes, so an already present definition file is passed
         // through the same handler once to fill CalibrationStatus from the start.
         if (device.DefinitionFile != null)
         {
            PressurePadDeviceOnDefinitionFileChanged(device.DefinitionFile);
         }
         
         DownloadStatus = "Download not started.";
      }

      public void Dispose()
      {
         // Later calls return at once; _isDisposed is set in the finally, so a throw while
         // unsubscribing still marks the object disposed.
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
      /// Each command is created on first read and then cached, so every binding gets the same
      /// instance.
      /// </summary>
      public ICommand BrowseCalibrationFileCommand =>
         _browseCalibrationFileCommand ?? (_browseCalibrationFileCommand = new DelegateCommand(BrowseCalibrationFile));
      
      public string CalibrationFilePath
      {
         get { return _calibrationFilePath; }
         set { this.RaiseAndSetIfChanged(ref _calibrationFilePath, value); }
      }

      public string CalibrationStatus
      {
         get { return _calibrationStatus; }
         set { this.RaiseAndSetIfChanged(ref _calibrationStatus, value); }
      }

      public ICommand ClearCalibrationCommand => _clearCalibrationCommand ?? (_clearCalibrationCommand = new DelegateCommand(ClearCalibration));

      /// <summary>
      /// A ReactiveCommand wrapping the async download, so it cannot be started again while the
      /// awaited download sequence is still running.
      /// </summary>
      public ICommand DownloadCalibrationFileCommand => _downloadCalibrationFileCommand ?? (_downloadCalibrationFileCommand = ReactiveCommand.CreateFromTask(_ => DownloadCalibrationFileAsync()));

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
         get { return _installationProgressStatus; }
         // Private setter: only the install, download and uninstall steps in this class write
         // progress text here.
         private set { this.RaiseAndSetIfChanged(ref _installationProgressStatus, value); }
      }

      public bool IsDeviceConnected => _isDeviceConnectedProp.Value;

      /// <summary>
      /// Computed on each read from the identifier captured at construction; no change notification
      /// is raised for it.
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
         // The getter returns false for a null identifier; the setter raises PropertyChanged only
         // when the stored value actually changes.
         get => _pressurePadIdentifier != null && _hardwareSettings.GetOrCreatePressurePadSettings(_pressurePadIdentifier).EnableUsageDiagnostics;
         set {
            PressurePadDeviceSettings s = _hardwareSettings.GetOrCreatePressurePadSettings(_pressurePadIdentifier);
            if (s.EnableUsageDiagnostics != value)
            {
               s.EnableUsageDiagnostics = value;
               this.RaisePropertyChanged();
            }
         }
      }

      public ICommand ResetConfigurationDialogToDefaultsCommand =>
         _resetConfigurationDialogToDefaultsCommand ?? (_resetConfigurationDialogToDefaultsCommand = new DelegateCommand(ResetConfigurationDialogToDefaults));

      public ICommand UninstallCalibrationFileCommand =>
         _uninstallCalibrationFileCommand ?? (_uninstallCalibrationFileCommand = new DelegateCommand(UninstallCalibrationFile));

      /// <summary>
      /// Any exception inside is logged and swallowed, so the command does not throw into the UI.
      /// </summary>
      public void BrowseCalibrationFile()
      {
         try
         {
            // Devices that cannot take definition files return here without any status text.
            if (!_device.IsDefinitionFileSupported)
            {
               return;
            }

            // A running measurement is stopped before the file dialog opens, so no install happens
            // during a measurement.
            _device.StopIfMeasuring();

            InstallationProgressStatus = "Waiting for user to select file.";
            FileBrowserResult fileBrowserResult = _dialogsVM.ShowBrowseFileDialog();

            // A null result and an unsuccessful (for example cancelled) dialog are both treated as
            // no selection.
            if (fileBrowserResult == null || !fileBrowserResult.Success)
            {
               InstallationProgressStatus = "No file selected.";
               return;
            }

            InstallAndLoadCalibrationFile(fileBrowserResult.File);
         }
         catch (Exception e)
         {
            Log.VM.Error("Unknown error installing selected calibration file: " + e);
         }
      }

      public async Task DownloadCalibrationFileAsync()
      {
         // StopIfMeasuring and the support check sit outside the try, so an exception from them
         // reaches the awaiting command rather than the status text.
         _device.StopIfMeasuring();
         
         if (!_device.IsDefinitionFileSupported)
         {
            InstallationProgressStatus = "Device does not support calibration files.";
            return;
         }

         try
         {
            InstallationProgressStatus = "Downloading.";
            DownloadProgress = 0;
            IsDownloadProgressVisible = true;

            DownloadStatus = "Requesting calibration file.";

            // For an analog plate only the part before the first dash is used; see
            // GetSerialForPressurePad.
            var serial = this.GetSerialForPressurePad(_device);
            if (string.IsNullOrWhiteSpace(serial))
            {
               Log.VM.Warn("Could not read serial number of pressure pad device.");
               InstallationProgressStatus = "Could not read serial number of stance sensor.";
               return;
            }

            // The request always declares HardwareType.MotionPlate together with the sensor plate
            // version from the hardware settings.
            HardwareCalibrationRequestVersion1 hardwareCalibrationRequestVersion1 =
               new HardwareCalibrationRequestVersion1(HardwareType.MotionPlate,
                  _hardwareSettings.SensorPlateVersion,
                  serial);

            // The hardware type is sent as its integer value. Example: request version 1, type
            // value 3, hardware version 2 and serial 123 give a query of
            // ?req_ver=1&hw_type=3&hw_ver=2&hw_dsn=123.
            string url = $"{_apiBaseUrl}?req_ver={hardwareCalibrationRequestVersion1.RequestVersion}" +
                         $"&hw_type={(int)hardwareCalibrationRequestVersion1.HardwareType}" +
                         $"&hw_ver={hardwareCalibrationRequestVersion1.HardwareVersion}" +
                         $"&hw_dsn={hardwareCalibrationRequestVersion1.ExclamationMarkSeparatedSerialNumbers}";

            Log.VM.Info($"Requesting calibration file information. URL: {url}");

            // This first request only fetches JSON describing the file; the file itself is fetched
            // afterwards from the URL in that reply.
            using (var httpClient = new HttpClient())
            {
               // Download from URL.
               // If error, show error.
               HttpResponseMessage response = await httpClient.GetAsync(url);

               // A non-success status becomes an exception, so the catch below logs it and sets
               // the error status.
               if (!response.IsSuccessStatusCode)
               {
                  Log.VM.Error($"Unable to download calibration file from URL {url}, status code is {response.StatusCode}");
                  throw new Exception($"Unable to download calibration file from URL {url}, status code is {response.StatusCode}");
               }

               var responseContent = await response.Content.ReadAsStringAsync();
               // Awaiting the returned task keeps the parsing and the file download inside this
               // method's running time and catch.
               await OnCalibrationInfoResponseAsync(responseContent);
            }
         }
         catch(Exception e)
         {
            Log.VM.Error(e);
            InstallationProgressStatus = "Error downloading calibration file.";
         }
      }

      /// <summary>
      /// Derives the serial sent as hw_dsn. Example: an AnalogPlate identifier "4711-B" yields
      /// "4711"; an identifier without a dash, or any other device type, is used whole.
      /// </summary>
      private string GetSerialForPressurePad(IPressurePadDevice pressurePad)
      {
         PressurePadIdentifier identifier = pressurePad.Identifier;
         string serial;
         if (identifier.Type == TelnoRen.Collect.HardwareVersions.PressurePadDeviceType.AnalogPlate)
         {
            // The serial is the part of the identifier before the first dash.
            serial = identifier.Identifier.Split('-')[0];
         }
         else
         {
            serial = identifier.Identifier;
         }
         
         return serial;
      }

      /// <summary>
      /// Receives the values reported to the Progress&lt;float&gt; and copies each one unchanged
      /// into DownloadProgress.
      /// </summary>
      private void CalibrationFileDownloadProgressChanged(object sender, float f)
      {
         DownloadProgress = f;
      }

      /// <summary>
      /// Stops measurement, then uninstalls; it sets no status text, does not use the boolean
      /// result of UninstallDefinitionFile, and only logs failures.
      /// </summary>
      private void ClearCalibration()
      {
         try
         {
            _device.StopIfMeasuring();
            _device.UninstallDefinitionFile();
         }
         catch (Exception e)
         {
            Log.VM.Error(e);
         }
      }

      /// <summary>
      /// Final step shared by the browsed and downloaded paths. The success dialog appears only
      /// when loading reports Successful; any other load result, or an exception from install or
      /// load, ends in the error status.
      /// </summary>
      private void InstallAndLoadCalibrationFile(FileInfo selectedCalibrationFile)
      {
         try
         {
            InstallationProgressStatus = "Installing calibration file.";
            _device.InstallDefinitionFile(selectedCalibrationFile);

            InstallationProgressStatus = "Loading calibration file.";
            if (_device.LoadInstalledDefinitionFile() == LoadDefinitionFileResult.Successful)
            {
               Log.VM.Info("Successfully installed and loaded the selected calibration file.");
               MessageDialog.Current.ShowInfoDialog("Calibration Installed",
                  "The calibration file was successfully installed and loaded.");
               InstallationProgressStatus = "Calibration loaded.";
            }
            else
            {
               Log.VM.Error("Error loading the installed calibration file");
               MessageDialog.Current.ShowInfoDialog("Error",
                  "Error loading the calibration file.");
               InstallationProgressStatus = "Error loading calibration file.";
            }
         }
         catch (Exception e)
         {
            Log.VM.Error(e);
            InstallationProgressStatus = "Error loading calibration file.";
         }
      }

      /// <summary>
      /// Runs inside the using block of OnCalibrationInfoResponseAsync, so the TemporaryFile is
      /// still alive here; the finally hides the progress bar and resets progress on every exit,
      /// including the not-found return.
      /// </summary>
      private void OnCalibrationFileDownloadCompleted(TemporaryFile tempFile)
      {
         try
         {
            DownloadProgress = 100;
            // FileInfo caches attributes such as Exists, so it is refreshed to see the file the
            // download just wrote.
            tempFile.TempFile.Refresh();
            var tempFileInfo = tempFile.TempFile;

            if (!tempFileInfo.Exists)
            {
               Log.VM.Error("Downloaded definition file not found: " + tempFileInfo.FullName);
               DownloadStatus = "Downloaded file not found.";
               return;
            }

            Log.VM.Info("Download completed.");
            DownloadStatus = "Download complete.";
            InstallAndLoadCalibrationFile(tempFileInfo);

            try
            {
               Log.VM.Debug("Deleting downloaded definition file from temp folder.");
               // A failed delete is only logged; the install and load above have already finished
               // and are not affected.
               tempFileInfo.Delete();
            }
            catch (Exception e)
            {
               Log.VM.Error(e, "Error deleting downloaded definition file.");
            }
         }
         finally
         {
            this.IsDownloadProgressVisible = false;
            this.DownloadProgress = 0;
         }
      }

      /// <summary>
      /// "Received response." is set on the calling thread. Parsing and the second download run
      /// inside Task.Run, and that task is returned so the caller's await covers them. Each failure
      /// inside is caught, shown in a dialog and ends with return, so the returned task completes
      /// normally.
      /// </summary>
      private Task OnCalibrationInfoResponseAsync(string responseContent)
      {
         Log.VM.Info("Response received.");
         DownloadStatus = "Received response.";
         
         return Task.Run(async() =>
         {
            HardwareCalibrationResponseVersion1 response;
            try
            {
               // JSON.NET returns null for an empty or "null" body; that case is turned into an
               // exception so it shares the bad-response handling.
               response = JsonConvert.DeserializeObject<HardwareCalibrationResponseVersion1>(responseContent);
               if (response == null)
               {
                  throw new ArgumentException("json response does not have any valid json", nameof(response));
               }
            }
            catch (Exception e)
            {
               Log.VM.Error("Error deserializing response: " + e);
               _dialogsVM.ShowUserChoiceDialog("Download Error",
                  "Could not understand the server response, the calibration file will not be downloaded.",
                  MessageBoxButton.OK);
               DownloadStatus = "Bad response.";
               return;
            }

            // Only response version 1 is accepted, and it is checked before the return code, so a
            // reply of another version is rejected even when its return code is OK.
            if (response.Version != 1)
            {
               Log.VM.Error("Unsupported response version.");
               _dialogsVM.ShowUserChoiceDialog("Download Error",
                  $"An error occurred downloading the calibration file. Please try again.\r\n\r\nTechnical info:\r\nResponse version {response.Version} is not supported.\r\nReturn code: {response.ReturnCode}\r\nMessage: {response.Message}",
                  MessageBoxButton.OK);
               return;
            }

            if (response.ReturnCode != HardwareCalibrationRequestReturnCode.OK)
            {
               Log.VM.Error("Return code indicated error with request: " + response.ReturnCode);
               _dialogsVM.ShowUserChoiceDialog("Download Error",
                  $"An error occurred downloading the calibration file. Please try again.\r\n\r\nTechnical info:\r\nReturn code: {response.ReturnCode}\r\nMessage: {response.Message}",
                  MessageBoxButton.OK);
               return;
            }

            try
            {
               // The file gets a ".calibration" extension in the application temp directory; the
               // using ends its lifetime after the completion handler has run, and also when the
               // download throws.
               using (var tempFile = TemporaryFile.WithExtension(".calibration", _applicationPaths.TempDir))
               {
                  Log.VM.Info($"Starting download of calibration file.\r\nURL: {response.Url}\r\nTemp file: {tempFile.FullName}");
                  DownloadStatus = "Downloading calibration file.";
                  
                  var progress = new Progress<float>();
                  // Download progress reports flow through CalibrationFileDownloadProgressChanged
                  // into DownloadProgress.
                  progress.ProgressChanged += CalibrationFileDownloadProgressChanged; 
                  await HttpClientHelpers.DownloadToFile(new Uri(response.Url), tempFile.TempFile, progress);
                  OnCalibrationFileDownloadCompleted(tempFile);
               }
            }
            catch (Exception e)
            {
               DownloadStatus = "An error occurred.";
               Log.VM.Error("Error downloading file: " + e);
               _dialogsVM.ShowUserChoiceDialog("Download Error",
                  "An error occurred downloading the calibration file. Please check you Internet connectivity and try again.\n\nTechnical info: " + e.Message,
                  MessageBoxButton.OK);
               return;
            }
         });
      }

      /// <summary>
      /// Maps each load result to the status text; NoResponseFromDevice shows the generic "Error".
      /// A value not listed throws NotSupportedException, from the device event or from the
      /// constructor's initial call.
      /// </summary>
      private void PressurePadDeviceOnDefinitionFileChanged(DefinitionFileInfo definitionFileInfo)
      {
         switch (definitionFileInfo.LoadResult)
         {
            case LoadDefinitionFileResult.Successful:
               CalibrationStatus = "Loaded";
               break;
            case LoadDefinitionFileResult.NoResponseFromDevice:
               CalibrationStatus = "Error";
               break;
            case LoadDefinitionFileResult.NoFileFound:
               CalibrationStatus = "File not found";
               break;
            case LoadDefinitionFileResult.DeviceWasNotReady:
               CalibrationStatus = "Device not ready";
               break;
            case LoadDefinitionFileResult.NewReleaseCalibrationNotSupported:
               CalibrationStatus = "Not supported";
               break;
            case LoadDefinitionFileResult.NotLoaded:
               CalibrationStatus = "Not loaded";
               break;
            case LoadDefinitionFileResult.InvalidDefinitionFileVersion:
               CalibrationStatus = "Invalid calibration file";
               break;
            default:
               throw new NotSupportedException("LoadDefinitionFileResult: " + definitionFileInfo.LoadResult);
         }
      }

      private void PressurePadDeviceOnErrorInstallingDefinitionFile(object sender, ErrorInstallingDefinitionFileEventArgs args)
      {
         // The message text comes from PressurePadNotification for the reported install result,
         // shown in an OK-only dialog.
         _dialogsVM.ShowUserChoiceDialog("Calibration Install Error",
            PressurePadNotification.GetInstallCalibrationErrorMessage(args.InstallResult), MessageBoxButton.OK);
      }

      private void PressurePadDeviceOnErrorLoadingDefinitionFile(object sender, ErrorLoadingCalibrationEventArgs args)
      {
         // Same pattern as install errors, using the load result to pick the message.
         _dialogsVM.ShowUserChoiceDialog("Calibration Load Error",
            PressurePadNotification.GetLoadCalibrationErrorMessage(args.LoadResult), MessageBoxButton.OK);
      }
      
      private void ResetConfigurationDialogToDefaults()
      {
         Log.VM.Error("Not implemented.");
      }

      /// <summary>
      /// Unlike ClearCalibration, it stops no measurement and catches no exception; a false result
      /// leaves CalibrationStatus unchanged.
      /// </summary>
      private void UninstallCalibrationFile()
      {
         InstallationProgressStatus = "Uninstalling.";
         
         if (!_device.UninstallDefinitionFile())
         {
            InstallationProgressStatus = "Error uninstalling.";
            return;
         }
   
         // Reached only when the device reports that the uninstall succeeded.
         CalibrationStatus = "Uninstalled.";
         InstallationProgressStatus = "Done.";
      }
   }
}
