/*
 * Design-time hardware settings debug view model. The force plate and pressure plate lists start
 * empty, and all filter, multiplier and selection properties are unset auto-properties.
 */
using System.Collections.ObjectModel;


using ReactiveUI;

using TelnoRen.ViewModel.Interfaces.DebugViewer;

namespace TelnoRen.ViewModel.Design.DebugViewer;

public sealed class HardwareSettingsDebugViewDesignVM : ReactiveObject, ICustomHardwareSettingsDebugViewVM
{
    public HardwareSettingsDebugViewDesignVM()
    {
        // The lists are wrapped in read-only collections with no reference kept to the inner list,
        // so both stay empty.
        ForcePlates = new ReadOnlyObservableCollection<IForcePlateDebugSettingsVM>( new ObservableCollection<IForcePlateDebugSettingsVM>(new List<IForcePlateDebugSettingsVM>()));
        PressurePlates = new ReadOnlyObservableCollection<IPressurePlateDebugSettingsVM>( new ObservableCollection<IPressurePlateDebugSettingsVM>( new List<IPressurePlateDebugSettingsVM>() ) );
    }

    public bool UseDebugLiveCustomPressurePadFilterNoise { get; set; }

    public bool UseDebugPlaybackCustomPressurePadFilterNoise { get; set; }

    public IPressureNoiseFilterSettingsVM DebugPressureFilterNoiseSettings { get; set; }

    public bool UseDebugPlaybackCustomPressurePadFilterThreshold { get; set; }

    public bool UseDebugLiveCustomPressurePadFilterThreshold { get; set; }

    public IPressureThresholdFilterSettingsVM DebugPressureFilterThresholdSettings { get; set; }

    public ReadOnlyObservableCollection<IForcePlateDebugSettingsVM> ForcePlates { get; }

    public IPressurePadMultiplierSettingsVM PressurePadMultiplierSettings { get; set; }

    public ReadOnlyObservableCollection<IPressurePlateDebugSettingsVM> PressurePlates { get; }

    /// <summary>
    /// The selections start as null, which matches the empty lists above.
    /// </summary>
    public IForcePlateDebugSettingsVM SelectedForcePlate { get; set; }

    public IPressurePlateDebugSettingsVM SelectedPressurePlate { get; set; }
}
