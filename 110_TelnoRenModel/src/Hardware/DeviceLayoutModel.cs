using System.Reactive.Linq;
using DynamicData;
using DynamicData.Binding;
using MelraLin.Collect.Core;
using MelraLin.Collect.Core.ForcePlate;
using MelraLin.Collect.Core.PressurePad;
using MelraLin.Collect.Core.SensorPlate;
using MelraLin.Collect.Core.SensorPlate.Versions;
using MelraLin.DomainModel.Core;
using MelraLin.MotionCatalyst.DomainModel;
using MelraLin.Utils.Extensions;
using MotionCatalyst.Logging;
using MotionCatalyst.Settings.Program;
using TelnoRen.Model.Analysis.SensorPlate;
using TelnoRen.Model.Capture;
using TelnoRen.Model.Interfaces;
using TelnoRen.Model.Interfaces.Analysis.SensorPlate;
using TelnoRen.Model.Interfaces.Capture;
using TelnoRen.Model.Interfaces.Station;
using TelnoRen.Utilities;

namespace TelnoRen.Model.Hardware;

public sealed class DeviceLayoutModel : IDeviceLayoutModel, IDisposable
{
    private readonly IActiveSensorPlateLayoutModel _activeSensorPlateLayoutModel;
    private readonly DeviceLayoutSettings _deviceLayoutSettings;
    private readonly IForcePlateDevicesModel _forcePlateDevicesModel;
    private readonly IPressurePadDevicesModel _pressurePadDevicesModel;
    private readonly IStationModel? _stationModel;
    private readonly ICaptureRoutingPlanModel? _captureRoutingPlanModel;
    private bool _isDisposed;
    private readonly DisposableGroup _cds = new();

    public DeviceLayoutModel(
        IActiveSensorPlateLayoutModel activeSensorPlateLayoutModel,
        DeviceLayoutSettings deviceLayoutSettings,
        IPressurePadDevicesModel pressurePadDevicesModel,
        IForcePlateDevicesModel forcePlateDevicesModel,
        IStationModel? stationModel = null,
        ICaptureRoutingPlanModel? captureRoutingPlanModel = null)
    {
        ArgumentNullException.ThrowIfNull(activeSensorPlateLayoutModel);

        _activeSensorPlateLayoutModel = activeSensorPlateLayoutModel;
        _deviceLayoutSettings = deviceLayoutSettings ?? throw new ArgumentNullException(nameof(deviceLayoutSettings));
        _pressurePadDevicesModel = pressurePadDevicesModel ?? throw new ArgumentNullException(nameof(pressurePadDevicesModel));
        _forcePlateDevicesModel = forcePlateDevicesModel ?? throw new ArgumentNullException(nameof(forcePlateDevicesModel));
        _stationModel = stationModel;
        _captureRoutingPlanModel = captureRoutingPlanModel;

        var settingsObservable = deviceLayoutSettings.GetSavedObservable();
        // StartWithEmpty lets CombineLatest emit before either device list has reported. Without
        // it, neither the settings sync nor IsAllComponentsDetected would produce anything until
        // both force plates and pressure pads had published at least once.
        var forcePlateDevicesObservable = _forcePlateDevicesModel.Devices.Connect()
            .ToCollection()
            .StartWithEmpty();
        var pressurePadDevicesObservable = _pressurePadDevicesModel.Devices.Connect()
            .ToCollection()
            .StartWithEmpty();

        // When active sensor plate device layout changes, update layout settings to match detected devices
        activeSensorPlateLayoutModel.ActiveLayout
            .CombineLatest(forcePlateDevicesObservable, pressurePadDevicesObservable, (activeLayout, fpDevices, ppDevices) => (activeLayout, fpDevices, ppDevices))
            .Subscribe(v =>
            {
                // This runs on every change to the active layout or to either device list.
                // UpdateLayoutSettings saves only when it actually changes an identifier.
                UpdateLayoutSettings(v);
            })
            .AddTo(_cds);

        // The plan is only consulted when exact routing is active; otherwise completeness is
        // checked against the detected devices and the layout settings.
        var captureRoutingPlanObservable = _captureRoutingPlanModel is null
            ? Observable.Return(CaptureRoutingPlan.Empty)
            : _captureRoutingPlanModel.Plan.StartWith([CaptureRoutingPlan.Empty]);

        // This sequence is built here but not subscribed here. Each subscriber runs its own
        // CombineLatest chain, and nothing is emitted until the active layout and the settings
        // observable have each produced a value.
        IsAllComponentsDetected = activeSensorPlateLayoutModel.ActiveLayout
            .CombineLatest(captureRoutingPlanObservable, forcePlateDevicesObservable, pressurePadDevicesObservable, settingsObservable, (activeLayout, plan, fpDevices, ppDevices, settings) =>
            {
                // Exact routing is honoured only when a plan model was injected. With no model the
                // plan stays CaptureRoutingPlan.Empty, so the check falls back to the detected
                // devices and the layout settings.
                if (CaptureRoutingDecision.IsExactRoutingActive(plan) && _captureRoutingPlanModel is not null)
                {
                    return CheckIsAllComponentsDetectedFromPlan(activeLayout, plan);
                }
                return CheckIsAllComponentsDetected(activeLayout, fpDevices, ppDevices, settings);
            })
            .Catch((ArgumentNullException e) =>
            {
                // Only ArgumentNullException is recovered from, and recovery replaces the rest of
                // the sequence with a single false that then completes. Any other exception ends
                // the sequence with an error.
                Log.Model.Error(e, "Error when checking if all components are detected");
                return Observable.Return(false);
            });
    }

    /// <summary>
    /// Updates the layout settings to match the detected devices.
    /// </summary>
    /// <param name="v">The tuple containing the active layout, force plate devices, and pressure pad devices.</param>
    private void UpdateLayoutSettings((DeviceLayoutSetting? activeLayout, IReadOnlyCollection<IForcePlateDevice> fpDevices, IReadOnlyCollection<IPressurePadDevice> ppDevices) v)
    {
        bool settingsUpdated = false;
        // With no active layout there is nothing to map detected hardware onto.
        if (v.activeLayout is null)
        {
            return;
        }

        // With a station model present the settings file is a layout library rather than the
        // runtime wiring for one station, so it is not rewritten from detected devices here.
        if (_stationModel is not null)
        {
            return;
        }

        // Update single force plate if detected
        if (v.activeLayout.ForcePlates.Count == 1 &&
            v.fpDevices.Count == 1)
        {
            var fp = v.activeLayout.ForcePlates[0];
            // IReadOnlyCollection has no indexer, so the single element is read through an
            // enumerator. The Count == 1 check above guarantees that MoveNext succeeds.
            using var enumerator = v.fpDevices.GetEnumerator();
            enumerator.MoveNext();
            var fpDevice = enumerator.Current;

            // An identifier that already matches is left alone, so a repeated emission of the same
            // hardware does not cause another save.
            if (fp is not null && fpDevice is not null && !fpDevice.Identifier.Equals(fp.Identifier))
            {
                fp.DeviceType = fpDevice.Identifier.Type;
                fp.Identifier = fpDevice.Identifier;
                settingsUpdated = true;
            }
        }

        // Update single pressure pad if detected
        if (v.activeLayout.PressurePads.Count == 1 &&
            v.ppDevices.Count == 1)
        {
            var pp = v.activeLayout.PressurePads[0];
            using var enumerator = v.ppDevices.GetEnumerator();
            enumerator.MoveNext();
            var ppDevice = enumerator.Current;

            if (pp is not null && ppDevice is not null && !ppDevice.Identifier.Equals(pp.Identifier))
            {
                pp.DeviceType = ppDevice.Identifier.Type;
                pp.Identifier = ppDevice.Identifier;
                settingsUpdated = true;
            }
        }

        // Save settings if any updates were made
        if (settingsUpdated)
        {
            // Both kinds are saved together, once, so a change to both costs a single write.
            _deviceLayoutSettings.Save();
        }
    }

    public IObservable<bool> IsAllComponentsDetected { get; }

    public IDeviceLayoutComponentDetector BeginDetection()
    {
        // Get the latest sensor plate version with device layout from the layout model
        var latestVersionWithLayout = _activeSensorPlateLayoutModel.SensorPlateVersionWithLayoutLive.Latest();

        // Detection needs a sensor plate version to know which devices to expect, so it fails
        // loudly rather than returning a detector without a version.
        if (latestVersionWithLayout is null)
        {
            throw new DeviceLayoutDeviceDetectionException("Failed to begin device layout detection due to missing sensor plate version");
        }

        // Create and return the component detector with all required dependencies
        return new DeviceLayoutComponentDetector(
            sensorPlateVersion: latestVersionWithLayout.Version,
            activeLayout: latestVersionWithLayout.DeviceLayout,
            forcePlateDevicesModel: _forcePlateDevicesModel,
            pressurePadDevicesModel: _pressurePadDevicesModel,
            deviceLayoutSettings: _deviceLayoutSettings,
            stationModel: _stationModel
        );
    }

    /// <summary>
    /// Sets the device ID for a force plate in the layout based on station assignment.
    /// </summary>
    /// <remarks>
    /// In multi-station mode a station-scoped call records the device on the pointed station and
    /// stamps that station's own layout when one can be resolved; otherwise only the station slot is
    /// recorded. Without a station the device is written into the active layout.
    /// </remarks>
    /// <param name="layoutDeviceId">The layout device ID.</param>
    /// <param name="identifier">The force plate identifier.</param>
    /// <param name="stationId">Optional station the callback pointed at.</param>
    /// <exception cref="InvalidOperationException">Thrown when the layout device ID is not found in the active layout.</exception>
    public void SetLayoutIdDevice(Guid layoutDeviceId, ForcePlateIdentifier identifier, Guid? stationId = null)
    {
        // A station-scoped call never throws for an unknown position. The device is recorded on
        // the station first, so the slot assignment survives even when no layout can be stamped.
        if (IsStationScopedAssignment(stationId))
        {
            SyncStationAssignment(identifier.ToStringId(), layoutDeviceId, stationId, false);

            // Stamp the pointed station's own layout when it can be resolved.
            var stampTo = TryGetLayoutToStampForStation(stationId.Value);
            // Settings are saved only when a layout was found and it really contains the position.
            if (stampTo is not null && stampTo.SetForcePlateIdentifier(layoutDeviceId, identifier))
            {
                _deviceLayoutSettings.Save();
            }
            else
            {
                // No layout could be stamped; the station slot assignment above still holds.
                LogSlotOnlyAssignment(stationId.Value, layoutDeviceId, identifier.ToStringId());
            }
            return;
        }

        // Without a station scope the active layout must contain the position. If it does not, the
        // method throws before saving or touching any station, so nothing is recorded in part.
        var layout = _deviceLayoutSettings.GetActiveLayout();
        if (!layout.SetForcePlateIdentifier(layoutDeviceId, identifier))
        {
            throw new InvalidOperationException("Can not set device for layout id that does not exist in active layout")
                .AddData(nameof(layoutDeviceId), layoutDeviceId.ToString())
                .AddData(nameof(identifier), identifier.ToString());
        }
        // The save comes before the station sync, so the layout file already holds the device when
        // the station is assigned.
        _deviceLayoutSettings.Save();

        // Auto-assign to the target station
        SyncStationAssignment(identifier.ToStringId(), layoutDeviceId, stationId, false);
    }

    /// <summary>
    /// Sets the device ID for a pressure pad in the layout based on station assignment.
    /// </summary>
    /// <remarks>
    /// In multi-station mode a station-scoped call records the device on the pointed station and
    /// stamps that station's own layout when one can be resolved; otherwise only the station slot is
    /// recorded. Without a station the device is written into the active layout.
    /// </remarks>
    /// <param name="layoutDeviceId">The layout device ID.</param>
    /// <param name="identifier">The pressure pad identifier.</param>
    /// <param name="stationId">Optional station the callback pointed at.</param>
    /// <exception cref="InvalidOperationException">Thrown when the layout device ID is not found in the active layout.</exception>
    public void SetLayoutIdDevice(Guid layoutDeviceId, PressurePadIdentifier identifier, Guid? stationId = null)
    {
        // This is the pressure pad twin of the force plate overload and keeps the same ordering
        // and throw rules.
        if (IsStationScopedAssignment(stationId))
        {
            SyncStationAssignment(identifier.ToStringId(), layoutDeviceId, stationId, true);

            // Stamp the pointed station's own layout when it can be resolved.
            var stampTo = TryGetLayoutToStampForStation(stationId.Value);
            if (stampTo is not null && TrySetPressurePadIdentifier(stampTo, layoutDeviceId, identifier))
            {
                _deviceLayoutSettings.Save();
            }
            else
            {
                LogSlotOnlyAssignment(stationId.Value, layoutDeviceId, identifier.ToStringId());
            }
            return;
        }

        if (!TrySetPressurePadIdentifier(_deviceLayoutSettings.GetActiveLayout(), layoutDeviceId, identifier))
        {
            throw new InvalidOperationException("Can not set device for layout id that does not exist in active layout")
                .AddData(nameof(layoutDeviceId), layoutDeviceId.ToString())
                .AddData(nameof(identifier), identifier.ToString());
        }
        _deviceLayoutSettings.Save();

        // Auto-assign to the target station
        SyncStationAssignment(identifier.ToStringId(), layoutDeviceId, stationId, true);
    }

    /// <summary>
    /// All three conditions must hold: a station id, a station model, and multi-station mode
    /// currently on. Otherwise the call takes the active-layout path.
    /// </summary>
    private bool IsStationScopedAssignment(Guid? stationId)
        => stationId is not null && _stationModel is not null && _stationModel.IsMultiStationMode.Latest();

    // Resolves the layout a station-scoped assignment may stamp: the station's own DeviceLayoutId,
    // as long as that layout is not shared with another station while this station is not the active one.
    private DeviceLayoutSetting? TryGetLayoutToStampForStation(Guid stationId)
    {
        // The station list is copied to a list once because it is searched twice below.
        var stations = _stationModel!.Stations.Items.ToList();
        var station = stations.FirstOrDefault(s => s.Id == stationId);
        var layoutId = station?.DeviceLayoutId ?? Guid.Empty;
        // A station with no DeviceLayoutId of its own gets slot-only assignment.
        if (layoutId == Guid.Empty) return null;

        // A layout shared with another station is only stamped for the active station.
        var isActiveStation = _stationModel.TryGetActiveStationId(out var activeId) && activeId == stationId;
        if (!isActiveStation &&
            stations.Any(s => s.Id != stationId && s.DeviceLayoutId == layoutId))
        {
            return null;
        }

        return _deviceLayoutSettings.FindLayoutById(layoutId);
    }

    // Sets the identifier on the first pressure pad at the given layout position.
    private static bool TrySetPressurePadIdentifier(DeviceLayoutSetting layout, Guid layoutDeviceId, PressurePadIdentifier identifier)
    {
        // Only the first pad at the position is set. If a later pad has the same LayoutDeviceId,
        // it is not changed.
        foreach (var pad in layout.PressurePads)
        {
            if (pad.LayoutDeviceId == layoutDeviceId)
            {
                pad.Identifier = identifier;
                return true;
            }
        }
        return false;
    }

    private static void LogSlotOnlyAssignment(Guid stationId, Guid layoutDeviceId, string deviceId)
    {
        Log.Model.Info(
            $"Recorded device {deviceId} at position {layoutDeviceId} on station {stationId} only " +
            "(no layout of its own could be stamped)");
    }

    /// <summary>
    /// Gets or creates a SensorPlateVersionWithDeviceLayout for a specific station.
    /// </summary>
    public ISensorPlateVersionWithDeviceLayout? GetVersionWithLayoutForStation(IStation station, ISensorPlateVersion? preferredVersion = null)
    {
        ArgumentNullException.ThrowIfNull(station);

        // The version is chosen in this order: the caller's preference, then the live active
        // version, then the version number stored on the station. Null is returned only when all
        // three are missing.
        var version = preferredVersion
            ?? _activeSensorPlateLayoutModel.SensorPlateVersionWithLayoutLive.Latest()?.Version
            ?? SensorPlateVersions.TryGetFromVersionNumber(station.SensorPlateVersion);

        if (version is null)
        {
            return null;
        }

        // Look up the station's specific layout by DeviceLayoutId.
        var layoutId = station.DeviceLayoutId;
        var layout = layoutId != Guid.Empty
            ? _deviceLayoutSettings.FindLayoutById(layoutId)
            : null;

        // The layout must belong to the chosen version; otherwise fall through to a same-version layout.
        if (layout is not null && !version.GetDeviceLayoutIds().Any(l => l.ID == layout.DeviceLayoutId))
        {
            layout = null;
        }

        if (layout is null)
        {
            // Try to find a layout that matches this version by searching all layouts
            var versionLayoutIds = version.GetDeviceLayoutIds();
            if (versionLayoutIds.Count > 0)
            {
                layout = _deviceLayoutSettings.FindLayout(l => versionLayoutIds.Any(lv => lv.ID == l.DeviceLayoutId));
            }

            if (layout is null)
            {
                // When no stored layout matches the version, a fresh golf layout is built from the
                // version. This path does not add it to the settings.
                layout = DeviceLayoutSettingFactory.Create(version, SportEnum.Golf);
            }
        }

        // Ensure the layout has geometry computed (but DON'T generate device IDs - those come from hardware detection)
        if (layout.ForcePlateLayout is null && version.ForcePlate is not null)
        {
            try
            {
                // Gap.Value is read inside the try, so a missing gap is logged like any other
                // factory failure. The layout is then returned without force plate geometry.
                layout.ForcePlateLayout = TelnoRen.Model.Hardware.ForcePlate.ForcePlateLayoutFactory.Create(version, layout.Gap.Value);
            }
            catch (Exception e)
            {
                Log.Model.Warn(e, "Could not rehydrate force plate layout geometry");
            }
        }

        if (layout.PressurePadLayout is null && version.PressurePad is not null)
        {
            try
            {
                // Geometry that fails to rebuild is logged, not thrown, so a station still gets a
                // version and layout pair.
                layout.PressurePadLayout = PressurePadLayoutFactory.Create(version.PressurePad, layout.Gap.Value);
            }
            catch (Exception e)
            {
                Log.Model.Warn(e, "Could not rehydrate pressure pad layout geometry");
            }
        }

        return new SensorPlateVersionWithDeviceLayout(version, layout);
    }

    /// <summary>
    /// Ensures a layout entry exists for the given version, adding it if missing.
    /// Safe for multi-station: only adds missing entries, never overwrites existing ones.
    /// </summary>
    public void EnsureLayoutEntry(ISensorPlateVersion version, DeviceLayoutWithName layout)
    {
        ArgumentNullException.ThrowIfNull(version);

        // Validate: layout must belong to this version
        var versionLayoutIds = version.GetDeviceLayoutIds();
        // This rejects a layout ID from another version before anything is added.
        if (!versionLayoutIds.Any(l => l.ID == layout.ID))
        {
            throw new InvalidOperationException(
                $"Layout {layout.ID} ('{layout.Name}') does not belong to version '{version.Version}'");
        }

        // The factory runs only when no entry with this ID exists. An existing entry, including
        // any device identifiers in it, is returned untouched.
        var (_, added) = _deviceLayoutSettings.GetOrAddLayout(layout.ID, () =>
        {
            var created = DeviceLayoutSettingFactory.Create(
                sensorPlateVersion: version,
                sport: SportEnum.Golf,
                layoutName: layout.Name);

            // The settings entry is keyed by layout.ID, so a factory result with a different ID
            // would be stored under the wrong key.
            if (created.DeviceLayoutId != layout.ID)
            {
                throw new InvalidOperationException(
                    $"Factory created layout with ID {created.DeviceLayoutId} but expected {layout.ID} for layout '{layout.Name}'");
            }

            return created;
        });

        if (added)
        {
            // Settings are saved only when an entry was actually added.
            _deviceLayoutSettings.Save();
        }
    }

    /// <summary>
    /// Syncs device assignment to a station: the explicitly given one, else the active station.
    /// </summary>
    private void SyncStationAssignment(string deviceId, Guid layoutPositionId, Guid? explicitStationId, bool isPressurePad)
    {
        if (_stationModel is null) return;

        Guid stationId;
        // An explicit station wins. Otherwise the active station is used, and if there is no
        // active station the assignment is dropped without error.
        if (explicitStationId is { } pointedStationId)
        {
            stationId = pointedStationId;
        }
        else if (!_stationModel.TryGetActiveStationId(out stationId))
        {
            return;
        }

        if (isPressurePad)
        {
            _stationModel.AssignPressurePadToStation(stationId, deviceId, layoutPositionId);
        }
        else
        {
            _stationModel.AssignForcePlateToStation(stationId, deviceId, layoutPositionId);
        }
    }

    private bool CheckIsAllComponentsDetected(DeviceLayoutSetting? activeLayout, IReadOnlyCollection<IForcePlateDevice> forcePlateDevices, IReadOnlyCollection<IPressurePadDevice> pressurePadDevices, DeviceLayoutSettings settings)
    {
        if (activeLayout == null)
        {
            return false;
        }

        var detectedForcePlateIdentifiers = new HashSet<ForcePlateIdentifier>();
        var detectedForcePlateLayoutIds = new HashSet<Guid>();
        foreach (var fp in activeLayout.ForcePlates)
        {
            // A default identifier or position means the slot has not been assigned yet, so the
            // layout is incomplete.
            if (fp.Identifier.IsDefault() || fp.LayoutDeviceId.IsDefault())
            {
                return false;
            }

            detectedForcePlateIdentifiers.Add(fp.Identifier);
            detectedForcePlateLayoutIds.Add(fp.LayoutDeviceId);
        }

        // Duplicates collapse in the sets. For example, two slots holding the same identifier give
        // a count of 1 against 2 plates, which counts as incomplete. A layout with no force plates
        // passes this part.
        if (detectedForcePlateIdentifiers.Count != activeLayout.ForcePlates.Count ||
            detectedForcePlateLayoutIds.Count != activeLayout.ForcePlates.Count)
        {
            return false;
        }

        var foundFpDevices = new HashSet<ForcePlateIdentifier>(forcePlateDevices.Select(d => d.Identifier));
        // Every assigned identifier must be currently connected. Extra connected devices that are
        // not in the layout do not block completion.
        if (!detectedForcePlateIdentifiers.IsSubsetOf(foundFpDevices))
        {
            return false;
        }

        var detectedPressurePadIdentifiers = new HashSet<PressurePadIdentifier>();
        var detectedPressurePadLayoutIds = new HashSet<Guid>();
        foreach (var pp in activeLayout.PressurePads)
        {
            if (pp.Identifier.IsDefault() || pp.LayoutDeviceId.IsDefault())
            {
                return false;
            }

            detectedPressurePadIdentifiers.Add(pp.Identifier);
            detectedPressurePadLayoutIds.Add(pp.LayoutDeviceId);
        }

        if (detectedPressurePadIdentifiers.Count != activeLayout.PressurePads.Count ||
            detectedPressurePadLayoutIds.Count != activeLayout.PressurePads.Count)
        {
            return false;
        }

        var foundPpDevices = new HashSet<PressurePadIdentifier>(pressurePadDevices.Select(d => d.Identifier));
        if (!detectedPressurePadIdentifiers.IsSubsetOf(foundPpDevices))
        {
            return false;
        }

        return true;
    }

    /// <summary>
    /// Checks completeness from the capture routing plan.
    /// Counts the actual routed DeviceRoute entries.
    /// </summary>
    private static bool CheckIsAllComponentsDetectedFromPlan(DeviceLayoutSetting? activeLayout, CaptureRoutingPlan plan)
    {
        if (activeLayout is null)
        {
            return false;
        }

        // Plan is incomplete as soon as any blocking state exists.
        if (plan.BlockingReason != CaptureBlockingReason.None)
        {
            return false;
        }

        // Count routes by kind; complete when both expected device kinds are routed.
        var routedForcePlates = 0;
        var routedPressurePads = 0;
        foreach (var route in plan.Routes)
        {
            // Routes of any other kind are not counted.
            if (route.Kind == DeviceKind.ForcePlate)
            {
                routedForcePlates++;
            }
            else if (route.Kind == DeviceKind.PressurePad)
            {
                routedPressurePads++;
            }
        }

        // Counts must match exactly. For example, a layout with 2 force plates and 1 pad needs
        // exactly 2 force plate routes and 1 pad route, and 3 force plate routes would also fail.
        return routedForcePlates == activeLayout.ForcePlates.Count
               && routedPressurePads == activeLayout.PressurePads.Count;
    }

    public void Dispose()
    {
        // Repeated calls do nothing. The finally block marks the instance disposed even if
        // releasing a subscription throws.
        if (_isDisposed) return;
        try
        {
            _cds.Dispose();
        }
        finally
        {
            _isDisposed = true;
        }
    }
}
