/*
 * Picks out recognised sensor-plate setups from a set of discovered devices, using a
 * license-dependent chain of plate filters. Process passes the device collection through every
 * filter in list order, each filter taking the previous one's output.
 * TryProcessAsRepeatedSensorPlates splits the devices into k groups that each hold the same mix of
 * device shapes, and runs each group through the same chain. CollectRelaxedCandidates asks a
 * separate set of adapters for detection candidates. Both lists are rebuilt under their own locks
 * each time the license service raises LicenseChanged, until Dispose unsubscribes.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using MelraLin.Collect.Core.ForcePlate;
using MelraLin.Collect.Core.SensorPlate.Versions;
using MelraLin.MotionCatalyst.DomainModel;
using MelraLin.MotionCatalyst.DomainModel.Collect.SensorPlate;
using MotionCatalyst.Logging;
using MotionCatalyst.Settings.Hardware;
using TelnoRen.Collect.HardwareVersions;
using TelnoRen.Licensing;
using TelnoRen.Licensing.Core;
using TelnoRen.Licensing.Core.FeatureFlags;
using TelnoRen.Model.Collect.SensorPlate;
using TelnoRen.Model.FeatureFlags;
using TelnoRen.Model.Interfaces;
using TelnoRen.Model.Interfaces.Hardware;

namespace TelnoRen.Model.Hardware;

public sealed class SensorPlateDetectionFilterChain : IDisposable
{
    private readonly ILicenseService _licenseService;

    /// <summary>
    /// Stored by the constructor but not read anywhere in this class.
    /// </summary>
    private readonly AxioForceSettings _axioForceSettings;

    /// <summary>
    /// When null, the Torbetro amplifier filter is left out of the chain.
    /// </summary>
    private readonly HardwareSettings _hardwareSettings;

    /// <summary>
    /// Ordered chain that Process walks; the order matters because each filter sees only what the
    /// earlier filters returned.
    /// </summary>
    private readonly List<SensorPlateFilter> _filters = new List<SensorPlateFilter>();

    /// <summary>
    /// Adapters for CollectRelaxedCandidates, kept apart from the chain and guarded by their own
    /// lock.
    /// </summary>
    private readonly List<RelaxedCountFilterAdapter> _relaxedAdapters = new List<RelaxedCountFilterAdapter>();

    private bool _isDisposed;

    public SensorPlateDetectionFilterChain(ILicenseService licenseService) : this(licenseService, (HardwareSettings?)null, (AxioForceSettings?)null)
    {
    }

    public SensorPlateDetectionFilterChain(ILicenseService licenseService, HardwareSettings? hardwareSettings) : this(licenseService, hardwareSettings, (AxioForceSettings?)null)
    {
    }

    public SensorPlateDetectionFilterChain(ILicenseService licenseService, HardwareSettings? hardwareSettings, AxioForceSettings? axioForceSettings)
    {
        // The null check comes before the list build and the event subscription below, which both
        // dereference the service.
        _licenseService = licenseService ?? throw new ArgumentNullException("licenseService");
        _hardwareSettings = hardwareSettings;
        _axioForceSettings = axioForceSettings;
        // Builds the lists before subscribing, so they are filled even if LicenseChanged never
        // fires.
        UpdateFilterList(licenseService.LicenseInformation);
        licenseService.LicenseChanged += UpdateFilterList;
    }

    public void Dispose()
    {
        if (!_isDisposed)
        {
            try
            {
                // Removing the handler stops later license changes from rebuilding the lists, and
                // stops the service's event from holding a reference to this chain.
                _licenseService.LicenseChanged -= UpdateFilterList;
            }
            finally
            {
                // Set in finally so a second Dispose does nothing, even if removing the handler
                // threw.
                _isDisposed = true;
            }
        }
    }

    public IReadOnlyCollection<ISensorPlateDevice> Process(IReadOnlyCollection<ISensorPlateDevice> devicesDesc)
    {
        // Holding the lock for the whole pass means a concurrent license change waits, so a pass
        // never sees a half-rebuilt chain.
        lock (_filters)
        {
            foreach (SensorPlateFilter filter in _filters)
            {
                devicesDesc = filter.Process(devicesDesc);
            }
        }
        return devicesDesc;
    }

    /// <summary>
    /// Detects N repeated sensor plates of the same (layout + version) shape in one discovery
    /// pass when production's <see cref="SensorPlateFilter"/>s cannot match the combination.
    /// </summary>
    public IReadOnlyCollection<ISensorPlateDevice>? TryProcessAsRepeatedSensorPlates(IReadOnlyCollection<ISensorPlateDevice> devices, int k)
    {
        // Fewer than two plates is not a repeated setup, so the caller gets null rather than a
        // one-group result.
        if (devices == null || k < 2)
        {
            return null;
        }
        List<List<ISensorPlateDevice>> groups = DealIntoShapeBalancedGroups(devices, k);
        if (groups == null)
        {
            return null;
        }
        List<ISensorPlateDevice> allMatched = new List<ISensorPlateDevice>(k);
        ISensorPlateVersion? matchedVersion = null;
        foreach (List<ISensorPlateDevice> group in groups)
        {
            // Each group must reduce to exactly one recognised device; anything else means the
            // groups do not form k matching plates.
            IReadOnlyCollection<ISensorPlateDevice> groupResult = Process(group);
            if (groupResult.Count != 1)
            {
                return null;
            }
            ISensorPlateVersion version = VersionOf(groupResult.First());
            if (version == null)
            {
                return null;
            }
            if (matchedVersion == null)
            {
                matchedVersion = version;
            }
            else if (matchedVersion.Version != version.Version)
            {
                return null;
            }
            allMatched.Add(groupResult.First());
        }
        // matchedVersion is non-null here because k is at least 2, and every group either returned
        // early or set it.
        Log.Collect.Debug($"Identified {k} repeated sensor plates of version {matchedVersion.Version} ({matchedVersion.Name}) " + $"from {devices.Count} devices");
        return allMatched;
    }

    /// <summary>
    /// Deals devices round-robin so each group gets count/k devices of every shape. Example with
    /// k=2: shape A with a1..a4 goes to groups 0,1,0,1 and shape B with b1,b2 goes to 0,1, so each
    /// group holds two A and one B. If A had 3 devices, 3 % 2 != 0 and the method returns null.
    /// Ordinal sorting of shapes and identities makes the split the same whatever order the devices
    /// arrive in. An empty input yields k empty groups.
    /// </summary>
    private static List<List<ISensorPlateDevice>>? DealIntoShapeBalancedGroups(IReadOnlyCollection<ISensorPlateDevice> devices, int k)
    {
        List<List<ISensorPlateDevice>> groups = new List<List<ISensorPlateDevice>>(k);
        for (int i = 0; i < k; i++)
        {
            groups.Add(new List<ISensorPlateDevice>());
        }
        var byShape = devices.GroupBy(ShapeKey).OrderBy(g => g.Key, StringComparer.Ordinal);
        foreach (var shape in byShape)
        {
            int count = shape.Count();
            if (count % k != 0)
            {
                return null;
            }
            List<ISensorPlateDevice> sortedByIdentity = shape.OrderBy<ISensorPlateDevice, string>(IdKey, StringComparer.Ordinal).ToList();
            for (int i = 0; i < sortedByIdentity.Count; i++)
            {
                groups[i % k].Add(sortedByIdentity[i]);
            }
        }
        return groups;
    }

    private static string ShapeKey(ISensorPlateDevice device)
    {
        if (device is SensorPlateDeviceForcePlate fpDevice)
        {
            // Force plates are keyed by type plus parsed size when the identifier parses, and by
            // type alone otherwise. The "fp:", "pp:" and "other:" prefixes keep the categories
            // from colliding.
            return (!ForcePlateIdentifierTorbetro.TryParseFromIdentifier(fpDevice.Identifier, out var _, out var _, out var size2)) ? ("fp:" + fpDevice.Identifier.Type) : $"fp:{fpDevice.Identifier.Type}:{size2}";
        }
        if (device is SensorPlateDevicePressurePad ppDevice)
        {
            return $"pp:{ppDevice.Identifier.Type}";
        }
        return "other:" + device.GetType().Name;
    }

    /// <summary>
    /// Gives the sort key used to order devices within a shape. The name fallback turns a null name
    /// into an empty string, so every device gets a string key.
    /// </summary>
    private static string IdKey(ISensorPlateDevice device)
    {
        if (device is SensorPlateDeviceForcePlate fpDevice)
        {
            return fpDevice.Identifier.ToStringId();
        }
        if (device is SensorPlateDevicePressurePad ppDevice)
        {
            return ppDevice.Identifier.ToStringId();
        }
        return device.GetName() ?? string.Empty;
    }

    /// <summary>
    /// Only multi-plate and versioned pressure-pad results carry a version; any other result type
    /// gives null, which makes the repeated-plate check fail.
    /// </summary>
    private static ISensorPlateVersion? VersionOf(ISensorPlateDevice device)
    {
        if (device is SensorPlateDeviceMultiPlate multiPlate)
        {
            return multiPlate.SensorPlateVersion;
        }
        if (device is SensorPlateDevicePressurePadWithVersion ppDevice)
        {
            return ppDevice.SensorPlateVersion;
        }
        return null;
    }

    public IReadOnlyList<DetectionCandidate> CollectRelaxedCandidates(IReadOnlyCollection<ISensorPlateDevice> devices)
    {
        List<DetectionCandidate> candidates = new List<DetectionCandidate>();
        lock (_relaxedAdapters)
        {
            // Unlike Process, the adapters are not chained: each one sees the same full device
            // collection.
            foreach (RelaxedCountFilterAdapter adapter in _relaxedAdapters)
            {
                try
                {
                    DetectionCandidate candidate = adapter.CollectCandidate(devices);
                    if (candidate != null)
                    {
                        candidates.Add(candidate);
                    }
                }
                catch (Exception ex)
                {
                    // A throwing adapter is logged and skipped, so the remaining adapters still
                    // get their turn.
                    Log.Collect.Warn(ex, "Relaxed adapter threw during candidate collection");
                }
            }
        }
        return candidates;
    }

    /// <summary>
    /// Re-reads the current license from the service rather than relying on any event data.
    /// </summary>
    private void UpdateFilterList()
    {
        UpdateFilterList(_licenseService.LicenseInformation);
    }

    private void UpdateFilterList(MotionCatalystLicense license)
    {
        // Motion and Mound are each enabled either by the license branding or by the matching
        // feature flag.
        bool isMotion = license.Branding == MotionCatalystLicense.LicenseSoftwareBranding.Motion || license.Features.GetBooleanFeature(FlagBrandingEnum.MotionPlatform);
        bool isMound = license.Branding == MotionCatalystLicense.LicenseSoftwareBranding.Mound || license.Features.GetBooleanFeature(FlagBrandingEnum.Mound);
        lock (_filters)
        {
            // Clearing first keeps repeated license changes from stacking duplicate filters.
            _filters.Clear();
            _filters.Add(new DualMotionPlate5060Filter());
            _filters.Add(new DualMotionPlate5060_Rev2_Filter());
            _filters.Add(new DualMotionPlate5060_With4951Pads_Filter());
            _filters.Add(new DualMotionPlate5250Filter());
            // The triple-plate and baseball filters are added only for Motion or Mound licenses.
            // They sit ahead of the single and dual force-plate filters, so they see the device
            // list first.
            if (isMotion || isMound)
            {
                _filters.Add(new TripleForcePlate9090Filter());
                _filters.Add(new TripleForcePlateFilter());
                _filters.Add(new BaseballWithPressureFilter());
                _filters.Add(new DualForcePlate6090_9090Filter());
                _filters.Add(new BaseballFilter());
            }
            if (_hardwareSettings != null)
            {
                _filters.Add(new TorbetroAmplifierClassFilter(_hardwareSettings));
            }
            _filters.Add(new SingleForcePlate9090Filter());
            _filters.Add(new DualForcePlate3540Filter());
            _filters.Add(new DualForcePlate9090Filter());
            _filters.Add(new DualForcePlate5060Filter());
            _filters.Add(new DualForcePlate5060_Rev2_Filter());
            _filters.Add(new DualForcePlate5250Filter());
            _filters.Add(new DualAxioForceLaunchPadFilter());
            _filters.Add(new AxioForceLaunchPadFilter());
            _filters.Add(new MotionPlate4Filter());
            _filters.Add(new MotionPlate5Filter());
            _filters.Add(new MotionPlate6Filter());
            _filters.Add(new MotionPlate6sFilter());
            _filters.Add(new BalancePlate2Filter());
            _filters.Add(new BalancePlate3Filter());
            _filters.Add(new BalancePlate3sFilter());
            _filters.Add(new BalancePlate3XLFilter());
            _filters.Add(new DualBalancePlate4951Filter());
            _filters.Add(new DualBalancePlate5060Filter());
            _filters.Add(new BodiTrakFilter());
            _filters.Add(new DualPressurePlateFilter());
        }
        // The adapters are rebuilt under a separate lock, so a candidate collection in progress
        // either finishes on the old adapter list or waits for the new one.
        lock (_relaxedAdapters)
        {
            _relaxedAdapters.Clear();
            _relaxedAdapters.Add(new RelaxedCountFilterAdapter(new MotionPlate4Filter(), 1, 1, ForcePlateDeviceType.MotionPlate));
            _relaxedAdapters.Add(new RelaxedCountFilterAdapter(new MotionPlate5Filter(), 1, 1, ForcePlateDeviceType.MotionPlate));
            _relaxedAdapters.Add(new RelaxedCountFilterAdapter(new MotionPlate6Filter(), 1, 1, ForcePlateDeviceType.MotionPlate));
            _relaxedAdapters.Add(new RelaxedCountFilterAdapter(new MotionPlate6sFilter(), 1, 1, ForcePlateDeviceType.MotionPlate));
            _relaxedAdapters.Add(new RelaxedCountFilterAdapter(new BalancePlate2Filter(), 0, 1));
            _relaxedAdapters.Add(new RelaxedCountFilterAdapter(new BalancePlate3Filter(), 0, 1));
            _relaxedAdapters.Add(new RelaxedCountFilterAdapter(new BalancePlate3sFilter(), 0, 1));
            _relaxedAdapters.Add(new RelaxedCountFilterAdapter(new BalancePlate3XLFilter(), 0, 1));
            _relaxedAdapters.Add(new RelaxedCountFilterAdapter(new SingleForcePlate9090Filter(), 1, 0, ForcePlateDeviceType.MotionPlate));
            _relaxedAdapters.Add(new RelaxedCountFilterAdapter(new AxioForceLaunchPadFilter(), 1, 0, ForcePlateDeviceType.AxioForceLaunchPad));
            _relaxedAdapters.Add(new RelaxedCountFilterAdapter(new DualAxioForceLaunchPadFilter(), 2, 0, ForcePlateDeviceType.AxioForceLaunchPad));
            // The same license gate used for the filter chain also controls the triple-plate and
            // baseball adapters.
            if (isMotion || isMound)
            {
                _relaxedAdapters.Add(new RelaxedCountFilterAdapter(new TripleForcePlate9090Filter(), 3, 0, ForcePlateDeviceType.MotionPlate));
                _relaxedAdapters.Add(new RelaxedCountFilterAdapter(new TripleForcePlateFilter(), 3, 0, ForcePlateDeviceType.MotionPlate));
                _relaxedAdapters.Add(new RelaxedCountFilterAdapter(new BaseballFilter(), 2, 0, ForcePlateDeviceType.MotionPlate));
                _relaxedAdapters.Add(new RelaxedCountFilterAdapter(new BaseballWithPressureFilter(), 2, 1, ForcePlateDeviceType.MotionPlate));
            }
        }
    }
}
