using MelraLin.Collect.Core;
using MelraLin.Collect.Core.ForcePlate;
using MelraLin.Collect.Core.PressurePad;
using MelraLin.Utils.Extensions;
using MotionCatalyst.Settings.Capture;
using MotionCatalyst.Settings.Hardware;
using MotionCatalyst.Settings.Program;
using TelnoRen.Model.Capture;
using TelnoRen.Model.Collect;
using TelnoRen.Model.Interfaces;
using TelnoRen.Model.Interfaces.Analysis;
using TelnoRen.Model.Interfaces.Platform;
using TelnoRen.Model.Interfaces.Station;
using TelnoRen.Model.Setup;
using System;
using System.Collections.Generic;
using System.Linq;
using System.Reactive.Disposables;

namespace TelnoRen.Model.Analysis.Live
{
    /// <summary>
    /// Creates live sources directly from connected devices, resolving each device against the
    /// active layout at the moment of the call.
    /// </summary>
    public sealed class AnalysisLiveSourceFromDeviceFactory
    {
        private readonly IActiveSensorPlateLayoutModel _activeSensorPlateLayoutModel;
        private readonly DebugSettings _debugSettings;
        private readonly HardwareSettings _hardwareSettings;
        private readonly IStationDirectory? _stationDirectory;
        private readonly CaptureSettings? _captureSettings;

        public AnalysisLiveSourceFromDeviceFactory(
            HardwareSettings hardwareSettings,
            IActiveSensorPlateLayoutModel activeSensorPlateLayoutModel,
            DebugSettings debugSettings,
            IStationDirectory? stationDirectory = null,
            CaptureSettings? captureSettings = null)
        {
            // Station directory and capture settings are optional; without a directory every
            // device is matched by serial number.
            _stationDirectory = stationDirectory;
            _captureSettings = captureSettings;
            _hardwareSettings = hardwareSettings ?? throw new ArgumentNullException(nameof(hardwareSettings));
            _activeSensorPlateLayoutModel = activeSensorPlateLayoutModel ?? throw new ArgumentNullException(nameof(activeSensorPlateLayoutModel));
            _debugSettings = debugSettings ?? throw new ArgumentNullException(nameof(debugSettings));
        }

        internal IStationDirectory? StationDirectory => _stationDirectory;

        internal CaptureSettings? CaptureSettings => _captureSettings;

        /// <summary>
        /// Human-readable summary of the active device layout (version + plate counts),
        /// for display in setup diagnostics. Returns null when no layout is active.
        /// </summary>
        public string? DescribeActiveLayout()
        {
            // Latest() reads the current layout value, so the description reflects whatever layout
            // is active when called.
            var activeSensorPlateLayout = _activeSensorPlateLayoutModel.SensorPlateVersionWithLayoutLive.Latest();
            if (activeSensorPlateLayout?.DeviceLayout is not { } layout)
                return null;
            return $"{layout.Name} ({activeSensorPlateLayout.Version.Name}: " +
                   $"{layout.ForcePlates.Count} force plates, {layout.PressurePads.Count} pressure pads)";
        }

        /// <summary>
        /// Lists describing configured layout plates that are not among the connected
        /// <paramref name="devices"/> (matched by device identifier string, e.g. a serial
        /// number). Null when every configured plate is present or when no layout is
        /// active.
        /// </summary>
        public string? DescribeMissingLayoutDevices(IReadOnlyCollection<IDataDeviceModel> devices)
        {
            ArgumentNullException.ThrowIfNull(devices);

            var activeSensorPlateLayout = _activeSensorPlateLayoutModel.SensorPlateVersionWithLayoutLive.Latest();
            if (activeSensorPlateLayout?.DeviceLayout is not { } layout)
                return null;

            // Counts are taken per device kind so that force plates and pressure pads are reported
            // separately.
            var connectedPlates = devices.OfType<IForcePlateDevice>().ToList();
            var connectedPads = devices.OfType<IPressurePadDevice>().ToList();

            var summaries = new[]
            {
                CaptureSetupValidationHelper.BuildDevicesNotConnectedMessage(
                    "force plate",
                    connectedPlates.Count,
                    layout.ForcePlates.Count,
                    connectedPlates.Select(v => v.Identifier.Identifier),
                    layout),
                CaptureSetupValidationHelper.BuildDevicesNotConnectedMessage(
                    "pressure plate",
                    connectedPads.Count,
                    layout.PressurePads.Count,
                    connectedPads.Select(v => v.Identifier.Identifier),
                    layout),
            }
            .Where(m => m != null)
            .ToArray();

            // Messages are joined with a newline, one line per device kind that has something
            // missing.
            return summaries.Length > 0 ? string.Join("\n", summaries) : null;
        }

        /// <summary>
        /// Create a live analysis source for the given device, resolving its plate settings
        /// from the active device layout. Plate resolution matches the capture path:
        /// <list type="bullet">
        /// <item>
        /// When station routing assigns the device to a numbered slot, the layout plate is
        /// found by that slot's <c>LayoutDeviceId</c> — NEVER by serial number, which can
        /// map to the wrong layout position (e.g. swapping positions 1 and 2).
        /// </item>
        /// <item>
        /// Otherwise the plate is matched by serial number and the layout position is left
        /// unset.
        /// </item>
        /// </list>
        /// </summary>
        public IAnalysisLiveSource Create(IDataDeviceModel device)
        {
            ArgumentNullException.ThrowIfNull(device);

            // A missing layout blocks every device kind, so this is checked before the device type
            // is inspected.
            if (_activeSensorPlateLayoutModel.SensorPlateVersionWithLayoutLive.Latest() is not { DeviceLayout: { } deviceLayoutSetting } activeSensorPlateLayout)
                throw new CaptureSetupValidationException(LiveAnalysisFailureEnum.DeviceLayoutConfigurationProblem,
                           Loc.Service.GetString("Settings.SensorPlate.Scan.Disabled.NoLayout", "No device layout configured for this station"));

            if (device is IForcePlateDevice fpDevice)
            {
                // A null slot means no exact routing applies and the force plate falls back to
                // serial matching.
                var stationSlot = FindStationSlot(fpDevice.Identifier.ToStringId(), isPressurePad: false);

                // routedByPlan is true exactly when a unique slot was found, even if that slot
                // carries no position id.
                return new AnalysisLiveSourceForcePlate(
                    fpDevice,
                    _hardwareSettings,
                    activeSensorPlateLayout.Version,
                    deviceLayoutSetting,
                    routeLayoutPositionId: stationSlot?.LayoutPositionId,
                    routedByPlan: stationSlot != null);
            }

            if (device is IPressurePadDevice ppDevice)
            {
                // The pad layout is required for the pressure buffer, so its absence fails
                // creation before any routing is looked up.
                var pressurePadLayout = deviceLayoutSetting.PressurePadLayout
                                        ?? throw new CaptureSetupValidationException(LiveAnalysisFailureEnum.DeviceLayoutConfigurationProblem,
                                               Loc.Service.GetString("Settings.SensorPlate.Preview.NoPressurePadLayout", "The device layout has no pressure pad layout configured"));

                var stationSlot = FindStationSlot(ppDevice.Identifier.ToStringId(), isPressurePad: true);

                return new AnalysisLiveSourcePressurePad(
                    ppDevice,
                    _hardwareSettings,
                    activeSensorPlateLayout.Version,
                    _debugSettings,
                    deviceLayoutSetting,
                    pressurePadLayout,
                    routeLayoutPositionId: stationSlot != null ? ResolvePadPosition(stationSlot.LayoutPositionId, deviceLayoutSetting) : null,
                    routedByPlan: stationSlot != null);
            }

            // Any other device model is rejected; the device is attached to the exception data for
            // diagnostics.
            throw new ArgumentOutOfRangeException(nameof(device), "This type of device is not supported")
                .AddData(device, nameof(device));
        }

        /// <summary>
        /// Resolve the station slot assignment for a connected device, or null when the
        /// device should be matched by serial number instead:
        /// <list type="bullet">
        /// <item>No station directory is available.</item>
        /// <item>Exact station routing is not active.</item>
        /// <item>The device is not assigned to any station slot.</item>
        /// <item>The device is assigned to more than one station slot (ambiguous).</item>
        /// </list>
        /// </summary>
        private PlateSlotAssignment? FindStationSlot(string deviceId, bool isPressurePad)
        {
            if (_stationDirectory == null)
                return null;

            // With no capture settings, the routing mode defaults to AutoDetect.
            if (!CaptureRoutingDecision.IsExactRoutingActive(
                    CaptureRoutingDecision.RequiresStationScopedRouting(
                        _stationDirectory.IsMultiStationMode.Latest(),
                        _captureSettings?.CaptureRoutingMode ?? CaptureRoutingModeSetting.Auto)))
                return null;

            // Device ids are compared case-insensitively across every station, so one device
            // listed in two stations counts twice.
            var matches = _stationDirectory.Stations.Items
                .SelectMany(station => isPressurePad ? station.PressurePadSlots : station.ForcePlateSlots)
                .Where(slot => string.Equals(slot.DeviceIdentifier, deviceId, StringComparison.OrdinalIgnoreCase))
                .ToList();

            // Station-scoped routing is exact: a physical plate assigned only to station 4
            // belongs to station 4's capture stack. Falling back to sensor-plate position 2
            // would make Station 1 transmit FP-2 into Station 4's live processor.
            return matches.Count == 1 ? matches[0] : null;
        }

        /// <summary>
        /// Resolve the layout position for a routed pressure pad. Keep an exact match;
        /// otherwise fall back to the single pad position, else keep the slot's position.
        /// </summary>
        private static Guid? ResolvePadPosition(Guid? slotPosition, DeviceLayoutSetting layout)
        {
            // Example: a slot position not in the layout while the layout has exactly one pad
            // resolves to that pad's id; with two pads the slot value is kept unchanged.
            if (slotPosition is { } position && layout.PressurePads.Any(row => row.LayoutDeviceId == position))
                return position;

            return layout.PressurePads.Count == 1
                ? layout.PressurePads[0].LayoutDeviceId
                : slotPosition;
        }
    }
}
