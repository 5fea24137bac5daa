/*
 * Reports a fixed, inactive layout-settings state. The constructor sets no gap, an empty unit
 * label, the narrow position, no layout and no selected device layout. It hides both the component
 * detection and the layout selector, but still creates a component detection view model.
 * DeviceLayouts and ShowGapLabel are not set, so they start as null and false.
 */
using MelraLin.Collect.Core.SensorPlate;
using ReactiveUI;
using TelnoRen.ViewModel.Interfaces.Settings.Hardware;
using System.Linq.Expressions;

namespace TelnoRen.ViewModel.Design.Settings.Hardware;

public sealed class SensorPlateLayoutSettingsLiveDesignVM : ReactiveObject, ISensorPlateLayoutSettingsLiveVM
{
	public SensorPlateLayoutSettingsLiveDesignVM()
	{
		UnitMetricLabel = "";
		Gap = 0;
		MaximumGap = 0;
		Position = SensorPlatesPositionEnum.Narrow;
		SupportsCustomPosition = false;
		Layout = null;
		ComponentDetection = new DeviceLayoutComponentDetectionDesignVM();
		ShowComponentDetection = false;
		ShowLayoutSelector = false;
		SelectedDeviceLayout = null;
		// default gives the enum's zero value.
		PlateType = default;
	}
	
    public string UnitMetricLabel { get; }
    public double Gap { get; set; }
    public double MaximumGap { get; }
    public SensorPlatesPositionEnum Position { get; set; }
    public bool SupportsCustomPosition { get; }
    public SensorPlateWithCustomGapType PlateType { get; }
	public void Dispose()
	{
	}

	public ISensorPlateDeviceVM Layout { get; }
    public IDeviceLayoutComponentDetectionVM ComponentDetection { get; }
    public bool ShowComponentDetection { get; }
    public IDeviceLayoutSelectorVM[] DeviceLayouts { get; set; }
    public bool ShowLayoutSelector { get; set; }
    public bool ShowGapLabel { get; }
    public IDeviceLayoutSelectorVM SelectedDeviceLayout { get; }
}
