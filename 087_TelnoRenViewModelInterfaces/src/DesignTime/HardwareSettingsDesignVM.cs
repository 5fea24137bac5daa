/*
 * Groups the design-time settings view models for the hardware settings screen. The constructor
 * creates one design instance each for force plate, pressure pad, launch monitor, audio trigger
 * and lighting control settings. SensorPlateSettings has a private setter and is not assigned
 * here, so it stays null.
 */
using TelnoRen.ViewModel.Interfaces.LightingControlSettings;
using TelnoRen.ViewModel.Interfaces.LightingControlSettings.DesignTime;

namespace TelnoRen.ViewModel.Interfaces.DesignTime
{
	public class HardwareSettingsDesignVM : IHardwareSettingsVM
	{
		public HardwareSettingsDesignVM()
		{
			ForcePlateSettings = new ForcePlateSettingsDesignVM();
			PressurePadSettings = new PressurePadSettingsDesignVM();
			LaunchMonitorSettings = new LaunchMonitorSettingsDesignVM();
			AudioTriggerDeviceSettings = new AudioTriggerDeviceSettingsDesignVM();
			LightingControlSettings = new LightingControlSettingsDesignVM();
		}

		public IForcePlateSettingsVM ForcePlateSettings { get; set; }
		public IPressurePadSettingsVM PressurePadSettings { get; set; }
		public ILaunchMonitorSettingsVM LaunchMonitorSettings { get; set; }
		public IAudioTriggerDeviceSettingsVM AudioTriggerDeviceSettings { get; set; }
		public Menu.HardwareSettings.ISensorPlateSettingsVM SensorPlateSettings { get; private set; }
        public ILightingControlSettingsVM LightingControlSettings { get; set; }
	}
}
