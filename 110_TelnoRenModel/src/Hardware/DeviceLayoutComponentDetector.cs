/*
 * Assigns connected force plates and pressure pads to the slots of the active device layout,
 * picking for each slot the remaining device that shows a load of at least 20 kg. The constructor
 * narrows the devices to those not claimed by other stations, auto-assigns a lone pressure pad and
 * exposes the slot ids that still need detection. Callers then pass each id to
 * DetectDeviceAndUpdateLayout in turn. Each assignment writes the device identifier into the
 * layout and removes the device from the shared remaining lists, so later detections only see
 * unassigned devices. Dispose saves the layout settings.
 */
using System.Reactive.Concurrency;
using System.Reactive.Linq;
using MelraLin.Collect.Core.ForcePlate;
using MelraLin.Collect.Core.PressurePad;
using MelraLin.Collect.Core.SensorPlate.Versions;
using MelraLin.Utils.Extensions;
using static MelraLin.Utils.Extensions.ObservableExtensions;
using MelraLin.Utils.Types.Extensions;
using MotionCatalyst.Logging;
using MotionCatalyst.Settings.Program;
using TelnoRen.Model.Capture.BusinessLogic;
using TelnoRen.Model.Interfaces;
using TelnoRen.Model.Interfaces.Station;
using UnitsNet.NumberExtensions.NumberToMass;

namespace TelnoRen.Model.Hardware;

public sealed class DeviceLayoutComponentDetector : IDeviceLayoutComponentDetector, IDisposable
{
    private readonly DeviceLayoutSettings _deviceLayoutSettings;
    private readonly IForcePlateDevicesModel _forcePlateDevicesModel;
    private readonly ISensorPlateVersion _sensorPlateVersion;
    /// <summary>
    /// Unassigned devices; each assignment shrinks these lists, so the final slot can be filled by
    /// elimination.
    /// </summary>
    private readonly List<IForcePlateDevice> _remainingForcePlateDevices;
    private readonly List<IPressurePadDevice> _remainingPressurePadDevices;
    /// <summary>
    /// Guid.Empty when the layout has zero or one force plate, so no slot id matches the
    /// elimination shortcut.
    /// </summary>
    private readonly Guid _lastForcePlateLayoutId;
    /// <summary>
    /// Used for detection sampling and the timeout; a test scheduler can drive both in virtual
    /// time.
    /// </summary>
    private readonly IScheduler _scheduler;
    private bool _isDisposed;

    public DeviceLayoutComponentDetector(
        ISensorPlateVersion sensorPlateVersion,
        DeviceLayoutSetting activeLayout,
        IForcePlateDevicesModel forcePlateDevicesModel,
        IPressurePadDevicesModel pressurePadDevicesModel,
        DeviceLayoutSettings deviceLayoutSettings,
        IStationModel stationModel,
        IScheduler? scheduler = null
    )
    {
        ArgumentNullException.ThrowIfNull(pressurePadDevicesModel);

        _forcePlateDevicesModel =
            forcePlateDevicesModel ?? throw new ArgumentNullException(nameof(forcePlateDevicesModel));
        _sensorPlateVersion = sensorPlateVersion ?? throw new ArgumentNullException(nameof(sensorPlateVersion));
        DeviceLayout = activeLayout ?? throw new ArgumentNullException(nameof(activeLayout));
        _deviceLayoutSettings = deviceLayoutSettings ?? throw new ArgumentNullException(nameof(deviceLayoutSettings));
        _scheduler = scheduler ?? Scheduler.Default;

        // Filter devices by active station (multi-station scales)
        _remainingForcePlateDevices = FilterDevicesByActiveStation(
            forcePlateDevicesModel.Devices.Items.ToList(),
            stationModel
        );
        // Must run before BuildPressurePadEntries, which reads the filtered pad count.
        _remainingPressurePadDevices = FilterPressurePadsByActiveStation(
            pressurePadDevicesModel.Devices.Items.ToList(),
            stationModel
        );

        _lastForcePlateLayoutId =
            DeviceLayout.ForcePlates.Count > 1 ? DeviceLayout.ForcePlates.Last().LayoutDeviceId : Guid.Empty;

        // A single force plate yields no entries. With three plates the three ids come out in
        // layout order, the last equal to _lastForcePlateLayoutId. Select is deferred, so the ids
        // are read from the layout list when enumerated.
        var forcePlateEntries = DeviceLayout.ForcePlates.Count > 1
            ? DeviceLayout.ForcePlates.Select(v => v.LayoutDeviceId)
            : [];

        var pressurePadEntries = BuildPressurePadEntries();

        // Force plate slots come first, then pressure pad slots.
        LayoutEntriesToDetect = forcePlateEntries.Concat(pressurePadEntries);
    }

    private DeviceLayoutSetting DeviceLayout { get; }
    public IEnumerable<Guid> LayoutEntriesToDetect { get; }
    internal int RemainingForcePlateDeviceCount => _remainingForcePlateDevices.Count;

    public void Dispose()
    {
        if (_isDisposed)
            return;

        // The flag is set in finally, so a Save that throws still marks the object disposed and a
        // second Dispose does not retry the save.
        try
        {
            _deviceLayoutSettings.Save();
        }
        finally
        {
            _isDisposed = true;
        }
    }

    /// <summary>
    /// Example cases: layout 1 and devices 1 auto-assigns and returns nothing; layout 2 and devices
    /// 2 returns both slot ids; layout 2 and devices 3, or layout 1 and devices 2, logs a warning
    /// and returns nothing. An empty layout returns nothing silently.
    /// </summary>
    private IEnumerable<Guid> BuildPressurePadEntries()
    {
        var layoutPadCount = DeviceLayout.PressurePads.Count;
        var devicePadCount = _remainingPressurePadDevices.Count;

        if (layoutPadCount == 0)
            return [];

        // 1:1 — auto-assign, no detection needed
        if (layoutPadCount == 1 && devicePadCount == 1)
        {
            AutoAssignSinglePressurePad();
            return [];
        }

        // Same count >= 2 — detect each pressure pad
        if (layoutPadCount >= 2 && devicePadCount == layoutPadCount)
            return DeviceLayout.PressurePads.Select(pp => pp.LayoutDeviceId);

        // Mismatch — skip PP detection, force plates still run
        Log.Model.Warn(
            $"PP configuration mismatch: layout expects {layoutPadCount} pressure pad(s) but {devicePadCount} connected; skipping PP detection"
        );
        return [];
    }

    /// <summary>
    /// Only called when the layout and the filtered device list each hold exactly one pad.
    /// </summary>
    private void AutoAssignSinglePressurePad()
    {
        var ppSettings = DeviceLayout.PressurePads[0];
        var pad = _remainingPressurePadDevices[0];

        ppSettings.DeviceType = pad.Identifier.Type;
        ppSettings.Identifier = pad.Identifier;
        _remainingPressurePadDevices.RemoveAt(0);

        Log.Model.Debug($"Auto-assigned single pressure pad {pad.Identifier} to layout slot {ppSettings.LayoutDeviceId}");
    }

    /// <summary>
    /// Routes pressure pad slots to their own path. A force plate slot is filled by elimination
    /// when possible, otherwise by waiting for a load on one of the remaining plates.
    /// </summary>
    public async Task DetectDeviceAndUpdateLayout(Guid layoutIdToDetect)
    {
        if (DeviceLayout.PressurePads.FirstOrDefault(pp => pp.LayoutDeviceId == layoutIdToDetect) != null)
        {
            await DetectPressurePadAndUpdateLayout(layoutIdToDetect);
            return;
        }

        // Without a force plate version the call returns without assigning, leaving the slot
        // unfilled and raising no error.
        var version = _sensorPlateVersion.ForcePlate;
        if (version is null)
            return;

        // The device count here is the model's full list, not the station-filtered one. Example:
        // three layout plates and three connected devices; after two detections one plate remains
        // and the last slot takes it without weighing.
        if (
            layoutIdToDetect.Equals(_lastForcePlateLayoutId)
            && _forcePlateDevicesModel.Devices.Count == DeviceLayout.ForcePlates.Count
        )
        {
            if (_remainingForcePlateDevices.Count == 1)
            {
                var lastRemainingDevice = _remainingForcePlateDevices.First();

                // if we get into this statement, it means that the last remaining device has the last device
                // layout id.  We can update the settings for this device and not have to go through detection logic.
                UpdateForcePlateLayoutSettings(layoutIdToDetect, lastRemainingDevice);
            }
            else
            {
                // Reached when zero or several plates remain for the last slot, so the last device
                // cannot be found by elimination.
                throw new DeviceLayoutDeviceDetectionException("Failed to find last device")
                    .AddData(
                        $"Remaining force plate devices: [{string.Join(", ", _remainingForcePlateDevices)}]",
                        $"$\"Remaining force plate devices: [{{string.Join(\", \", _remainingForcePlateDevices)}}]\""
                    )
                    .AddData(
                        $"Device layout id to detect: [{string.Join(", ", _lastForcePlateLayoutId)}]",
                        $"$\"Device layout id to detect: [{{string.Join(\", \", _lastForcePlateLayoutId)}}]\""
                    );
            }

            return;
        }

        // Replay(1) with Connect starts detection immediately and keeps the latest result, so a
        // load reported before FirstAsync subscribes is not lost. Disposing the connection at
        // method exit stops it.
        var observable = ForcePlateBusinessLogic.DetectMassLoadOnPlates(
            _remainingForcePlateDevices,
            version,
            20.Kilograms(),
            500.ms(),
            _scheduler
        )
            .Replay(1);
        using var disposable = observable.Connect();

        // If no load arrives within 10 s, Timeout throws and the slot and remaining list stay
        // unchanged.
        var (device, mass) = await observable.Timeout(10.s(), _scheduler).FirstAsync();
        Log.VM.Info(
            $"Detected load on plate {device} {mass}, updating settings for device with layout id {layoutIdToDetect}"
        );

        // Removing the device here is what lets the next slot's detection ignore it.
        UpdateForcePlateLayoutSettings(layoutIdToDetect, device);
    }

    /// <summary>
    /// Mirrors the force plate path, but the elimination shortcut applies to any pad slot, not only
    /// the last.
    /// </summary>
    private async Task DetectPressurePadAndUpdateLayout(Guid layoutIdToDetect)
    {
        // Example: a two-pad layout detects the first slot by load; for the second, one pad
        // remains and is assigned directly.
        if (_remainingPressurePadDevices.Count == 1)
        {
            var device = _remainingPressurePadDevices[0];
            UpdatePressurePadLayoutSettings(layoutIdToDetect, device);
            return;
        }

        var version = _sensorPlateVersion.PressurePad;
        if (version is null)
        {
            // Unlike the force plate path, a missing version throws here instead of returning.
            throw new DeviceLayoutDeviceDetectionException("No pressure pad version available for detection")
                .AddData($"Layout id: {layoutIdToDetect}", $"$\"Layout id: {{layoutIdToDetect}}\"")
                .AddData(
                    $"Remaining pressure pad devices: {_remainingPressurePadDevices.Count}",
                    $"$\"Remaining pressure pad devices: {{_remainingPressurePadDevices.Count}}\""
                );
        }

        var observable = PressurePadBusinessLogic.DetectMassLoadOnPads(
            _remainingPressurePadDevices,
            version,
            20.Kilograms(),
            500.ms(),
            _scheduler
        )
            .Replay(1);
        using var disposable = observable.Connect();

        var (detectedDevice, mass) = await observable.Timeout(10.s(), _scheduler).FirstAsync();
        Log.Model.Info(
            $"Detected load on pressure pad {detectedDevice} {mass}, updating settings for device with layout id {layoutIdToDetect}"
        );

        UpdatePressurePadLayoutSettings(layoutIdToDetect, detectedDevice);
    }

    /// <summary>
    /// Returns the full list when there is no station model, multi-station mode is off, or no
    /// station is active. Otherwise it drops plates whose string id appears in another station's
    /// force plate identifiers.
    /// </summary>
    private static List<IForcePlateDevice> FilterDevicesByActiveStation(
        List<IForcePlateDevice> allDevices,
        IStationModel? stationModel
    )
    {
        if (stationModel is null)
            return allDevices;

        var isMultiStation = stationModel.IsMultiStationMode.Latest();
        if (!isMultiStation)
            return allDevices;

        var activeStation = stationModel.ActiveStation.Latest();
        if (activeStation is null)
            return allDevices;

        // Build the set of force plate IDs assigned to OTHER stations
        var otherStationHardwareIds = new HashSet<string>();
        foreach (var station in stationModel.Stations.Items)
        {
            if (station.Id == activeStation.Id)
                continue;
            foreach (var id in station.ForcePlateIdentifiers)
                otherStationHardwareIds.Add(id);
        }

        // When no other station claims a plate, the input list is returned as is.
        if (otherStationHardwareIds.Count == 0)
            return allDevices;

        // Filter to only plates not assigned to other stations
        var filtered = allDevices
            .Where(d => !otherStationHardwareIds.Contains(d.Identifier.ToStringId()))
            .ToList();

        Log.Model.Debug(
            $"Filtered force plates for station '{activeStation.Name}': {filtered.Count}/{allDevices.Count} plates eligible for detection (excluded {otherStationHardwareIds.Count} from other stations)"
        );

        return filtered;
    }

    /// <summary>
    /// Same rules as the force plate filter, using each station's pressure pad identifiers.
    /// </summary>
    private static List<IPressurePadDevice> FilterPressurePadsByActiveStation(
        List<IPressurePadDevice> allDevices,
        IStationModel? stationModel
    )
    {
        if (stationModel is null)
            return allDevices;

        var isMultiStation = stationModel.IsMultiStationMode.Latest();
        if (!isMultiStation)
            return allDevices;

        var activeStation = stationModel.ActiveStation.Latest();
        if (activeStation is null)
            return allDevices;

        var otherStationHardwareIds = new HashSet<string>();
        foreach (var station in stationModel.Stations.Items)
        {
            if (station.Id == activeStation.Id)
                continue;
            foreach (var id in station.PressurePadIdentifiers)
                otherStationHardwareIds.Add(id);
        }

        if (otherStationHardwareIds.Count == 0)
            return allDevices;

        var filtered = allDevices
            .Where(d => !otherStationHardwareIds.Contains(d.Identifier.ToStringId()))
            .ToList();

        Log.Model.Debug(
            $"Filtered pressure pads for station '{activeStation.Name}': {filtered.Count}/{allDevices.Count} pads eligible for detection (excluded {otherStationHardwareIds.Count} from other stations)"
        );

        return filtered;
    }

    /// <summary>
    /// Records the identifier in the layout slot and removes the device from the remaining list.
    /// </summary>
    private void UpdateForcePlateLayoutSettings(Guid layoutIdToDetect, IForcePlateDevice detectedDevice)
    {
        DeviceLayout.SetForcePlateIdentifier(layoutIdToDetect, detectedDevice.Identifier);
        _remainingForcePlateDevices.Remove(detectedDevice);
    }

    private void UpdatePressurePadLayoutSettings(Guid layoutIdToDetect, IPressurePadDevice detectedDevice)
    {
        // If no slot matches the id, the layout is left untouched but the device is still removed
        // from the remaining list.
        var ppSettings = DeviceLayout.PressurePads.FirstOrDefault(v => v.LayoutDeviceId == layoutIdToDetect);
        if (ppSettings is not null)
        {
            ppSettings.DeviceType = detectedDevice.Identifier.Type;
            ppSettings.Identifier = detectedDevice.Identifier;
        }

        _remainingPressurePadDevices.Remove(detectedDevice);
        Log.Model.Debug($"Assigned pressure pad {detectedDevice.Identifier} to layout slot {layoutIdToDetect}");
    }
}
