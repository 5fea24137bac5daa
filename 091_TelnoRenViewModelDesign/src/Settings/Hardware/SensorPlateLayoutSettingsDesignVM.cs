/*
 * Implements ISensorPlateLayoutSettingsVM with fixed parts: a component detection view model that
 * is always shown, and a Layout built from one sensor plate version. Dispose does nothing.
 */
using MelraLin.Collect.Core.SensorPlate.Versions;
using TelnoRen.ViewModel.Interfaces.Settings.Hardware;

namespace TelnoRen.ViewModel.Design.Settings.Hardware;

public sealed class SensorPlateLayoutSettingsDesignVM : ISensorPlateLayoutSettingsVM
{
	public IDeviceLayoutComponentDetectionVM ComponentDetection { get; } = new DeviceLayoutComponentDetectionDesignVM();
	public bool ShowComponentDetection { get; } = true;

	public SensorPlateLayoutSettingsDesignVM()
	{
		Layout = new SensorPlateDeviceDesignVM(new SensorPlateVersion18_Baseball());
	}

	public void Dispose()
	{
	}

	public ISensorPlateDeviceVM Layout { get; set; }
}
