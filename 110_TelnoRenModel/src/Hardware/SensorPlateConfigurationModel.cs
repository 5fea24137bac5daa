using System;
using System.Collections.Generic;
using System.Linq;
using System.Reactive.Disposables;
using System.Reactive.Linq;
using System.Reactive.Subjects;
using System.Threading;
using MelraLin.Collect.Core.ForcePlate;
using MelraLin.Collect.Core.PressurePad;
using MelraLin.Collect.Core.SensorPlate.Versions;
using MelraLin.Utils;
using MelraLin.Utils.Extensions;
using MelraLin.Utils.Rx;
using MotionCatalyst.Logging;
using MotionCatalyst.Settings.Program;
using DynamicData;
using TelnoRen.Model.Hardware.Detection;
using TelnoRen.Model.Interfaces;
using TelnoRen.Model.Interfaces.Analysis.SensorPlate;
using TelnoRen.Model.Interfaces.Analytics.Collect;
using TelnoRen.Model.Interfaces.Hardware;
using TelnoRen.Model.Interfaces.Station;
using TelnoRen.Utilities;
using IStationCommands = TelnoRen.Model.Interfaces.Station.IStationCommands;

namespace TelnoRen.Model.Hardware
{
    /// <summary>
    /// Single source of truth for sensor plate configuration state.
    /// Combines detected devices with configured state to derive the configuration state
    /// and the suggested configuration action.
    /// </summary>
    public sealed class SensorPlateConfigurationModel : ISensorPlateConfigurationModel
    {
        private readonly ISensorPlateVersionModel _versionModel;
        private readonly IPlateConfigurationSourcePort _plateConfigPort;
        private readonly IStationTopologyPort _topologyPort;
        private readonly IStationModel? _stationModel;
        private readonly BehaviorSubject<ISensorPlateVersion?> _detectedVersion;
        private readonly BehaviorSubject<SensorPlateConfigurationState> _configurationState;
        private readonly BehaviorSubject<SuggestedConfigurationAction> _suggestedAction;
        private readonly BehaviorSubject<DetectionAssessment> _currentAssessment;
        private readonly BehaviorSubject<(bool Dismissed, ISensorPlateVersion? Version)> _dismissedSubject;
        private readonly BehaviorSubject<bool> _requiresUserSelection;
        private readonly IFeatureUsageCollectAnalytics? _featureUsageAnalytics;
        private readonly DisposableGroup _cd = new();
        private bool _isDisposed;
        private int _suspendStateEmit;
        private ISensorPlateVersion? _lastAutoApplyAttempt;

        /// <summary>
        /// IDs (Identifier.ToStringId()) of every device whose hardware is currently connected,
        /// refreshed from the detection pipeline. Used to validate persisted station slot
        /// assignments before applying a detected version — a slot must reference a connected
        /// unit, not just any 10-char hex identifier (the factory default 'AAAAAAAAAA' unit is
        /// a valid ForcePlateIdentifier address, so shape alone is not evidence of real hardware).
        /// </summary>
        private volatile HashSet<string> _connectedDeviceIds = new(StringComparer.OrdinalIgnoreCase);

        public SensorPlateConfigurationModel(
            IDetectedSensorPlateDevicesModel detectedDevicesModel,
            ISensorPlateVersionModel versionModel,
            IPlateConfigurationSourcePort plateConfigPort,
            IStationTopologyPort topologyPort,
            IStationModel? stationModel = null,
            IActiveSensorPlateLayoutModel? activeSensorPlateLayoutModel = null,
            IFeatureUsageCollectAnalytics? featureUsageAnalytics = null)
        {
            ArgumentNullException.ThrowIfNull(detectedDevicesModel);
            ArgumentNullException.ThrowIfNull(versionModel);
            ArgumentNullException.ThrowIfNull(plateConfigPort);
            ArgumentNullException.ThrowIfNull(topologyPort);

            _versionModel = versionModel;
            _plateConfigPort = plateConfigPort;
            _topologyPort = topologyPort;
            _stationModel = stationModel;
            _featureUsageAnalytics = featureUsageAnalytics;
            _detectedVersion = new BehaviorSubject<ISensorPlateVersion?>(null);
            _configurationState = new BehaviorSubject<SensorPlateConfigurationState>(SensorPlateConfigurationState.NotConfigured);
            _suggestedAction = new BehaviorSubject<SuggestedConfigurationAction>(SuggestedConfigurationAction.NoDetection);
            _currentAssessment = new BehaviorSubject<DetectionAssessment>(DetectionAssessment.NoMatch(null, "Not yet evaluated"));
            _dismissedSubject = new BehaviorSubject<(bool Dismissed, ISensorPlateVersion? Version)>((false, null));
            _requiresUserSelection = new BehaviorSubject<bool>(false);

            // StartWith seeds every input so CombineLatest emits at once; without these seeds
            // nothing is evaluated until every upstream source has produced a value.
            var devicesStream = detectedDevicesModel.FilteredSensorPlateDevices
                .StartWith(Array.Empty<SensorPlateDeviceWithHardwareDevices>());
            var selectedVersionStream = versionModel.SelectedSensorPlateVersion
                .StartWith((ISensorPlateVersion?)null);
            var configurationSourceStream = _plateConfigPort.PlateConfigurationSource
                .StartWith(ConfigurationSource.AutoDetect);
            var availableVersionsStream = versionModel.AllAvailableVersions.Connect()
                .ToCollection()
                .StartWith(Array.Empty<ISensorPlateVersion>());
            var stationCountStream = _topologyPort.StationCount
                .DistinctUntilChanged()
                .StartWith(1);

            // Five inputs feed the analyzer; DistinctUntilChanged keeps identical assessments from
            // re-running evaluation and auto-apply.
            var assessmentStream = devicesStream
                .CombineLatest(selectedVersionStream, configurationSourceStream, availableVersionsStream, stationCountStream, (devices, selected, source, available, stationCount) => new DetectionContext
                {
                    FilteredDevices = devices ?? Array.Empty<SensorPlateDeviceWithHardwareDevices>(),
                    SelectedVersion = selected,
                    ConfigurationSource = source,
                    AvailableVersions = available.ToList(),
                    StationCount = stationCount
                })
                .Select(ctx => DetectionAnalyzer.Analyze(ctx.FilteredDevices, ctx.StationCount, ctx.AvailableVersions))
                .DistinctUntilChanged()
                .Publish();

            _cd.Add(assessmentStream.SubCatchLog(assessment =>
            {
                _currentAssessment.OnNext(assessment);
            }));

            // Record which hardware is connected, for validating persisted slot assignments.
            _cd.Add(devicesStream.SubCatchLog(devices => _connectedDeviceIds = BuildConnectedDeviceIds(devices)));

            var dismissedAsObservable = _dismissedSubject.AsObservable();

            // Shares one Publish across the state, dismissal and auto-apply subscribers so
            // Evaluate runs once per change. It is connected only after all three subscribers are
            // attached, so none misses the first result.
            var evalStream = assessmentStream
                .CombineLatest(selectedVersionStream, configurationSourceStream, dismissedAsObservable,
                    (assessment, configured, source, dismissed) => Evaluate(assessment, configured, source, dismissed))
                .Where(_ => Volatile.Read(ref _suspendStateEmit) == 0)
                .DistinctUntilChanged()
                .Publish();

            // Update all BehaviorSubjects from the evaluation result
            _cd.Add(evalStream.SubCatchLog(result =>
            {
                _configurationState.OnNext(result.State);
                _suggestedAction.OnNext(result.Action);
                _detectedVersion.OnNext(result.DetectedVersion);
            }));

            // Clear dismissed state when the configuration matches, is not configured, or is not covered by the licence
            _cd.Add(evalStream
                .Where(r => r.State == SensorPlateConfigurationState.ConfiguredMatch || r.State == SensorPlateConfigurationState.NotConfigured || r.State == SensorPlateConfigurationState.NotCoveredByLicence)
                .Where(_ => _dismissedSubject.Value.Dismissed)
                .SubCatchLog(_ => _dismissedSubject.OnNext((false, null))));

            // Auto-Apply: when suggested action becomes AutoApply, automatically call ApplyDetectedVersion
            _cd.Add(evalStream.SubCatchLog(result =>
            {
                // Reset tracking when no longer auto-applying (device disconnected).
                if (result.Action != SuggestedConfigurationAction.AutoApply)
                {
                    _lastAutoApplyAttempt = null;
                    return;
                }

                // Only call ApplyDetectedVersion once per detected version.
                if (!Equals(_lastAutoApplyAttempt, result.DetectedVersion))
                {
                    _lastAutoApplyAttempt = result.DetectedVersion;
                    // Runs synchronously inside the evalStream callback; ApplyDetectedVersion sets
                    // the source and version, which feed back into evalStream re-entrantly.
                    ApplyDetectedVersion();
                }
            }));

            // Order matters: evalStream is connected before assessmentStream, so its CombineLatest
            // is already subscribed when the first assessment is produced. Reversing these would
            // lose the initial assessment for evaluation.
            _cd.Add(evalStream.Connect());
            _cd.Add(assessmentStream.Connect());

            // Coordinator: detect amplifier device always requires explicit user selection.
            // CombineLatest over detected devices and the active station's persisted source so we
            // can auto-switch the active station to Override mode when an amplifier is detected
            // and the station is still in AutoDetect.
            _cd.Add(
                devicesStream.CombineLatest(configurationSourceStream, (devices, source) => (Devices: devices, Source: source))
                    .SubCatchLog(tuple =>
                    {
                        var (devices, source) = tuple;
                        bool isAmplifier = devices is not null &&
                            devices.Any(d => d.SensorPlateVersionDetected is SensorPlateVersion47_Unselected);

                        // Read before OnNext so the previous value identifies the false → true
                        // edge; reading after would always see the new value.
                        bool previouslyRequiredSelection = _requiresUserSelection.Value;
                        _requiresUserSelection.OnNext(isAmplifier);

                        // Analytics: emit AmplifierDetected/Shown exactly once per
                        // not-selected → selected transition.
                        if (isAmplifier && !previouslyRequiredSelection)
                        {
                            Log.Model.Info("AmplifierDetected/Shown: amplifier requires user plate selection");
                            _featureUsageAnalytics?.CollectFeatureUsageAsync(FeatureUsageCategoryEnum.System, FeatureUsageEnum.Hardware, FeatureUsageActionEnum.HardwareAmplifierPromptShown);
                        }

                        // Auto-switch active station AutoDetect → Override. Non-AutoDetect modes are
                        // left alone — user is already expressing an intent there.
                        if (isAmplifier && source == ConfigurationSource.AutoDetect)
                        {
                            // Local functions so the device lookup and station label are computed
                            // only when this log line is built.
                            string amplifierDeviceSerial() => devices
                                ?.FirstOrDefault(d => d.SensorPlateVersionDetected is SensorPlateVersion47_Unselected)
                                ?.SensorPlateDevice.GetName() ?? "unknown";
                            string stationLabel() => _stationModel?.ActiveStation.Latest()?.Id.ToString() ?? "global";

                            Log.Model.Info($"Auto-switching station {stationLabel()} to Override mode: amplifier device {amplifierDeviceSerial()} requires user selection");
                            _plateConfigPort.SetPlateConfigurationSource(ConfigurationSource.Override);
                        }
                    }));

            // Public observables
            ConfiguredVersion = versionModel.SelectedSensorPlateVersion;
            // Select(v => v) wraps the subject so consumers cannot cast the public observable back
            // to the subject and push values.
            DetectedVersion = _detectedVersion.Select(v => v).CastToNonBlocking();
            ConfigurationState = _configurationState.CastToNonBlocking();
            SuggestedAction = _suggestedAction.CastToNonBlocking();
            CurrentAssessment = _currentAssessment.CastToNonBlocking();
            RequiresUserSelectionForActiveStation = _requiresUserSelection.CastToNonBlocking();

            // Live sensor plate layout resolved once at this owner and projected to the app-wide Current.
            if (activeSensorPlateLayoutModel != null)
            {
                // Replay(1).RefCount() gives late subscribers the last plate and tears down the
                // source once nobody listens. A null version or layout yields a null ActivePlate.
                Current = activeSensorPlateLayoutModel.SensorPlateVersionWithLayoutLive
                    .CombineLatest(_configurationState, (vwl, state) =>
                        vwl?.Version == null || vwl.DeviceLayout == null
                            ? null
                            : new ActivePlate(vwl.Version, vwl.DeviceLayout, state))
                    .DistinctUntilChanged()
                    .Replay(1)
                    .RefCount()
                    .CastToNonBlocking();
            }
            else
            {
                Current = Observable.Return<ActivePlate?>(null).CastToNonBlocking();
            }
        }

        // Forwarding ctor: IStationConfigurationMediator inherits IPlateConfigurationSourcePort +
        // IStationTopologyPort, so the mediator satisfies both port-typed params.
        public SensorPlateConfigurationModel(
            IDetectedSensorPlateDevicesModel detectedDevicesModel,
            ISensorPlateVersionModel versionModel,
            IStationConfigurationMediator stationMediator,
            IStationModel? stationModel = null,
            IActiveSensorPlateLayoutModel? activeSensorPlateLayoutModel = null,
            IFeatureUsageCollectAnalytics? featureUsageAnalytics = null)
            : this(detectedDevicesModel, versionModel,
                   plateConfigPort: stationMediator, topologyPort: stationMediator,
                   stationModel: stationModel,
                   activeSensorPlateLayoutModel: activeSensorPlateLayoutModel,
                   featureUsageAnalytics: featureUsageAnalytics)
        {
        }

        public INonBlockingObservable<ISensorPlateVersion?> ConfiguredVersion { get; }
        public INonBlockingObservable<ISensorPlateVersion?> DetectedVersion { get; }
        public INonBlockingObservable<SensorPlateConfigurationState> ConfigurationState { get; }
        public INonBlockingObservable<SuggestedConfigurationAction> SuggestedAction { get; }
        public INonBlockingObservable<DetectionAssessment> CurrentAssessment { get; }
        public INonBlockingObservable<ActivePlate?> Current { get; }

        /// <summary>
        /// True when the detected hardware is an amplifier (sensor plate version 47) for which the
        /// user must explicitly select the target plate version.
        /// </summary>
        public INonBlockingObservable<bool> RequiresUserSelectionForActiveStation { get; }

        /// <summary>
        /// User switches to an alternative 5-plate layout. Calls the components directly:
        /// flips source to Override first (suppresses redundant emits via SuspendStateEmit),
        /// then sets the version. The evaluator picks the Override branch naturally.
        /// </summary>
        public void SwitchToAlternative(DetectionCandidate candidate)
        {
            ArgumentNullException.ThrowIfNull(candidate);
            // Checked before any state change, so a blocked candidate leaves source and version
            // untouched.
            if (_versionModel.IsBlockedByLicence(candidate.Version))
            {
                Log.Model.Warn($"Not switching to alternative {candidate.Version.Name} (v{candidate.Version.Version}): the licence does not cover it");
                return;
            }
            Log.Model.Info($"Switching to alternative: {candidate.Version.Name} (v{candidate.Version.Version})");
            // Source is set before version inside the suspension; the evaluator then sees Override
            // together with the new version in one pass after release.
            using (SuspendStateEmit())
            {
                _plateConfigPort.SetPlateConfigurationSource(ConfigurationSource.Override);
                _versionModel.SetSensorPlateVersion(candidate.Version);
            }
        }

        /// <summary>
        /// User accepts the detected version.
        /// Flips the config source back to AutoDetect and optionally applies the version.
        /// </summary>
        public ApplyDetectedVersionResult ApplyDetectedVersion(Guid? targetStationId = null)
        {
            var detected = _detectedVersion.Value;
            if (detected is null)
            {
                Log.Model.Warn("ApplyDetectedVersion called but no version detected");
                return new ApplyDetectedVersionResult.NoDetectedVersion();
            }

            // Licence is checked before dismissal is cleared or the source changes, so a refused
            // apply has no side effects.
            if (_versionModel.IsBlockedByLicence(detected))
            {
                Log.Model.Warn($"Detected sensor plate version {detected.Name} (v{detected.Version}) is not covered by the licence; not applying it");
                return new ApplyDetectedVersionResult.NotLicensed(detected);
            }

            // Accepting a version cancels any earlier dismissal of a mismatch.
            _dismissedSubject.OnNext((false, null));

            // Switch back to auto-detect mode
            _plateConfigPort.SetPlateConfigurationSource(ConfigurationSource.AutoDetect);

            Guid stationId;
            bool updateGlobal;

            if (targetStationId is null)
            {
                // No explicit station: apply to the already-active station context (or global).
                stationId = _stationModel?.ActiveStation.Latest()?.Id ?? Guid.Empty;
                Log.Model.Info($"Applying detected sensor plate version: {detected.Name} (v{detected.Version})");
                return ApplyDetectedVersionCore(detected, stationId, updateGlobal: true);
            }
            else
            {
                // Caller designates the target station explicitly
                if (_stationModel is null)
                {
                    Log.Model.Warn("ApplyDetectedVersion called with stationId but no station model available");
                    return new ApplyDetectedVersionResult.NoStationModel();
                }

                stationId = targetStationId.Value;
                var activeStationId = _stationModel.ActiveStation.Latest()?.Id ?? Guid.Empty;
                // The global version is updated only when the target is the active station;
                // applying to a background station must not change what the active one uses.
                updateGlobal = stationId != Guid.Empty && stationId == activeStationId;
                Log.Model.Info($"Applying detected sensor plate version {detected.Name} (v{detected.Version}) to station {stationId} (isActive={updateGlobal})");
                return ApplyDetectedVersionCore(detected, stationId, updateGlobal);
            }
        }

        /// <summary>
        /// Backwards-compatible void overload (no-station context). Use ApplyDetectedVersion().
        /// </summary>
        [Obsolete("Use ApplyDetectedVersion(Guid? targetStationId = null) instead.")]
        public void ApplyDetectedVersionVoid() => ApplyDetectedVersion();

        /// <summary>
        /// Backwards-compatible void overload (with stationId). Use ApplyDetectedVersion(Guid targetStationId).
        /// </summary>
        [Obsolete("Use ApplyDetectedVersion(Guid? targetStationId = null) instead.")]
        public void ApplyDetectedVersionVoid(Guid stationId) => ApplyDetectedVersion(stationId);

        private ApplyDetectedVersionResult ApplyDetectedVersionCore(ISensorPlateVersion detected, Guid stationId, bool updateGlobal)
        {
            Guid? persistedStationId = null;

            // Station writes happen only for a real station id with a station model present;
            // otherwise only the global version may change.
            if (stationId != Guid.Empty && _stationModel is not null)
            {
                var targetStation = _stationModel.Stations.Items.FirstOrDefault(s => s.Id == stationId);
                if (targetStation is null)
                    return new ApplyDetectedVersionResult.StationNotFound(stationId);

                // Broadcast same target version to every station so the multi-station
                // grid is internally consistent.
                var connectedIds = _connectedDeviceIds;
                int updated = 0, cleared = 0;
                foreach (var station in _stationModel.Stations.Items)
                {
                    bool isTarget = station.Id == stationId;
                    bool versionChanged = station.SensorPlateVersion != detected.Version;
                    // Slot staleness is checked only on the target station; other stations lose
                    // their slots only when their version actually changes.
                    bool slotsStale = isTarget && AreSlotsStale(station, detected, connectedIds);

                    if (versionChanged || slotsStale)
                    {
                        Log.Model.Info($"Clearing slots on station '{station.Name}' before applying version " +
                                       $"'{detected.Name}' (saved {station.ForcePlateSlots.Count}FP+{station.PressurePadSlots.Count}PP, " +
                                       $"expected {detected.NumForcePlates}FP+{detected.NumPressurePads}PP, " +
                                       $"reason={(versionChanged ? "version change" : "stale slots")})");
                        // Slots are cleared before the new version is assigned because saved slots
                        // were laid out for the old plate count.
                        station.ClearForcePlates();
                        station.ClearPressurePads();
                        cleared++;
                    }
                    else if (isTarget)
                    {
                        Log.Model.Info($"Keeping live-valid slots on station '{station.Name}' while applying version " +
                                       $"'{detected.Name}' (saved {station.ForcePlateSlots.Count}FP+{station.PressurePadSlots.Count}PP " +
                                       $"already reference connected hardware)");
                    }

                    if (versionChanged)
                    {
                        station.SensorPlateVersion = detected.Version;
                        updated++;
                    }
                }
                if (updated > 1)
                    Log.Model.Info($"Broadcast detected version {detected.Version} to {updated} stations ({cleared} slot-clears total)");

                // Set before saving, but this value is returned only when the save succeeds; a
                // failed save returns PersistenceFailed, and the global version is then not
                // updated.
                persistedStationId = stationId;
                try
                {
                    _stationModel.SaveStations();
                }
                catch (Exception ex)
                {
                    Log.Model.Error(ex, "Failed to persist station version after applying detected sensor plate");
                    return new ApplyDetectedVersionResult.PersistenceFailed(ex);
                }
            }

            // Runs after a successful save, so in-memory global state never gets ahead of what was
            // persisted.
            if (updateGlobal)
            {
                _versionModel.SetSensorPlateVersion(detected);
            }

            return new ApplyDetectedVersionResult.Applied(detected, persistedStationId, updateGlobal);
        }

        /// <summary>
        /// Returns true when any saved slot assignment no longer matches the connected hardware
        /// — i.e. there are no saved slots, no connected hardware is known, the serial is absent
        /// from <paramref name="connectedIds"/> (the fresh factory default 'AAAAAAAAAA' unit is a
        /// structurally valid ForcePlateIdentifier so shape alone can't disqualify it), or the count
        /// doesn't match the detected version's expected. Clearing and re-analyzing is always safe.
        /// </summary>
        private static bool AreSlotsStale(IStation station, ISensorPlateVersion detected, HashSet<string> connectedIds)
        {
            var fpSlots = station.ForcePlateSlots;
            var ppSlots = station.PressurePadSlots;
            // No saved slots counts as stale, so the target station is cleared and re-analysed
            // rather than kept empty as valid.
            if (fpSlots.Count == 0 && ppSlots.Count == 0)
                return true;

            // No connected hardware known: the slots cannot be validated, so treat them as stale.
            if (connectedIds.Count == 0)
                return true;

            // A count mismatch, e.g. 2 saved force plates against a version expecting 4, makes the
            // whole assignment stale even if every serial is connected.
            if (fpSlots.Count != detected.NumForcePlates || ppSlots.Count != detected.NumPressurePads)
                return true;

            // Every force plate and pressure pad slot must name a connected device; one null or
            // unknown identifier makes the station stale.
            if (fpSlots.Concat(ppSlots).All(slot =>
                    slot.DeviceIdentifier != null && connectedIds.Contains(slot.DeviceIdentifier)))
                return false;

            return true;
        }

        /// <summary>
        /// Projects connected device identifiers to the ID form persisted in station slot
        /// assignments (<c>Identifier.ToStringId()</c>).
        /// </summary>
        private static HashSet<string> BuildConnectedDeviceIds(
            IReadOnlyCollection<SensorPlateDeviceWithHardwareDevices> devices)
        {
            // Case-insensitive to match the comparer used for _connectedDeviceIds, so a serial
            // stored in different letter case still counts as connected.
            var ids = new HashSet<string>(StringComparer.OrdinalIgnoreCase);
            foreach (var sensorPlate in devices)
                foreach (var device in sensorPlate.Devices)
                {
                    var id = device switch
                    {
                        IForcePlateDevice fp => fp.Identifier.ToStringId(),
                        IPressurePadDevice pp => pp.Identifier.ToStringId(),
                        _ => null
                    };
                    if (id is not null)
                        ids.Add(id);
                }
            return ids;
        }

        public void DismissMismatch()
        {
            var version = _detectedVersion.Value;
            Log.Model.Info($"Mismatch dismissed for detected version: {version?.Name}");
            // Records the version being dismissed alongside the flag, so the evaluator can tell
            // which detection the dismissal belongs to.
            _dismissedSubject.OnNext((true, version));
        }

        private IDisposable SuspendStateEmit()
        {
            // A counter, not a flag, so nested suspensions only resume emitting when the outermost
            // one is disposed.
            Interlocked.Increment(ref _suspendStateEmit);
            return Disposable.Create(() =>
            {
                // Only the final release re-pushes the dismissed value, forcing evalStream to
                // evaluate the settled inputs that the filter dropped meanwhile.
                if (Interlocked.Decrement(ref _suspendStateEmit) == 0)
                    _dismissedSubject.OnNext(_dismissedSubject.Value); // re-emit to wake the pipeline
            });
        }

        private static EvaluationResult Evaluate(DetectionAssessment assessment, ISensorPlateVersion? configured, ConfigurationSource source, (bool Dismissed, ISensorPlateVersion? Version) dismissed)
            => SensorPlateConfigurationEvaluator.Evaluate(assessment, configured, source, dismissed);

        public void Dispose()
        {
            // Repeat calls are no-ops; the finally marks disposal even if a dispose throws part
            // way.
            if (_isDisposed) return;
            try
            {
                // Subscriptions are disposed before the subjects so no callback pushes into a
                // disposed subject.
                _cd.Dispose();
                _detectedVersion.Dispose();
                _configurationState.Dispose();
                _suggestedAction.Dispose();
                _currentAssessment.Dispose();
                _dismissedSubject.Dispose();
                _requiresUserSelection.Dispose();
            }
            finally { _isDisposed = true; }
        }
    }
}
