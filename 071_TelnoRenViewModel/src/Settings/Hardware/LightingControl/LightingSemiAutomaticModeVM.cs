/*
 * Presents the two semi-automatic triggers as read-only flags taken from the model, plus commands
 * that flip each one. State changes flow back through the model's TriggerEnabledChanged event,
 * which raises the matching property change. The constructor runs that handler once for each
 * trigger to publish the starting state. ResetToDefaults pushes the trigger values from a fresh
 * settings object to the model.
 */
using System.Windows.Input;
using EltaZa.LightingControl;
using MotionCatalyst.Settings.Hardware.Lights;
using ReactiveUI;
using TelnoRen.Model.Hardware.Lights;
using TelnoRen.ViewModel.Interfaces.LightingControlSettings;

namespace TelnoRen.ViewModel.Settings.Hardware.LightingControl;

public sealed class LightingSemiAutomaticModeVM : ReactiveObject, ILightingSemiAutomaticModeVM
{
    private readonly LightingControlModel _model;
    
    public LightingSemiAutomaticModeVM(LightingControlModel model)
    {
        _model = model ?? throw new ArgumentNullException(nameof(model));

        model.TriggerEnabledChanged += ModelOnTriggerEnabledChanged;

        // Priming calls for triggers 1 and 2 so bindings read the current state at once.
        ModelOnTriggerEnabledChanged(this, new TriggerEnabledChangedEventArgs(1, model.IsTrigger1Enabled));
        ModelOnTriggerEnabledChanged(this, new TriggerEnabledChangedEventArgs(2, model.IsTrigger2Enabled));
    }

    public bool IsTrigger1Enabled => _model.IsTrigger1Enabled;
    public bool IsTrigger2Enabled => _model.IsTrigger2Enabled;

    public void ResetToDefaults()
    {
        var defaults = new LightingControlSettings();

        _model.ToggleTrigger1(defaults.SemiAutomaticMode.Trigger1Enabled);
        _model.ToggleTrigger2(defaults.SemiAutomaticMode.Trigger2Enabled);
    }

    private ICommand _toggleTrigger1Command;
    private ICommand _toggleTrigger2Command;

    public ICommand ToggleTrigger1Command => _toggleTrigger1Command ??= ReactiveCommand.Create(ToggleTrigger1);
    public ICommand ToggleTrigger2Command => _toggleTrigger2Command ??= ReactiveCommand.Create(ToggleTrigger2);

    private void ModelOnTriggerEnabledChanged(object sender, TriggerEnabledChangedEventArgs args) 
    {
        // Only trigger ids 1 and 2 are handled; any other id throws NotSupportedException on the
        // thread that raised the event.
        switch (args.TriggerId)
        {
            case 1:
                this.RaisePropertyChanged(nameof(IsTrigger1Enabled));
                UpdateTrigger1Text(args.Enabled);
                break;
            case 2:
                this.RaisePropertyChanged(nameof(IsTrigger2Enabled));
                UpdateTrigger2Text(args.Enabled);
                break;
            default:
                throw new NotSupportedException($"Unknown trigger #{args.TriggerId}");                
        }
    }

    private void UpdateTrigger1Text(bool trigger1Enabled)
    {
    }

    private void UpdateTrigger2Text(bool trigger2Enabled)
    {
    }

    /// <summary>
    /// Each toggle sends the negation of the model's current state; the property change comes later
    /// through the model's event, not from here.
    /// </summary>
    private void ToggleTrigger1() { _model.ToggleTrigger1(!_model.IsTrigger1Enabled); }
    private void ToggleTrigger2() { _model.ToggleTrigger2(!_model.IsTrigger2Enabled); }
}
