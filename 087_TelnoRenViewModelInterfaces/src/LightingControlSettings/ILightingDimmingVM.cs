/*
 * Exposes a settable dimming flag, a read-only flag for whether dimmable lights are connected, and
 * a bounded unsigned dim percentage.
 */
using TelnoRen.ViewModel.Interfaces.Settings.Camera;

namespace TelnoRen.ViewModel.Interfaces.LightingControlSettings;

public interface ILightingDimmingVM
{
    bool IsDimmingEnabled { get; set; }
    bool IsDimmableLightsConnected { get; }

    Settings.Camera.SettingsEntryMinMaxValueVM<uint> DimPercentage { get; }

    void ResetToDefaults();
}
