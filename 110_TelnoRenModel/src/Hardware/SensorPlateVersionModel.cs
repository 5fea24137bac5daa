using DynamicData;
using MelraLin.Utils.Rx;
using MelraLin.Utils.Extensions;
using MelraLin.Collect.Core.ForcePlate;
using MelraLin.Collect.Core.SensorPlate.Versions;
using MotionCatalyst.Settings;
using MotionCatalyst.Settings.Hardware;
using MotionCatalyst.Logging;
using TelnoRen.Model.Interfaces;
using static TelnoRen.Licensing.Core.MotionCatalystLicense;
using TelnoRen.Model.Interfaces.Station;
using TelnoRen.Model.Interfaces.Analytics.Collect;
using TelnoRen.Model.Interfaces.Collect;
using TelnoRen.Model.Interfaces.Hardware;
using System.Reactive.Linq;
using System.Reactive.Subjects;
using System.Reactive.Disposables;
using TelnoRen.Utilities;

namespace TelnoRen.Model.Hardware;

/// <summary>
/// Product implementation for managing sensor plate version selection.
/// Simple settings-based configuration with reactive updates.
/// </summary>
public sealed class SensorPlateVersionModel : ISensorPlateVersionModel
{
    private readonly SourceList<ISensorPlateVersion> _allAvailableVersions;
    private readonly SourceList<ISensorPlateVersion> _availableSensorPlateVersions;
    private readonly HardwareSettings _hardwareSettings;
    private readonly IStationModel? _stationModel;
    private readonly IStationConfigurationMediator? _mediator;
    private readonly IFeatureUsageCollectAnalytics? _featureUsageAnalytics;
    private readonly BehaviorSubject<ISensorPlateVersion?> _sensorPlateVersion;
    private readonly INonBlockingObservable<ISensorPlateVersion?> _sensorPlateVersionNonBlocking;
    private readonly DisposableGroup _cds = new();
    private bool _isDisposed;

    // Flipped to true the first time a license-narrowed version list is applied.
    // Until then the licensed list may be an empty pre-evaluation default, so nothing
    // on it may be trusted as a "selection is blocked" signal.
    private bool _licenceApplied;

    // The configured version that the current licence blocked. Survives _sensorPlateVersion
    // being reset meanwhile, so a licence recovery can select it again.
    private ISensorPlateVersion? _versionAwaitingLicence;

    public SensorPlateVersionModel(
        HardwareSettings hardwareSettings,
        ILicensedProductModel licensedProductModel,
        IStationModel? stationModel = null,
        IStationConfigurationMediator? mediator = null,
        IFeatureUsageCollectAnalytics? featureUsageAnalytics = null)
    {
        _hardwareSettings = hardwareSettings ?? throw new ArgumentNullException(nameof(hardwareSettings));
        _stationModel = stationModel;
        _mediator = mediator;
        _featureUsageAnalytics = featureUsageAnalytics;
        _availableSensorPlateVersions = new SourceList<ISensorPlateVersion>();

        AllKnownVersions = SensorPlateVersions.AllKnownVersions.ToList();

        // Get the sensor plate version from settings
        ISensorPlateVersion? versionFromSettings = null;
        if (hardwareSettings.SensorPlateVersion > 0)
        {
            versionFromSettings = SensorPlateVersions.TryGetFromVersionNumber(hardwareSettings.SensorPlateVersion);
            if (versionFromSettings == null)
            {
                Log.Model.Warn($"Invalid sensor plate version {hardwareSettings.SensorPlateVersion} in settings, falling back to no sensor plate");
            }
        }

        // Seeded from settings before any licence result arrives, so this may hold a plate the
        // licence later rejects; SetDefaultVersion reconciles it.
        _sensorPlateVersion = new BehaviorSubject<ISensorPlateVersion?>(versionFromSettings);
        _sensorPlateVersionNonBlocking = _sensorPlateVersion.CastToNonBlocking();

        _allAvailableVersions = new SourceList<ISensorPlateVersion>();

        // When the license evaluation completes, narrow the plate set to what the
        // license covers and reconcile the selected version with it.
        if (licensedProductModel is not null)
        {
            // CombineLatest fires only after all five licence streams have produced a value, and
            // again on any later change, so the available set is rebuilt on every licence update.
            _cds.Add(Observable.CombineLatest(
                    licensedProductModel.Branding,
                    licensedProductModel.Features.Hardware.AreSensorPlatesSupported,
                    licensedProductModel.Features.Hardware.IsDualPressurePlateSupported,
                    licensedProductModel.Features.Branding.Baseball,
                    licensedProductModel.Features.Branding.Softball,
                    (branding, areSensorPlatesSupported, dualPressurePlatesSupported, isBaseballFlag, isSoftballFlag)
                        => (branding, areSensorPlatesSupported, dualPressurePlatesSupported, isBaseballFlag, isSoftballFlag))
                .SubCatchLog(v => OverrideAvailableSensorPlatesFromLicense(
                    v.branding, v.areSensorPlatesSupported, v.dualPressurePlatesSupported, v.isBaseballFlag, v.isSoftballFlag)));
        }
    }

    public IObservableList<ISensorPlateVersion> AllAvailableVersions => _allAvailableVersions;

    /// <summary>
    /// All sensor plate versions known to the library.
    /// Subscribe to AllAvailableVersions for the versions the license covers.
    /// </summary>
    public List<ISensorPlateVersion> AllKnownVersions { get; }

    public INonBlockingObservable<ISensorPlateVersion?> SelectedSensorPlateVersion => _sensorPlateVersionNonBlocking;

    public void Dispose()
    {
        // Repeated calls are ignored; the flag is set in finally so a throwing inner Dispose still
        // marks the model disposed.
        if (_isDisposed) return;

        try
        {
            _cds.Dispose();
            _availableSensorPlateVersions.Dispose();
            _allAvailableVersions.Dispose();
            _sensorPlateVersion.Dispose();
        }
        finally
        {
            _isDisposed = true;
        }
    }

    /// <summary>
    /// True when a concrete <paramref name="version"/> is not covered by the current
    /// license. False until the first license-narrowed list is applied, so a
    /// pre-evaluation (empty) default never reads as a block.
    /// </summary>
    public bool IsBlockedByLicence(ISensorPlateVersion? version)
        => version is not null && _licenceApplied && !_isDisposed
            && !_allAvailableVersions.Items.Contains(version);

    public void SetSensorPlateVersion(ISensorPlateVersion? value)
    {
        // Do not persist or publish a version the license does not cover.
        if (RefuseIfBlockedByLicence(value))
        {
            return;
        }

        // An explicit configuration through the base setter is not a premature
        // placeholder, so a forgotten awaiting version must never override it later.
        _versionAwaitingLicence = null;
        // Reached only after the licence check, so a refused value never clears the awaiting
        // version.
        ApplySensorPlateVersion(value);
    }

    private bool RefuseIfBlockedByLicence(ISensorPlateVersion? value)
    {
        if (!IsBlockedByLicence(value))
        {
            return false;
        }

        var currentSelection = _sensorPlateVersion.Value;
        Log.Model.Warn($"Sensor plate version {value!.Name} (v{value.Version}) is not covered by the licence; keeping {currentSelection?.Name ?? "no sensor plate"} (v{currentSelection?.Version ?? 0})");
        return true;
    }

    /// <summary>
    /// Persist and publish unconditionally. The callers above own the licence and
    /// configuration-source policy, so this must not decide either.
    /// </summary>
    private void ApplySensorPlateVersion(ISensorPlateVersion? value)
    {
        // Re-applying the same concrete version is skipped, but null always passes so "no sensor
        // plate" still saves 0 and clears station versions each time.
        if (value is not null && Equals(_sensorPlateVersion.Value, value)) return;

        // Update settings and save
        _hardwareSettings.UpdateAndSaveIfNeeded(v => v.SensorPlateVersion, value?.Version ?? 0);

        // Settings are saved before publishing, so subscribers reacting to the new value read the
        // persisted number.
        _sensorPlateVersion.OnNext(value);

        // "No sensor plate": reset the version of every station as well.
        if (value is null)
        {
            ClearAllStationVersions();
        }
    }

    /// <inheritdoc />
    public void SetConfiguredVersion(ISensorPlateVersion? version, UserVersionIntent intent)
        => SetConfiguredVersion(version, intent, amplifierSerial: null);

    /// <inheritdoc />
    public void SetConfiguredVersion(ISensorPlateVersion? version, UserVersionIntent intent, string? amplifierSerial)
    {
        // The licence check runs first so a refused pick changes neither the configuration source
        // nor the per-amplifier record.
        if (RefuseIfBlockedByLicence(version))
        {
            return;
        }

        // "No sensor plate": switch the plate configuration source back to local settings.
        if (intent == UserVersionIntent.NoSensorPlate && version is null)
        {
            ((IPlateConfigurationSourcePort?)_mediator)
                ?.SetPlateConfigurationSource(MotionCatalyst.Settings.Program.ConfigurationSource.LocalSettings);
        }

        // Persist per-amp selection only on configured picks.
        // amplifierSerial, when supplied by the caller, identifies the amp backing the connected floor; we use it directly
        // instead of scanning _stationModel, which can lag the freshly-reported device serial.
        if (version is not null && intent == UserVersionIntent.Configured)
        {
            // Runs before SetSensorPlateVersion, so the per-amplifier record is saved even when
            // the version equals the current selection and the publish is skipped.
            PersistAmplifierVersionSelection(version, amplifierSerial);
        }

        SetSensorPlateVersion(version);
    }

    /// <summary>
    /// Stores the selected plate version for the connected amplifier's serial in the hardware settings.
    /// explicitSerial wins over the _stationModel scan (which can lag).
    /// </summary>
    private void PersistAmplifierVersionSelection(ISensorPlateVersion version, string? explicitSerial)
    {
        // An empty string counts as a supplied serial; only null falls back to the station scan.
        var serial = explicitSerial ?? FindConnectedAmplifierSerial();
        if (serial is null)
        {
            Log.Model.Warn("Amplifier version selection not persisted: no amplifier serial found for active station");
            return;
        }

        _hardwareSettings.SetPlateVersionByDeviceSerial(serial, version.Version);
        // Saved here explicitly because SetPlateVersionByDeviceSerial is followed by no other save
        // on this path.
        _hardwareSettings.Save();

        Log.Model.Info($"PlateVersionByDeviceSerial: serial={serial} -> version={version.Version}");
        Log.Model.Info($"AmplifierPlateSelected/Saved: model={serial} version={version.Version}");

        // Do not await: persist-path UX should not stall on analytics.
        _featureUsageAnalytics?.CollectFeatureUsageAsync(
            FeatureUsageCategoryEnum.User_Interface,
            FeatureUsageEnum.UiControl_PressureParameters,
            FeatureUsageActionEnum.FeatureUsageAction_AmplifierPlateSelected,
            serial,
            version.Version.ToString());
    }

    /// <summary>
    /// Walks the stations' force plate identifiers and returns the serial of the first one that has
    /// a zero offset and whose model is a known amplifier.
    /// </summary>
    private string? FindConnectedAmplifierSerial()
    {
        if (_stationModel is null)
        {
            return null;
        }

        foreach (var station in _stationModel.Stations.Items)
        {
            foreach (var idString in station.ForcePlateIdentifiers)
            {
                var fpId = ForcePlateIdentifier.FromStringId(idString);
                if (fpId is null)
                {
                    continue;
                }

                if (!ForcePlateIdentifierTorbetro.TryParseFromIdentifier(fpId, out var serial, out var model, out var offset))
                {
                    continue;
                }

                // Only identifiers at the zero offset are considered, so the first plate found at
                // the origin decides which amplifier is used.
                if (!offset.Equals(MelraLin.MotionCatalyst.DomainModel.Types.Length2d.FromMillimeters(0, 0)))
                {
                    continue;
                }

                if (IsAmplifierModel(model))
                {
                    return serial;
                }
            }
        }

        return null;
    }

    /// <summary>
    /// True when a model string is one of the known amplifiers.
    /// </summary>
    private static bool IsAmplifierModel(string model)
        => TorbetroAmplifierIdentification.IsAmplifierModelNumber(model);

    /// <summary>
    /// Resets every station version that is not already 0 to 0, and saves the stations
    /// when any of them changed.
    /// </summary>
    private void ClearAllStationVersions()
    {
        if (_stationModel is null)
        {
            return;
        }

        var updated = false;
        foreach (var station in _stationModel.Stations.Items)
        {
            // Stations already at 0 are left alone so SaveStations runs only when something
            // actually changed.
            if (station.SensorPlateVersion != 0)
            {
                station.SensorPlateVersion = 0;
                updated = true;
            }
        }

        if (updated)
        {
            _stationModel.SaveStations();
        }
    }

    private void OverrideAvailableSensorPlatesFromLicense(LicenseSoftwareBranding branding, bool sensorPlateSupport, bool dualPressurePlateSupportOnly, bool isBaseballFlag, bool isSoftballFlag)
    {
        // The list is rebuilt from scratch on every licence update; with no plate support and no
        // dual pressure support it stays empty and any selection falls back to none.
        _allAvailableVersions.Clear();
        // Set before the list is filled; IsBlockedByLicence reads the list as it stands, so it
        // must not be called during this rebuild.
        _licenceApplied = true;

        // When plates are not supported, only pressure-pad-only plates remain available,
        // and only if dual pressure plates are supported.
        if (!sensorPlateSupport)
        {
            if (dualPressurePlateSupportOnly)
            {
                var pressurePadVersions = AllKnownVersions.Where(plate =>
                        !plate.Obsolete
                        && plate.IsAvailableToUser
                        && plate.IsPressurePadOnly())
                    .ToList();
                _allAvailableVersions.AddRange(pressurePadVersions);
            }
        }
        else
        {
            _allAvailableVersions.AddRange(
                AllKnownVersions.Where(v => !v.Obsolete && v.IsAvailableToUser));

            // Plates 37 and 46 are grouped with the baseball plates; 46 is also excluded from the
            // dual plates so a baseball licence keeps it.
            var softballPlates = AllKnownVersions.Where(plate =>
                plate is BaseballSensorPlateVersion
                    or SensorPlateVersion37_Baseball90x90EmbeddedPitching
                    or SensorPlateVersion46_Baseball_OldWS_Hitting).ToList();
            var dualPlates = AllKnownVersions.Where(plate =>
                plate is DualForceSensorPlateVersion
                    && plate is not BaseballSensorPlateVersion
                    && plate is not SensorPlateVersion46_Baseball_OldWS_Hitting).ToList();

            // With a baseball or softball licence the other dual force plates are dropped;
            // otherwise the baseball plates are dropped.
            var baseballLicensed = branding == LicenseSoftwareBranding.Baseball || isBaseballFlag;
            var softballLicensed = branding == LicenseSoftwareBranding.Softball || isSoftballFlag;
            // Either the branding or a feature flag enables the baseball/softball set; the two
            // sets are mutually exclusive in the result.
            if (baseballLicensed || softballLicensed)
            {
                _allAvailableVersions.RemoveMany(dualPlates);
            }
            else
            {
                _allAvailableVersions.RemoveMany(softballPlates);
            }
        }

        SetDefaultVersion();
    }

    /// <summary>
    /// Reconciles the selected version with the licence-narrowed plate set. Selection is
    /// initialized from the configured version before the licence exists, so a selected
    /// plate the license does not cover is displaced by the first available plate (or no
    /// sensor plate), and the configuration follows the effective selection.
    /// </summary>
    private void SetDefaultVersion()
    {
        // Recovery: the blocked configured version becomes valid again because the
        // renewed license's set now contains it. Select it even when _sensorPlateVersion
        // was reset meanwhile.
        var awaitingLicence = _versionAwaitingLicence;
        // Checked before the current selection so a renewed licence restores the originally
        // configured plate rather than the earlier fallback.
        if (awaitingLicence is not null && _allAvailableVersions.Items.Contains(awaitingLicence))
        {
            _versionAwaitingLicence = null;
            Log.Model.Info($"Sensor plate version {awaitingLicence.Name} (v{awaitingLicence.Version}) is covered by the licence again; selecting it");
            ApplySensorPlateVersion(awaitingLicence);
            return;
        }

        var selected = SelectedSensorPlateVersion.Latest();
        if (selected is not null && !_allAvailableVersions.Items.Contains(selected))
        {
            // The fallback is the first plate in list order, or null when the licence leaves
            // nothing, which also resets all station versions.
            var replacement = _allAvailableVersions.Items.FirstOrDefault();
            Log.Model.Warn($"The selected sensor plate version {selected.Name} (v{selected.Version}) is not covered by the licence; using {replacement?.Name ?? "no sensor plate"} (v{replacement?.Version ?? 0}) instead");
            // Only the first displaced version is remembered; a later displaced fallback must not
            // overwrite the configured pick the user is waiting for.
            if (_versionAwaitingLicence is null)
            {
                _versionAwaitingLicence = selected;
            }

            ApplySensorPlateVersion(replacement);
        }
    }
}
