using MelraLin.Collect.Core.SensorPlate;
using MelraLin.Collect.Core.SensorPlate.Versions;
using MelraLin.DomainModel.Core;
using MelraLin.Utils.Extensions;
using MelraLin.Utils.Rx;
using MotionCatalyst.Logging;
using MotionCatalyst.Settings.Program;
using TelnoRen.Collect.HardwareVersions;
using TelnoRen.Model.Analysis.SensorPlate;
using TelnoRen.Model.Hardware.ForcePlate;
using TelnoRen.Model.Interfaces;
using TelnoRen.Model.Interfaces.Analysis.SensorPlate;
using TelnoRen.Model.Interfaces.Station;
using System.Reactive;
using System.Reactive.Linq;
using System.Reactive.Subjects;
using TelnoRen.Utilities;
using UnitsNet;

namespace TelnoRen.Model.Hardware;

public sealed class ActiveSensorPlateLayoutModel : IActiveSensorPlateLayoutModel, IDisposable
{
    private readonly BehaviorSubject<ISensorPlateVersionWithDeviceLayout?> _sensorPlateVersionWithLayoutLive;

    private readonly BehaviorSubject<Unit> _anyLayoutSaved = new (Unit.Default);

    private readonly BehaviorSubject<DeviceLayoutSetting?> _activeLayout;

    private readonly BehaviorSubject<Guid?> _activeLayoutId;

    private readonly DeviceLayoutSettings _deviceLayoutSettings;

    private readonly IStationModel _stationModel;

    /// <summary>Whole-snapshot fingerprint of the last save — see <see cref="ComputeSettingsHash"/>.</summary>
    private int _lastSavedSettingsHash;

    /// <summary>Set while a version change is being cascaded into stations, so the drift path in
    /// <see cref="SetActiveLayout"/> doesn't save stations a second time.</summary>
    private volatile bool _inVersionBroadcast;
        
    private readonly DisposableGroup _subscriptions;

    public ActiveSensorPlateLayoutModel(
        IStationModel stationModel,
        DeviceLayoutSettings deviceLayoutSettings,
        ISensorPlateVersionModel sensorPlateVersionModel,
        IHardwareSystemSimulated simulatedHardwareSystem)
    {
        ArgumentNullException.ThrowIfNull(sensorPlateVersionModel);
        ArgumentNullException.ThrowIfNull(simulatedHardwareSystem);
        _stationModel = stationModel ?? throw new ArgumentNullException(nameof(stationModel));
        _deviceLayoutSettings = deviceLayoutSettings ?? throw new ArgumentNullException(nameof(deviceLayoutSettings));
        _subscriptions = new DisposableGroup();

        // Starts from the layout the settings file holds as active; the saved snapshot is the
        // baseline, so presenting it again writes nothing.
        _activeLayoutId = new BehaviorSubject<Guid?>(deviceLayoutSettings.ActiveLayoutId);
        _lastSavedSettingsHash = ComputeSettingsHash(deviceLayoutSettings);
        _activeLayout = new BehaviorSubject<DeviceLayoutSetting?>(null);
        _sensorPlateVersionWithLayoutLive = new BehaviorSubject<ISensorPlateVersionWithDeviceLayout?>(null);
        ActiveLayout = _activeLayout.CastToNonBlocking();
        AnyLayoutSaved = _anyLayoutSaved.CastToNonBlocking();

        deviceLayoutSettings.GetSavedObservable()
            .SubCatchLog(OnAnyLayoutSaved)
            .AddTo(_subscriptions);

        // The active layout is looked up again on every save, so a layout edited in place reaches
        // the listeners too.
        _activeLayoutId
            .CombineLatest(_anyLayoutSaved, (id, _) => id is { } layoutId ? deviceLayoutSettings.FindLayoutById(layoutId) : null)
            .SubCatchLog(layout => _activeLayout.OnNext(layout))
            .AddTo(_subscriptions);

        // The real (configured) version wins; the simulated one stands in while there is none.
        var versions = simulatedHardwareSystem.ConnectivityService.SensorPlateVersion
            .CombineLatest(sensorPlateVersionModel.SelectedSensorPlateVersion,
                (simulated, real) => (Simulated: simulated, Real: real));

        // Paired on each active layout emission with the version current at that moment. This is
        // subscribed before the version handlers below, so the version is seen first.
        _activeLayout
            .WithLatestFrom(versions, (layout, v) => (v.Real ?? v.Simulated) is { } version && layout is not null
                ? (ISensorPlateVersionWithDeviceLayout?)new SensorPlateVersionWithDeviceLayout(version, layout)
                : null)
            .SubCatchLog(OnSensorPlateVersionWithLayout)
            .AddTo(_subscriptions);

        // The station's own layout first, then the version's layout, which heals the station.
        _stationModel.ActiveStation
            .SubCatchLog(OnStationChanged)
            .AddTo(_subscriptions);

        sensorPlateVersionModel.SelectedSensorPlateVersion
            .Subscribe(OnVersionChangedBroadcastToAllStations)
            .AddTo(_subscriptions);

        versions
            .Where(v => v.Simulated is not null && v.Real is null)
            .SubCatchLog(OnSimulatedVersionWithoutReal)
            .AddTo(_subscriptions);
    }

    /// <summary>
    /// Emits the ID of the current active device layout.
    /// This is the ID of the layout that is currently being used to create ForcePlate models and calculate positions.
    /// </summary>
    public INonBlockingObservable<Guid?> ActiveLayoutId => _activeLayoutId.CastToNonBlocking();

    /// <summary>
    /// This is a Live stream of the current active device layout settings.
    /// This should change if the station model changes or if a different sensor plate version is selected.<br/>
    /// This is the way to monitor changes to ANY layout that is being used to create ForcePlate models and calculate positions.<br/>
    /// Calling <see cref="CreateAndSetDeviceLayoutSettings"/> will update this stream through whatever means is necessary.
    /// </summary>
    public INonBlockingObservable<DeviceLayoutSetting?> ActiveLayout { get; } 

    /// <summary>When ANY layout gets saved to the settings file the AnyLayoutSaved stream is updated </summary>
    public INonBlockingObservable<Unit> AnyLayoutSaved { get; }

    /// <summary>A Stream with the <see cref="ISensorPlateVersion"/> for the Current Layout set by the StationModel, along with the DeviceLayout Settings.</summary>
    public INonBlockingObservable<ISensorPlateVersionWithDeviceLayout?> SensorPlateVersionWithLayoutLive =>
        _sensorPlateVersionWithLayoutLive.CastToNonBlocking();

    private bool _isDisposed;

    public void Dispose()
    {
        // The flag is set in finally, so a throw while disposing still makes later calls return
        // early.
        if (_isDisposed) return;
        
        try
        {
            // Subscriptions are disposed before the subjects so no handler emits into a disposed
            // subject.
            _subscriptions.Dispose();
            _activeLayoutId.Dispose();
            _activeLayout.Dispose();
            _anyLayoutSaved.Dispose();
            _sensorPlateVersionWithLayoutLive.Dispose();
        }
        finally
        {
            _isDisposed = true;
        }
    }

    /// <summary>Creates and saved a DeviceLayoutSetting given a SensorPlateVersion.</summary>
    public void CreateAndSetDeviceLayoutSettings(
        ISensorPlateVersion? sensorPlateVersion, 
        DeviceLayoutWithName? deviceLayout = null,
        bool updateGlobalActiveLayout = true)
    {
        if (sensorPlateVersion is null)
        {
            if (updateGlobalActiveLayout)
                SetActiveLayout(Guid.Empty);
            else
                _deviceLayoutSettings.Save();
            
            return;
        }
        var version = sensorPlateVersion; // for lambda
        var ids = deviceLayout is null ? SensorPlateVersionExtensions.GetDeviceLayoutIds(sensorPlateVersion) : [deviceLayout.Value];
        // Yields the default DeviceLayoutWithName when the active layout ID is not among the
        // version's layouts; the next line tests for exactly that default.
        var selectedLayoutId = ids.FirstOrDefault(id => id.Equals(_activeLayoutId.Value));

        // When the active layout is among the candidate IDs, only that one is looked up, so an
        // existing active layout wins over another saved layout of the same version.
        var idsToLookup = Equals(selectedLayoutId, default(DeviceLayoutWithName)) ? ids : [selectedLayoutId];

        //If any of the ids to lookup are in settings, send that
        var deviceLayoutSetting = _deviceLayoutSettings.FindLayout(existingLayout =>
                idsToLookup.Any(layoutId => layoutId.Equals(existingLayout.DeviceLayoutId)));

        if (deviceLayoutSetting is null)
        {
            // No saved layout matches any candidate ID, so a fresh Baseball layout is built for
            // the version and added to the archive.
            SetAndSaveDeviceLayoutSettings(DeviceLayoutSettingFactory.Create(version, SportEnum.Baseball, null, deviceLayout?.Name), updateGlobalActiveLayout);
            return;
        }

        // Pad and plate layouts are rebuilt from the version on every call, keeping the saved gap,
        // so a saved layout always follows the current version's geometry.
        deviceLayoutSetting.PressurePadLayout = version.PressurePad == null 
            ? null 
            : PressurePadLayoutFactory.Create(version.PressurePad, deviceLayoutSetting.Gap.Value);
        deviceLayoutSetting.ForcePlateLayout = version.ForcePlate == null 
            ? null 
            : ForcePlateLayoutFactory.Create(version, deviceLayoutSetting.Gap.Value);

        //If plate count is greater than settings, add new plates
        if (version is IMultiForceSensorPlateVersion multiPlateVersion && 
            deviceLayoutSetting.ForcePlates.Count < multiPlateVersion.ForcePlates.Count)
        {
            // Plates are matched by LayoutDeviceId, so plates already in settings keep their saved
            // anchor and orientation and only missing ones are appended.
            var platesInSettings = new HashSet<Guid>(deviceLayoutSetting.ForcePlates.Select(fp => fp.LayoutDeviceId));

            // A full default layout is built only to borrow its plates; the layout itself is
            // discarded.
            var newPlateLayout = DeviceLayoutSettingFactory.Create(version, SportEnum.Baseball, null, deviceLayout?.Name);
            foreach (var newPlate in newPlateLayout.ForcePlates)
            {
                if (!platesInSettings.Contains(newPlate.LayoutDeviceId))
                {
                    deviceLayoutSetting.ForcePlates.Add(newPlate);
                }
            }
        }

        //If any layouts being used are out of date, update them to the current Version
        if (deviceLayoutSetting.Version < 6)
            deviceLayoutSetting = UpdateDeviceLayoutSettingToMostRecentVersion(deviceLayoutSetting, version, deviceLayoutSetting.Gap);

        SetAndSaveDeviceLayoutSettings(deviceLayoutSetting, updateGlobalActiveLayout);
    }

    /// <summary>
    /// Adds the DeviceLayout to the list of device layouts and then saves to settings file.
    /// </summary>
    /// <param name="layoutSetting"></param>
    /// <param name="updateGlobalActiveLayout">If true, will overwrite the global active layout in settings</param>
    public void SetAndSaveDeviceLayoutSettings(DeviceLayoutSetting layoutSetting, bool updateGlobalActiveLayout = true)
    {
        _deviceLayoutSettings.AddIfNotContains(layoutSetting); 
        
        if (updateGlobalActiveLayout)
            SetActiveLayout(layoutSetting.DeviceLayoutId);
        else
            _deviceLayoutSettings.Save();
    }

    /// <summary>Sets the active layout and updates it to settings</summary>
    private void SetActiveLayout(Guid layoutId)
    {
        // Compared before anything else so the ID subject emits only on a real change, not on
        // every save.
        var hasChanged = !_activeLayoutId.Value.Equals(layoutId);

        // A station may hold a DeviceLayoutId that differs from the active layout. Keep the
        // active station in step with the active layout.
        var activeStation = (_stationModel as IStationDirectory)?.ActiveStation.Latest();
        // Drift is checked even when the ID is unchanged, because a station can hold a stale ID
        // while the active layout stays the same.
        var stationLayoutDrifted = activeStation is not null &&
                                   activeStation.DeviceLayoutId != layoutId;

        // Settings need re-saving not only when the active layout swaps but also when a layout
        // in the archive is edited in place (UpdateDeviceLayoutSettingToMostRecentVersion updates
        // the archive setting in the same instance the snapshot holds). A content fingerprint
        // catches that, while an unchanged layout presented again doesn't cause another write.
        var settingsChanged = ComputeSettingsHash(_deviceLayoutSettings, layoutId) != _lastSavedSettingsHash;
        // Return only when nothing differs; any one of the three conditions forces a save.
        if (!hasChanged && !stationLayoutDrifted && !settingsChanged)
            return;

        // Assigned before the subject emits, so listeners reading the settings see the new active
        // ID.
        _deviceLayoutSettings.ActiveLayoutId = layoutId;
        if (hasChanged) _activeLayoutId.OnNext(layoutId);

        if (activeStation is not null && stationLayoutDrifted)
        {
            activeStation.DeviceLayoutId = layoutId;

            // Persist the healed ID, unless a version broadcast is running, which saves
            // the stations itself.
            if (!_inVersionBroadcast)
                _stationModel.SaveStations();
        }
        
        _deviceLayoutSettings.Save();
        // Recomputed after Save, without an override, so the stored fingerprint matches what was
        // written, including the assigned ActiveLayoutId.
        _lastSavedSettingsHash = ComputeSettingsHash(_deviceLayoutSettings);
    }

    /// <summary>A sensor plate version change while at least one station holds none
    /// (created before any version was ever set). Moving such a station *off* a version
    /// goes through <see cref="OnVersionChangedBroadcastToAllStations"/>; this is the
    /// mirror case: the empty station ADOPTS the newly applied version in place and keeps
    /// every slot assignment, so a first-time version selection never strips the
    /// pre-existing layout. Slots whose layout positions the adopted version doesn't define
    /// are unassignable on it and get dropped.</summary>
    private static void AdoptUnsetSensorPlateVersion(IStation station, ISensorPlateVersion version)
    {
        var forcePositions = version.GetForcePlateLayoutPositionIds().ToHashSet();
        var padPositions = version.GetPressurePadLayoutPositionIds().ToHashSet();

        // Slots without a layout position are kept; only slots bound to a position the version
        // lacks are dropped.
        var forcePlateSlots = station.ForcePlateSlots.Where(s => InAdoptedLayout(s, forcePositions)).ToList();
        var pressurePadSlots = station.PressurePadSlots.Where(s => InAdoptedLayout(s, padPositions)).ToList();

        // For example, 4 force plate slots with 3 kept gives 1 dropped plate, which takes the
        // ReplaceSlots and warning path.
        var droppedForcePlates = station.ForcePlateSlots.Count - forcePlateSlots.Count;
        var droppedPressurePads = station.PressurePadSlots.Count - pressurePadSlots.Count;

        if (droppedForcePlates > 0 || droppedPressurePads > 0)
        {
            station.ReplaceSlots(forcePlateSlots, pressurePadSlots);
            Log.Model.Warn($"Station '{station.Name}' had no sensor plate version and adopted version {version.Version} in place; kept {forcePlateSlots.Count}FP+{pressurePadSlots.Count}PP " +
                           $"assignments and dropped {droppedForcePlates}FP+{droppedPressurePads}PP bound to layout positions " +
                           $"that version does not define");
        }
        else
        {
            Log.Model.Info($"Station '{station.Name}' had no sensor plate version and adopted version {version.Version} in place, keeping all {forcePlateSlots.Count}FP+{pressurePadSlots.Count}PP assignments");
        }

        // Set last, after the slots are filtered against this version's positions.
        station.SensorPlateVersion = version.Version;
    }

    private static void UpdateDeviceSettingsFromFactory(
        DeviceSettings deviceSetting, 
        DeviceSettings? factoryDeviceSetting)
    {
        // A device with no factory counterpart keeps its saved anchor and orientation.
        if (factoryDeviceSetting is null)
            return;
        
        deviceSetting.Anchor = factoryDeviceSetting.Anchor;
        deviceSetting.Orientation = factoryDeviceSetting.Orientation;
    }

    /// <summary>
    /// Fingerprint of a layout's content, used to detect in-place edits of a layout.
    /// </summary>
    /// <param name="layout"></param>
    /// <returns></returns>
    private static int ComputeLayoutContentKey(DeviceLayoutSetting? layout)
    {
        // A null layout maps to 0 so it still contributes a fixed value to the archive
        // fingerprint.
        if (layout is null)
            return 0;
        
        var hashCode = new HashCode();
        hashCode.Add(layout.DeviceLayoutId);
        hashCode.Add(layout.Name);
        hashCode.Add(layout.Version);
        hashCode.Add(layout.Gap.Value.Meters);
        hashCode.Add(layout.Rotation.Value.Degrees);
        hashCode.Add(layout.PlateLayoutOrigin);

        // Only the presence of the derived plate and pad layouts is hashed, not their content,
        // since they are rebuilt from the version anyway.
        hashCode.Add(layout.ForcePlateLayout is not null);
        hashCode.Add(layout.PressurePadLayout is not null);

        // Device order counts: the same devices in another order give a different key and so cause
        // one more save.
        foreach (var fp in layout.ForcePlates)
        {
            hashCode.Add(fp.LayoutDeviceId);
            hashCode.Add(fp.AnchorX);
            hashCode.Add(fp.AnchorY);
            hashCode.Add(fp.Orientation.Value.Degrees);
            hashCode.Add(fp.DeviceType);
            hashCode.Add(fp.IdentifierInternal);
        }

        foreach (var pp in layout.PressurePads)
        {
            hashCode.Add(pp.LayoutDeviceId);
            hashCode.Add(pp.AnchorX);
            hashCode.Add(pp.AnchorY);
            hashCode.Add(pp.Orientation.Value.Degrees);
            hashCode.Add(pp.DeviceType);
            hashCode.Add(pp.IdentifierInternal);
        }

        return hashCode.ToHashCode();
    }

    /// <summary>Fingerprint of the whole saved layout archive plus the active layout ID. Compare against
    /// <see cref="_lastSavedSettingsHash"/> before calling Save; equal hash means settings
    /// already represent the current state and saving again is a redundant write of the
    /// same bytes. In-place archive edits change the fingerprint, so they get persisted.
    /// </summary>
    private static int ComputeSettingsHash(DeviceLayoutSettings settings, Guid? overrideLayoutId = null)
    {
        var hashCode = new HashCode();
        // Including the active ID means switching between two unchanged layouts still counts as
        // changed settings.
        hashCode.Add(overrideLayoutId ?? settings.ActiveLayoutId);

        foreach (var layout in settings.GetLayoutsSnapshot())
        {
            // Hash collisions are possible, so an edit could rarely go unsaved; equal hashes only
            // mean the settings are very likely unchanged.
            hashCode.Add(ComputeLayoutContentKey(layout));
        }

        return hashCode.ToHashCode();
    }

    /// <summary>
    /// A slot with no layout position passes; a positioned slot passes only if the adopted version
    /// defines that position.
    /// </summary>
    private static bool InAdoptedLayout(PlateSlotAssignment slot, HashSet<Guid> positions) =>
        slot.LayoutPositionId is not { } position || positions.Contains(position);

    /// <summary>Updates the DeviceLayoutSetting from the settings file saved to the most recent device layout version.</summary>
    private static DeviceLayoutSetting UpdateDeviceLayoutSettingToMostRecentVersion(
        DeviceLayoutSetting outdatedLayoutSetting, 
        ISensorPlateVersion sensorPlateVersion,
        LengthWrapper currentGap)
    {
        // If no ID matches, FirstOrDefault returns the default struct and the name passed on is
        // the default name.
        var deviceLayout =
            SensorPlateVersionExtensions.GetDeviceLayoutIds(sensorPlateVersion)
                .FirstOrDefault(l => l.ID == outdatedLayoutSetting.DeviceLayoutId)
                .Name;

        var currentDeviceLayout = DeviceLayoutSettingFactory.Create(
            sensorPlateVersion, SportEnum.Baseball, (Length)currentGap, deviceLayout);
        Log.Model.Info($"Updating layout version to {6} (from {outdatedLayoutSetting.Version})");

        var allDeviceSettings =
            currentDeviceLayout.ForcePlates.Concat<DeviceSettings>(currentDeviceLayout.PressurePads).ToArray();

        foreach (var devSettings in outdatedLayoutSetting.ForcePlates
                     .Concat<DeviceSettings>(outdatedLayoutSetting.PressurePads))
        {
            var matchingDevSettings =
                allDeviceSettings.FirstOrDefault(s => s.LayoutDeviceId == devSettings.LayoutDeviceId);

            UpdateDeviceSettingsFromFactory(devSettings, matchingDevSettings);
        }

        // Only a missing origin is filled in; a saved origin is kept, while rotation is always
        // replaced.
        if (outdatedLayoutSetting.PlateLayoutOrigin == Guid.Empty)
            outdatedLayoutSetting.PlateLayoutOrigin = currentDeviceLayout.PlateLayoutOrigin;
        
        outdatedLayoutSetting.Rotation = currentDeviceLayout.Rotation;
        // Marks the layout current so the next call skips this upgrade.
        outdatedLayoutSetting.Version = 6;

        // The same instance is returned, edited in place; it is already in the archive, which is
        // why the settings fingerprint must catch the change.
        return outdatedLayoutSetting;
    }

    private void OnVersionChangedBroadcastToAllStations(ISensorPlateVersion? v)
    {
        // Set before any station is touched so that SetActiveLayout, reached through
        // CreateAndSetDeviceLayoutSettings, skips its own station save.
        _inVersionBroadcast = true;
        try
        {
            var stationChanged = false;
            if (v is not null && _stationModel?.Stations is not null)
            {
                foreach (var station in _stationModel.Stations.Items)
                {
                    if (station.SensorPlateVersion != v.Version)
                    {
                        // Version 0 means a station that never had a version, so it adopts the new
                        // version instead of being cleared.
                        if (station.SensorPlateVersion == 0)
                        {
                            AdoptUnsetSensorPlateVersion(station, v);
                        }
                        else
                        {
                            // Clear, not remap: the new version's layout IDs have no entry in the
                            // old assignments. The next ActiveLayout emission (the one this `v`
                            // causes just below) carries the new devices and the distribution
                            // coordinator assigns them to the now-empty slots.
                            Log.Model.Info($"Station '{station.Name}' moves from sensor plate version {station.SensorPlateVersion} to {v.Version}; clearing {station.ForcePlateSlots.Count}FP+{station.PressurePadSlots.Count}PP " +
                                           $"assignments so the distribution coordinator re-populates them from live devices");
                            station.ClearForcePlates();
                            station.ClearPressurePads();
                            station.SensorPlateVersion = v.Version;
                        }
                        
                        // Checked for both adopted and moved stations: an ID the new version does
                        // not define would otherwise be loaded later on activation.
                        if (station.DeviceLayoutId != Guid.Empty &&
                            !SensorPlateVersionExtensions.GetDeviceLayoutIds(v).Any(l => l.ID == station.DeviceLayoutId))
                        {
                            Log.Model.Info($"Station '{station.Name}' held layout {station.DeviceLayoutId}, which " +
                                           $"version {v.Version} does not define; clearing it so the next " +
                                           $"activation loads a layout of the current version");
                            station.DeviceLayoutId = Guid.Empty;
                        }
                        
                        stationChanged = true;
                    }
                }
            }

            // Runs even when no station changed, and before stations are saved, so the active
            // layout follows v first.
            CreateAndSetDeviceLayoutSettings(v);
            if (stationChanged)
                _stationModel?.SaveStations();
        }
        catch (Exception ex)
        {
            // Errors are logged and swallowed so one bad version change does not end the
            // subscription that calls this handler.
            Log.Model.Error(ex, "Unhandled error in sensor plate version change handler");
        }
        finally
        {
            // Reset in finally so a thrown error never leaves later SetActiveLayout calls skipping
            // station saves.
            _inVersionBroadcast = false;
        }
    }

    private void OnStationChanged(IStation? station)
    {
        if (station is null)
            return;
        
        var stationLayout = station.DeviceLayoutId;
        // An empty station layout clears the active layout instead of keeping the previous
        // station's layout.
        if (stationLayout == Guid.Empty)
        {
            Log.Model.Info("Station has no DeviceLayoutId, emitting empty layout");
            SetActiveLayout(Guid.Empty);
            return;
        }

        var savedLayout = _deviceLayoutSettings.FindLayoutById(stationLayout);
        if (savedLayout is not null)
        {
            Log.Model.Info($"Station switch: loading layout '{savedLayout.Name}' ({stationLayout})");
            SetActiveLayout(stationLayout);
            return;
        }

        // An ID missing from the archive is not recreated here; the active layout becomes empty.
        Log.Model.Info($"Station switch: layout {stationLayout} not found in settings, emitting empty");
        SetActiveLayout(Guid.Empty);
    }

    private void OnAnyLayoutSaved(DeviceLayoutSettings settings) => _anyLayoutSaved.OnNext(Unit.Default);

    private void OnSensorPlateVersionWithLayout(ISensorPlateVersionWithDeviceLayout? v) => _sensorPlateVersionWithLayoutLive.OnNext(v);

    private void OnSimulatedVersionWithoutReal((ISensorPlateVersion? Simulated, ISensorPlateVersion? Real) versions) =>
        CreateAndSetDeviceLayoutSettings(versions.Simulated);
}
