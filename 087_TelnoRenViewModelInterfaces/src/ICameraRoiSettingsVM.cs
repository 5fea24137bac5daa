/*
 * Holds a camera region of interest as four bounded unsigned values, X, Y, width and height, with
 * a command to apply them.
 */
using System;
using System.Windows.Input;

namespace TelnoRen.ViewModel.Interfaces
{
	public interface ICameraRoiSettingsVM
	{
		ICommand ApplyROICommand { get; }
		SettingsEntryMinMaxValueVM<UInt32> RegionHeightValue { get; }
		SettingsEntryMinMaxValueVM<UInt32> RegionWidthValue { get; }
		SettingsEntryMinMaxValueVM<UInt32> RegionXValue { get; }
		SettingsEntryMinMaxValueVM<UInt32> RegionYValue { get; }
	}
}
