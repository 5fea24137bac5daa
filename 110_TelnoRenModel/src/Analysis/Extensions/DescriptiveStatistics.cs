/*
 * Computes count, mean, median, minimum, maximum and a sorted copy of a value array, and
 * interpolated percentiles from that copy. Analyze fills the shared Result object once; later
 * calls return at once, so later changes to the caller's array are ignored. Until Analyze has run,
 * Result holds default values and Percentile returns 0.
 */
using System;
using System.Linq;

namespace TelnoRen.Model.Analysis.Extensions;

public sealed class DescriptiveStatistics
{
    private readonly double[] _values;
    private bool _analyzed;

    public DescriptiveStatistics(double[] values)
    {
        this._values = values ?? throw new ArgumentNullException(nameof(values));
        this.Result = new DescriptiveStatisticsResult();
    }

    public DescriptiveStatisticsResult Result { get; }

    public void Analyze()
    {
        if (_analyzed)
        {
            return;
        }

        // Sorting a copy leaves the caller's array order untouched.
        double[] sortedValues = new double[this._values.Length];
        Array.Copy(this._values, sortedValues, this._values.Length);
        Array.Sort(sortedValues);
        this.Result.Count = this._values.Length;
        // Empty input gives zero for mean, median, min and max rather than throwing, as Average
        // would on an empty sequence.
        this.Result.Mean = this._values.Length > 0 ? this._values.Average() : 0;
        this.Result.Median = this._values.Length > 0 ? GetMedian(sortedValues) : 0;
        this.Result.Min = this._values.Length > 0 ? sortedValues[0] : 0;
        this.Result.Max = this._values.Length > 0 ? sortedValues[^1] : 0;
        this.Result.SortedValues = sortedValues;
        this._analyzed = true;
    }

    private static double GetMedian(double[] sortedValues)
    {
        if (sortedValues.Length == 0)
        {
            return 0;
        }

        // Even count averages the two middle values: {1,3,5,7} gives midIndex 2 and (3+5)/2 = 4.
        // Odd count takes the middle: {1,3,5} gives index 1, so 3.
        if (sortedValues.Length % 2 == 0)
        {
            var midIndex = sortedValues.Length / 2;
            return (sortedValues[midIndex - 1] + sortedValues[midIndex]) / 2;
        }

        return sortedValues[sortedValues.Length / 2];
    }
}

public sealed class DescriptiveStatisticsResult
{
    public int Count { get; internal set; }

    public double Mean { get; internal set; }

    public double Median { get; internal set; }

    public double Min { get; internal set; }

    public double Max { get; internal set; }

    public double[]? SortedValues { get; internal set; }

    public double Percentile(double percentile)
    {
        if (SortedValues == null || SortedValues.Length == 0)
        {
            return 0;
        }

        // The range check follows the empty check, so an out-of-range percentile on empty data
        // returns 0 instead of throwing.
        if (percentile < 0 || percentile > 100)
        {
            throw new ArgumentOutOfRangeException(nameof(percentile), "Percentile must be between 0 and 100.");
        }

        if (percentile == 0)
        {
            return Min;
        }

        if (percentile == 100)
        {
            return Max;
        }

        // Linear interpolation between ranks. With 5 values, percentile 25 gives index 1.0 and
        // returns element 1. Percentile 30 gives 1.2 and returns 0.8 times element 1 plus 0.2
        // times element 2.
        var index = (percentile / 100.0) * (SortedValues.Length - 1);
        var lowerIndex = (int)Math.Floor(index);
        var upperIndex = (int)Math.Ceiling(index);

        if (lowerIndex == upperIndex)
        {
            return SortedValues[lowerIndex];
        }

        var weight = index - lowerIndex;
        return SortedValues[lowerIndex] * (1 - weight) + SortedValues[upperIndex] * weight;
    }
}
