/*
 * Supplies fixed data for IStationConfigurationVM that describes a licensed, enabled two-station
 * setup with one left-handed and one right-handed tab. Field initializers build the two
 * StationTabDesignVM instances, and the constructor then selects the first; that is the only work
 * done at creation. Nearly every status, count and text member is a constant expression rather
 * than a value computed from the collections, so none of them change. The commands run empty
 * actions, the child view-model properties are never assigned, and Dispose does nothing.
 */
using System;
using System.Collections.Immutable;
using System.Collections.ObjectModel;
using System.Windows.Input;
using MelraLin.MotionCatalyst.DomainModel.Protocol;
using MotionCatalyst.Settings.Program;
using ReactiveUI;
using TelnoRen.Model.Interfaces.Station;
using TelnoRen.ViewModel.Interfaces.Settings.Hardware;

namespace TelnoRen.ViewModel.Design.Settings.Hardware;

/// <summary>
/// Design-time ViewModel for the station configuration settings panel.
/// Provides a dual-station setup showing two stations with assigned plates.
/// </summary>
public sealed class StationConfigurationDesignVM : IStationConfigurationVM, IDisposable
{
    // =========================================================================
    // Licensing
    // =========================================================================

    public bool IsMultiStationLicensed { get; } = true;

    // =========================================================================
    // Settings
    // =========================================================================

    public bool IsMultiStationEnabled { get; } = true;
    /// <summary>
    /// Settable, unlike IsMultiStationEnabled beside it, so a binding can toggle it without
    /// affecting any other member.
    /// </summary>
    public bool IsMultiStationUserEnabled { get; set; } = true;
    /// <summary>
    /// Setting it changes neither the two tabs nor StationCount, which are fixed.
    /// </summary>
    public StationConfiguration Configuration { get; set; } = StationConfiguration.Dual;
    public bool IsDualHandednessMode { get; } = true;

    // =========================================================================
    // Station tabs
    // =========================================================================

    public ReadOnlyObservableCollection<IStationTabVM> StationTabs { get; } =
        new(new ObservableCollection<IStationTabVM>
        {
            new StationTabDesignVM("LHB Box", Handedness.Left),
            new StationTabDesignVM("RHB Box", Handedness.Right),
        });

    /// <summary>
    /// Starts as the first tab through the constructor; assigning another value only stores it, and
    /// nothing here reacts.
    /// </summary>
    public IStationTabVM? SelectedStationTab { get; set; }
    public StationSwitchMode SwitchMode { get; set; } = StationSwitchMode.Automatic;

    /// <summary>
    /// Each command is created once per instance with no canExecute condition, so it can be
    /// executed and running it does nothing.
    /// </summary>
    public ICommand AddStationCommand { get; } = ReactiveCommand.Create(() => { });
    public ICommand RemoveStationCommand { get; } = ReactiveCommand.Create(() => { });
    public ICommand ManageStationsCommand { get; } = ReactiveCommand.Create(() => { });
    public ICommand ConfigureSensorPlateCommand { get; } = ReactiveCommand.Create(() => { });
    public ICommand CalibrateSensorPlateCommand { get; } = ReactiveCommand.Create(() => { });
    public ICommand DiagnosticsSensorPlateCommand { get; } = ReactiveCommand.Create(() => { });
    public bool CanDiagnostics { get; } = true;

    // =========================================================================
    // Computed Properties
    // =========================================================================

    public bool HasActiveStationDevices => false;
    /// <summary>
    /// A constant; AllDetectedDevices below starts empty and this count does not follow it.
    /// </summary>
    public int AllDetectedDevicesCount => 2;
    public bool HasDetectedDevices => true;
    public string DetectedDevicesSummary => "2 force plates connected";

    public bool IsAllStationsReady => true;
    public bool NeedsRecalibration => false;
    /// <summary>
    /// Sample text; nothing here updates it when SelectedStationTab changes.
    /// </summary>
    public string LastSwitchReason => "Player handedness (Left): switched to 'LHB Box'";
    public string CalibrationStatusText => "Calibration: 45 days ago";
    public bool ShowCalibrationWarning => true;
    /// <summary>
    /// Recommended staleness matches ShowCalibrationWarning being true and the 45-day status text.
    /// </summary>
    public CalibrationStaleness ActiveCalibrationStaleness => CalibrationStaleness.Recommended;

    /// <summary>
    /// Equals the number of tabs built in StationTabs above.
    /// </summary>
    public int StationCount => 2;
    public int EffectiveStationCount => 2;
    public string StationCountSuffix => " (x2)";
    public bool IsSingleStationMode => false;
    /// <summary>
    /// The only derived flag here: IsSingleStationMode is false, so this is true and station-level
    /// chrome is shown.
    /// </summary>
    public bool ShowStationChrome => !IsSingleStationMode;
    public string SingleStationStatusText => "2 force plates, 1 pad";
    public bool IsBaselineInProgress => false;
    /// <summary>
    /// Null because IsBaselineInProgress is false, so no station is being baselined.
    /// </summary>
    public string? BaselineStationName => null;

    // =========================================================================
    // Device detection and integrated setup
    // =========================================================================

    public ReadOnlyObservableCollection<ISensorPlateDeviceVM> ActiveStationSensorPlateDevices { get; } =
        new(new ObservableCollection<ISensorPlateDeviceVM>());
    /// <summary>
    /// Wraps a private empty collection that nothing else references, so it stays empty, as does
    /// the active-station list above.
    /// </summary>
    public ReadOnlyObservableCollection<ISensorPlateDeviceVM> AllDetectedDevices { get; } =
        new(new ObservableCollection<ISensorPlateDeviceVM>());
    /// <summary>
    /// A single fixed message; like the other wrapped collections, it cannot gain entries.
    /// </summary>
    public ReadOnlyObservableCollection<string> ValidationMessages { get; } =
        new(new ObservableCollection<string> { "✓ 2 plates detected — matches SC2 9090" });

    public PlateValidationState ValidationState => PlateValidationState.Valid;
    public bool ShowLayoutPanel { get; set; } = false;
    public bool ShowSetupProgress => true;
    /// <summary>
    /// Version and detection are complete, assignment is active and calibration is pending, which
    /// is the stage the guidance text below describes.
    /// </summary>
    public SetupStepState SetupStepVersion => SetupStepState.Complete;
    public SetupStepState SetupStepDetect => SetupStepState.Complete;
    public SetupStepState SetupStepAssign => SetupStepState.Active;
    public SetupStepState SetupStepCalibrate => SetupStepState.Pending;
    public bool IsSensorPlateCalibrating => false;
    public string SetupGuidanceText => "Assign plates — step on a plate to assign it to this station.";
    public string SetupCompletionMessage => string.Empty;
    /// <summary>
    /// The two participation flags are complements: enabled is true and disabled is false.
    /// </summary>
    public bool IsSensorPlateParticipationEnabled => true;
    public bool IsSensorPlateParticipationDisabled => false;
    public ICommand ToggleLayoutPanelCommand { get; } = ReactiveCommand.Create(() => { });
    public ICommand ToggleSensorPlateParticipationCommand { get; } = ReactiveCommand.Create(() => { });

    // =========================================================================
    // Child ViewModels
    // =========================================================================

    public ISetupProgressVM SetupProgress { get; }
    /// <summary>
    /// Get-only and assigned nowhere, so this property and SetupProgress, DeviceList,
    /// PlateAssignment and Management are all null.
    /// </summary>
    public IStationCalibrationVM StationCalibration { get; }

    public IStationDeviceListVM DeviceList { get; }
    public IPlateAssignmentVM PlateAssignment { get; }
    public IStationManagementVM Management { get; }
    public string SensorPlateVersionName => "Dual Force Plates";
    public string PhysicalDeviceSummary => "2x AxioForce Launch Pad (Front + Back)";
    public bool IsPositionAssignmentExpanded { get; set; }
    public bool IsSensorPlateCardExpanded { get; set; } = true;

    // =========================================================================
    // Aggregate status summary
    // =========================================================================

    public StatusSeverity AggregateStatusSeverity => StatusSeverity.Ready;
    public string AggregateStatusText => "All systems ready";
    public string AggregateStatusDetail => string.Empty;
    /// <summary>
    /// False, in line with the null action command and the empty label that follow.
    /// </summary>
    public bool HasActionableStatus => false;
    public ICommand? AggregateStatusActionCommand => null;
    public string AggregateStatusActionLabel => string.Empty;
    /// <summary>
    /// ImmutableArray.Empty is an initialized empty array, so enumerating it or reading Length
    /// works, unlike a default ImmutableArray.
    /// </summary>
    public ImmutableArray<StatusItem> StatusItems => ImmutableArray<StatusItem>.Empty;

    /// <summary>
    /// Field initializers run before this body, so StationTabs already holds its two tabs when
    /// index 0 is read.
    /// </summary>
    public StationConfigurationDesignVM()
    {
        // Select the first station tab by default
        SelectedStationTab = StationTabs[0];
    }

    public void Dispose()
    {
    }
}
