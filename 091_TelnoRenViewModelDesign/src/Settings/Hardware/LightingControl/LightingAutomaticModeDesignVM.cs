/*
 * Gives ILightingAutomaticModeVM two slider models, built once in the constructor with fixed
 * arguments; ResetToDefaults does nothing, so the sliders keep their initial settings.
 */
using TelnoRen.Model.Interfaces;
using TelnoRen.ViewModel.Interfaces.LightingControlSettings;

namespace TelnoRen.ViewModel.Design.Settings.Hardware.LightingControl;

/// <summary>
/// Design-time stub for ILightingAutomaticModeVM.
/// </summary>
public sealed class LightingAutomaticModeDesignVM : ILightingAutomaticModeVM
{
    public LightingAutomaticModeDesignVM()
    {
        AutoDimDurationSeconds = new SliderDesignVM<double>(4.0, 20.0, 6.0, 2.0, true);
        AutoDimDelaySeconds = new SliderDesignVM<double>(0.0, 5.0, 1.0, 0.5, true);
    }

    public ISliderVM<double> AutoDimDurationSeconds { get; }
    public ISliderVM<double> AutoDimDelaySeconds { get; }

    /// <summary>
    /// A no-op, so calling it leaves both slider instances as they were built.
    /// </summary>
    public void ResetToDefaults() { }
}
