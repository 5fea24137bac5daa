/*
 * Debug settings for pressure pads and force plates. Separate bool switches for live and playback
 * select custom noise and threshold filtering. A multiplier object holds center and edge factors
 * for the left and right pads. Plate collections are exposed read-only, each with a writable
 * selected item, so one plate is tuned at a time. Noise and threshold values are defined twice: as
 * plain value interfaces and as reactive pad-level versions that add an Enable flag. This lets the
 * same values appear both as a global debug setting and per plate.
 */
using ReactiveUI;
using System.Collections.ObjectModel;
using System.ComponentModel;
using Splat;

namespace TelnoRen.ViewModel.Interfaces.DebugViewer;

public interface ICustomHardwareSettingsDebugViewVM 
{
    IPressurePadMultiplierSettingsVM PressurePadMultiplierSettings { get; }
    bool UseDebugLiveCustomPressurePadFilterNoise { get; set; }
    bool UseDebugPlaybackCustomPressurePadFilterNoise { get; set; }

    ReadOnlyObservableCollection<IForcePlateDebugSettingsVM> ForcePlates { get; }
    ReadOnlyObservableCollection<IPressurePlateDebugSettingsVM> PressurePlates { get; }
    IForcePlateDebugSettingsVM SelectedForcePlate { get; set; }
    IPressurePlateDebugSettingsVM SelectedPressurePlate { get; set; }

    IPressureNoiseFilterSettingsVM DebugPressureFilterNoiseSettings { get; }
    IPressureThresholdFilterSettingsVM DebugPressureFilterThresholdSettings { get; }

    /// <summary>
    /// These threshold switches mirror the noise switches above, split into playback and live.
    /// </summary>
    bool UseDebugPlaybackCustomPressurePadFilterThreshold { get; set; }
    bool UseDebugLiveCustomPressurePadFilterThreshold { get; set; }
}

/// <summary>
/// A plain value contract. IPressurePadNoiseFilterSettingsVM extends it with notifications and an
/// Enable flag. The debug view exposes it directly as DebugPressureFilterNoiseSettings.
/// </summary>
public interface IPressureNoiseFilterSettingsVM
{
    int T1 { get; set; }
    int T2 { get; set; }

    int MaxDistanceCentimeters { get; set; }

    int MinCount { get; set; }
}

/// <summary>
/// A single double value, extended the same way by IPressurePadThresholdFilterSettingsVM.
/// </summary>
public interface IPressureThresholdFilterSettingsVM
{
    double Value { get; set; }
}

public interface IPressurePadNoiseFilterSettingsVM : IReactiveObject, INotifyPropertyChanged, INotifyPropertyChanging, IEnableLogger, IPressureNoiseFilterSettingsVM
{
    bool Enable { get; set; }
}

public interface IPressurePadThresholdFilterSettingsVM : IReactiveObject, INotifyPropertyChanged, INotifyPropertyChanging, IEnableLogger, IPressureThresholdFilterSettingsVM
{
    bool Enable { get; set; }
}

/// <summary>
/// Center and edge factors for each side are doubles; UsePressurePadMultipliers is a separate bool
/// beside them.
/// </summary>
public interface IPressurePadMultiplierSettingsVM
{
    double LeftPadCenterMultiplier { get; set; }
    double LeftPadEdgeMultiplier { get; set; }
    double RightPadCenterMultiplier { get; set; }
    double RightPadEdgeMultiplier { get; set; }

    bool UsePressurePadMultipliers { get; set; }
}

public interface IForcePlateDebugSettingsVM : IReactiveObject, INotifyPropertyChanged, INotifyPropertyChanging, IEnableLogger
{
    /// <summary>
    /// For a preview of the latency from GRF capture to display.
    /// </summary>
    int ConstantDelayMillisecondsToSubtract { get; set; }

}

public interface IPressurePlateDebugSettingsVM : IReactiveObject, INotifyPropertyChanged, INotifyPropertyChanging, IEnableLogger
{
    /// <summary>
    /// For a preview of the effect of each setting
    /// </summary>
    IPressurePadNoiseFilterSettingsVM FilterSettingsNoise { get; }
    /// <summary>
    /// For a preview of the effect of each setting
    /// </summary>
    IPressurePadThresholdFilterSettingsVM FilterSettingsThreshold { get; }

}
