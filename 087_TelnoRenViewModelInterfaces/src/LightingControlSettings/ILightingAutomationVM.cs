/*
 * Exposes the lighting mode as three read-only flags, each switched by its own command, together
 * with the automatic and semi-automatic sub-settings and a reset to defaults.
 */
using System.Windows.Input;

namespace TelnoRen.ViewModel.Interfaces.LightingControlSettings;

public interface ILightingAutomationVM
{
    bool IsManualModeEnabled { get; }
    bool IsSemiAutomaticModeEnabled { get; }
    bool IsAutomaticModeEnabled { get; }
    ILightingAutomaticModeVM LightingAutomaticMode { get; }
    ILightingSemiAutomaticModeVM LightingSemiAutomaticMode { get; }
    ICommand SetManualModeCommand { get; }
    ICommand SetSemiAutomaticModeCommand { get; }
    ICommand SetAutomaticModeCommand { get; }
    void ResetToDefaults();
}
