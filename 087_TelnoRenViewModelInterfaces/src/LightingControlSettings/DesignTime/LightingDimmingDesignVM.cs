/*
 * Design-time dimming settings showing dimming on and dimmable lights present. The dim percentage
 * is 30, within 0 to 50 in steps of 10. Resetting to defaults does nothing.
 */
namespace TelnoRen.ViewModel.Interfaces.LightingControlSettings.DesignTime
{
    public class LightingDimmingDesignVM : ILightingDimmingVM
    {
        public bool IsDimmingEnabled { get; set; }

        public bool IsDimmableLightsConnected { get; private set; }


        public SettingsEntryMinMaxValueVM<uint> DimPercentage { get; private set; }

        public LightingDimmingDesignVM()
        {
            IsDimmingEnabled = true;
            IsDimmableLightsConnected = true;
            DimPercentage = new SettingsEntryMinMaxValueVM<uint>
                                {Enabled = true, Increment = 10, Min = 0, Max = 50, Value = 30};
        }

        public void ResetToDefaults() { }
    }
}
