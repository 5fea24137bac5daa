/*
 * Exposes two double sliders, for the automatic-mode dim delay and dim duration in seconds, and a
 * reset to defaults.
 */
using TelnoRen.Model.Interfaces;

namespace TelnoRen.ViewModel.Interfaces.LightingControlSettings;

public interface ILightingAutomaticModeVM
{
    ISliderVM<double> AutoDimDurationSeconds { get; }
    ISliderVM<double> AutoDimDelaySeconds { get; }
    void ResetToDefaults();
}
