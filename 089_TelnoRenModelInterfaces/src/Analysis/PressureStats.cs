/*
 * Holds one set of pressure statistics: the center of pressure, sum, extremes, mean, median, and
 * 10th and 90th percentiles. The fields are read-only, so they are set once, through a
 * constructor.
 */
using MelraLin.MotionCatalyst.DomainModel.Types;

namespace TelnoRen.Model.Interfaces.Analysis;

public sealed  class PressureStats 
{
    public readonly Length2d CenterOfPressure;
    public readonly double Sum;
    public readonly double Max;
    public readonly double Min;
    public readonly double Average;
    public readonly double Median;
    public readonly double Percentile90;
    public readonly double Percentile10;

    /// <summary>
    /// Leaves every field at its default, so every numeric statistic reads as zero and
    /// CenterOfPressure holds default(Length2d).
    /// </summary>
    public PressureStats()
    {
    }

    public PressureStats(
        Length2d centerOfPressure,
        double sum,
        double max,
        double min,
        double average,
        double median,
        double percentile90,
        double percentile10)
    {
        CenterOfPressure = centerOfPressure;
        Sum = sum;
        Max = max;
        Min = min;
        Average = average;
        Median = median;
        Percentile90 = percentile90;
        Percentile10 = percentile10;
    }
}
