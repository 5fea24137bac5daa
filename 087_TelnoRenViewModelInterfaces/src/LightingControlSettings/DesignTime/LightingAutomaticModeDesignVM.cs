/*
 * Design-time automatic lighting mode exposing one enabled auto-dim setting, whose value starts at
 * its minimum of 4 and ranges to 20 in steps of 2. ResetToDefaults does nothing.
 */
using TelnoRen.ViewModel.Interfaces.Menu.HardwareSettings.LightingControlSettings;

namespace TelnoRen.ViewModel.Interfaces.LightingControlSettings.DesignTime
{
	public class LightingAutomaticModeDesignVM : ILightingAutomaticModeVM
	{
		public SettingsEntryMinMaxValueVM<uint> AutoDimmingSeconds { get; private set; }

		public LightingAutomaticModeDesignVM()
		{
			AutoDimmingSeconds = new SettingsEntryMinMaxValueVM<uint>(){ Enabled = true, Increment = 2, Min = 4, Max = 20, Value = 4};
		}

        public void ResetToDefaults()
        {
            
        }
    }
}
