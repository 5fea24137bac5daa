/*
 * Exposes the automatic lighting mode's dim duration and dim delay as two sliders, each reading
 * and writing its settings property through a backing property.
 */
using MotionCatalyst.Settings.Hardware.Lights;
using ReactiveUI;
using TelnoRen.Model.Interfaces;
using TelnoRen.ViewModel.Interfaces.LightingControlSettings;

namespace TelnoRen.ViewModel.Settings.Hardware.LightingControl;

public sealed class LightingAutomaticModeVM : ReactiveObject, ILightingAutomaticModeVM
{
    public LightingAutomaticModeVM(LightingControlAutomaticModeSettings automaticSettings)
    {
        var autoDimSeconds_ = new BackingProperty<double>(automaticSettings, () => automaticSettings.DimDurationAfterImpactSeconds);
        var autoDimDelaySeconds_ = new BackingProperty<double>(automaticSettings, () => automaticSettings.DimDelayAfterImpactSeconds);

        // The duration runs from 4 to 20 in steps of 2, for example 4, 6, … 20.
        AutoDimDurationSeconds = new SliderVM<double>(
            minValue: 4,
            maxValue: 20,
            increment: 2,
            isEnabled: true,
            backingProperty: autoDimSeconds_
        );

        // The delay runs from 0 to 5 in steps of 0.1.
        AutoDimDelaySeconds = new SliderVM<double>(
            minValue: 0,
            maxValue: 5,
            increment: 0.1,
            isEnabled: true,
            backingProperty: autoDimDelaySeconds_
        );
    }

    public ISliderVM<double> AutoDimDelaySeconds { get; }

    public ISliderVM<double> AutoDimDurationSeconds { get; }

    /// <summary>
    /// Takes the values of a freshly constructed settings object and writes them through each
    /// slider's Value, so they reach the settings the same way a user edit does.
    /// </summary>
    public void ResetToDefaults()
    {
        var defaults = new LightingControlAutomaticModeSettings();
        AutoDimDurationSeconds.Value = defaults.DimDurationAfterImpactSeconds;
        AutoDimDelaySeconds.Value = defaults.DimDelayAfterImpactSeconds;
    }
}
