/*
 * Assembles ILightingAutomationVM with automatic mode as the active mode and fresh automatic and
 * semi-automatic child models. The three mode flags are get-only, so the selection made in the
 * constructor cannot change.
 */
using System.Windows.Input;
using TelnoRen.ViewModel.Interfaces.LightingControlSettings;

namespace TelnoRen.ViewModel.Design.Settings.Hardware.LightingControl;

public sealed class LightingAutomationDesignVM : ILightingAutomationVM
{
    public LightingAutomationDesignVM()
    {
        // Exactly one mode flag is true, so a view offering the mode choices shows automatic as
        // selected.
        IsAutomaticModeEnabled = true;
        IsSemiAutomaticModeEnabled = false;
        IsManualModeEnabled = false;
        LightingAutomaticMode = new LightingAutomaticModeDesignVM();
        LightingSemiAutomaticMode = new LightingSemiAutomaticModeDesignVM();
    }
    public bool IsManualModeEnabled { get; }
    public bool IsSemiAutomaticModeEnabled { get; }
    public bool IsAutomaticModeEnabled { get; }

    public ILightingAutomaticModeVM LightingAutomaticMode { get; }
    public ILightingSemiAutomaticModeVM LightingSemiAutomaticMode { get; }

    /// <summary>
    /// The private setters are never called here, so all three commands stay null.
    /// </summary>
    public ICommand? SetManualModeCommand { get; private set; }
    public ICommand? SetSemiAutomaticModeCommand { get; private set; }
    public ICommand? SetAutomaticModeCommand { get; private set; }

    public void ResetToDefaults() { }
}
