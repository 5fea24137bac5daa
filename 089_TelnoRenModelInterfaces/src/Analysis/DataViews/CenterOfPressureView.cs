/*
 * Holds the read-only results of one center of pressure analysis: the samples, the raw samples,
 * the distribution analysis, the sensor plate version, the area rectangle and handedness. The
 * public constructor rejects null sample lists and analysis, then turns both distribution lists
 * into tick-keyed sorted lists with one sample per timestamp. Empty and CreateEmpty build views
 * whose collections are empty instead of null, with the plate version left at its default.
 */
using MelraLin.Collect.Core.SensorPlate.Versions;
using MotionCatalyst.Logging;
using TelnoRen.Utilities.Geometry;

namespace TelnoRen.Model.Interfaces.Analysis.DataViews;

// This is produced by ICenterOfPressureClip.
// It is the read version (to view an analysis)
public sealed class CenterOfPressureView : ICenterOfPressureView
{
    // An empty view. Intended only for testing.
    public static CenterOfPressureView Empty { get; } = new();

    /// <summary>
    /// Sets every collection to empty so callers can enumerate an empty view without null checks;
    /// AreaRect and IsLeftHanded stay at their defaults here.
    /// </summary>
    private CenterOfPressureView()
    {
        CopSamples = [];
        CopSamplesRaw = [];
        DistributionAnalysis = [];
        Distribution = new();
        DistributionRaw = new();
    }

    /// <summary>
    /// Chains to the parameterless constructor first, so the collections are empty before the
    /// rectangle and handedness are set.
    /// </summary>
    private CenterOfPressureView(RectWithUnits areaRect, bool isLeftHanded): this()
    {
        AreaRect = areaRect;
        IsLeftHanded = isLeftHanded;
    }

    public static CenterOfPressureView CreateEmpty(RectWithUnits areaRect, bool isLeftHanded)
    {
        return new CenterOfPressureView(areaRect, isLeftHanded);
    }

    public CenterOfPressureView(
        IReadOnlyList<AnalyzeInfo2D> distributionAnalysis,
        bool isPersonStandingOnTop,
        IReadOnlyList<CopSample> copSamples,
        IReadOnlyList<CopSample> copSamplesRaw,
        IReadOnlyList<CopDistributionSample> distribution,
        IReadOnlyList<CopDistributionSample> distributionRaw,
        ISensorPlateVersion sensorPlateVersion,
        RectWithUnits areaRect,
        bool isLeftHanded)
    {
        DistributionAnalysis = distributionAnalysis ?? throw new ArgumentNullException(nameof(distributionAnalysis));
        IsPersonStandingOnTop = isPersonStandingOnTop;
        CopSamples = copSamples ?? throw new ArgumentNullException(nameof(copSamples));
        CopSamplesRaw = copSamplesRaw ?? throw new ArgumentNullException(nameof(copSamplesRaw));

        // Handle duplicate timestamps by grouping and taking the first occurrence
        var distGroups = distribution.GroupBy(v => v.Time.Ticks).ToList();
        // A group counts once however many samples share its tick, so three samples at one tick
        // add one to the count.
        int distDuplicates = distGroups.Count(g => g.Count() > 1);
        if (distDuplicates > 0)
        {
            Log.Analysis.Debug($"COP distribution has {distDuplicates} duplicate timestamps (resolved by taking first)");
        }
        // Group keys are distinct, so ToDictionary cannot collide, and First keeps the earliest
        // sample in input order. For example, ticks 10, 5, 10 give keys 5 and 10, with 10 holding
        // the first sample.
        Distribution = new System.Collections.Generic.SortedList<long, CopDistributionSample>(
            distGroups.ToDictionary(g => g.Key, g => g.First()));

        // The raw distribution is deduplicated on its own, so its keys may differ from
        // Distribution's.
        var distRawGroups = distributionRaw.GroupBy(v => v.Time.Ticks).ToList();
        int distRawDuplicates = distRawGroups.Count(g => g.Count() > 1);
        if (distRawDuplicates > 0)
        {
            Log.Analysis.Debug($"COP distribution raw has {distRawDuplicates} duplicate timestamps (resolved by taking first)");
        }
        DistributionRaw = new System.Collections.Generic.SortedList<long, CopDistributionSample>(
            distRawGroups.ToDictionary(g => g.Key, g => g.First()));
        SensorPlateVersion = sensorPlateVersion;
        AreaRect = areaRect;
        IsLeftHanded = isLeftHanded;
    }

    /// <summary>
    /// Keys are sample Time.Ticks in ascending order, with one sample per key.
    /// </summary>
    public SortedList<long, CopDistributionSample> Distribution { get; }

    public SortedList<long, CopDistributionSample> DistributionRaw { get; }

    public IReadOnlyList<AnalyzeInfo2D> DistributionAnalysis { get; }

    public bool IsPersonStandingOnTop { get; }

    public IReadOnlyList<CopSample> CopSamples { get; }

    public IReadOnlyList<CopSample> CopSamplesRaw { get; }

    public ISensorPlateVersion SensorPlateVersion { get; }

    public RectWithUnits AreaRect { get; }

    public bool IsLeftHanded { get; }

    /// <summary>
    /// Reports only the plate version and the CopSamples count, not the distributions.
    /// </summary>
    public override string ToString()
    {
        var sb = new System.Text.StringBuilder();
        sb.AppendLine("--- CenterOfPressureView ---");
        sb.AppendLine($"Sensor plate version: {SensorPlateVersion}");
        sb.AppendLine($"Number of samples: {CopSamples.Count}");
        return sb.ToString();
    }
}
