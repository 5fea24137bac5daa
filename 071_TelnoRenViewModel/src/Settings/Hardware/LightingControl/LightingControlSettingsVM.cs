/*
 * Gathers the lighting control settings screen: it builds dimming, manual and device child view
 * models that share the same settings and model. It mirrors the model's connection and error
 * events into status text, error text and error visibility. A command builds and shows the
 * configuration dialog on a background task. The constructor subscribes to the model and then runs
 * both handlers once with the model's current state. Dispose removes those subscriptions and the
 * licensing property helper.
 */
using System.Reactive.Linq;
using System.Windows;
using System.Windows.Input;
using EltaZa.LightingControl;
using MelraLin.Utils.Extensions;
using MotionCatalyst.Logging;
using MotionCatalyst.Settings.Hardware.Lights;
using ReactiveUI;
using TelnoRen.Model.Hardware.Lights;
using TelnoRen.Model.Interfaces;
using TelnoRen.Model.Interfaces.Platform;
using TelnoRen.ViewModel.Interfaces;
using TelnoRen.ViewModel.Interfaces.LightingControlSettings;

namespace TelnoRen.ViewModel.Settings.Hardware.LightingControl;

public sealed class LightingControlSettingsVM : ReactiveObject, ILightingControlSettingsVM, IDisposable
{
    private readonly LightingControlSettings _settings;
    private readonly LightingControlModel _model;
    private readonly IDialogsVM _dialogs;

    private string _connectionStatusText;
    private string _lightsErrorText;
    private bool _hasError;
    private Visibility _errorVisibility;
    private ICommand _openConfigurationDialogCommand;
    private readonly ObservableAsPropertyHelper<bool> _isLightingControlVisibleProp;

    public LightingControlSettingsVM(LightingControlSettings settings, LightingControlModel model, IDialogsVM dialogs, ILicensedProductModel productModel)
    {
        _settings = settings ?? throw new ArgumentException("settings");
        _model = model ?? throw new ArgumentException("lightingControlModel");
        _dialogs = dialogs ?? throw new ArgumentException("dialogs");

        // ShowLightingOptions follows the licensing feature observable and reads false until it
        // first emits.
        _isLightingControlVisibleProp = productModel.Features.Hardware.IsLightingControlSupported.ToProperty(this, vm => vm.ShowLightingOptions, initialValue: false);

        LightingDimmingControls = new LightingDimmingVM(settings, model);
        // The manual controls receive this same dimming instance, so both screens work on shared
        // dimming state.
        LightingManualControls = new LightingManualControlsVM(model, LightingDimmingControls);
        LightingControlDevice = new LightingControlDeviceVM(model, settings);

        model.IsConnectedChanged += ModelOnIsConnectedChanged;
        model.Error += ModelOnError;

        // Both handlers run once with the model's current state so the status and error texts are
        // filled before any event arrives.
        ModelOnIsConnectedChanged(this, new IsConnectedChangedEventArgs(model.IsConnected));
        ModelOnError(this, model.LastErrorEventArgs);
        // HasError is forced to false after priming, so a stored last error sets the text and is
        // logged but is not shown as an active error.
        HasError = false;
    }

    public ILightingDimmingVM LightingDimmingControls { get; }

    public ILightingManualControlsVM LightingManualControls { get; }
    public ILightingControlDeviceVM LightingControlDevice { get; }

    public string ConnectionStatusText
    {
        get => _connectionStatusText;
        set => this.RaiseAndSetIfChanged(ref _connectionStatusText, value);
    }

    public string LightsErrorText
    {
        get => _lightsErrorText;
        set => this.RaiseAndSetIfChanged(ref _lightsErrorText, value);
    }

    public bool HasError
    {
        get => _hasError;
        set
        {
            this.RaiseAndSetIfChanged(ref _hasError, value);
            // ErrorVisibility is recomputed on every assignment, even when HasError did not
            // change.
            ErrorVisibility = _hasError ? Visibility.Visible : Visibility.Collapsed;
        }
    }

    public Visibility ErrorVisibility
    {
        get => _errorVisibility;
        set => this.RaiseAndSetIfChanged(ref _errorVisibility, value);
    }

    public ICommand OpenConfigurationDialogCommand => _openConfigurationDialogCommand ??= ReactiveCommand.Create(OpenConfigurationDialog);
    public bool ShowLightingOptions => _isLightingControlVisibleProp.Value;

    private void ModelOnError(object sender, LightingControlErrorEventArgs args)
    {
        // A null args or one without IsError clears the error. An error with no message shows
        // "Unknown error".
        HasError = args?.IsError == true;
        // Examples: IsError true with a null message gives "Unknown error"; null args gives "No
        // error.".
        var errorText = HasError ? args?.ErrorMessage : "No error.";

        if (errorText == null)
            errorText = "Unknown error";

        LightsErrorText = errorText;

        // Without an error or an exception there is nothing to log.
        if(HasError || args?.Exception != null)
        {
            if (args?.Exception != null)
            {
                // When an exception is attached it is logged with it, whether or not IsError is
                // set.
                Log.VM.Warn(args.Exception, $"LightControl error message: {LightsErrorText}");
            }
            else
            {
                Log.VM.Warn($"LightControl error message: {LightsErrorText}");
            }
        }
    }

    private void ModelOnIsConnectedChanged(object sender, IsConnectedChangedEventArgs ea)
    {
        // The port is read from settings when the event arrives, not stored at construction.
        ConnectionStatusText = ea.IsConnected ? Loc.Service.GetFormattedString("Settings.Lighting.ConnectedOnPort", _settings.ComPort) : Loc.Service.GetString("Settings.Lighting.Disconnected");
    }

    private void OpenConfigurationDialog()
    {
        // The dialog is built and shown on a thread-pool task; any failure is logged by the
        // ForgetAsync handler instead of reaching the command.
        Task.Run(() =>
        {
            // A new dialog view model is made each time, but it reuses this object's child view
            // models and settings.
            var lightingWindowVm = new LightingConfigureDialogVM(_settings, _model, LightingDimmingControls, LightingControlDevice, LightingManualControls);

            _dialogs.ShowLightingControlConfigurationDialog(lightingWindowVm);
        }).ForgetAsync(e =>
        {
            Log.VM.Error(e, "Failed to show lighting control configuration dialog");
        });
    }
    public void Dispose()
    {
        _isLightingControlVisibleProp?.Dispose();
        // Unsubscribing keeps the model from calling into this object after it is disposed.
        _model.IsConnectedChanged -= ModelOnIsConnectedChanged;
        _model.Error -= ModelOnError;
    }
}
