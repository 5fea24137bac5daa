/*
 * Design-time dimming settings with dimming enabled and dimmable lights reported connected. A
 * percentage entry starts at 30 and runs from 0 to 50 in steps of 10. ResetToDefaults does
 * nothing.
 */
using System.Reactive.Disposables;
using TelnoRen.ViewModel.Interfaces.Settings.Camera;
using TelnoRen.ViewModel.Interfaces.LightingControlSettings;

namespace TelnoRen.ViewModel.Design.LightingControlSettings;

public class LightingDimmingDesignVM : ILightingDimmingVM
{
    public bool IsDimmingEnabled { get; set; }
    public bool IsDimmableLightsConnected { get; }
    public SettingsEntryMinMaxValueVM<uint> DimPercentage { get; }

    public LightingDimmingDesignVM()
    {
        IsDimmingEnabled = true;
        IsDimmableLightsConnected = true;
        // A SettingsEntryUIntVM is stored in a SettingsEntryMinMaxValueVM<uint> property, so the
        // view binds through the base type.
        DimPercentage = new SettingsEntryUIntVM
        {
            Enabled = true, Increment = 10, Min = 0, Max = 50, Value = 30
        };
            
    }
    public void ResetToDefaults()
    {

    }
}
