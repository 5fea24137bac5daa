/*
 * Defines the view model for DirectShow camera controls. Each of the seven axes (exposure, focus,
 * iris, pan, roll, tilt, zoom) is a setting with an auto flag, an enabled switch, a name and a
 * bounded integer value. A restore-defaults command and an asynchronous UpdateAsync complete the
 * contract.
 */
using System.Threading.Tasks;
using System.Windows.Input;

namespace TelnoRen.ViewModel.Interfaces
{
	public interface ICameraConfigSettingsDirectshowCameraControlSettingVM
	{
		SettingsEntryBoolValueVM Auto { get; }

		bool Enabled { get; set; }

		string Name { get; }

		SettingsEntryMinMaxValueVM<int> Value { get; }
	}

	public interface ICameraConfigSettingsDirectshowCameraControlVM
	{
		ICameraConfigSettingsDirectshowCameraControlSettingVM Exposure { get; }
		ICameraConfigSettingsDirectshowCameraControlSettingVM Focus { get; }
		ICameraConfigSettingsDirectshowCameraControlSettingVM Iris { get; }
		ICameraConfigSettingsDirectshowCameraControlSettingVM Pan { get; }

		ICommand RestoreDefaultsCommand { get; }

		ICameraConfigSettingsDirectshowCameraControlSettingVM Roll { get; }
		ICameraConfigSettingsDirectshowCameraControlSettingVM Tilt { get; }
		ICameraConfigSettingsDirectshowCameraControlSettingVM Zoom { get; }

		Task UpdateAsync(bool update = false);
	}
}
