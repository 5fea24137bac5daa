using System.Collections.Generic;
using MelraLin.Collect.Core.PressurePad;
using MelraLin.MotionCatalyst.DomainModel.Types;
using TelnoRen.Model.Analysis.Extensions;
using PressureStats = TelnoRen.Model.Interfaces.Analysis.PressureStats;

namespace TelnoRen.Model.Analysis.Stance;

/// <summary>
/// Statistics and positions of sets of pressure cells, from the cells' values and centre positions.
/// </summary>
public static class PressureDataUtils
{
    /// <summary>
    /// Sum, max, min, mean, median and 90th/10th percentiles of the cell values, with the
    /// pressure-weighted mean of the cell centres as centre of pressure. No cells, or cells that
    /// all read zero, give all-zero statistics.
    /// </summary>
    public static PressureStats GetPressureStats(List<CellSample> samples)
    {
        if (samples == null || samples.Count == 0)
        {
            return new PressureStats(Length2d.Zero, 0, 0, 0, 0, 0, 0, 0);
        }

        var values = new double[samples.Count];
        double sum = 0, sumX = 0, sumY = 0;
        for (int i = 0; i < samples.Count; i++)
        {
            var sample = samples[i];
            values[i] = sample.Value;
            sum += sample.Value;
            sumX += sample.Value * sample.CenterPosition.X.Meters;
            sumY += sample.Value * sample.CenterPosition.Y.Meters;
        }

        if (sum == 0)
        {
            return new PressureStats(Length2d.Zero, 0, 0, 0, 0, 0, 0, 0);
        }

        var stats = new DescriptiveStatistics(values);
        stats.Analyze();
        var r = stats.Result;
        var cop = Length2d.FromMeters(sumX / sum, sumY / sum);
        return new PressureStats(cop, sum, r.Max, r.Min, r.Mean, r.Median, r.Percentile(90), r.Percentile(10));
    }

    /// <summary>
    /// Statistics over the cells of both foot islands together; a missing island adds no cells.
    /// </summary>
    public static PressureStats GetPressureStatsFromIslands(PressureIsland backFootIsland, PressureIsland frontFootIsland)
    {
        var samples = new List<CellSample>((backFootIsland?.Count ?? 0) + (frontFootIsland?.Count ?? 0));
        if (backFootIsland != null) samples.AddRange(backFootIsland.Samples);
        if (frontFootIsland != null) samples.AddRange(frontFootIsland.Samples);
        return GetPressureStats(samples);
    }

    /// <summary>
    /// Unweighted mean of the cell centres; zero for no cells.
    /// </summary>
    public static Length2d GetMeanPosition(List<CellSample> samples)
    {
        if (samples == null || samples.Count == 0)
        {
            return Length2d.Zero;
        }

        var sum = Length2d.Zero;
        for (int i = 0; i < samples.Count; i++)
        {
            sum += samples[i].CenterPosition;
        }

        return sum / samples.Count;
    }
}
