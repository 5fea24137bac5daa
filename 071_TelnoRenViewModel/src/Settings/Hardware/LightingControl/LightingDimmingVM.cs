/*
 * Holds the dimming options: IsDimmingEnabled writes straight through to the settings'
 * CanDimLights flag. DimPercentage is an entry limited to 0–50 in steps of 5, and every change is
 * snapped to the allowed list and stored in settings. IsDimmableLightsConnected combines the flag
 * with the model's connection state and is re-raised whenever the connection changes.
 */
using MelraLin.MotionCatalyst.DomainModel.Utils;
using MotionCatalyst.Settings.Hardware.Lights;
using ReactiveUI;
using TelnoRen.Model.Hardware.Lights;
using TelnoRen.ViewModel.Interfaces.LightingControlSettings;
using TelnoRen.ViewModel.Interfaces.Settings.Camera;

namespace TelnoRen.ViewModel.Settings.Hardware.LightingControl;

public sealed class LightingDimmingVM : ReactiveObject, ILightingDimmingVM
{
    private readonly LightingControlSettings _settings;
    private readonly LightingControlModel _lightingControlModel;
    /// <summary>
    /// Allowed steps, kept in ascending order because Find, FindLast and the nearest search depend
    /// on that order.
    /// </summary>
    private readonly List<uint> _validValues = [0, 5, 10, 15, 20, 25, 50];
    private SettingsEntryMinMaxValueVM<uint> _dimPercentage;

    public LightingDimmingVM(LightingControlSettings settings, LightingControlModel lightingControlModel)
    {
        _settings = settings;
        _lightingControlModel = lightingControlModel;

        lightingControlModel.IsConnectedChanged += (_, _) => this.RaisePropertyChanged(nameof(IsDimmableLightsConnected));

        _settings.CanDimLights = settings.CanDimLights;
        // The initial value comes from settings and is not snapped, because the ValueChanged
        // handler is attached only afterwards.
        DimPercentage = new SettingsEntryUIntVM
        {
            Enabled = true,
            Increment = 5,
            Max = 50,
            Min = 0,
            Value = settings.DimPercentage
        };
        DimPercentage.ValueChanged += DimPercentageOnValueChanged;
    }

    public void ResetToDefaults()
    {
        // A fresh settings object supplies the default values.
        var defaults = new LightingControlSettings();
        IsDimmingEnabled = defaults.CanDimLights;
        DimPercentage.Value = defaults.DimPercentage;
    }

    /// <summary>
    /// Snaps any value to an allowed step: the next step in the direction of the change when there
    /// is one, otherwise the nearest step. The snapped value is written back, which raises
    /// ValueChanged again with a value already in the list, so the loop ends.
    /// </summary>
    private void DimPercentageOnValueChanged(uint value, bool updating)
    {
        if (!_validValues.Contains(value))
        {
            var previous = _settings.DimPercentage;
            // Example: from a stored 25, a step up to 30 jumps to 50, and from 50 a step down to
            // 45 falls to 25.
            if (value > previous && value < _validValues[^1])
                value = _validValues.Find(v => v > value);
            else if (value < previous && value > _validValues[0])
                value = _validValues.FindLast(v => v < value);
            else
                value = BinarySearchUtils.BinarySearchNearest(_validValues, value);
        }
        // The snapped value is stored first, so the next change is compared against it as the
        // previous value.
        _settings.DimPercentage = value;

        if (DimPercentage.Value != value)
            DimPercentage.Value = value;
    }

    public bool IsDimmingEnabled
    {
        get => _settings.CanDimLights;
        set
        {
            _settings.CanDimLights = value;
            this.RaisePropertyChanged();
            // IsDimmableLightsConnected depends on this flag, so its change is raised too.
            this.RaisePropertyChanged(nameof(IsDimmableLightsConnected));
        }
    }

    public bool IsDimmableLightsConnected => IsDimmingEnabled && _lightingControlModel.IsConnected;

    public SettingsEntryMinMaxValueVM<uint> DimPercentage
    {
        get => _dimPercentage;
        set => this.RaiseAndSetIfChanged(ref _dimPercentage, value);
    }
}
