/*
 * Turns many reactive sources into bindable properties for the sensor plate settings screen. These
 * sources are detected devices, the sensor plate device list, the available and selected versions,
 * the station switches, the configuration source, and the configuration model's state, detected
 * version, assessment and configured version. Device and version changes are combined, throttled
 * for 250 ms and moved to the UI scheduler. They then run UpdateState, which validates the
 * selection through SensorPlateSelectionBusinessLogic and sets the error messages and labels.
 * Assessments drive the alternative-detection, unconsumed-device and multi-station suggestion
 * properties, which RecomputeMultiStationSuggestion recalculates from the latest stored
 * assessment. Every constructor subscription goes into one DisposableGroup, and Dispose releases
 * it together with the injected change detector and station configuration.
 */
using System;
using System.Collections.Generic;
using System.Collections.ObjectModel;
using System.Diagnostics.CodeAnalysis;
using System.Linq;
using System.Reactive.Subjects;
using System.Reactive;
using System.Reactive.Linq;
using System.Runtime.CompilerServices;
using System.Windows.Input;
using DynamicData;
using MelraLin.Collect.Core;
using MelraLin.Collect.Core.SensorPlate.Versions;
using MelraLin.Collect.Core.SensorPlate;
using MelraLin.MotionCatalyst.DomainModel;
using MelraLin.Utils.Collections;
using MelraLin.Utils.Extensions;
using MelraLin.Utils.Rx;
using MotionCatalyst.Logging;
using MotionCatalyst.Settings.Program;
using ReactiveUI;
using ReactiveUI.SourceGenerators;
using TelnoRen.Model.Capture.BusinessLogic;
using TelnoRen.Model.Interfaces;
using TelnoRen.Model.Interfaces.Hardware;
using TelnoRen.Model.Interfaces.Platform;
using TelnoRen.Model.Interfaces.Station;
using TelnoRen.Utilities;
using TelnoRen.ViewModel.Interfaces.Settings.Hardware;
using TelnoRen.ViewModel.Utilities;
using SensorPlateSelectionBusinessLogic = TelnoRen.Model.Capture.BusinessLogic.SensorPlateSelectionBusinessLogic;

namespace TelnoRen.ViewModel.Settings.Hardware
{
    public sealed partial class SensorPlateSettingsVM : ReactiveObject, ISensorPlateSettingsVM, IDisposable
    {
        // Fields
        private readonly ReadOnlyObservableCollection<ISensorPlateDeviceVM> _sensorPlateDevicesListVm;
        /// <summary>
        /// Kept so Dispose can dispose it; its SensorPlateChangeInProgress stream also feeds the
        /// SensorPlateChangeInProgress property.
        /// </summary>
        private readonly ISensorPlateChangeDetectorModel _sensorPlateChangeDetectorModel;
        /// <summary>
        /// Backs SensorPlateVersionsVM and is fed by the subject below; the constructor reads
        /// SensorPlateVersionsVM right after creating it, so that read relies on the subject's
        /// initial value having reached this helper.
        /// </summary>
        private readonly ObservableAsPropertyHelper<ISensorPlateVersionsVM> _sensorPlateVersionsVM;
        /// <summary>
        /// Holds the versions VM passed to the constructor as its current value; the
        /// configured-version handler pushes the same instance into it again after changing the
        /// selection.
        /// </summary>
        private readonly BehaviorSubject<ISensorPlateVersionsVM> _sensorPlateVersionsVMObs;
        private readonly IStationModel _stationModel;
        private readonly ISensorPlateConfigurationModel _configModel;
        /// <summary>
        /// Every subscription made in the constructor is added here, so one Dispose call ends them
        /// all.
        /// </summary>
        private readonly DisposableGroup _subscriptions = new();
        /// <summary>
        /// Makes a second Dispose call a no-op.
        /// </summary>
        private bool _isDisposed = false;
        /// <summary>
        /// Gives ComputeShouldSuggestMultiStation and BuildSuggestionText an assessment to read
        /// before configModel.CurrentAssessment first emits; it is replaced on each emission.
        /// </summary>
        private DetectionAssessment _latestAssessment = DetectionAssessment.NoMatch(null, "initial");
        /// <summary>
        /// Set by UpdateState from validation issues that carry a message key;
        /// UpdateStateNoSensorPlatesAvailable does not touch it, so messages from an earlier run
        /// stay in place on that path.
        /// </summary>
        [Reactive] [InternalState] public partial IReadOnlyCollection<string> SensorPlateErrorMessages { get; private set; }
        /// <summary>
        /// True only after an UpdateState run found no non-null version among the available
        /// selectors.
        /// </summary>
        [Reactive] public partial bool NoSensorPlatesAvailable { get; private set; }

        /// <summary>
        /// Backing field for SensorPlateChangeInProgress, whose setter logs each assignment.
        /// </summary>
        private bool _sensorPlateChangeInProgress;

        // Constructor
        public SensorPlateSettingsVM(
            IDetectedSensorPlateDevicesModel detectedSensorPlateDevicesModel,
            ISensorPlateChangeDetectorModel sensorPlateChangeDetectorModel,
            ISensorPlateVersionsVM sensorPlateVersionsVM,
            ISensorPlateDevicesListVM sensorPlateDevicesListVM,
            ISchedulers schedulers,
            ISensorPlateLayoutSettingsLiveVM sensorPlateLayoutSettingsLive,
            IStationConfigurationVM stationConfiguration,
            IStationModel stationModel,
            ISensorPlateConfigurationModel configModel,
            IStationSelectors stationSelectors,
            System.Reactive.Concurrency.IScheduler? uiScheduler = null)
        {
            // Dependencies are checked before any subscription is built, so a missing one fails
            // here instead of inside a stream callback.
            ArgumentNullException.ThrowIfNull(sensorPlateDevicesListVM);
            ArgumentNullException.ThrowIfNull(schedulers);
            ArgumentNullException.ThrowIfNull(stationModel);
            ArgumentNullException.ThrowIfNull(configModel);
            ArgumentNullException.ThrowIfNull(stationSelectors);
            _sensorPlateChangeDetectorModel = sensorPlateChangeDetectorModel ?? throw new ArgumentNullException(nameof(sensorPlateChangeDetectorModel));
            SensorPlateLayoutSettingsLive = sensorPlateLayoutSettingsLive ?? throw new ArgumentNullException(nameof(sensorPlateLayoutSettingsLive));
            StationConfiguration = stationConfiguration ?? throw new ArgumentNullException(nameof(stationConfiguration));
            _stationModel = stationModel;
            _configModel = configModel;

            // Use default scheduler if none provided
            uiScheduler ??= RxSchedulers.MainThreadScheduler;

            // Initialize commands
            SwitchToUseDetectedCommand = ReactiveCommand.Create(SwitchToUseDetected);
            SwitchToOverrideCommand = ReactiveCommand.Create(SwitchToOverride);
            DismissMismatchCommand = ReactiveCommand.Create(DismissMismatch);
            // The zero-argument lambda makes this a command whose result is the model's
            // ApplyDetectedVersionResult; SwitchToUseDetected calls the same model method but
            // discards the result.
            ApplyDetectedVersionCommand = ReactiveCommand.Create<ApplyDetectedVersionResult>(
                () => _configModel.ApplyDetectedVersion());
            // The one-parameter lambda makes DetectionCandidate the command parameter, which the
            // view supplies from an alternative detection entry.
            SwitchToAlternativeCommand = ReactiveCommand.Create<DetectionCandidate>(
                candidate => _configModel.SwitchToAlternative(candidate));
            // No separate command is created; enabling multi-station reuses the station
            // configuration's ManageStationsCommand.
            EnableMultiStationCommand = stationConfiguration.ManageStationsCommand;
            DismissMultiStationSuggestionCommand = ReactiveCommand.Create(() =>
            {
                // Nothing in this class clears this flag again, so once dismissed, the banner
                // stays hidden for the lifetime of this instance.
                _multiStationSuggestionDismissed = true;
                RecomputeMultiStationSuggestion();
            });

            // Recompute the suggestion banner whenever the underlying switches
            // change.
            stationConfiguration.WhenAnyValue(
                    x => x.IsMultiStationEnabled,
                    x => x.IsMultiStationLicensed,
                    x => x.IsSensorPlateParticipationEnabled)
                .Subscribe(_ => RecomputeMultiStationSuggestion())
                .AddTo(_subscriptions);

            // Process Sensor Plate Versions Changes
            _sensorPlateVersionsVMObs = new BehaviorSubject<ISensorPlateVersionsVM>(sensorPlateVersionsVM);
            // ToProperty wires the subject into the helper; the constructor reads
            // SensorPlateVersionsVM from here onward.
            _sensorPlateVersionsVM = _sensorPlateVersionsVMObs.ToProperty(this, vm => vm.SensorPlateVersionsVM);

            // CombineLatest emits only after both inputs have produced a value. For example,
            // detector true with versions available gives true, while detector true with no
            // versions gives false.
            var combinedInProgress = _sensorPlateChangeDetectorModel.SensorPlateChangeInProgress
                .DistinctUntilChanged()
                .CombineLatest(sensorPlateVersionsVM.NoSensorPlateVersionsAvailable,
                    (inProgress, noSensorPlatesAvailable) => (inProgress, noSensorPlatesAvailable));

            // UpdateState's finally also writes false here, so the flag can drop before the
            // detector itself reports false.
            combinedInProgress.Subscribe(p => SensorPlateChangeInProgress = p.inProgress && !p.noSensorPlatesAvailable).AddTo(_subscriptions);

            // Sensor Plate Devices
            var sensorPlateDevicesList = sensorPlateDevicesListVM.SensorPlateDevicesList.Connect();
            // Binding happens on the UI dispatcher because the bound collection is what the view
            // observes.
            sensorPlateDevicesList.ObserveOn(schedulers.UiDispatcher).Bind(out _sensorPlateDevicesListVm).Subscribe().AddTo(_subscriptions);

            // The StartWith empty list gives the device combination below a value for this input
            // from the start, so UpdateState can run before the device list changes.
            var sensorPlateDeviceDescAndDevices = sensorPlateDevicesList
                .ToCollection()
                .Select(collection => collection.Select(d => d.DescAndDevices).ToList().AsReadOnly())
                .StartWith([new List<SensorPlateDeviceWithHardwareDevices>().AsReadOnly()]);

            // Updates propagate to our properties
            detectedSensorPlateDevicesModel.SensorPlateDevices
                .CombineLatest(
                    sensorPlateDeviceDescAndDevices,
                    this.SensorPlateVersionsVM.AvailableSensorPlateVersionsSnapshots,
                    this.SensorPlateVersionsVM.WhenAnyValue(vm => vm.SelectedSensorPlateVersion),
                    this.StationConfiguration.WhenAnyValue(x => x.IsMultiStationEnabled),
                    stationModel.PlateConfigurationSource,
                    (allDevices, detectedDevices, availableDevices, selectedVersion, _, configSource) =>
                        (allDevices, detectedDevices, availableDevices, selectedVersion, configSource))
                .Throttle(TimeSpan.FromMilliseconds(250), schedulers.Default)
                .ObserveOn(uiScheduler)
                .Select(v => {
                    // The stream combines six inputs and throttles them on schedulers.Default, so
                    // a burst of changes within 250 ms leads to one UpdateState call with only the
                    // latest values. The IsMultiStationEnabled value is dropped by the selector
                    // and exists only so that toggling it re-runs UpdateState, which reads
                    // StationConfiguration directly.
                    PlateConfigurationSource = v.configSource;
                    // At most one of the two mode flags is true; a source value other than
                    // UseDetected or Override leaves both false.
                    IsUseDetectedMode = v.configSource == ConfigurationSource.UseDetected;
                    IsOverrideMode = v.configSource == ConfigurationSource.Override;
                    // A null selection passes a null version into validation.
                    UpdateState(v.allDevices, v.detectedDevices, v.availableDevices, v.selectedVersion?.Version);
                    return Unit.Default;
                })
                .Catch<Unit, NotFoundException>(e =>
                {
                    // Only NotFoundException is caught. After it is logged, the empty sequence
                    // completes this subscription, so UpdateState no longer runs from this stream;
                    // other exception types are not handled here.
                    Log.VM.Error(e, "Error when listening on detected sensor plates");
                    return Observable.Empty<Unit>();
                })
                .Subscribe()
                .AddTo(_subscriptions);

            // Synchronously snapshot the current source.
            stationModel.PlateConfigurationSource
                .Take(1)
                .Subscribe(source =>
                {
                    // Sets the mode flags from the first source value without waiting for the 250
                    // ms throttle of the combined stream.
                    PlateConfigurationSource = source;
                    IsUseDetectedMode = source == ConfigurationSource.UseDetected;
                    IsOverrideMode = source == ConfigurationSource.Override;
                })
                .AddTo(_subscriptions);

            // Runtime configuration state.
            configModel.ConfigurationState
                .Subscribe(state => ConfigurationState = state)
                .AddTo(_subscriptions);

            // Both this handler and UpdateState write DetectedHardwareLabel, so whichever of them
            // runs last decides the text shown.
            configModel.DetectedVersion
                .Subscribe(version =>
                {
                    // A null version yields an empty name and the waiting-for-hardware label.
                    DetectedSensorPlateVersionName = version?.Name ?? string.Empty;
                    if (version is not null)
                    {
                        DetectedHardwareLabel = Loc.Service.GetFormattedString(
                            "Settings.SensorPlates.DetectedHardware", version.Name);
                    }
                    else
                    {
                        DetectedHardwareLabel = Loc.Service.GetString(
                            "Settings.SensorPlates.WaitingForHardware");
                    }
                })
                .AddTo(_subscriptions);

            // Assessment-driven UI: instance count, alternatives, unconsumed
            // devices and the multi-station suggestion.
            configModel.CurrentAssessment
                .ObserveOn(uiScheduler)
                .Subscribe(assessment =>
                {
                    // Stored because RecomputeMultiStationSuggestion also runs from station-switch
                    // changes and the dismiss command, which must read the most recent assessment.
                    _latestAssessment = assessment;
                    // Falls back to 1 when there is no top candidate.
                    DetectedInstanceCount = assessment.TopCandidate?.InstanceCount ?? 1;
                    AlternativeDetections = assessment.AlternativeDetections
                        .Select(c => new AlternativeDetectionVM(c))
                        .ToArray();
                    // Computed from the assessment rather than from the new array; both hold the
                    // same count.
                    HasAlternativeDetections = assessment.AlternativeDetections.Count > 0;
                    UnconsumedDeviceCount = assessment.UnconsumedDevices.Count;
                    HasUnconsumedDevices = assessment.UnconsumedDevices.Count > 0;
                    // UnconsumedDeviceCount must be set before the recompute call below, because
                    // the suggestion rules and the suggestion text read it.
                    UnconsumedDeviceSummary = FormatUnconsumedSummary(assessment.UnconsumedDevices);
                    // Runs last so it sees every value assigned above.
                    RecomputeMultiStationSuggestion();
                })
                .AddTo(_subscriptions);

            // Unassigned devices banner.
            stationSelectors.UnassignedWarning
                .ObserveOn(uiScheduler)
                .Subscribe(warning =>
                {
                    // A warning that is not meaningful counts as zero devices, whatever its Count
                    // says.
                    UnassignedDeviceCount = warning.IsMeaningful ? warning.Count : 0;
                    HasUnassignedDevices = warning.IsMeaningful && warning.Count > 0;
                    var visibleCount = warning.IsMeaningful ? warning.Count : 0;
                    // Example: a count of 1 picks the singular text, a count of 3 formats the
                    // plural text with 3, and a count of 0 gives an empty string.
                    UnassignedDevicesMessageText = visibleCount switch
                    {
                        1 => Loc.Service.GetString("Settings.Station.UnassignedDevicesMessage.Singular"),
                        > 1 => Loc.Service.GetFormattedString(
                            "Settings.Station.UnassignedDevicesMessage", visibleCount),
                        _ => string.Empty,
                    };
                })
                .AddTo(_subscriptions);

            // IsAnyDeviceConnected: true when the raw device count is non-zero,
            // or a filtered entry carries the unselected sensor plate version.
            detectedSensorPlateDevicesModel.SensorPlateDevices
                .CombineLatest(
                    detectedSensorPlateDevicesModel.FilteredSensorPlateDevices,
                    (raw, filtered) =>
                        raw.Count > 0
                        || filtered.Any(d => d.SensorPlateVersionDetected is SensorPlateVersion47_Unselected))
                .DistinctUntilChanged()
                .ObserveOn(uiScheduler)
                .Subscribe(hasDevices => IsAnyDeviceConnected = hasDevices)
                .AddTo(_subscriptions);

            // Version -> combo: when a version is configured, pick it into the
            // combo and re-publish the versions VM so UpdateState runs again.
            var isNudgingSelector = false;
            // Re-entrancy guard: while it is true, any ConfiguredVersion notification raised
            // synchronously by the selection change below returns immediately.
            configModel.ConfiguredVersion
                .Subscribe(version =>
                {
                    // A null configured version leaves the combo selection unchanged.
                    if (isNudgingSelector || version is null) return;
                    // Matches by Equals on each selector's Version; if the configured version is
                    // not offered, nothing changes.
                    var match = SensorPlateVersionsVM.AvailableSensorPlateVersions
                        .FirstOrDefault(v => version.Equals(v.Version));
                    // Skips the assignment when the combo already shows the configured version, so
                    // nothing is raised again.
                    if (match is not null && !version.Equals(SensorPlateVersionsVM.SelectedSensorPlateVersion?.Version))
                    {
                        isNudgingSelector = true;
                        try
                        {
                            // This assignment is what the SelectedSensorPlateVersion observation
                            // in the combined stream picks up, leading to a throttled UpdateState.
                            SensorPlateVersionsVM.SelectedSensorPlateVersion = match;
                            _sensorPlateVersionsVMObs.OnNext(SensorPlateVersionsVM);
                        }
                        finally
                        {
                            // Reset in finally so that an exception from the assignment or OnNext
                            // cannot leave later notifications ignored.
                            isNudgingSelector = false;
                        }
                    }
                })
                .AddTo(_subscriptions);
        }

        public ISensorPlateLayoutSettingsLiveVM SensorPlateLayoutSettingsLive { get; }
        public IStationConfigurationVM StationConfiguration { get; }

        // Properties
        public ReadOnlyObservableCollection<ISensorPlateDeviceVM> SensorPlateDevices => _sensorPlateDevicesListVm;

        /// <summary>
        /// The setter logs every assignment, including ones that do not change the value, because
        /// the log call comes before RaiseAndSetIfChanged.
        /// </summary>
        public bool SensorPlateChangeInProgress
        {
            get => _sensorPlateChangeInProgress;
            private set
            {
                Log.VM.Debug($"Sensor plate change in progress: {value}");
                this.RaiseAndSetIfChanged(ref _sensorPlateChangeInProgress, value);
            }
        }


        /// <summary>
        /// Throws InvalidOperationException if the helper holds no value.
        /// </summary>
        public ISensorPlateVersionsVM SensorPlateVersionsVM => _sensorPlateVersionsVM.Value ?? throw new InvalidOperationException();

        private bool _isDetectedSuccessfully;
        /// <summary>
        /// True when validation returned a selected version, and forced to false when no versions
        /// are available.
        /// </summary>
        public bool IsDetectedSuccessfully
        {
            get => _isDetectedSuccessfully;
            private set => this.RaiseAndSetIfChanged(ref _isDetectedSuccessfully, value);
        }

        /// <summary>
        /// Comes from a MultiStationSetupRequired validation issue in UpdateState; it is separate
        /// from ShouldSuggestMultiStation, which comes from the assessment.
        /// </summary>
        private bool _isMultiStationSetupSuggested;
        [InternalState]
        public bool IsMultiStationSetupSuggested
        {
            get => _isMultiStationSetupSuggested;
            private set => this.RaiseAndSetIfChanged(ref _isMultiStationSetupSuggested, value);
        }

        /// <summary>
        /// Starts as UseDetected to match the initial value of _isUseDetectedMode below.
        /// </summary>
        private ConfigurationSource _plateConfigurationSource = ConfigurationSource.UseDetected;
        public ConfigurationSource PlateConfigurationSource
        {
            get => _plateConfigurationSource;
            private set => this.RaiseAndSetIfChanged(ref _plateConfigurationSource, value);
        }

        private bool _isUseDetectedMode = true;
        public bool IsUseDetectedMode
        {
            get => _isUseDetectedMode;
            private set => this.RaiseAndSetIfChanged(ref _isUseDetectedMode, value);
        }

        private bool _isOverrideMode;
        public bool IsOverrideMode
        {
            get => _isOverrideMode;
            private set => this.RaiseAndSetIfChanged(ref _isOverrideMode, value);
        }

        private string _detectedHardwareLabel = string.Empty;
        public string DetectedHardwareLabel
        {
            get => _detectedHardwareLabel;
            private set => this.RaiseAndSetIfChanged(ref _detectedHardwareLabel, value);
        }

        /// <summary>
        /// Mirrors every value from configModel.ConfigurationState without marshalling to the UI
        /// scheduler.
        /// </summary>
        private SensorPlateConfigurationState _configurationState;
        public SensorPlateConfigurationState ConfigurationState
        {
            get => _configurationState;
            private set => this.RaiseAndSetIfChanged(ref _configurationState, value);
        }

        private string _detectedSensorPlateVersionName = string.Empty;
        public string DetectedSensorPlateVersionName
        {
            get => _detectedSensorPlateVersionName;
            private set => this.RaiseAndSetIfChanged(ref _detectedSensorPlateVersionName, value);
        }

        /// <summary>
        /// Starts at 1, the same fallback used when an assessment has no top candidate.
        /// </summary>
        private int _detectedInstanceCount = 1;
        public int DetectedInstanceCount
        {
            get => _detectedInstanceCount;
            private set => this.RaiseAndSetIfChanged(ref _detectedInstanceCount, value);
        }

        /// <summary>
        /// Rebuilt as a new array on each assessment, so the view sees a new reference every time.
        /// </summary>
        private IReadOnlyList<AlternativeDetectionVM> _alternativeDetections = [];
        public IReadOnlyList<AlternativeDetectionVM> AlternativeDetections
        {
            get => _alternativeDetections;
            private set => this.RaiseAndSetIfChanged(ref _alternativeDetections, value);
        }

        private bool _hasAlternativeDetections;
        public bool HasAlternativeDetections
        {
            get => _hasAlternativeDetections;
            private set => this.RaiseAndSetIfChanged(ref _hasAlternativeDetections, value);
        }

        /// <summary>
        /// Count of the latest assessment's unconsumed devices; it is read by both suggestion
        /// methods.
        /// </summary>
        private int _unconsumedDeviceCount;
        public int UnconsumedDeviceCount
        {
            get => _unconsumedDeviceCount;
            private set => this.RaiseAndSetIfChanged(ref _unconsumedDeviceCount, value);
        }

        /// <summary>
        /// Either empty or the fixed excess-devices text; see FormatUnconsumedSummary.
        /// </summary>
        private string _unconsumedDeviceSummary = string.Empty;
        public string UnconsumedDeviceSummary
        {
            get => _unconsumedDeviceSummary;
            private set => this.RaiseAndSetIfChanged(ref _unconsumedDeviceSummary, value);
        }

        private bool _hasUnconsumedDevices;
        public bool HasUnconsumedDevices
        {
            get => _hasUnconsumedDevices;
            private set => this.RaiseAndSetIfChanged(ref _hasUnconsumedDevices, value);
        }

        /// <summary>
        /// True when the raw device list is non-empty or a filtered entry carries the unselected
        /// version.
        /// </summary>
        private bool _isAnyDeviceConnected;
        public bool IsAnyDeviceConnected
        {
            get => _isAnyDeviceConnected;
            private set => this.RaiseAndSetIfChanged(ref _isAnyDeviceConnected, value);
        }

        /// <summary>
        /// Zero whenever the station selectors' warning is not meaningful.
        /// </summary>
        private int _unassignedDeviceCount;
        [InternalState]
        public int UnassignedDeviceCount
        {
            get => _unassignedDeviceCount;
            private set => this.RaiseAndSetIfChanged(ref _unassignedDeviceCount, value);
        }

        private bool _hasUnassignedDevices;
        public bool HasUnassignedDevices
        {
            get => _hasUnassignedDevices;
            private set => this.RaiseAndSetIfChanged(ref _hasUnassignedDevices, value);
        }

        private string _unassignedDevicesMessageText = string.Empty;
        public string UnassignedDevicesMessageText
        {
            get => _unassignedDevicesMessageText;
            private set => this.RaiseAndSetIfChanged(ref _unassignedDevicesMessageText, value);
        }

        /// <summary>
        /// Recomputed from license, enablement, participation, the dismiss flag and the latest
        /// assessment.
        /// </summary>
        private bool _shouldSuggestMultiStation;
        public bool ShouldSuggestMultiStation
        {
            get => _shouldSuggestMultiStation;
            private set => this.RaiseAndSetIfChanged(ref _shouldSuggestMultiStation, value);
        }

        /// <summary>
        /// Empty whenever ShouldSuggestMultiStation is false.
        /// </summary>
        private string _multiStationSuggestionText = string.Empty;
        public string MultiStationSuggestionText
        {
            get => _multiStationSuggestionText;
            private set => this.RaiseAndSetIfChanged(ref _multiStationSuggestionText, value);
        }

        [InternalState]
        public ICommand EnableMultiStationCommand { get; }
        public ICommand DismissMultiStationSuggestionCommand { get; }
        public ICommand SwitchToAlternativeCommand { get; }
        public ICommand ApplyDetectedVersionCommand { get; }

        /// <summary>
        /// Set only by DismissMultiStationSuggestionCommand and checked by
        /// ComputeShouldSuggestMultiStation.
        /// </summary>
        private bool _multiStationSuggestionDismissed;
        public ICommand SwitchToUseDetectedCommand { get; }
        public ICommand SwitchToOverrideCommand { get; }
        // "Got It" — dismisses the mismatch banner.
        public ICommand DismissMismatchCommand { get; }

        /// <summary>
        /// "Use Detected" button. Switches the plate configuration source back
        /// to detected, then asks the model to apply the detected version.
        /// </summary>
        public void SwitchToUseDetected()
        {
            // The mode flags update later through the PlateConfigurationSource stream, not here.
            _stationModel.SetPlateConfigurationSource(ConfigurationSource.UseDetected);
            _configModel.ApplyDetectedVersion();
        }

        /// <summary>
        /// "Override" button — switches the plate configuration source to
        /// override so the version can be picked manually.
        /// </summary>
        public void SwitchToOverride()
        {
            // Only the source changes; the version selection is left as it is for the user to
            // pick.
            _stationModel.SetPlateConfigurationSource(ConfigurationSource.Override);
        }

        /// <summary>
        /// "Got It" button — dismisses the mismatch banner.
        /// </summary>
        public void DismissMismatch()
        {
            _configModel.DismissMismatch();
        }

        // Methods
        private void UpdateState(IReadOnlyCollection<IDataDeviceModel> allDevices, IReadOnlyCollection<SensorPlateDeviceWithHardwareDevices> detectedDevices, IReadOnlyCollection<ISensorPlateVersionSelectorVM> availableDevices, ISensorPlateVersion? selectedVersion)
        {
            // Logs counts on each run so throttled updates can be followed in trace output.
            Log.VM.Trace($"Number of sensor plates: {detectedDevices.Count}, number of devices: {allDevices.Count}");

            // The finally clears SensorPlateChangeInProgress on every exit, including the early
            // return and any exception.
            try
            {
                // Versions come from the selector VMs with nulls dropped; when none remain, the
                // no-plates state is shown and validation is skipped.
                var availableVersions = availableDevices.Select(d => d.Version).WhereNotNull().ToArray();

                if (availableVersions.Length == 0)
                {
                    UpdateStateNoSensorPlatesAvailable();
                    return;
                }

                NoSensorPlatesAvailable = false;

                // Multi-station setups: total expected devices = N stations
                // multiplied by the chosen version's force plate count.
                var numStations = StationConfiguration.StationCount;
                // Example: 3 stations and a selected version with 2 force plates expect 6 devices;
                // a single station, or no selected version, expects 0.
                var numDevicesExpected = numStations > 1
                    ? numStations * (selectedVersion?.NumForcePlates ?? 0)
                    : 0;

                // Participation is always passed as Enabled here, regardless of the station
                // configuration's participation switch.
                var validationResult = SensorPlateSelectionBusinessLogic.ValidateSelectedSensorPlate(
                    selectedVersion,
                    availableVersions,
                    detectedDevices,
                    allDevices.Count,
                    StationConfiguration.IsMultiStationEnabled,
                    numDevicesExpected,
                    SensorPlateParticipation.Enabled);

                var selectedValidVersion = validationResult.SelectedVersion;

                IsMultiStationSetupSuggested = validationResult.Issues.Any(i =>
                    i.Code == ValidationIssueCode.MultiStationSetupRequired);

                // Issues without a message key are left out; each remaining key is formatted with
                // that issue's args.
                SensorPlateErrorMessages = validationResult.Issues
                    .Where(i => i.MessageKey is not null)
                    .Select(i => Loc.Service.GetFormattedString(i.MessageKey!, i.Args.ToArray()))
                    .ToArray();

                IsDetectedSuccessfully = validationResult.SelectedVersion != null;

                // Header label: "Detected hardware: <name>" once we have a
                // version, otherwise the waiting-for-hardware placeholder.
                var detectedName = selectedValidVersion?.Name
                    ?? detectedDevices.Select(d => d.SensorPlateVersionDetected?.Name ?? d.SensorPlateDevice.GetName()).FirstOrDefault();
                // The name comes from the validated version, or else from the first detected
                // device's detected version name or device name. It is null only when there is no
                // valid version and no detected device, which gives the waiting label.
                if (detectedName is not null)
                {
                    DetectedHardwareLabel = Loc.Service.GetFormattedString("Settings.SensorPlates.DetectedHardware", detectedName);
                }
                else
                {
                    DetectedHardwareLabel = Loc.Service.GetString("Settings.SensorPlates.WaitingForHardware");
                }
            }
            finally
            {
                SensorPlateChangeInProgress = false;
            }
        }

        /// <summary>
        /// Returns one fixed localized string for any non-empty list, whatever its count, and an
        /// empty string for none.
        /// </summary>
        private static string FormatUnconsumedSummary(IReadOnlyList<UnconsumedDevice> unconsumed)
        {
            if (unconsumed.Count == 0) return string.Empty;
            return Loc.Service.GetString("Status.SensorPlates.ExcessDevices");
        }

        /// <summary>
        /// Recomputes <see cref="ShouldSuggestMultiStation"/> and its overlay
        /// text from the latest assessment.
        /// </summary>
        private void RecomputeMultiStationSuggestion()
        {
            // Both properties are set together so the text never shows while the banner flag is
            // false.
            var suggest = ComputeShouldSuggestMultiStation();
            ShouldSuggestMultiStation = suggest;
            MultiStationSuggestionText = suggest ? BuildSuggestionText() : string.Empty;
        }

        private bool ComputeShouldSuggestMultiStation()
        {
            // The first four checks rule out the suggestion when multi-station is unlicensed,
            // already enabled, participation is off, or the user dismissed it.
            if (!StationConfiguration.IsMultiStationLicensed) return false;
            if (StationConfiguration.IsMultiStationEnabled) return false;
            if (!StationConfiguration.IsSensorPlateParticipationEnabled) return false;
            if (_multiStationSuggestionDismissed) return false;

            var top = _latestAssessment.TopCandidate;
            // With no top candidate the lifted comparison is false, so the checks continue.
            if (top?.InstanceCount >= 2) return true;

            if (top?.Version is { } topVersion)
            {
                // Example: a version with 2 force plates and 0 pressure pads gives perUnit 2, so a
                // top candidate consuming 4 or more devices triggers the suggestion.
                var perUnit = topVersion.NumForcePlates + topVersion.NumPressurePads;
                if (perUnit > 0 && top.ConsumedDeviceCount >= perUnit * 2) return true;
            }

            var topConsumed = top?.ConsumedDeviceCount ?? 0;
            // Example: a top candidate consuming 3 devices with 3 or more unconsumed devices
            // triggers the suggestion, which points to a second set of hardware.
            if (topConsumed > 0 && UnconsumedDeviceCount >= topConsumed) return true;

            // Any alternative with two or more instances is enough.
            if (_latestAssessment.AlternativeDetections.Any(c => c.InstanceCount >= 2)) return true;

            return false;
        }

        private string BuildSuggestionText()
        {
            var topConsumed = _latestAssessment.TopCandidate?.ConsumedDeviceCount ?? 0;
            // Uses the same unconsumed test as ComputeShouldSuggestMultiStation. Example: 2
            // consumed and 4 unconsumed format the text with total 6 and 2.
            if (topConsumed > 0 && UnconsumedDeviceCount >= topConsumed)
            {
                var total = topConsumed + UnconsumedDeviceCount;
                return Loc.Service.GetFormattedString(
                    "Settings.Station.Suggestion.Unconsumed", total, topConsumed);
            }
            // Used for every other reason the suggestion was raised, including the instance-count
            // and per-unit rules.
            return Loc.Service.GetString("Settings.Station.Suggestion.Alternative");
        }

        private void UpdateStateNoSensorPlatesAvailable()
        {
            // Only the detection-related flags and the label are reset; error messages and the
            // multi-station suggestion keep their values.
            NoSensorPlatesAvailable = true;
            IsDetectedSuccessfully = false;
            IsMultiStationSetupSuggested = false;

            DetectedHardwareLabel = Loc.Service.GetString("Settings.SensorPlates.WaitingForHardware");
        }

        // Dispose
        public void Dispose()
        {
            // Repeated calls return here.
            if (_isDisposed) return;

            try
            {
                // The injected change detector and station configuration are disposed too, so this
                // instance owns them and they must not be used after Dispose.
                _sensorPlateVersionsVMObs.Dispose();
                _sensorPlateVersionsVM.Dispose();
                _sensorPlateChangeDetectorModel.Dispose();
                StationConfiguration.Dispose();
                _subscriptions.Dispose();
            }
            finally
            {
                // Marked disposed even if a Dispose call above throws; the items after the
                // throwing one are then not disposed.
                _isDisposed = true;
            }
        }
    }
}
