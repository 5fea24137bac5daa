/*
 * Contracts for sensor plate layout settings. The base contract offers a settable gap and
 * position, with MaximumGap beside the gap. The live contract adds the device layout, component
 * detection and a list of layout choices with the current one.
 */
using System.Reflection.Metadata.Ecma335;
using ReactiveUI;
using TelnoRen.Model.Interfaces;
using TelnoRen.ViewModel.Interfaces;

namespace TelnoRen.ViewModel.Interfaces.Settings.Hardware;

public interface ISensorPlateLayoutSettingsLiveVM : ISensorPlateLayoutSettingsVM
{
    ISensorPlateDeviceVM Layout { get; }
    IDeviceLayoutComponentDetectionVM ComponentDetection { get; }
    bool ShowComponentDetection { get; }
    IDeviceLayoutSelectorVM[] DeviceLayouts { get; }
    /// <summary>
    /// ShowLayoutSelector is the only settable member the live contract adds; its other Show flags
    /// are read-only.
    /// </summary>
    bool ShowLayoutSelector { get; set; }
    bool ShowGapLabel { get; }
    IDeviceLayoutSelectorVM SelectedDeviceLayout { get; }
}

public interface ISensorPlateLayoutSettingsVM : IReactiveObject, IDisposable
{
    string UnitMetricLabel { get; }
    double Gap { get; set; }
    double MaximumGap { get; }
    MelraLin.Collect.Core.SensorPlate.SensorPlatesPositionEnum Position { get; set; }
    bool SupportsCustomPosition { get; }
    MelraLin.Collect.Core.SensorPlate.SensorPlateWithCustomGapType PlateType { get; }
}
