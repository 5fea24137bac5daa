/*
 * Presents a lighting controller's state as display text for a debug view and forwards three light
 * commands to it. The constructor subscribes to four model events. It then calls the error,
 * connection and trigger handlers directly with the model's current values, so the bound text
 * starts out matching the model. Each handler only raises a change notification, and the text
 * properties read the model live whenever the view asks for them.
 */
namespace TelnoRen.ViewModel.Windows.DebugViewer;

using EltaZa.LightingControl;
using MotionCatalyst.Logging;
using TelnoRen.Model.Hardware.Lights;
using TelnoRen.ViewModel.Interfaces.DebugViewer;
using ReactiveUI;
using System.Windows.Input;

public sealed class LightingControlDebugViewVM : ReactiveObject, ILightingControlDebugViewVM
{
    private readonly LightingControlModel _model;

    public LightingControlDebugViewVM(LightingControlModel model)
    {
        _model = model;

        // Without a model, no events are subscribed and no initial notifications are raised.
        if (model != null!)
        {
            model.Error += ModelOnError;
            model.IsConnectedChanged += ModelOnIsConnectedChanged;
            model.TriggerEnabledChanged += ModelOnTriggerEnabledChanged;
            model.LightingStateChanged += ModelOnLightingStateChanged;

            // The error and connection handlers ignore their arguments, so only the property names
            // they raise matter here. The trigger calls pass ids 1 and 2, which route to the two
            // status properties.
            ModelOnError(this, model.LastErrorEventArgs);
            ModelOnIsConnectedChanged(this, new IsConnectedChangedEventArgs(model.IsConnected));
            ModelOnTriggerEnabledChanged(this, new TriggerEnabledChangedEventArgs(1, model.IsTrigger1Enabled));
            ModelOnTriggerEnabledChanged(this, new TriggerEnabledChangedEventArgs(2, model.IsTrigger2Enabled));
        }
    }

    private void ModelOnLightingStateChanged(object sender, LightingStateChangedEventArgs lightingStateChangedEventArgs)
    {
        this.RaisePropertyChanged(nameof(LightingStateText));
    }

    /// <summary>
    /// Recomputed on every read. Only LightingStateChanged announces it, and the constructor does
    /// not replay it.
    /// </summary>
    public string LightingStateText => _model.LightingState.ToString();

    public string Trigger1StatusText => _model.IsTrigger1Enabled ? "Enabled" : "Disabled";
    public string Trigger2StatusText => _model.IsTrigger2Enabled ? "Enabled" : "Disabled";
    public string IsConnectedText => _model.IsConnected ? "Connected" : "Disconnected";
    public string ErrorMessage => _model.ErrorMessage;

    private ICommand? _lightsOnCommand;
    /// <summary>
    /// Created on first access and cached, so the same command instance is returned on every later
    /// read.
    /// </summary>
    public ICommand LightsOnCommand => _lightsOnCommand ??= ReactiveCommand.Create(LightsOn);

    private ICommand? _lightsDimCommand;
    public ICommand LightsDimCommand => _lightsDimCommand ??= ReactiveCommand.Create(LightsDim);

    private ICommand? _lightsOffCommand;
    public ICommand LightsOffCommand => _lightsOffCommand ??= ReactiveCommand.Create(LightsOff);

    private void LightsOff() => _model.LightsOff();

    private void LightsDim() => _model.LightsDim();

    private void LightsOn() => _model.LightsOn();

    private void ModelOnTriggerEnabledChanged(object sender, TriggerEnabledChangedEventArgs args)
    {
        // Only ids 1 and 2 map to properties. Any other id, for example 3, logs "Not implemented
        // trigger #3" and raises nothing.
        switch (args.TriggerId)
        {
            case 1:
            {
                this.RaisePropertyChanged(nameof(Trigger1StatusText));
                break;
            }
            case 2:
            {
                this.RaisePropertyChanged(nameof(Trigger2StatusText));
                break;
            }
            default:
            {
                Log.VM.Error("Not implemented trigger #" + args.TriggerId);
                break;
            }
        }
    }

    private void ModelOnIsConnectedChanged(object sender, IsConnectedChangedEventArgs args)
    {
        this.RaisePropertyChanged(nameof(IsConnectedText));
    }

    private void ModelOnError(object sender, LightingControlErrorEventArgs args)
    {
        this.RaisePropertyChanged(nameof(ErrorMessage));
    }
}
