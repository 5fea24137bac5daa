/*
 * Shows trigger 1 enabled and trigger 2 disabled for ILightingSemiAutomaticModeVM; both toggle
 * commands stay null and ResetToDefaults leaves the flags as set.
 */
using System.ComponentModel;
using System.Windows.Input;
using TelnoRen.ViewModel.Interfaces.LightingControlSettings;

namespace TelnoRen.ViewModel.Design.Settings.Hardware.LightingControl;

public sealed class LightingSemiAutomaticModeDesignVM : ILightingSemiAutomaticModeVM, INotifyPropertyChanged
{
    public ICommand? ToggleTrigger1Command { get; private set; }
    public ICommand? ToggleTrigger2Command { get; private set; }
    public bool IsTrigger1Enabled { get; set; }
    public bool IsTrigger2Enabled { get; set; }

    public LightingSemiAutomaticModeDesignVM()
    {
        IsTrigger1Enabled = true;
        IsTrigger2Enabled = false;
    }

    public void ResetToDefaults() { }

    /// <summary>
    /// Declared for INotifyPropertyChanged but never raised in this class, so assigning a trigger
    /// flag sends no change notification.
    /// </summary>
    public event PropertyChangedEventHandler? PropertyChanged;
}
