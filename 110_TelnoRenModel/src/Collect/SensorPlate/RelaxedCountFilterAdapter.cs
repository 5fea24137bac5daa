using MelraLin.Collect.Core.SensorPlate.Versions;
using MelraLin.MotionCatalyst.DomainModel;
using MelraLin.MotionCatalyst.DomainModel.Collect.SensorPlate;
using MotionCatalyst.Logging;
using TelnoRen.Collect.HardwareVersions;
using TelnoRen.Model.Interfaces;
using TelnoRen.Model.Interfaces.Hardware;

namespace TelnoRen.Model.Collect.SensorPlate;

/// <summary>
/// Decorator that adapts any inner <see cref="SensorPlateFilter"/> to accept
/// relaxed device counts (e.g. 3 force plates + 1 pressure pad instead of exactly 1+1).
///
/// Picks N force plates and M pressure pads from the collection and delegates
/// to the inner filter. This allows a single adapter class to serve any dual-plate
/// configuration without duplicating version-detection logic.
/// </summary>
public sealed class RelaxedCountFilterAdapter : SensorPlateFilter
{
    private readonly SensorPlateFilter _innerFilter;
    private readonly int _minForcePlates;
    private readonly int _minPressurePads;
    private readonly ForcePlateDeviceType? _expectedForcePlateType;

    public RelaxedCountFilterAdapter(
        SensorPlateFilter innerFilter,
        int minForcePlates,
        int minPressurePads,
        ForcePlateDeviceType? expectedForcePlateType = null)
    {
        _innerFilter = innerFilter ?? throw new ArgumentNullException(nameof(innerFilter));
        _minForcePlates = minForcePlates;
        _minPressurePads = minPressurePads;
        _expectedForcePlateType = expectedForcePlateType;
    }

    public override IReadOnlyCollection<ISensorPlateDevice> Process(
        IReadOnlyCollection<ISensorPlateDevice> sensorPlateDevices) =>
        _innerFilter.Process(sensorPlateDevices);

    /// <summary>
    /// Checks whether the inner filter recognises its configuration among the given devices.
    /// 
    /// Strategy: Call the inner filter's Process() with the required number of force plates and pressure pads.
    /// If the inner filter's logic successfully consumes the devices (and returns a compound device),
    /// we confirm the match and extract the version.
    /// 
    /// This relies on the same logic used by the main collection pipeline.
    /// </summary>
    public DetectionCandidate? CollectCandidate(IReadOnlyCollection<ISensorPlateDevice> devices)
    {
        try
        {
            var forcePlates = devices.OfType<SensorPlateDeviceForcePlate>().ToList();
            var pressurePads = devices.OfType<SensorPlateDevicePressurePad>().RemoveNonDetectablePressurePlates().ToList();

            // Pads that are not detectable are dropped before counting, so they never satisfy the
            // minimum.
            if (forcePlates.Count < _minForcePlates || pressurePads.Count < _minPressurePads)
            {
                return null;
            }

            // When a type is given, only plates of that type count towards the minimum; others are
            // ignored, not rejected.
            if (_expectedForcePlateType.HasValue)
            {
                var filteredPlates = forcePlates.Where(fp => fp.Identifier.Type == _expectedForcePlateType.Value).ToList();
                if (filteredPlates.Count < _minForcePlates)
                {
                    return null;
                }
                forcePlates = filteredPlates;
            }

            // Only take the minimum required number of devices
            var relevantForcePlates = forcePlates.Take(_minForcePlates).ToList();
            var relevantPads = pressurePads.Take(_minPressurePads).ToList();

            var filterInput = new List<ISensorPlateDevice>();
            filterInput.AddRange(relevantForcePlates);
            filterInput.AddRange(relevantPads);

            // Attempt to resolve the configuration by running the actual filter logic.
            // If the filter accepts this input and produces a valid compound device (MultiPlate, PressurePadWithVersion),
            // we confirm the match and extract the version.
            // The inner filters use their default behavior (strict count checks). This ensures we only match
            // if the input pattern is EXACTLY what the filter expects.
            var result = _innerFilter.Process(filterInput);

            // Verify the filter actually did something (changed the collection)
            if (!HasFilterMatched(filterInput, result))
            {
                return null;
            }

            var version = ExtractVersion(result);
            
            if (version == null)
            {
                return null;
            }

            // We successfully consumed (N forceplates + M pads) and found a version.
            // Record how many devices were consumed.
            var consumedCount = relevantForcePlates.Count + relevantPads.Count;

            return new DetectionCandidate
            {
                Version = version,
                InstanceCount = 1,
                MatchQuality = MatchQuality.Exact,
                ConsumedDeviceCount = consumedCount
            };
        }
        catch (Exception ex)
        {
            Log.Collect.Warn(ex, "Inner filter threw during candidate collection");
            return null;
        }
    }

    /// <summary>
    /// Reports a match when the count differs or any element is a different instance; equal
    /// contents in new objects still count as a change.
    /// </summary>
    private static bool HasFilterMatched(List<ISensorPlateDevice> input, IReadOnlyCollection<ISensorPlateDevice> output)
    {
        // Checked first so the index loop below never runs past the end of the output.
        if (output.Count != input.Count) return true;
        
        var inputArr = input.ToArray();
        var outputArr = output.ToArray();

        for (var i = 0; i < inputArr.Length; i++)
        {
            if (!ReferenceEquals(inputArr[i], outputArr[i])) return true;
        }

        return false;
    }

    /// <summary>
    /// The first multi-plate or versioned pad in the result supplies the version; other device
    /// kinds are skipped, and none yields null.
    /// </summary>
    private static MelraLin.Collect.Core.SensorPlate.Versions.ISensorPlateVersion? ExtractVersion(
        IReadOnlyCollection<ISensorPlateDevice> result)
    {
        foreach (var device in result)
        {
            if (device is SensorPlateDeviceMultiPlate multiPlate)
                return multiPlate.SensorPlateVersion;

            if (device is SensorPlateDevicePressurePadWithVersion padWithVersion)
                return padWithVersion.SensorPlateVersion;
        }
        return null;
    }
}
