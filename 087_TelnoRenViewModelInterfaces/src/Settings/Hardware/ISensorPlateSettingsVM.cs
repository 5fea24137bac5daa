/*
 * Contracts for the hardware settings screen, which configures sensor plates and the stations they
 * are assigned to. ISensorPlateSettingsVM is the root: it holds the version list, the live layout
 * settings and an IStationConfigurationVM, and it exposes the detection mode, alternative
 * detections and unconsumed devices. IStationConfigurationVM holds the setup progress,
 * calibration, device list, plate assignment and management sub-view-models, and it also repeats
 * many of their members with the same names and types. A view can therefore bind to either the
 * flat surface or one part. The enums at the end give the value sets these members report.
 */
using System.Collections.ObjectModel;
using MotionCatalyst.Settings.Program;
using TelnoRen.Model.Interfaces.Hardware;


namespace TelnoRen.ViewModel.Interfaces.Settings.Hardware;

public interface ISensorPlateSettingsVM : IDisposable
{
    bool SensorPlateChangeInProgress { get; }
    ISensorPlateVersionsVM SensorPlateVersionsVM { get; }
    ISensorPlateLayoutSettingsLiveVM SensorPlateLayoutSettingsLive { get; }
    public bool NoSensorPlatesAvailable { get; }
    bool IsDetectedSuccessfully { get; }
    ReadOnlyObservableCollection<ISensorPlateDeviceVM> SensorPlateDevices { get; }
    IReadOnlyCollection<string> SensorPlateErrorMessages { get; }
    bool IsMultiStationSetupSuggested { get; }
    IStationConfigurationVM StationConfiguration { get; }

    // Hardware configuration mode
    ConfigurationSource PlateConfigurationSource { get; }
    /// <summary>
    /// Through this contract neither mode flag nor PlateConfigurationSource has a setter, so the
    /// mode changes through SwitchToUseDetected and SwitchToOverride or their commands.
    /// </summary>
    bool IsUseDetectedMode { get; }
    bool IsOverrideMode { get; }
    string DetectedHardwareLabel { get; }
    SensorPlateConfigurationState ConfigurationState { get; }
    string DetectedSensorPlateVersionName { get; }
    System.Windows.Input.ICommand ApplyDetectedVersionCommand { get; }
    int DetectedInstanceCount { get; }

    // Alternative detection switching
    IReadOnlyList<AlternativeDetectionVM> AlternativeDetections { get; }
    bool HasAlternativeDetections { get; }

    // Unconsumed devices
    int UnconsumedDeviceCount { get; }
    string UnconsumedDeviceSummary { get; }
    bool HasUnconsumedDevices { get; }

    // Connection status
    bool IsAnyDeviceConnected { get; }

    System.Windows.Input.ICommand SwitchToAlternativeCommand { get; }

    // Multi-station auto-suggest
    bool ShouldSuggestMultiStation { get; }
    string MultiStationSuggestionText { get; }
    System.Windows.Input.ICommand EnableMultiStationCommand { get; }
    System.Windows.Input.ICommand DismissMultiStationSuggestionCommand { get; }

    /// <summary>
    /// Each of these three actions appears twice: as a method for direct calls and as a matching
    /// ICommand below for view bindings.
    /// </summary>
    void SwitchToUseDetected();
    void SwitchToOverride();
    void DismissMismatch();
    System.Windows.Input.ICommand SwitchToUseDetectedCommand { get; }
    System.Windows.Input.ICommand SwitchToOverrideCommand { get; }
    System.Windows.Input.ICommand DismissMismatchCommand { get; }
}

/// <summary>
/// Each of the four setup steps (version, detect, assign, calibrate) is reported as a
/// SetupStepState, along with guidance and completion text. IStationConfigurationVM exposes these
/// same members directly.
/// </summary>
public interface ISetupProgressVM : IDisposable
{
    bool ShowSetupProgress { get; }
    SetupStepState SetupStepVersion { get; }
    SetupStepState SetupStepDetect { get; }
    SetupStepState SetupStepAssign { get; }
    SetupStepState SetupStepCalibrate { get; }
    string SetupGuidanceText { get; }
    string SetupCompletionMessage { get; }
}

/// <summary>
/// ConfigureDeviceForStation takes a station id as a Guid, the same type as
/// IStationTabVM.StationId.
/// </summary>
public interface IStationCalibrationVM : IDisposable
{
    string CalibrationStatusText { get; }
    bool ShowCalibrationWarning { get; }
    Model.Interfaces.Station.CalibrationStaleness ActiveCalibrationStaleness { get; }
    bool NeedsRecalibration { get; }
    System.Windows.Input.ICommand ConfigureSensorPlateCommand { get; }
    System.Windows.Input.ICommand CalibrateSensorPlateCommand { get; }
    System.Windows.Input.ICommand DiagnosticsSensorPlateCommand { get; }
    bool IsSensorPlateCalibrating { get; }
    void ConfigureDeviceForStation(Guid stationId);
}

public interface IStationConfigurationVM : IDisposable
{
    ISetupProgressVM SetupProgress { get; }
    IStationCalibrationVM StationCalibration { get; }
    IStationDeviceListVM DeviceList { get; }
    IPlateAssignmentVM PlateAssignment { get; }
    IStationManagementVM Management { get; }
    bool IsMultiStationLicensed { get; }
    bool IsMultiStationEnabled { get; }
    /// <summary>
    /// Of the three multi-station flags, only the user's choice is settable here; licensing and the
    /// enabled state are read-only.
    /// </summary>
    bool IsMultiStationUserEnabled { get; set; }
    StationConfiguration Configuration { get; set; }
    bool IsDualHandednessMode { get; }
    System.Collections.ObjectModel.ReadOnlyObservableCollection<IStationTabVM> StationTabs { get; }
    /// <summary>
    /// Null means that no station tab is selected.
    /// </summary>
    IStationTabVM? SelectedStationTab { get; set; }
    StationSwitchMode SwitchMode { get; set; }
    System.Windows.Input.ICommand AddStationCommand { get; }
    System.Windows.Input.ICommand RemoveStationCommand { get; }
    System.Windows.Input.ICommand ManageStationsCommand { get; }
    System.Windows.Input.ICommand ConfigureSensorPlateCommand { get; }
    System.Windows.Input.ICommand CalibrateSensorPlateCommand { get; }
    System.Windows.Input.ICommand DiagnosticsSensorPlateCommand { get; }
    bool CanDiagnostics { get; }
    /// <summary>
    /// This collection is named ActiveStationDevices on IStationDeviceListVM, with the same element
    /// type.
    /// </summary>
    ReadOnlyObservableCollection<ISensorPlateDeviceVM> ActiveStationSensorPlateDevices { get; }
    bool HasActiveStationDevices { get; }
    ReadOnlyObservableCollection<ISensorPlateDeviceVM> AllDetectedDevices { get; }
    int AllDetectedDevicesCount { get; }
    bool HasDetectedDevices { get; }
    string DetectedDevicesSummary { get; }
    bool IsAllStationsReady { get; }
    bool NeedsRecalibration { get; }
    string LastSwitchReason { get; }
    string CalibrationStatusText { get; }
    bool ShowCalibrationWarning { get; }
    Model.Interfaces.Station.CalibrationStaleness ActiveCalibrationStaleness { get; }
    int StationCount { get; }
    int EffectiveStationCount { get; }
    string StationCountSuffix { get; }
    bool IsSingleStationMode { get; }
    bool ShowStationChrome { get; }
    string SingleStationStatusText { get; }
    bool IsBaselineInProgress { get; }
    string BaselineStationName { get; }

    /// <summary>Validation state of plate assignments.</summary>
    PlateValidationState ValidationState { get; }

    /// <summary>Validation messages for plate assignments.</summary>
    ReadOnlyObservableCollection<string> ValidationMessages { get; }

    // Collapsible layout panel state
    bool ShowLayoutPanel { get; set; }
    System.Windows.Input.ICommand ToggleLayoutPanelCommand { get; }

    bool ShowSetupProgress { get; }
    SetupStepState SetupStepVersion { get; }
    SetupStepState SetupStepDetect { get; }
    SetupStepState SetupStepAssign { get; }
    SetupStepState SetupStepCalibrate { get; }
    bool IsSensorPlateCalibrating { get; }
    string SetupGuidanceText { get; }
    string SetupCompletionMessage { get; }

    bool IsSensorPlateParticipationEnabled { get; }
    bool IsSensorPlateParticipationDisabled { get; }
    System.Windows.Input.ICommand ToggleSensorPlateParticipationCommand { get; }
    string SensorPlateVersionName { get; }
    string PhysicalDeviceSummary { get; }
    bool IsSensorPlateCardExpanded { get; set; }
    bool IsPositionAssignmentExpanded { get; set; }

    // Aggregate status surface
    Model.Interfaces.Station.StatusSeverity AggregateStatusSeverity { get; }
    string AggregateStatusText { get; }
    string AggregateStatusDetail { get; }
    bool HasActionableStatus { get; }
    System.Windows.Input.ICommand AggregateStatusActionCommand { get; }
    string AggregateStatusActionLabel { get; }
    /// <summary>
    /// ImmutableArray is a struct, so its default value differs from an empty array; IsDefault
    /// tells the two apart.
    /// </summary>
    System.Collections.Immutable.ImmutableArray<Model.Interfaces.Station.StatusItem> StatusItems { get; }
}

/// <summary>
/// A single station tab, identified by StationId. It is the only contract in this file that is not
/// IDisposable. Its only methods are RefreshAssignedPlates and RefreshReadiness, which callers
/// invoke for the plate lists and readiness.
/// </summary>
public interface IStationTabVM
{
    Guid StationId { get; }
    string Name { get; set; }
    bool IsActive { get; set; }
    /// <summary>
    /// Handedness is nullable, so a tab may have none set.
    /// </summary>
    MelraLin.MotionCatalyst.DomainModel.Protocol.Handedness? Handedness { get; set; }
    string SensorPlateVersionName { get; }
    string DeviceLayoutName { get; }
    ReadOnlyObservableCollection<string> AssignedForcePlates { get; }
    ReadOnlyObservableCollection<string> AssignedPressurePads { get; }
    /// <summary>
    /// ForcePlateSlots is typed as a plain IReadOnlyList, unlike the ReadOnlyObservableCollection
    /// used for AssignedForcePlates and AssignedPressurePads.
    /// </summary>
    IReadOnlyList<Model.Interfaces.Station.PlateSlotAssignment> ForcePlateSlots { get; }
    string DisplayName { get; }
    string SummaryText { get; }
    Model.Interfaces.Station.StationReadiness Readiness { get; }
    Model.Interfaces.Station.CalibrationStaleness CalibrationStaleness { get; }
    string CalibrationWarningText { get; }
    bool HasAssignedDevices { get; }
    System.Windows.Input.ICommand ConfigureCommand { get; }
    void RefreshAssignedPlates();
    void RefreshReadiness();
}

public interface IStationDeviceListVM : IDisposable
{
    ReadOnlyObservableCollection<ISensorPlateDeviceVM> ActiveStationDevices { get; }
    bool HasActiveStationDevices { get; }
    bool StationHasAssignedDevices { get; }
    bool IsStationPartiallyAssigned { get; }
    string PartialAssignmentWarningText { get; }
    bool CanDiagnostics { get; }
    bool IsAllStationsReady { get; }
    bool IsBaselineInProgress { get; }
    string BaselineStationName { get; }
    ISensorPlateDeviceVM Layout { get; }
    void SetHighlightedPosition(int positionIndex);
    ISensorPlateDeviceVM CompositeDeviceVM { get; }
    ReadOnlyObservableCollection<IPlateLayoutEntryVM> DiagramEntries { get; }
    double DiagramRotation { get; }
    bool HasDiagramEntries { get; }
    bool ShouldShowLayoutDiagram { get; }
    string AssignedElsewhereMessage { get; }
}

/// <summary>
/// Every member of this contract also appears, with the same name and type, on
/// IStationConfigurationVM.
/// </summary>
public interface IStationManagementVM : IDisposable
{
    bool IsMultiStationLicensed { get; }
    bool IsMultiStationEnabled { get; }
    bool IsMultiStationUserEnabled { get; set; }
    StationConfiguration Configuration { get; set; }
    bool IsDualHandednessMode { get; }

    StationSwitchMode SwitchMode { get; set; }

    int StationCount { get; }
    bool IsSingleStationMode { get; }
    string SingleStationStatusText { get; }
    System.Windows.Input.ICommand AddStationCommand { get; }
    System.Windows.Input.ICommand RemoveStationCommand { get; }
    System.Windows.Input.ICommand ManageStationsCommand { get; }
    bool ShowLayoutPanel { get; set; }
    System.Windows.Input.ICommand ToggleLayoutPanelCommand { get; }
    /// <summary>
    /// Participation appears as two opposite-named read-only flags; with no setter, it is changed
    /// through ToggleSensorPlateParticipationCommand.
    /// </summary>
    bool IsSensorPlateParticipationEnabled { get; }
    bool IsSensorPlateParticipationDisabled { get; }
    System.Windows.Input.ICommand ToggleSensorPlateParticipationCommand { get; }
    string SensorPlateVersionName { get; }
    string PhysicalDeviceSummary { get; }
    bool IsSensorPlateCardExpanded { get; set; }
}

/// <summary>
/// Validation state categories for plate assignments.
/// </summary>
public enum PlateValidationState
{
    /// <summary>
    /// Explicit values fix each state's integer at 0 through 4, so reordering the members would not
    /// renumber them. default(PlateValidationState) is Checking.
    /// </summary>
    Checking = 0,
    Valid = 1,
    Error = 2,
    Override = 3,
    Info = 4
}

public enum SetupStepState
{
    /// <summary>
    /// There are no explicit values, so by declaration order Pending is 0, Active is 1 and Complete
    /// is 2. An unset SetupStepState reads as Pending.
    /// </summary>
    Pending,
    Active,
    Complete
}

/// <summary>
/// Stable semantic position choice, independent of device layout grid shape.
/// </summary>
public enum PositionKey
{
    /// <summary>
    /// Unassigned is listed first, so it is 0 and the default value of an unset PositionKey.
    /// </summary>
    Unassigned,
    Front,
    Back,
    FrontLeft,
    FrontRight,
    Center,
    PressurePad
}

public enum SlotDisplayMode
{
    /// <summary>
    /// None is 0 and the default; by declaration order Single is 1, Dual is 2 and Multi is 3.
    /// </summary>
    None,
    Single,
    Dual,
    Multi
}
