/*
 * Exposes two trigger toggle commands with matching read-only enabled flags; it extends
 * INotifyPropertyChanged so bindings can follow those flags as they change.
 */
using System.Windows.Input;
using System.ComponentModel;

namespace TelnoRen.ViewModel.Interfaces.LightingControlSettings;

public interface ILightingSemiAutomaticModeVM : INotifyPropertyChanged
{
    ICommand ToggleTrigger1Command { get; }
    ICommand ToggleTrigger2Command { get; }
    bool IsTrigger1Enabled { get; }
    bool IsTrigger2Enabled { get; }
    void ResetToDefaults();
}
