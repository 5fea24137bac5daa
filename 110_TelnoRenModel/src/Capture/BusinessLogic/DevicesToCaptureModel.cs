using DynamicData;
using MelraLin.Collect.Core.Audio;
using MotionCatalyst.Logging;
using TelnoRen.Model.Setup;
using System;
using System.Collections.Generic;
using System.Linq;

namespace TelnoRen.Model.Capture.BusinessLogic;

/// <summary>
/// Holds the matched plate and pad lists; subclasses supply the device sources and keep these lists
/// updated.
/// </summary>
public abstract class DevicesToCaptureModel : IDisposable
{
    protected readonly SourceList<ForcePlateDeviceWithInfo> ForcePlatesList = new();
    protected readonly SourceList<PressurePadDeviceWithInfo> PressurePadsList = new();

    protected abstract IObservableList<IAudioDevice> AudioDevicesList { get; }
    public abstract IObservableList<MelraLin.Collect.Core.LaunchMonitor.ILaunchMonitorDevice> LaunchMonitors { get; }

    /// <summary>
    /// Set to true by TransformFp when the last transform call used wildcard matching.
    /// Callers that need certainty about device→info correspondence should check this flag.
    /// </summary>
    internal static bool LastTransformUsedWildcard { get; set; }

    public virtual void Dispose()
    {
        ForcePlatesList.Dispose();
        PressurePadsList.Dispose();
    }

    public IObservableList<IAudioDevice> AudioDevices =>
        AudioDevicesList;

    public IObservableList<ForcePlateDeviceWithInfo> ForcePlates =>
        ForcePlatesList;

    public IObservableList<PressurePadDeviceWithInfo> PressurePads =>
        PressurePadsList;

    public abstract IObservableList<Interfaces.IVideoDeviceModelDevice> VideoDevices { get; }

    /// <summary>
    /// Matches config ForcePlateInfo entries to physical devices.
    ///
    /// Assignment rules (per device):
    ///  1. Exact match -- a config entry with a set identifier equal to the device identifier.
    ///  2. Wildcard fallback -- the next unconsumed config entry whose identifier is not set,
    ///     paired positionally. The wildcard is blocked when the layout holds two or more
    ///     force plates and the device is assigned to a layout slot.
    ///
    /// Each config entry is used at most once. The emitted info carries the device identifier
    /// and address and keeps the entry's LayoutDeviceId for slot resolution.
    /// </summary>
    internal static IEnumerable<ForcePlateDeviceWithInfo> TransformFp(
        Setup.DeviceSetup? setup,
        IEnumerable<MelraLin.Collect.Core.ForcePlate.IForcePlateDevice> devices)
    {
        // Reset before the null check so a null setup also reports no wildcard use.
        LastTransformUsedWildcard = false;
        if (setup == null)
        {
            // A null setup yields no results, which clears the published list through EditDiff.
            yield break;
        }

        // Materialized because the devices are walked twice, once per pass.
        var deviceList = devices.ToList();
        // A missing layout counts as zero plates, which disables the multi-plate guard.
        int numLayoutForcePlates = setup.DeviceLayout?.ForcePlates.Count ?? 0;

        // Device layout identifiers -- devices here are explicitly assigned to a position slot.
        // Used to suppress wildcard fallback in multi-plate mode so a station-assigned device
        // never steals an unassigned config slot via positional fallback.
        var stationAssignedIds = new HashSet<string>(StringComparer.Ordinal);
        if (setup.DeviceLayout != null)
        {
            foreach (var layoutDev in setup.DeviceLayout.ForcePlates)
            {
                if (layoutDev.Identifier.Identifier != "ForcePlateIdentifier-NotSet")
                {
                    stationAssignedIds.Add(layoutDev.Identifier.Identifier);
                }
            }
        }

        // Reference or record equality on the entries decides consumption; a config entry is never
        // paired with two devices.
        var consumedInfos     = new HashSet<Setup.ForcePlateInfo>();
        var matchedDevices    = new HashSet<MelraLin.Collect.Core.ForcePlate.IForcePlateDevice>();

        // Pass 1: exact identifier match
        foreach (var device in deviceList)
        {
            // Exact matches run as a full pass first so a wildcard entry cannot be taken by a
            // device that has its own configured entry later in the list.
            var match = setup.ForcePlates.FirstOrDefault(v =>
                !consumedInfos.Contains(v) &&
                v.Identifier.Type.Equals(device.Identifier.Type) &&
                v.Identifier.Identifier != "ForcePlateIdentifier-NotSet" &&
                v.Identifier.Identifier == device.Identifier.Identifier);

            if (match != null)
            {
                consumedInfos.Add(match);
                matchedDevices.Add(device);
                yield return BuildResult(device, match);
            }
        }

        // Pass 2: wildcard fallback (identifier not set) -- positional 1:1
        // Each remaining device is paired with the next unmatched wildcard config entry.
        // Entries with a set identifier are never taken here.
        foreach (var device in deviceList)
        {
            // Devices matched in pass 1 are skipped so each device appears at most once in the
            // output.
            if (matchedDevices.Contains(device))
            {
                continue;
            }

            // Pairing is positional: with entries W1, W2 and unmatched devices D1, D2, D1 gets W1
            // and D2 gets W2 in list order.
            var wildcard = setup.ForcePlates.FirstOrDefault(v =>
                !consumedInfos.Contains(v) &&
                v.Identifier.Type.Equals(device.Identifier.Type) &&
                v.Identifier.Identifier == "ForcePlateIdentifier-NotSet");
            if (wildcard != null)
            {
                // Multi-plate guard: if this device is station-assigned (in device layout),
                // suppress wildcard so the wrong device is not stamped by position alone.
                bool isStationAssigned = stationAssignedIds.Contains(device.Identifier.Identifier);

                // With one plate or none in the layout, a station-assigned device may still take a
                // wildcard; only two or more plates block it.
                if (numLayoutForcePlates >= 2 && isStationAssigned)
                {
                    // The wildcard is left unconsumed, so a later unassigned device of the same
                    // type can still take it.
                    Log.Model.Warn(
                        $"Wildcard match blocked for station-assigned device " +
                        $"'{device.Identifier.Identifier}' (NumForcePlates={numLayoutForcePlates}). " +
                        $"Slot stamping required for correct position mapping.");
                }
                else
                {
                    Log.Model.Warn(
                        $"Wildcard fallback used for device '{device.Identifier.Identifier}' " +
                        $"→ position '{wildcard.Name}' (LayoutDeviceId={wildcard.LayoutDeviceId}). " +
                        $"Stamp slot identifiers for deterministic matching.");
                    // Set before the yield, so the flag is only accurate once the sequence has
                    // been enumerated past this point.
                    LastTransformUsedWildcard = true;
                    consumedInfos.Add(wildcard);
                    matchedDevices.Add(device);
                    yield return BuildResult(device, wildcard);
                }
            }
        }
    }

    private static ForcePlateDeviceWithInfo BuildResult(
        MelraLin.Collect.Core.ForcePlate.IForcePlateDevice device,
        ForcePlateInfo info)
    {
        // Identifier and address come from the physical device while placement and LayoutDeviceId
        // come from the config entry.
        var stamped = new ForcePlateInfo(
            device.Identifier,
            device.Address,
            info.Version,
            info.CenterPosition,
            info.Anchor,
            info.RotationCcw,
            info.Orientation,
            info.Name,
            info.Id,
            layoutDeviceId: info.LayoutDeviceId);
        return new ForcePlateDeviceWithInfo(device, stamped);
    }

    /// <summary>
    /// Matches config PressurePadInfo entries to physical devices.
    /// Emits a result for each device that has a matching config entry.
    /// </summary>
    internal static IEnumerable<PressurePadDeviceWithInfo> TransformPp(
        Setup.DeviceSetup? setup,
        IEnumerable<MelraLin.Collect.Core.PressurePad.IPressurePadDevice> devices)
    {
        // Unlike TransformFp, this does not touch LastTransformUsedWildcard.
        if (setup == null)
        {
            yield break;
        }

        // Config entries are not consumed here, so several pads can resolve to the same entry; the
        // first entry in config order wins.
        Setup.PressurePadInfo? FindInfo(MelraLin.Collect.Core.PressurePad.IPressurePadDevice device) =>
            setup.PressurePads.FirstOrDefault(v =>
                v.Identifier.Type.Equals(device.Identifier.Type) &&
                (v.Identifier.Identifier == "PressurePadIdentifier-NotSet" ||
                    v.Identifier.Identifier == device.Identifier.Identifier) &&
                (setup.DeviceLayout?.PressurePads.FirstOrDefault(s => s.Equals(device.Identifier)) is not { } resolvedPad ||
                    resolvedPad.LayoutDeviceId == v.LayoutDeviceId));

        foreach (var device in devices)
        {
            if (FindInfo(device) is { } info)
            {
                yield return new PressurePadDeviceWithInfo(device, info);
            }
        }
    }
}
