/*
 * Presents sensor plate settings with fixed values. Three device view models go into a
 * dynamic-data source list, which is mirrored into a read-only observable collection for binding.
 * Alongside sit a versions selector, a live layout settings view model and detection flags. The
 * source list and the binding subscription are the only resources owned, and Dispose releases
 * both. The mode-switch methods do nothing, and command properties that are never assigned remain
 * null.
 */
using System;
using System.Collections.Generic;
using System.Collections.ObjectModel;
using System.Windows.Input;
using DynamicData;
using MotionCatalyst.Settings.Program;
using TelnoRen.Collect.HardwareVersions;
using TelnoRen.Model.Hardware;
using TelnoRen.Model.Interfaces.Hardware;
using TelnoRen.Utilities;
using TelnoRen.ViewModel.Interfaces.Settings.Hardware;
using MelraLin.Collect.Core.SensorPlate.Versions;
using MelraLin.Collect.Core.PressurePad;
using UnitsNet;
namespace TelnoRen.ViewModel.Design.Settings.Hardware;

public sealed class SensorPlateSettingsDesignVM : ISensorPlateSettingsVM
{
    private readonly ReadOnlyObservableCollection<ISensorPlateDeviceVM> _hardwareDevices;

    private readonly SourceList<ISensorPlateDeviceVM> _hardwareDevicesList;
    /// <summary>
    /// Holds the subscription that keeps _hardwareDevices in step with _hardwareDevicesList.
    /// Disposing it stops further updates.
    /// </summary>
    private readonly DisposableGroup _cds = new();

    public IReadOnlyCollection<string> SensorPlateErrorMessages { get; } = ["Validation error message"];
    public IStationConfigurationVM StationConfiguration { get; } = new StationConfigurationDesignVM();

    public bool IsUseDetectedMode { get; } = true;
    public string DetectedHardwareLabel { get; } = "Detected: Dual Force Plates";
    public string DetectedSensorPlateVersionName { get; } = string.Empty;
    public int DetectedInstanceCount { get; } = 1;

    public IReadOnlyList<AlternativeDetectionVM> AlternativeDetections { get; } =
        Array.Empty<AlternativeDetectionVM>();

    public string UnconsumedDeviceSummary { get; } = string.Empty;
    public bool IsAnyDeviceConnected { get; } = true;
    public string MultiStationSuggestionText { get; } = string.Empty;

    public SensorPlateSettingsDesignVM()
    {
        _hardwareDevicesList = new();

        // Every entry comes from the parameterless device constructor. All three therefore share
        // the same version, name and "Front Left" position label.
        for (int i = 0; i < 3; i++)
        {
            _hardwareDevicesList.Add(new SensorPlateDeviceDesignVM());
        }

        // Connect replays the three items already added as its first change set, so
        // _hardwareDevices holds all three when the constructor returns. Bind fills the collection
        // only once the pipeline is subscribed, which is why Subscribe is called.
        _cds.Add(_hardwareDevicesList.Connect()
                                 .Bind(out _hardwareDevices)
                                 .Subscribe());

        // The initializer replaces the first available version, which the versions view model
        // selected in its own constructor, with a new selector. Selector equality compares the
        // underlying versions. This selector therefore matches a list entry built from an equal
        // version, even though it is a different object.
        SensorPlateVersionsVM = new SensorPlateVersionsDesignVM
        {
            SelectedSensorPlateVersion =
                new SensorPlateVersionSelectorDesignVM(new SensorPlateVersion15_BaseballWithPressure())
        };

        SensorPlateLayoutSettingsLive = new SensorPlateLayoutSettingsLiveDesignVM();

        // Combined with successful detection and plates being available, this leaves the view in
        // its change-in-progress state.
        SensorPlateChangeInProgress = true;

        IsDetectedSuccessfully = true;
        NoSensorPlatesAvailable = false;
    }
		



    public ReadOnlyObservableCollection<ISensorPlateDeviceVM> SensorPlateDevices => _hardwareDevices;
    public ISensorPlateLayoutSettingsLiveVM SensorPlateLayoutSettingsLive { get; }
    public bool SensorPlateChangeInProgress { get; }
    public ISensorPlateVersionsVM SensorPlateVersionsVM { get; }
    public bool IsDetectedSuccessfully { get; }
    public bool NoSensorPlatesAvailable { get; }
    public bool IsMultiStationSetupSuggested { get; }
    public ConfigurationSource PlateConfigurationSource { get; }
    public bool IsOverrideMode { get; }
    public SensorPlateConfigurationState ConfigurationState { get; }
    public bool HasAlternativeDetections { get; }
    public int UnconsumedDeviceCount { get; }
    public bool HasUnconsumedDevices { get; }
    public bool ShouldSuggestMultiStation { get; }

    public ICommand EnableMultiStationCommand { get; }
    public ICommand DismissMultiStationSuggestionCommand { get; }
    public ICommand SwitchToAlternativeCommand { get; }
    public ICommand ApplyDetectedVersionCommand { get; }

    public void SwitchToUseDetected() { }
    public void SwitchToOverride()
    {
    }

    public void DismissMismatch()
    {
    }

    public ICommand SwitchToUseDetectedCommand { get; }
    public ICommand SwitchToOverrideCommand { get; }
    public ICommand DismissMismatchCommand { get; }

    public void Dispose()
    {
        // The source list is disposed before the binding subscription held in _cds.
        _hardwareDevicesList.Dispose();
        _cds.Dispose();
    }
}
