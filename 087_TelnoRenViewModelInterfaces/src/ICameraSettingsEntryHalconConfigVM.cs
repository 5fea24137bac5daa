/*
 * Shows open settings and device settings as read-only observable collections, with a selectable
 * visibility filter, an enabled-only toggle, Save and Dispose.
 */
using System.Collections.ObjectModel;
using System;

namespace TelnoRen.ViewModel.Interfaces
{
	public interface ICameraSettingsEntryHalconConfigVM
		: IDisposable
	{
		ReadOnlyObservableCollection<ISettingOverrideVM> OpenSettings { get; }
		ReadOnlyObservableCollection<ISettingExVM> DeviceSettings { get; }
		string DeviceSettingsVisibilitySelected { get; set; }
		ObservableCollection<string> DeviceSettingsVisibility { get; }
		bool ShowOnlyEnabled { get; set; }
		void Save();
	}
}
