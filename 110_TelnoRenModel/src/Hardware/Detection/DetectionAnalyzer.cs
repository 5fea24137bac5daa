using System.Collections.Generic;
using System.Linq;
using TelnoRen.Model.Interfaces;
using TelnoRen.Model.Interfaces.Hardware;
using MelraLin.Collect.Core.SensorPlate.Versions;

namespace TelnoRen.Model.Hardware.Detection;

/// <summary>
/// Pure-function detection pipeline. Given device detections and station count,
/// produces a DetectionAssessment with confidence, alternatives, and unconsumed devices.
///
/// Algorithm:
/// 1. Build candidates from devices with detected versions
/// 2. Rank by MatchQuality, then ConsumedDeviceCount, then VersionNumber
/// 3. Validate top candidate via recursion: subtract, rebuild, rank, repeat
/// 4. Return final assessment
/// </summary>
public static class DetectionAnalyzer
{
    /// <summary>
    /// Caps the subtract-and-rerank rounds, so at most one top candidate plus four alternatives are
    /// reported even if devices remain.
    /// </summary>
    private const int MaxRecursionRounds = 5;

    /// <summary>
    /// Analyzes hardware devices and produces a detection assessment.
    /// </summary>
    /// <param name="filteredDevices">Devices with SensorPlateVersionDetected != null, per-plate-type deduplicated.</param>
    /// <param name="stationCount">Number of stations in the configuration.</param>
    /// <param name="availableVersions">Versions to match against.</param>
    /// <returns>Complete detection assessment.</returns>
    public static DetectionAssessment Analyze(
        IReadOnlyCollection<SensorPlateDeviceWithHardwareDevices> filteredDevices,
        int stationCount,
        IReadOnlyCollection<ISensorPlateVersion> availableVersions)
    {
        // Null and empty both count as nothing to analyze; no unconsumed list is built here.
        if (filteredDevices == null || filteredDevices.Count == 0)
        {
            return DetectionAssessment.NoMatch(reasoning: "No devices to analyze");
        }

        // With no versions to compare against, every hardware device is still reported as
        // unconsumed so callers can show it.
        if (availableVersions == null || availableVersions.Count == 0)
        {
            return DetectionAssessment.NoMatch(
                unconsumed: ToUnconsumed(filteredDevices),
                reasoning: "No available versions to match against");
        }

        // Check for devices without detected versions
        var versionedDevices = BuildCandidates(filteredDevices, stationCount);

        // Only devices whose detected version is non-null and available to the user form
        // candidates; the rest surface as unconsumed.
        if (versionedDevices.Count == 0)
        {
            return DetectionAssessment.NoMatch(
                unconsumed: ToUnconsumed(filteredDevices),
                reasoning: "No devices have a detected version");
        }

        // Working set for the rounds below; a device removed here is never reconsidered, so later
        // rounds only see leftovers.
        var remainingDevices = new HashSet<SensorPlateDeviceWithHardwareDevices>(filteredDevices);
        DetectionCandidate? topCandidate = null;
        var alternatives = new List<DetectionCandidate>();

        // Recursion loop: pick top candidate, subtract, repeat
        for (int round = 0; round < MaxRecursionRounds && remainingDevices.Count > 0; round++)
        {
            var candidates = BuildCandidates(remainingDevices, stationCount);
            // Leftover devices may all lack a usable version, which ends the rounds early.
            if (candidates.Count == 0)
            {
                break;
            }

            var ranked = RankCandidates(candidates);
            // Ambiguity is checked only in the first round; ties in later rounds simply take the
            // first in ranked order.
            if (round == 0 && ranked.Count >= 2 && IsAmbiguous(ranked[0], ranked[1]))
            {
                // Ambiguous top — fail fast without running the expensive recursion subtract loop
                return DetectionAssessment.Ambiguous(
                    ranked.Select(r => r.Candidate).ToList(),
                    ToUnconsumed(remainingDevices, ranked.SelectMany(r => r.Devices)),
                    $"Ambiguous: {ranked.Count} candidates with equal quality");
            }

            // Safe to index because candidates is non-empty after the check above.
            var top = ranked[0];
            if (round == 0)
            {
                topCandidate = top.Candidate;
            }
            else
            {
                // Later rounds describe further plate sets found among the leftover devices, not
                // competing versions for the same devices.
                alternatives.Add(top.Candidate);
            }

            // Subtract consumed devices
            foreach (var consumed in top.Devices)
            {
                // Removing a whole version group means one round consumes every instance of that
                // version at once.
                remainingDevices.Remove(consumed);
            }
        }

        // Build final result
        var finalUnconsumed = ToUnconsumed(remainingDevices);

        // If we never found a positive match, report NoMatch.
        // Reasoning explains which candidate won and at what tier.
        var reasoning = BuildReasoning(topCandidate, alternatives, finalUnconsumed);
        // Stays null only when the first round found no candidates, which the earlier version
        // check normally rules out.
        if (topCandidate == null)
        {
            return DetectionAssessment.NoMatch(
                unconsumed: finalUnconsumed,
                reasoning: reasoning);
        }

        if (alternatives.Count == 0)
        {
            return DetectionAssessment.SingleMatch(
                topCandidate,
                finalUnconsumed,
                reasoning);
        }

        // A primary match plus alternatives is never flagged ambiguous, because the tie check only
        // ran on the first round.
        return new DetectionAssessment
        {
            TopCandidate = topCandidate,
            AlternativeDetections = alternatives,
            UnconsumedDevices = finalUnconsumed,
            IsAmbiguous = false,
            Reasoning = reasoning
        };
    }

    /// <summary>
    /// One candidate per distinct version number; the paired list holds the plate devices that
    /// would be consumed if it wins.
    /// </summary>
    internal static List<(DetectionCandidate Candidate, List<SensorPlateDeviceWithHardwareDevices> Devices)> BuildCandidates(
        IEnumerable<SensorPlateDeviceWithHardwareDevices> devices,
        int stationCount)
    {
        var candidates = new List<(DetectionCandidate, List<SensorPlateDeviceWithHardwareDevices>)>();

        // Group by version number to collect all instances of each detected version
        var groupedByVersion = devices
            .Where(d => d.SensorPlateVersionDetected != null && d.SensorPlateVersionDetected.IsAvailableToUser)
            .GroupBy(d => d.SensorPlateVersionDetected!.Version)
            .ToList();

        foreach (var group in groupedByVersion)
        {
            var groupList = group.ToList();
            // All devices in a group share a version number, so the first device's version object
            // stands for the group.
            var version = groupList[0].SensorPlateVersionDetected!;
            var instanceCount = groupList.Count;
            // Counts hardware devices, not plates: two plates with three devices each give 6.
            var consumedCount = groupList.Sum(d => d.Devices.Count);

            var matchQuality = ClassifyMatchQuality(instanceCount, stationCount);

            var candidate = new DetectionCandidate
            {
                Version = version,
                InstanceCount = instanceCount,
                MatchQuality = matchQuality,
                ConsumedDeviceCount = consumedCount
            };

            candidates.Add((candidate, groupList));
        }

        return candidates;
    }

    /// <summary>
    /// Example: 3 instances with 3 stations give ExactAllStations; 1 with 1 gives ExactStation; 2
    /// or 4 with 3 give PartialStations.
    /// </summary>
    internal static MatchQuality ClassifyMatchQuality(int instanceCount, int stationCount)
    {
        // Checked first so a single-station match ranks as its own tier instead of falling into
        // ExactAllStations.
        if (instanceCount == 1 && stationCount == 1)
        {
            return MatchQuality.ExactStation;
        }

        if (instanceCount == stationCount)
        {
            return MatchQuality.ExactAllStations;
        }

        // PartialStations: fewer instances than stations (e.g., 2 of 3 stations)
        // ExcessInstances: more instances than stations detected (e.g., 4 on 3-station config)
        // Both are classified as PartialStations (worst quality tier)
        return MatchQuality.PartialStations;
    }

    /// <summary>
    /// Example: two ExactAllStations candidates consuming 6 and 4 devices rank the 6 first; with
    /// equal counts the higher version number wins.
    /// </summary>
    private static List<(DetectionCandidate Candidate, List<SensorPlateDeviceWithHardwareDevices> Devices)> RankCandidates(
        List<(DetectionCandidate Candidate, List<SensorPlateDeviceWithHardwareDevices> Devices)> candidates)
    {
        // Lower MatchQuality is better, so sort ascending.
        // Then more consumed, then higher version.
        return candidates
            .OrderBy(c => c.Candidate.MatchQuality)
            .ThenByDescending(c => c.Candidate.ConsumedDeviceCount)
            .ThenByDescending(c => c.Candidate.Version.Version)
            .ToList();
    }

    /// <summary>
    /// Version number is left out on purpose; two versions tied on quality and consumed count are
    /// ambiguous even though ranking would still order them.
    /// </summary>
    private static bool IsAmbiguous(
        (DetectionCandidate Candidate, List<SensorPlateDeviceWithHardwareDevices> Devices) a,
        (DetectionCandidate Candidate, List<SensorPlateDeviceWithHardwareDevices> Devices) b)
    {
        return a.Candidate.MatchQuality == b.Candidate.MatchQuality
            && a.Candidate.ConsumedDeviceCount == b.Candidate.ConsumedDeviceCount;
    }

    /// <summary>
    /// Flattens each plate into its hardware devices, so one plate may yield several entries.
    /// </summary>
    private static List<UnconsumedDevice> ToUnconsumed(IEnumerable<SensorPlateDeviceWithHardwareDevices> devices)
    {
        return devices.SelectMany(d => d.Devices.Select(hw => new UnconsumedDevice
        {
            DeviceType = hw.DeviceType.ToString(),
            Identifier = hw.GetHashCode().ToString(), // Placeholder
            DeviceTypeName = hw.DeviceTypeName
        })).ToList();
    }

    /// <summary>
    /// Uses set membership, so devices must compare by the same equality the HashSet uses.
    /// </summary>
    private static List<UnconsumedDevice> ToUnconsumed(
        IEnumerable<SensorPlateDeviceWithHardwareDevices> allDevices,
        IEnumerable<SensorPlateDeviceWithHardwareDevices> consumed)
    {
        var consumedSet = new HashSet<SensorPlateDeviceWithHardwareDevices>(consumed);
        return ToUnconsumed(allDevices.Where(d => !consumedSet.Contains(d)));
    }

    private static string BuildReasoning(
        DetectionCandidate? primary,
        List<DetectionCandidate> alternatives,
        List<UnconsumedDevice> unconsumed)
    {
        if (primary == null)
        {
            return "No matching version found";
        }

        var parts = new List<string>
        {
            $"Primary: {primary.Version.Name} ({primary.MatchQuality}, {primary.ConsumedDeviceCount} devices)"
        };

        foreach (var alt in alternatives)
        {
            parts.Add($"Alternative: {alt.Version.Name} ({alt.MatchQuality}, {alt.ConsumedDeviceCount} devices)");
        }

        if (unconsumed.Count > 0)
        {
            parts.Add($"Unconsumed: {unconsumed.Count} device(s)");
        }

        return string.Join("; ", parts);
    }
}
