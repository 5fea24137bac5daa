/*
 * Connects a lighting controller device to application events, so that lights and floor triggers
 * follow capture arrivals, system state changes, startup and exit. The constructor subscribes to
 * the active capture stream and to system state changes, and re-raises the controller's
 * connection, error and trigger events as this model's own events. Each light or trigger command
 * first checks that the controller has a non-blank ComPort and does nothing otherwise.
 * LightingState is taken from the controller's success result and falls back to Unknown on
 * failure. OnApplicationStartup connects with the stored port, restores triggers and turns lights
 * on; OnApplicationExit sets a flag so that trigger changes made during shutdown are not written
 * back to the settings.
 */
using EltaZa.LightingControl;
using MelraLin.MotionCatalyst.DomainModel.Analysis;
using MelraLin.Utils.Extensions;
using MotionCatalyst.Logging;
using MotionCatalyst.Settings.Hardware.Lights;
using TelnoRen.Model.Common;
using TelnoRen.Model.Interfaces;
using TelnoRen.Model.Interfaces.Capture;
using TelnoRen.Utilities;
using System;
using System.Reactive.Linq;
using System.Threading;
using System.Threading.Tasks;

namespace TelnoRen.Model.Hardware.Lights;

public sealed class LightingControlModel : ModelBase, IDisposable
{
    #region Constructors

    /// <summary>
    /// Controller and settings are required and kept. appModel and activeCaptureModel are used only
    /// to attach handlers and are not stored. A null productModel makes IsConnected always false,
    /// and a null systemStateModel means system state changes are not handled.
    /// </summary>
    public LightingControlModel(ILightingControl controller, IApplicationModel appModel, LightingControlSettings settings, IActiveCaptureModel activeCaptureModel, ILicensedProductModel? productModel = null, ISystemStateModel? systemStateModel = null)
    {
        ArgumentNullException.ThrowIfNull(appModel);
        ArgumentNullException.ThrowIfNull(activeCaptureModel);

        this._controller = controller ?? throw new ArgumentNullException(nameof(controller));
        this._settings = settings ?? throw new ArgumentNullException(nameof(settings));
        this._productModel = productModel;
        this._systemStateModel = systemStateModel;

        this._controller = controller;
        
        // The initial state is Unknown until a command succeeds; no outside handler can be
        // attached to LightingStateChanged yet during construction.
        LightingState = LightingState.Unknown;

        // Null captures are filtered out, so ActiveCaptureChanged runs once for each new non-null
        // active capture. The subscription belongs to _subscriptions and ends in Dispose.
        _subscriptions.Add(
            activeCaptureModel.LatestActiveCapture.WhereNotNull().Select(v => v.TakeGatherModel)
                .Subscribe(ActiveCaptureChanged)
        );

        if (this._systemStateModel is not null)
        {
            _systemStateModel.SystemStateChanged += OnSystemStateChanged;
        }

        controller.IsConnectedChanged += ControllerOnIsConnectedChanged;
        controller.ErrorChanged += ControllerOnErrorChanged;
        controller.TriggerEnabledChanged += ControllerOnTriggerEnabledChanged;
        appModel.ApplicationExiting += OnApplicationExit;

    }
    #endregion Constructors
    #region IDisposable

    /// <summary>
    /// Can be called more than once; the flag is set in finally, so a call that throws during
    /// cleanup still makes later calls return early.
    /// </summary>
    public void Dispose()
    {
        if (_isDisposed)
        {
            return;
        }

        try
        {
            if (this._systemStateModel is not null)
            {
                _systemStateModel.SystemStateChanged -= OnSystemStateChanged;
            }

            _subscriptions.Dispose();
        }
        finally
        {
            _isDisposed = true;
        }
    }

    #endregion IDisposable

    #region Events

    /// <summary>
    /// Object instance that changed + IsConnected value
    /// </summary>
    public event EventHandler<IsConnectedChangedEventArgs>? IsConnectedChanged;

    public event EventHandler<LightingStateChangedEventArgs>? LightingStateChanged;

    public event EventHandler<LightingControlErrorEventArgs>? Error;

    /// <summary>
    /// Object instance that changed + the newly changed State
    /// </summary>
    public event EventHandler<TriggerEnabledChangedEventArgs>? TriggerEnabledChanged;

    /// <summary>
    /// Keeps the message and the full args so they can be read later through ErrorMessage and
    /// LastErrorEventArgs, then re-raises the event with this model as sender.
    /// </summary>
    private void ControllerOnErrorChanged(object? sender, LightingControlErrorEventArgs e)
    {
        Log.Model.Warn(
            $"Lighting Control device error.\nMessage: {e.ErrorInfo.Message}\nException: {e.ErrorInfo.Exception}"
        );
        ErrorMessage = e.ErrorInfo.Message;
        LastErrorEventArgs = e;
        this.Error?.Invoke(this, e);
    }

    /// <summary>
    /// IsConnected is computed rather than stored, so the change notification makes bindings read
    /// it again.
    /// </summary>
    private void ControllerOnIsConnectedChanged(object? sender, IsConnectedChangedEventArgs e)
    {
        // forward event, plus include this instance
        this.RaisePropertyChanged(() => IsConnected);
        this.IsConnectedChanged?.Invoke(this, e);
    }

    /// <summary>
    /// Only trigger IDs 1 and 2 are handled; any other ID throws inside this event handler. During
    /// exit the settings are left alone, so triggers switched off by DisableTriggersOnExit keep
    /// their stored enabled flags for ActivateEnabledTriggersOnStartup on the next start.
    /// </summary>
    private void ControllerOnTriggerEnabledChanged(object? sender, TriggerEnabledChangedEventArgs e)
    {
        switch (e.TriggerId)
        {
            case 1:
                if (!_exiting)
                {
                    _settings.SemiAutomaticMode.Trigger1Enabled = e.Enabled;
                }
                this.RaisePropertyChanged(() => IsTrigger1Enabled);
                break;
            case 2:
                if (!_exiting)
                {
                    _settings.SemiAutomaticMode.Trigger2Enabled = e.Enabled;
                }
                this.RaisePropertyChanged(() => IsTrigger2Enabled);
                break;
            default:
                throw new NotImplementedException($"Trigger #{e.TriggerId} not implemented.");
        }
        // Unlike the other forwarded events, this one passes on the controller's sender rather
        // than this model.
        this.TriggerEnabledChanged?.Invoke(sender, e);
    }

    /// <summary>
    /// The capture model is only null-checked. The control mode decides the reaction: Semi dims and
    /// leaves the lights dimmed, Auto dims for a set time and then restores. Any other mode value
    /// does nothing.
    /// </summary>
    private void ActiveCaptureChanged(Interfaces.Capture.ITakeGatherModel takeGatherModel)
    {
        ArgumentNullException.ThrowIfNull(takeGatherModel);

        switch ((LightingControlMode)_settings.ControlMode)
        {
            case LightingControlMode.Semi:
                SemiAutoDimLightsAfterImpact();
                break;
            case LightingControlMode.Auto:
                AutoDimLightsTemporarilyAfterImpactAsync();
                break;
        }
    }

    #endregion Events

    /// <summary>
    /// Semi mode only dims when capture mode is left for replay or config mode. Auto mode also
    /// turns the lights on when capture mode is entered. Other control modes ignore state changes.
    /// </summary>
    private void OnSystemStateChanged(SystemStateEnum currentState)
    {
        switch ((LightingControlMode)this._settings.ControlMode)
        {
            case LightingControlMode.Semi:
                switch (currentState)
                {
                    case SystemStateEnum.ReplayMode:
                    case SystemStateEnum.ConfigMode:
                        Log.Model.Info($"Dimming or turning off lights upon exiting capture mode in {_settings.ControlMode} control mode.");
                        LightsDimOrOff();
                        break;
                }
                break;

            case LightingControlMode.Auto:
                switch (currentState)
                {
                    case SystemStateEnum.ReplayMode:
                    case SystemStateEnum.ConfigMode:
                        Log.Model.Info($"Dimming or turning off lights upon exiting capture mode in {_settings.ControlMode} control mode.");
                        LightsDimOrOff();
                        break;
                    case SystemStateEnum.CaptureMode:
                        Log.Model.Info($"Turning on lights upon entering capture mode in {_settings.ControlMode} control mode.");
                        LightsOn();
                        break;
                }
                break;
        }
    }

    #region Private Methods

    /// <summary>
    /// Nothing restores the lights here; they stay dimmed or off until something else turns them
    /// on.
    /// </summary>
    private void SemiAutoDimLightsAfterImpact()
    {
        Log.Model.Info("Auto-dimming lights after impact. To turn back on use floor switch or manual controls.");
        this.LightsDimOrOff();
    }

    /// <summary>
    /// The sequence runs on the thread pool, so the capture handler returns at once. Example: with
    /// a delay of 0.5 s and a duration of 3 s, the lights dim about 0.5 s after the call and come
    /// back on about 3.5 s after it. Each call starts its own sequence, and nothing cancels one
    /// that is already running.
    /// </summary>
    private void AutoDimLightsTemporarilyAfterImpactAsync()
    {
        if (string.IsNullOrWhiteSpace(this._controller?.ComPort))
        {
            return;
        }

        TimeSpan dimDuration = TimeSpan.FromSeconds(_settings.AutomaticMode.DimDurationAfterImpactSeconds);
        TimeSpan dimDelay = TimeSpan.FromSeconds(_settings.AutomaticMode.DimDelayAfterImpactSeconds);

        Log.Model.Info($"Auto-dimming lights on impact. Delay [{dimDelay.TotalSeconds:0.0}s], duration [{dimDuration.TotalSeconds:0.0}s].");

        Task.Run(() =>
        {
            // wait first to dim the lights (let ball/swing be videoed)
            if (dimDelay > TimeSpan.Zero)
            {
                Log.Model.Debug($"Waiting [{dimDelay.TotalSeconds:0.0}] seconds before dimming.");
            }
            Thread.Sleep(dimDelay);

            // dim the lights
            this.LightsDimOrOff();

            // wait until lights go back on
            Thread.Sleep(dimDuration);

            // turn lights back on
            this.LightsOn();
        }).ForgetAsync();
    }

    /// <summary>
    /// The controller is contacted only if at least one trigger is enabled. When it is, both
    /// triggers are set, so the disabled one is explicitly sent false.
    /// </summary>
    private void ActivateEnabledTriggersOnStartup(LightingControlSettings settings)
    {
        if (settings.SemiAutomaticMode.Trigger1Enabled || settings.SemiAutomaticMode.Trigger2Enabled)
        {
            Log.Model.Info("Activating enabled semi-automatic triggers on application startup.");
            this.ToggleTrigger1(settings.SemiAutomaticMode.Trigger1Enabled);
            this.ToggleTrigger2(settings.SemiAutomaticMode.Trigger2Enabled);
        }
        else
        {
            Log.Model.Info("No semi-automatic triggers enabled to activate on startup.");
        }
    }

    /// <summary>
    /// Both triggers are forced off whatever their settings hold, with a 50 ms pause between the
    /// two device commands.
    /// </summary>
    private void DisableTriggersOnExit()
    {
        Log.Model.Info("Deactivating all triggers on application exit.");
        this.ToggleTrigger1(newState: false);
        Thread.Sleep(50);    // short wait between toggles
        this.ToggleTrigger2(newState: false);
    }

    #endregion Private Methods

    #region Lighting


    /// <summary>
    /// Uses the Dim transition only when dimming is allowed. A failed call leaves the state Unknown
    /// rather than On.
    /// </summary>
    public void LightsOn()
    {
        if (string.IsNullOrWhiteSpace(this._controller?.ComPort))
        {
            return;
        }
        Log.Model.Info("Turning on lights.");
        LightingTransition transition = this._settings.CanDimLights
            ? LightingTransition.Dim
            : LightingTransition.NoDim;
        bool success = this._controller.LightsOn(transition);
        this.LightingState = success ? LightingState.On : LightingState.Unknown;
    }

    public void LightsOff()
    {
        if (string.IsNullOrWhiteSpace(this._controller?.ComPort))
        {
            return;
        }
        Log.Model.Info("Turning off lights.");
        LightingTransition transition = this._settings.CanDimLights
            ? LightingTransition.Dim
            : LightingTransition.NoDim;
        bool success = this._controller.LightsOff(transition);
        this.LightingState = success ? LightingState.Off : LightingState.Unknown;
    }

    /// <summary>
    /// When dimming is not allowed, impact and state handling turn the lights off instead. The
    /// result is therefore either Dimmed or Off, or Unknown on failure.
    /// </summary>
    public void LightsDimOrOff()
    {
        if (string.IsNullOrWhiteSpace(this._controller?.ComPort))
        {
            return;
        }

        if (!this._settings.CanDimLights)
        {

            LightsOff();
            return;
        }

        LightsDim();
    }

    /// <summary>
    /// The configured percentage is passed unchanged. For example, a DimPercentage of 20 calls
    /// LightsDimToPercentage(20) and sets the state to Dimmed if the call succeeds.
    /// </summary>
    public void LightsDim()
    {
        if (string.IsNullOrWhiteSpace(this._controller?.ComPort))
        {
            return;
        }

        if (!this._settings.CanDimLights)
        {
            Log.Model.Info("Trying to dim lights when DimLights settings are not enabled. Ignoring.");
            return;
        }
        bool success = this._controller.LightsDimToPercentage(this._settings.DimPercentage);
        if (success)
        {
            Log.Model.Info($"Dimming lights to {_settings.DimPercentage}%.");
        }
        else
        {
            Log.Model.Warn($"Error dimming lights to {_settings.DimPercentage}%. Device is probably disconnected.");
        }

        this.LightingState = success ? LightingState.Dimmed : LightingState.Unknown;    // anything other than Dimmed, revert to Unknown
    }


    #endregion

    #region ILightingControl forwards

    /// <summary>
    /// The port is written to the settings before it is checked, so a blank or failing port still
    /// replaces the stored one that OnApplicationStartup reads. An exception from the controller is
    /// logged and swallowed; the connection result arrives later through IsConnectedChanged.
    /// </summary>
    public void Connect(string comPort)
    {
        this._settings.ComPort = comPort;
        if (this._controller == null)
        {
            Log.Model.Warn("Controller object is null.");
            return;
        }

        if (string.IsNullOrWhiteSpace(comPort))
        {
            Log.Model.Warn($"Not a valid port name: [{comPort}]");
            return;
        }

        try
        {
            Log.Model.Info($"Connecting to [{comPort}].");
            this._controller.Connect(comPort);
        }
        catch (Exception e)
        {
            Log.Model.Error(e, $"failed on port [{comPort}]");
        }
    }

    /// <summary>
    /// Returns false both when there is no port and when the device reports failure, so a caller
    /// cannot tell these two cases apart.
    /// </summary>
    public bool ToggleTrigger1(bool newState)
    {
        if (string.IsNullOrWhiteSpace(this._controller?.ComPort))
        {
            return false;
        }

        Log.Model.Info($"{GetEnablingDisablingTextUpper(newState)} trigger.");
        bool success = this._controller.ToggleTrigger1(newState);
        if (!success)
        {
            Log.Model.Warn($"Error {(newState ? "enabling" : "disabling")} trigger.");
        }

        return success;
    }

    public bool ToggleTrigger2(bool newState)
    {
        if (string.IsNullOrWhiteSpace(this._controller?.ComPort))
        {
            return false;
        }

        Log.Model.Info($"{GetEnablingDisablingTextUpper(newState)} trigger.");
        bool success = this._controller.ToggleTrigger2(newState);
        if (!success)
        {
            Log.Model.Warn($"Error {GetEnablingDisablingTextLower(newState)} trigger.");
        }

        return success;
    }
    #endregion
    #region Properties

    /// <summary>
    /// The event is raised on every assignment, including one that repeats the current value, so a
    /// repeated LightsOn still notifies listeners.
    /// </summary>
    public LightingState LightingState
    {
        get => _lightingState;
        private set
        {
            SetValue(ref _lightingState, value);
            this.LightingStateChanged?.Invoke(this, new (_lightingState));
        }
    }

    /// <summary>
    /// True only when the device reports a connection and the licensed product enables lighting
    /// control.
    /// </summary>
    public bool IsConnected => this._controller?.IsConnected == true && (this._productModel?.Features.Hardware.IsLightingControlSupported.Value == true);

    /// <summary>
    /// Reads the settings, which ControllerOnTriggerEnabledChanged updates except while exiting.
    /// </summary>
    public bool IsTrigger1Enabled => this._settings.SemiAutomaticMode.Trigger1Enabled;

    public bool IsTrigger2Enabled => this._settings.SemiAutomaticMode.Trigger2Enabled;

    public string? ErrorMessage { get => _errorMessage; private set => SetValue(ref _errorMessage, value); }

    public LightingControlErrorEventArgs? LastErrorEventArgs { get; private set; }

    #endregion Properties

    #region Private Methods

    /// <summary>
    /// Produce the capitalised and lower-case words used in the trigger log messages.
    /// </summary>
    private static string GetEnablingDisablingTextUpper(bool newState) => (newState == false) ? "Disabling" : "Enabling";
    private static string GetEnablingDisablingTextLower(bool newState) => (newState == false) ? "disabling" : "enabling";

    #endregion Private Methods

    #region Public Methods

    /// <summary>
    /// Re-raises both trigger events with this model as sender, carrying the current settings
    /// values, so that views refresh after the settings are changed elsewhere.
    /// </summary>
    public void ReloadFromSettings()
    {
        if (this._settings is null)
        {
            return;
        }

        //forward events to UI so anything bound will redraw changes
        
        this.TriggerEnabledChanged?.Invoke(this, new(1, this._settings.SemiAutomaticMode.Trigger1Enabled));
        this.TriggerEnabledChanged?.Invoke(this, new(2, this._settings.SemiAutomaticMode.Trigger2Enabled));

        //forward events to UI so anything bound will redraw changes
        this.RaisePropertyChanged(() => IsTrigger1Enabled);
        this.RaisePropertyChanged(() => IsTrigger2Enabled);
    }

    #endregion

    #region OnStartup/OnExit

    /// <summary>
    /// Runs only once. With no stored port nothing is connected, but the model is still marked
    /// initialized. An exception clears the flag so a later call can try again. Connect runs first;
    /// each trigger and light command returns without action while the controller's ComPort is
    /// blank.
    /// </summary>
    public void OnApplicationStartup()
    {
        try
        {
            if (_initialized)
            {
                Log.Model.Error("Already initialized.");
                return;
            }

            if (!string.IsNullOrWhiteSpace(this._settings.ComPort))
            {
                Log.Model.Info("Attempting to connect to lighting device on application startup.");
                this.Connect(this._settings.ComPort);
                this.ActivateEnabledTriggersOnStartup(this._settings);
                this.LightsOn();
            }
            _initialized = true;
        }
        catch (Exception ex)
        {
            Log.Model.Error(ex);
            _initialized = false;
        }
    }

    /// <summary>
    /// _exiting is set before any trigger command, so the trigger callbacks caused by shutdown do
    /// not overwrite the stored trigger settings. The flag is never cleared.
    /// </summary>
    public void OnApplicationExit()
    {
        _exiting = true;
        if (this._settings.SemiAutomaticMode.DisableTriggersOnExit)
        {
            this.DisableTriggersOnExit();
        }
        this.LightsOff();
    }

    #endregion

    #region fields
    
    private readonly ILightingControl _controller;
    private readonly LightingControlSettings _settings;
    private readonly ISystemStateModel? _systemStateModel;
    private readonly ILicensedProductModel? _productModel;
    /// <summary>
    /// Holds the capture subscription until Dispose.
    /// </summary>
    private readonly DisposableGroup _subscriptions = new();

    private string? _errorMessage;
    /// <summary>
    /// Guards OnApplicationStartup against running twice; reset to false only when startup throws.
    /// </summary>
    private bool _initialized;
    private LightingState _lightingState;
    /// <summary>
    /// Set by OnApplicationExit; while true, trigger events no longer update the settings.
    /// </summary>
    private bool _exiting;
    private bool _isDisposed;

    #endregion fields
}
