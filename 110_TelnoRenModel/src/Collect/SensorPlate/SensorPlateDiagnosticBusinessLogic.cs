/*
 * Launches the SensorEdge Diagnostics tool for a pressure pad, which requires Motion Catalyst to
 * close first. Diagnostics checks the tool's install state, prompting a download where needed, and
 * makes sure the pad's definition file is loaded. After the user confirms, it stores the tool's
 * start info and asks the application model to exit. An app-state subscription made in the
 * constructor watches for the exit, then starts the stored process once and unsubscribes. The
 * pending process start is the only state shared between the dialog flow and the state callback.
 */
using MelraLin.Collect.Core.PressurePad;
using MelraLin.Collect.Diagnostics;
using MelraLin.MotionCatalyst.DomainModel.Collect;
using MelraLin.Utils.Extensions;
using MotionCatalyst.Logging;
using System.Diagnostics;
using TelnoRen.Model.Interfaces;
using TelnoRen.Model.Interfaces.Messages;
using TelnoRen.Model.Interfaces.Platform;
using TelnoRen.Utilities.Processes;
using InstalledState = MelraLin.Collect.Core.InstalledState;

namespace TelnoRen.Model.Collect.SensorPlate;

public sealed class SensorPlateDiagnosticBusinessLogic : ISensorPlateDiagnosticBusinessLogic, IDisposable
{
    private readonly IApplicationModel _applicationModel;
    private readonly IMessageDialogService _messageDialogService;
    private readonly IDisposable _appStateUnsubscriber;
    private readonly DiagnosticsToolSensorEdge _diagnosticsToolSensorEdge = new();

    private bool _isDisposed;

    /// <summary>
    /// Null until the user confirms a launch. Reset to null once the process has started, so a
    /// later state change does not start it twice.
    /// </summary>
    private ProcessStartInfo _processToRunAtExit;

    public SensorPlateDiagnosticBusinessLogic(IApplicationModel applicationModel, IMessageDialogService messageDialogService)
    {
        _applicationModel = applicationModel ?? throw new ArgumentNullException(nameof(applicationModel));
        _messageDialogService = messageDialogService ?? throw new ArgumentNullException(nameof(messageDialogService));
        // The subscription has to exist before Diagnostics can request an exit, because
        // AppStateChange is what eventually starts the tool.
        _appStateUnsubscriber = _applicationModel.AppState.Subscribe(AppStateChange);
    }

    public void Dispose()
    {
        if (_isDisposed) return;

        // The finally block marks the object disposed even if unsubscribing throws, so a second
        // Dispose call returns at once.
        try
        {
            _appStateUnsubscriber.Dispose();
        }
        finally
        {
            _isDisposed = true;
        }
    }

    public void Diagnostics(IPressurePadDevice pressurePad)
    {
        if (pressurePad == null)
        {
            _messageDialogService.ShowInfoDialog("Diagnostics", "No pressure pad detected, can only run SensorEdge Diagnostics for pressure pads");
            return;
        }

        // Any InstalledState value not listed below reaches the default branch and throws.
        switch (_diagnosticsToolSensorEdge.IsSensorEdgeDiagnosticsInstalled())
        {
            case InstalledState.NotInstalled:
                ProcessExtensions.Start(_diagnosticsToolSensorEdge.DownloadUrl, "");
                _messageDialogService.ShowInfoDialog("Diagnostics", "SensorEdge Diagnostics is required to run diagnostics, and this tool is now downloaded in your default browser. Please install SensorEdge Diagnostics, and click the Diagnostics button again");
                break;
            case InstalledState.OldVersion:
                ProcessExtensions.Start(_diagnosticsToolSensorEdge.DownloadUrl, "");
                _messageDialogService.ShowInfoDialog("Diagnostics", "An old version of SensorEdge Diagnostics is installed. A newer version is now downloaded in your default browser. Please install the new version of SensorEdge Diagnostics, and click the Diagnostics button again");
                break;
            // A newer tool only triggers a warning, then goes on to the normal launch path.
            case InstalledState.NewerVersion:
                _messageDialogService.ShowInfoDialog("Diagnostics", "An newer version of SensorEdge Diagnostics than required is installed. This version may not work as expected");
                goto case InstalledState.Installed;
            // When the install state cannot be determined, the download is opened and the launch
            // is still attempted, since the tool may already be present.
            case InstalledState.UnableToCheckIfInstalled:
                ProcessExtensions.Start(_diagnosticsToolSensorEdge.DownloadUrl, "");
                _messageDialogService.ShowInfoDialog("Diagnostics", "We could not determine whether SensorEdge Diagnostics is already installed or not. This tool is now downloaded in your default browser, please install the tool and click the Diagnostics button again");
                goto case InstalledState.Installed;
            case InstalledState.Installed:
                // A definition file that is missing or failed to load gets one retry from the
                // installed copy. If that also fails, the method returns without a message and no
                // launch happens.
                if (pressurePad.DefinitionFile?.LoadResult != LoadDefinitionFileResult.Success)
                {
                    if (pressurePad.LoadInstalledDefinitionFile() != LoadDefinitionFileResult.Success)
                    {
                        return;
                    }
                }

                var messageBoxResult = _messageDialogService.ShowInfoDialog("Diagnostics", "SensorEdge Diagnostics will now be started. Motion Catalyst cannot run at the same time as the diagnostics tool, so Motion Catalyst will now be closed. Please start Motion Catalyst again after the diagnostics is done and SensorEdge Diagnostics is closed");

                // Any answer other than OK cancels, leaving _processToRunAtExit null, so the app
                // keeps running.
                if (messageBoxResult != MessageBoxResult.OK) 
                {
                    return;
                }

                _processToRunAtExit = _diagnosticsToolSensorEdge.RunSensorEdgeDiagnostics();

                Log.VM.Info($"SensorEdge Diagnostics command: {_processToRunAtExit.FileName} {_processToRunAtExit.Arguments}. WorkingDirectory: {_processToRunAtExit.WorkingDirectory}");

                // The tool is not started here; it starts only after the application reports
                // ExitComplete or InitialState.
                _applicationModel.RequestExit(this);
                break;
            default:
                throw new ArgumentOutOfRangeException();
        }
    }

    public bool IsSensorPlateSupported(PressurePadIdentifier ppId)
    {
        return _diagnosticsToolSensorEdge.IsSensorPlateSupported(ppId);
    }

    private void AppStateChange(ApplicationState value)
    {
        Log.VM.Debug($"AppState change detected: {value}");

        // InitialState is accepted as well as ExitComplete. Without a pending process, every state
        // change is only logged.
        if ((value == ApplicationState.ExitComplete || value == ApplicationState.InitialState) && _processToRunAtExit != null)
        {
            // The start runs on a background task that is not awaited. The process is started, the
            // field is cleared, and the subscription is dropped so nothing else fires.
            Task.Run(() =>
            {
                Log.VM.Info("Starting SensorEdge Diagnostics");
                Process.Start(_processToRunAtExit);
                _processToRunAtExit = null;
                _appStateUnsubscriber.Dispose();
            }).ForgetAsync();
        }
    }
}
