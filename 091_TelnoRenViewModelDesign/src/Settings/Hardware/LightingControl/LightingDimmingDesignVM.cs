/*
 * Provides ILightingDimmingVM with dimming turned on, dimmable lights reported as present and a
 * fixed percentage entry; ResetToDefaults leaves all of it unchanged.
 */
using TelnoRen.ViewModel.Interfaces.LightingControlSettings;
using TelnoRen.ViewModel.Interfaces.Settings.Camera;

namespace TelnoRen.ViewModel.Design.Settings.Hardware.LightingControl;

public sealed class LightingDimmingDesignVM : ILightingDimmingVM
{
    public bool IsDimmingEnabled { get; set; }
    public bool IsDimmableLightsConnected { get; }
    public SettingsEntryMinMaxValueVM<uint> DimPercentage { get; }

    public LightingDimmingDesignVM()
    {
        IsDimmingEnabled = true;
        IsDimmableLightsConnected = true;
        // A SettingsEntryUIntVM stored as the min-max base type: a range of 0 to 50 in steps of 10
        // puts the value 30 three steps above the minimum.
        DimPercentage = new SettingsEntryUIntVM
        {
            Enabled = true,
            Increment = 10,
            Min = 0,
            Max = 50,
            Value = 30,
        };
    }

    public void ResetToDefaults() { }
}
