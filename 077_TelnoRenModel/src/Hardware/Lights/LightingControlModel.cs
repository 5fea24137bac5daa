/*
 * Wraps a serial lighting controller so the lights follow capture activity, system state changes
 * and application startup and exit. The constructor wires the controller's connection, error and
 * trigger events, the active-capture stream, optional system-state events and the application exit
 * event; Dispose unhooks them. The control mode in the settings decides what happens: in
 * semi-automatic mode an impact only dims, while in automatic mode a background task dims and
 * later restores the lights. Each device command first checks that the controller reports a port,
 * and the outcome updates LightingState. Trigger enable flags are saved to the settings, except
 * during exit.
 */
using System;
using System.Reactive.Linq;
using System.Threading;
using System.Threading.Tasks;
using EltaZa.LightingControl;
using MelraLin.Utils.Extensions;
using MotionCatalyst.Logging;
using MotionCatalyst.Settings.Hardware.Lights;
using TelnoRen.Model.Common;
using TelnoRen.Model.Interfaces;
using TelnoRen.Model.Interfaces.Capture;
using TelnoRen.Utilities;

namespace TelnoRen.Model.Hardware.Lights
{
    public sealed class LightingControlModel : ModelBase, IDisposable
    {
        private readonly ILightingControl _controller;
        private readonly LightingControlSettings _settings;
        /// <summary>
        /// Holds the active-capture subscription so Dispose can end it in one call.
        /// </summary>
        private readonly DisposableGroup _subscriptions = new DisposableGroup();
        private readonly ISystemStateModel _systemStateModel;
        private readonly ILicensedProductModel _productModel;
        private string _errorMessage;
        private readonly IApplicationModel _appModel;
        private bool _initialized;
        private LightingState _lightingState;
        /// <summary>
        /// Set at the start of OnApplicationExit so trigger changes made while shutting down are
        /// not written back into the saved trigger settings.
        /// </summary>
        private bool _exiting;
        private bool _isDisposed;
        /// <summary>
        /// Token source for the current automatic dim-and-restore task; each new impact swaps in a
        /// fresh one and cancels the old one.
        /// </summary>
        private CancellationTokenSource _dimCts;

        /// <summary>
        /// The controller, settings, application model and active-capture model are required; the
        /// product model and system-state model may be null. A null product model makes IsConnected
        /// always false, and a null system-state model means no state-driven light changes.
        /// </summary>
        public LightingControlModel(ILightingControl controller, IApplicationModel appModel, LightingControlSettings settings,
                                    IActiveCaptureModel activeCaptureModel, ILicensedProductModel productModel = null,
                                    ISystemStateModel systemStateModel = null)
        {
            // Check model argument.
            ArgumentNullException.ThrowIfNull(appModel);
            ArgumentNullException.ThrowIfNull(activeCaptureModel);

            _controller = controller ?? throw new ArgumentNullException(nameof(controller));
            _settings = settings ?? throw new ArgumentNullException(nameof(settings));
            _productModel = productModel;
            _systemStateModel = systemStateModel;

            // Initialize properties.
            _controller = controller;
            // No handler can be attached yet, so the LightingStateChanged raised by this
            // assignment reaches no one.
            LightingState = LightingState.Unknown;
            _appModel = appModel;

            #region Subscriptions

            // Active capture job changed subscription.
            _subscriptions.Add(
                activeCaptureModel.LatestActiveCapture.WhereNotNull()
                    .Select(v => v.TakeGatherModel)
                    .Subscribe(ActiveCaptureChanged)
            );

            if(_systemStateModel != null)
            {
                _systemStateModel.SystemStateChanged += OnSystemStateChanged;
            }

            #endregion // Subscriptions

            #region Controller Events

            controller.IsConnectedChanged += ControllerOnIsConnectedChanged;
            controller.Error += ControllerOnErrorChanged;
            controller.TriggerEnabledChanged += ControllerOnTriggerEnabledChanged;

            #endregion // Controller Events

            #region Application Events

            _appModel.ApplicationExiting += OnApplicationExit;

            #endregion // Application Events
        }

        #region Event Handlers

        /// <summary>
        /// ErrorMessage and LastErrorEventArgs are set before Error is raised, so a handler reading
        /// them sees this error rather than the previous one.
        /// </summary>
        private void ControllerOnErrorChanged(object sender, LightingControlErrorEventArgs e)
        {
            Log.Model.Warn(
                $"Lighting Control device error.\nMessage: {e.ErrorMessage}\nException: {e.Exception}"
                );

            ErrorMessage = e.ErrorMessage;
            LastErrorEventArgs = e;

            Error?.Invoke(this, e);
        }

        /// <summary>
        /// IsConnected also depends on the licensing feature, so the property change is re-raised
        /// here for bindings, then the device event is forwarded with this model as sender.
        /// </summary>
        private void ControllerOnIsConnectedChanged(object sender, IsConnectedChangedEventArgs e)
        {
            RaisePropertyChanged(() => IsConnected);
            IsConnectedChanged?.Invoke(this, e);
        }

        /// <summary>
        /// Runs on the controller's trigger change events and on those raised by
        /// ReloadFromSettings. Trigger IDs other than 1 and 2 throw NotImplementedException.
        /// </summary>
        private void ControllerOnTriggerEnabledChanged(object sender, TriggerEnabledChangedEventArgs e)
        {
            //
            // Update settings.
            // IMPORTANT: Ignore settings saving during application exit.
            //
            switch(e.TriggerId)
            {
                case 1:
                    if(!_exiting)
                    {
                        _settings.SemiAutomaticMode.Trigger1Enabled = e.Enabled;
                    }

                    RaisePropertyChanged(() => IsTrigger1Enabled);
                    break;

                case 2:
                    if(!_exiting)
                    {
                        _settings.SemiAutomaticMode.Trigger2Enabled = e.Enabled;
                    }

                    RaisePropertyChanged(() => IsTrigger2Enabled);
                    break;

                default:
                    throw new NotImplementedException($"Trigger #{e.TriggerId} not implemented.");
            }

            // Re-raise device level event.
            TriggerEnabledChanged?.Invoke(sender, e);
        }

        /// <summary>
        /// Each new non-null capture counts as an impact; control modes other than SemiAutomatic
        /// and Automatic leave the lights alone.
        /// </summary>
        private void ActiveCaptureChanged(ITakeGatherModel takeGatherModel)
        {
            ArgumentNullException.ThrowIfNull(takeGatherModel);

            switch(_settings.ControlMode)
            {
                case LightingControlMode.SemiAutomatic:
                    SemiAutoDimLightsAfterImpact();
                    break;

                case LightingControlMode.Automatic:
                    AutoDimLightsTemporarilyAfterImpactAsync();
                    break;
            }
        }

        /// <summary>
        /// Only Initialized and Playback (exiting) and Capture (entering) trigger actions. Every other state
        /// is ignored.
        /// </summary>
        private void OnSystemStateChanged(TelnoRen.Model.Interfaces.SystemStateEnum currentState)
        {
            // Initialized and Playback dim or switch off in both modes; only Automatic mode also
            // switches the lights on when Capture is entered.
            switch(_settings.ControlMode)
            {
                //
                // Semi-automatic is triggered by the pad/devices.
                // We will just dim/turn off lights once exit capture mode.
                //
                case LightingControlMode.SemiAutomatic:
                    // Main capture page states.
                    if(currentState is TelnoRen.Model.Interfaces.SystemStateEnum.Initialized or
                                       TelnoRen.Model.Interfaces.SystemStateEnum.Playback)
                    {
                        Log.Model.Info(
                            $"Dimming or turning off lights upon exiting capture mode in {_settings.ControlMode} control mode."
                            );
                        LightsDimOrOff();
                    }

                    break;

                //
                // In automatic we turn the lights on/off each time we enter/exit capture mode.
                //
                case LightingControlMode.Automatic:
                    // Main capture page states.
                    if(currentState is TelnoRen.Model.Interfaces.SystemStateEnum.Initialized or
                                       TelnoRen.Model.Interfaces.SystemStateEnum.Playback)
                    {
                        Log.Model.Info(
                            $"Dimming or turning off lights upon exiting capture mode in {_settings.ControlMode} control mode."
                            );
                        LightsDimOrOff();
                    }
                    else if(currentState == TelnoRen.Model.Interfaces.SystemStateEnum.Capture)
                    {
                        Log.Model.Info(
                            $"Turning on lights upon entering capture mode in {_settings.ControlMode} control mode."
                            );
                        LightsOn();
                    }
                    break;
            }
        }

        /// <summary>
        /// The lights stay dimmed after an impact; nothing here restores them.
        /// </summary>
        private void SemiAutoDimLightsAfterImpact()
        {
            Log.Model.Info(
                "Auto-dimming lights after impact. To turn back on use floor switch or manual controls."
                );

            // Dim now.
            LightsDimOrOff();
        }

        /// <summary>
        /// Starts a dim-then-restore cycle without blocking the caller. Example with delay 2 s and
        /// duration 5 s: the lights dim about 2 s after the impact and come back on at about 7 s.
        /// If a second impact arrives at 4 s, the first task's wait is cancelled and its LightsOn
        /// is skipped; the new cycle dims at about 6 s and restores at about 11 s.
        /// </summary>
        private void AutoDimLightsTemporarilyAfterImpactAsync()
        {
            // Bail if no device configured.
            if(string.IsNullOrWhiteSpace(_controller?.ComPort))
            {
                return;
            }

            // Cancel previous pending dim and replace CTS atomically (no race)
            var previousCts = Interlocked.Exchange(ref _dimCts, new CancellationTokenSource());
            previousCts?.Cancel();
            previousCts?.Dispose();
            // The token from this source is passed to both delays and to Task.Run, so cancelling
            // it stops the task at whichever step it has reached.
            var cts = _dimCts;

            var dimDuration = TimeSpan.FromSeconds(_settings.AutomaticMode.DimDurationAfterImpactSeconds);
            var dimDelay = TimeSpan.FromSeconds(_settings.AutomaticMode.DimDelayAfterImpactSeconds);

            Log.Model.Info(
                $"Auto-dimming lights on impact. Delay [{dimDelay.TotalSeconds:0.0}s], duration [{dimDuration.TotalSeconds:0.0}s]."
                );

            Task.Run(async () =>
                {
                    if(dimDelay > TimeSpan.Zero)
                    {
                        Log.Model.Debug($"Waiting [{dimDelay.TotalSeconds:0.0}] seconds before dimming.");
                    }

                    // A cancelled token makes Task.Delay throw TaskCanceledException, which ends
                    // the task before the next light command runs.
                    await Task.Delay(dimDelay, cts.Token);

                    LightsDimOrOff();

                    await Task.Delay(dimDuration, cts.Token);

                    LightsOn();
                }, cts.Token)
                .ForgetAsync();
        }

        /// <summary>
        /// Each trigger is sent its saved state, so an enabled trigger is switched on and a
        /// disabled one is explicitly switched off; when neither is enabled, no command is sent.
        /// </summary>
        private void ActivateEnabledTriggersOnStartup(LightingControlSettings settings)
        {
            if(settings.SemiAutomaticMode.Trigger1Enabled || settings.SemiAutomaticMode.Trigger2Enabled)
            {
                Log.Model.Info("Activating enabled semi-automatic triggers on application startup.");
                ToggleTrigger1(settings.SemiAutomaticMode.Trigger1Enabled);
                ToggleTrigger2(settings.SemiAutomaticMode.Trigger2Enabled);
            }
            else
            {
                Log.Model.Info("No semi-automatic triggers enabled to activate on startup.");
            }
        }

        /// <summary>
        /// The two commands are spaced by a 50 ms blocking sleep on the calling thread.
        /// </summary>
        private void DisableTriggersOnExit()
        {
            Log.Model.Info("Deactivating all triggers on application exit.");
            ToggleTrigger1(false);
            Thread.Sleep(50);
            ToggleTrigger2(false);
        }

        #endregion // Event Handlers

        #region Device Events

        public event EventHandler<IsConnectedChangedEventArgs> IsConnectedChanged;
        public event EventHandler<LightingStateChangedEventArgs> LightingStateChanged;
        public event EventHandler<LightingControlErrorEventArgs> Error;
        public event EventHandler<TriggerEnabledChangedEventArgs> TriggerEnabledChanged;

        #endregion // Device Events

        #region Controls

        /// <summary>
        /// With dimming enabled the change uses a linear transition, otherwise it is instant. A
        /// failed command sets LightingState to Unknown rather than keeping the previous value.
        /// </summary>
        public void LightsOn()
        {
            // Bail if no device configured.
            if(string.IsNullOrWhiteSpace(_controller?.ComPort))
            {
                return;
            }

            Log.Model.Info("Turning on lights.");
            var transition = _settings.CanDimLights ? LightingTransition.LinearDim : LightingTransition.Instant;
            var success = _controller.LightsOn(transition);

            LightingState = success ? LightingState.On : LightingState.Unknown;
        }

        public void LightsOff()
        {
            // Bail if no device configured.
            if(string.IsNullOrWhiteSpace(_controller?.ComPort))
            {
                return;
            }

            Log.Model.Info("Turning off lights.");
            var transition = _settings.CanDimLights ? LightingTransition.LinearDim : LightingTransition.Instant;
            var success = _controller.LightsOff(transition);

            LightingState = success ? LightingState.Off : LightingState.Unknown;
        }

        /// <summary>
        /// Lets callers request "lights down" in any configuration: when dimming is disabled it
        /// falls back to switching the lights off instead of doing nothing.
        /// </summary>
        public void LightsDimOrOff()
        {
            // Bail if no device configured.
            if(string.IsNullOrWhiteSpace(_controller?.ComPort))
            {
                return;
            }

            // Shortcut to turn off lights.
            if(!_settings.CanDimLights)
            {
                LightsOff();
                return;
            }

            LightsDim();
        }

        /// <summary>
        /// Uses the configured DimPercentage; for example with 30 the controller is asked for 30%
        /// and on success LightingState becomes Dimmed.
        /// </summary>
        public void LightsDim()
        {
            // Bail if no device configured.
            if(string.IsNullOrWhiteSpace(_controller?.ComPort))
            {
                return;
            }

            // Shortcut to bail if not enabled.
            if(!_settings.CanDimLights)
            {
                Log.Model.Info("Trying to dim lights when DimLights settings are not enabled. Ignoring.");
                return;
            }

            var success = _controller.LightsDimToPercentage(_settings.DimPercentage);

            if(success)
            {
                Log.Model.Info($"Dimming lights to {_settings.DimPercentage}%.");
            }
            else
            {
                Log.Model.Warn($"Error dimming lights to {_settings.DimPercentage}%. Device is probably disconnected.");
            }

            LightingState = success ? LightingState.Dimmed : LightingState.Unknown;
        }

        /// <summary>
        /// Standard initialization logic.
        /// </summary>
        public void OnApplicationStartup()
        {
            // Check state.
            if(_initialized)
            {
                Log.Model.Error("Already initialized.");
                return;
            }

            // Connect catches its own exceptions, so this catch handles failures from the trigger
            // and light commands that follow it.
            try
            {
                // If user previously connected then attempt to connect on startup.
                if(!string.IsNullOrWhiteSpace(_settings.ComPort))
                {
                    Log.Model.Info("Attempting to connect to lighting device on application startup.");
                    Connect(_settings.ComPort);

                    ActivateEnabledTriggersOnStartup(_settings);
                    LightsOn();
                }

                _initialized = true;
            }
            catch (Exception ex)
            {
                Log.Model.Error(ex);
                // Leaving the flag false lets a later call try startup again.
                _initialized = false;
            }
        }

        /// <summary>
        /// Application exit logic.
        /// </summary>
        public void OnApplicationExit()
        {
            _exiting = true;

            // Triggers are disabled before the lights go off, and _exiting is already set, so the
            // trigger events this raises leave the saved enable flags untouched for the next
            // startup.
            if(_settings.SemiAutomaticMode.DisableTriggersOnExit)
            {
                DisableTriggersOnExit();
            }

            LightsOff();
        }

        /// <summary>
        /// The port is stored in the settings before validation, so passing a blank name clears the
        /// saved port and the next startup will not try to connect. Connection exceptions are
        /// logged, not rethrown.
        /// </summary>
        public void Connect(string comPort)
        {
            // Update setting.
            _settings.ComPort = comPort;

            if(_controller == null)
            {
                Log.Model.Warn("Controller object is null.");
                return;
            }

            //
            // Ignore attempts to connect to no port name at all.
            //
            if(string.IsNullOrWhiteSpace(comPort))
            {
                Log.Model.Warn($"Not a valid port name: [{comPort}]");
                return;
            }

            try
            {
                Log.Model.Info($"Connecting to [{comPort}].");
                _controller.Connect(comPort);
            }
            catch(Exception ex)
            {
                Log.Model.Error(ex, $"failed on port [{comPort}]");
            }
        }

        /// <summary>
        /// Returns false without sending anything when the controller reports no port; otherwise
        /// returns the controller's result.
        /// </summary>
        public bool ToggleTrigger1(bool newState)
        {
            // Bail if no device configured.
            if(string.IsNullOrWhiteSpace(_controller?.ComPort))
            {
                return false;
            }

            Log.Model.Info($"{GetEnablingDisablingTextUpper(newState)} trigger.");
            var success = _controller.ToggleTrigger1(newState);

            if(!success)
            {
                Log.Model.Warn($"Error {(newState ? "enabling" : "disabling")} trigger.");
            }

            return success;
        }

        public bool ToggleTrigger2(bool newState)
        {
            // Bail if no device configured.
            if(string.IsNullOrWhiteSpace(_controller?.ComPort))
            {
                return false;
            }

            Log.Model.Info($"{GetEnablingDisablingTextUpper(newState)} trigger.");
            var success = _controller.ToggleTrigger2(newState);

            if(!success)
            {
                Log.Model.Warn($"Error {GetEnablingDisablingTextLower(newState)} trigger.");
            }

            return success;
        }

        #endregion // Controls

        #region Public Properties

        /// <summary>
        /// LightingStateChanged is raised on every assignment, even when the state does not change,
        /// so repeated LightsOn calls each notify subscribers.
        /// </summary>
        public LightingState LightingState
        {
            get => _lightingState;
            private set
            {
                SetValue(ref _lightingState, value);
                LightingStateChanged?.Invoke(this, new LightingStateChangedEventArgs(_lightingState));
            }
        }

        /// <summary>
        /// True only when the controller reports a connection and the product's hardware features
        /// allow lighting control; for example a connected controller with no product model gives
        /// false.
        /// </summary>
        public bool IsConnected => (_controller?.IsConnected ?? false) && (_productModel?.Features.Hardware.IsLightingControlSupported.Value ?? false);

        /// <summary>
        /// These read the saved settings rather than querying the device, so they show the last
        /// stored state.
        /// </summary>
        public bool IsTrigger1Enabled => _settings.SemiAutomaticMode.Trigger1Enabled;
        public bool IsTrigger2Enabled => _settings.SemiAutomaticMode.Trigger2Enabled;

        public string ErrorMessage
        {
            get => _errorMessage;
            private set => SetValue(ref _errorMessage, value);
        }

        public LightingControlErrorEventArgs LastErrorEventArgs { get; private set; }

        #endregion // Public Properties

        #region Private Methods

        private static string GetEnablingDisablingTextUpper(bool newState)
        {
            return newState ? "Enabling" : "Disabling";
        }

        private static string GetEnablingDisablingTextLower(bool newState)
        {
            return newState ? "enabling" : "disabling";
        }

        /// <summary>
        /// Re-announces both saved trigger states to subscribers with this model as sender and
        /// refreshes the bound properties, without sending any command to the device.
        /// </summary>
        public void ReloadFromSettings()
        {
            if(_settings == null)
            {
                return;
            }

            // Invoke the event if subscribers exist
            var handler = TriggerEnabledChanged;
            if(handler != null)
            {
                handler(this, new TriggerEnabledChangedEventArgs(1, _settings.SemiAutomaticMode.Trigger1Enabled));
                handler(this, new TriggerEnabledChangedEventArgs(2, _settings.SemiAutomaticMode.Trigger2Enabled));
            }
            RaisePropertyChanged(() => IsTrigger1Enabled);
            RaisePropertyChanged(() => IsTrigger2Enabled);
        }

        #endregion // Private Methods

        #region IDisposable

        /// <summary>
        /// Detaches every handler attached in the constructor so the controller, system-state and
        /// application models stop calling into this instance.
        /// </summary>
        public void Dispose()
        {
            if(_isDisposed)
            {
                return;
            }

            try
            {
                //
                // NOTE: Following is the standard dispose pattern.
                //
                if(_systemStateModel != null)
                {
                    _systemStateModel.SystemStateChanged -= OnSystemStateChanged;
                }

                // Device events.
                _controller.IsConnectedChanged -= ControllerOnIsConnectedChanged;
                _controller.Error -= ControllerOnErrorChanged;
                _controller.TriggerEnabledChanged -= ControllerOnTriggerEnabledChanged;

                // Application events.
                _appModel.ApplicationExiting -= OnApplicationExit;

                // Dispose all subscriptions.
                _subscriptions.Dispose();
                
                // Dispose any pending dim task CTS
                Interlocked.Exchange(ref _dimCts, null)?.Dispose();
            }
            finally
            {
                // Set in finally so that even if unsubscribing throws, a second Dispose returns at
                // once.
                _isDisposed = true;
            }
        }

        #endregion // IDisposable
    }
}
