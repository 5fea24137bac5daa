/*
 * Defines the view model for DirectShow image properties. It has nine settings: backlight
 * compensation, brightness, contrast, gain, gamma, hue, saturation, sharpness and white balance.
 * Each one carries an auto flag, an enabled switch, a name and a bounded integer value. Unlike the
 * camera control view model, Update here is synchronous.
 */
using System.Windows.Input;

namespace TelnoRen.ViewModel.Interfaces
{
	public interface ICameraConfigSettingsDirectshowProcAmpSettingVM
	{
		SettingsEntryBoolValueVM Auto { get; }

		bool Enabled { get; set; }

		string Name { get; }

		SettingsEntryMinMaxValueVM<int> Value { get; }
	}

	public interface ICameraConfigSettingsDirectshowProcAmpVM
	{
		ICameraConfigSettingsDirectshowProcAmpSettingVM BacklightCompensation { get; }
		ICameraConfigSettingsDirectshowProcAmpSettingVM Brightness { get; }
		ICameraConfigSettingsDirectshowProcAmpSettingVM Contrast { get; }
		ICameraConfigSettingsDirectshowProcAmpSettingVM Gain { get; }
		ICameraConfigSettingsDirectshowProcAmpSettingVM Gamma { get; }
		ICameraConfigSettingsDirectshowProcAmpSettingVM Hue { get; }

		ICommand RestoreDefaultsCommand { get; }

		ICameraConfigSettingsDirectshowProcAmpSettingVM Saturation { get; }
		ICameraConfigSettingsDirectshowProcAmpSettingVM Sharpness { get; }
		ICameraConfigSettingsDirectshowProcAmpSettingVM WhiteBalance { get; }

		void Update(bool update = false);
	}
}
