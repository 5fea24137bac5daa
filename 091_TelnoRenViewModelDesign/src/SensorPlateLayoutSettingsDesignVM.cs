/*
 * Supplies a sensor plate layout preview with component detection shown, using a device built for
 * plate version 18 (baseball) instead of the device's default version.
 */
using ReactiveUI;
using TelnoRen.ViewModel.Interfaces;

namespace TelnoRen.ViewModel.Design
{
	public class SensorPlateLayoutSettingsDesignVM
		: ISensorPlateLayoutSettingsVM
	{
		public IDeviceLayoutComponentDetectionVM ComponentDetection { get; } =
			new DeviceLayoutComponentDetectionDesignVM();

		public bool ShowComponentDetection { get; } = true;

		public SensorPlateLayoutSettingsDesignVM()
		{
			// This overrides the device's parameterless default (version 15) with version 18
			// (baseball).
			Layout = new SensorPlateDeviceDesignVM(new MelraLin.Collect.Core.SensorPlate.Versions.SensorPlateVersion18_Baseball());
		}

		public void Dispose()
		{
		}

		public ISensorPlateDeviceVM Layout { get; set; }
	}
}
