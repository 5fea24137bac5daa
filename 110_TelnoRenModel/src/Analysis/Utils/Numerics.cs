/*
 * Smooths sampled curves and searches analysis data for peaks and nearest points. Both smoothing
 * overloads take a weighted moving average over an odd-width window, using integer Gaussian
 * weights from GetConvolutionIntegers. They then copy the half-window of raw samples at each end,
 * so the output is as long as the input. FindTops chains FindLocalTopAfter calls, and each call
 * locates its starting entry through GetIndexWithTimeAfter.
 */
using System;
using System.Collections.Generic;
using MelraLin.MotionCatalyst.DomainModel.Types;
using Vector2 = MelraLin.Utils.Types.Vector2;
using IntPoint = MelraLin.Utils.Types.Point;
using MotionCatalyst.Logging;
using TelnoRen.Model.Interfaces.Analysis;

namespace TelnoRen.Model.Analysis.Utils;

public static class Numerics
{
    public static List<TimeSample<double>> SmoothBySavitzkyGolay(List<TimeSample<double>> source, int filterWidth)
    {
        // Input that is too short comes back as the same list instance before the width is
        // checked, so an even or too-small width only throws when there is enough data.
        if (source.Count <= filterWidth)
        {
            Log.Analysis.Debug($"Can't smooth. Data length [{source.Count}] must be greater than the filter width [{filterWidth}].");
            return source;
        }

        var list = new List<TimeSample<double>>();
        int halfWidth = (filterWidth - 1) / 2;
        int[] convolutionIntegers = GetConvolutionIntegers(filterWidth);
        // windowEnd is updated only after the loop test, so the loop runs for offsets 0 through
        // Count - filterWidth. The centers therefore run from halfWidth to Count - 1 - halfWidth,
        // and every window stays inside the list. For example, with Count 10 and width 5, offsets
        // 0 to 5 give 6 smoothed samples at centers 2 to 7.
        int windowEnd = filterWidth;
        int offset = 0;
        while (windowEnd < source.Count)
        {
            int center = offset + halfWidth;
            TimeSample<double> centerSample = source[center];
            windowEnd = offset + filterWidth;
            double weightedSum = 0.0;
            double weightSum = 0.0;
            for (int i = -halfWidth; i <= halfWidth; i++)
            {
                double data = source[center + i].Data;
                // The array has filterWidth entries, so this index is i + halfWidth and runs from
                // 0 to filterWidth - 1.
                int weight = convolutionIntegers[i + (convolutionIntegers.Length - 1) / 2];
                weightedSum += (double)weight * data;
                weightSum += (double)weight;
            }

            // Dividing by the summed weights normalizes them, so their overall scale and
            // truncation cancel out and a constant signal keeps its value.
            double smoothed = weightedSum / weightSum;
            list.Add(new TimeSample<double>(centerSample.Time, smoothed));
            offset++;
        }

        // Inserting at j as j rises puts the first halfWidth raw samples at the front in order,
        // while the last halfWidth are appended. With Count 10 and width 5 this gives 2 + 6 + 2 =
        // 10 samples.
        for (int j = 0; j < halfWidth; j++)
        {
            list.Insert(j, source[j]);
            list.Add(source[source.Count - halfWidth + j]);
        }

        return list;
    }

    /// <summary>
    /// Uses the same window and edge handling as the time-sample overload, but smooths only Y; each
    /// output point keeps its center point's X.
    /// </summary>
    public static IList<Vector2> SmoothBySavitzkyGolay(IList<Vector2> source, int filterWidth)
    {
        if (source == null)
        {
            throw new ArgumentException("shouldn't be null or empty", nameof(source));
        }

        if (source.Count <= filterWidth)
        {
            Log.Analysis.Debug($"Can't smooth. Data length [{source.Count}] must be greater than the filter width [{filterWidth}].");
            return source;
        }

        var list = new List<Vector2>();
        int halfWidth = (filterWidth - 1) / 2;
        int[] convolutionIntegers = GetConvolutionIntegers(filterWidth);
        int windowEnd = filterWidth;
        int offset = 0;
        while (windowEnd < source.Count)
        {
            int center = offset + halfWidth;
            windowEnd = offset + filterWidth;
            double weightedSum = 0.0;
            double weightSum = 0.0;
            for (int i = -halfWidth; i <= halfWidth; i++)
            {
                int weight = convolutionIntegers[i + (convolutionIntegers.Length - 1) / 2];
                weightedSum += (double)weight * source[center + i].Y;
                weightSum += (double)weight;
            }

            double smoothed = weightedSum / weightSum;
            list.Add(new Vector2(source[center].X, smoothed));
            offset++;
        }

        for (int j = 0; j < halfWidth; j++)
        {
            list.Insert(j, source[j]);
            list.Add(source[source.Count - halfWidth + j]);
        }

        return list;
    }

    /// <summary>
    /// Each weight is trunc(scale / (sigma * sqrt(2π)) * exp(-i² / (2 sigma²))), where scale =
    /// round(width^2.6) and sigma = sqrt(2 * halfWidth). For example, width 3 gives scale 17 and
    /// sigma ≈ 1.414, which yields weights [3, 4, 3].
    /// </summary>
    private static int[] GetConvolutionIntegers(int filterWidth)
    {
        if (filterWidth % 2 == 0)
        {
            throw new ArgumentException("filterWidth must be odd, and not even.");
        }

        if (filterWidth < 3)
        {
            throw new ArgumentException("filterWidth must be at least 3 for Gaussian convolution.", nameof(filterWidth));
        }

        int scale = Convert.ToInt32(Math.Pow(filterWidth, 2.6));
        int halfWidth = Convert.ToInt32((filterWidth - 1) / 2);
        double sigma = Math.Sqrt((double)halfWidth * 2.0);
        int[] array = new int[filterWidth];
        for (int i = -halfWidth; i <= halfWidth; i++)
        {
            double normalizer = sigma * Math.Sqrt(Math.PI * 2.0);
            double denominator = 2.0 * Math.Pow(sigma, 2.0);
            double gaussian = Math.Pow(Math.E, (0.0 - Math.Pow((double)i - 0.0, 2.0)) / denominator);
            array[i + halfWidth] = (int)((double)scale * 1.0 / normalizer * gaussian);
        }

        return array;
    }

    /// <summary>
    /// Finds the end of the first rise after referenceTime. It skips entries whose Speed is not
    /// positive, walks through the following run of positive Speed, and returns the entry just
    /// before Speed drops to zero or below. It returns null when no entry is later than
    /// referenceTime or when the run lasts to the end of the data.
    /// </summary>
    private static AnalyzeInfo1D? FindLocalTopAfter(IList<AnalyzeInfo1D> data, TimeSpan referenceTime)
    {
        int i = GetIndexWithTimeAfter(data, referenceTime);
        if (i < 0)
        {
            return null;
        }

        while (i < data.Count)
        {
            if (data[i].Speed > 0.0)
            {
                break;
            }

            i++;
        }

        while (i < data.Count)
        {
            if (data[i].Speed <= 0.0)
            {
                return (i == 0) ? data[0] : data[i - 1];
            }

            i++;
        }

        return null;
    }

    /// <summary>
    /// Returns the index of the first entry, in list order, whose time is strictly later than
    /// referenceTime, or -1 when no entry is.
    /// </summary>
    private static int GetIndexWithTimeAfter(IList<AnalyzeInfo1D> data, TimeSpan referenceTime)
    {
        for (int i = 0; i < data.Count; i++)
        {
            if (data[i].Time > referenceTime)
            {
                return i;
            }
        }

        return -1;
    }

    /// <summary>
    /// Each search restarts after the previous top's time, so tops are found in time order without
    /// repeats. Tops below min are skipped but still advance the search; tops after end are left
    /// out.
    /// </summary>
    public static IList<AnalyzeInfo1D> FindTops(IList<AnalyzeInfo1D> analysis, double min, TimeSpan start, TimeSpan end)
    {
        var list = new List<AnalyzeInfo1D>();
        // Ends at the first top after end, or when no further completed rise is found.
        for (AnalyzeInfo1D? top = FindLocalTopAfter(analysis, start); top != null && top.Time <= end; top = FindLocalTopAfter(analysis, top.Time))
        {
            if (top.Element >= min)
            {
                list.Add(top);
            }
        }

        return list;
    }

    private static double CalculateDistance(IntPoint point1, IntPoint point2)
    {
        double dx = point1.X - point2.X;
        double dy = point1.Y - point2.Y;
        return Math.Sqrt(dx * dx + dy * dy);
    }

    /// <summary>
    /// Finds the nearest point by Euclidean distance in a linear scan, and the strict comparison
    /// keeps the earliest of equally close points. Null or empty input throws ArgumentException.
    /// </summary>
    public static IntPoint FindClosestPoint(IntPoint inputPoint, IReadOnlyList<IntPoint> pointsList)
    {
        if (pointsList == null || pointsList.Count == 0)
        {
            throw new ArgumentException("The list of points is empty or null.");
        }

        IntPoint closest = pointsList[0];
        double minDistance = CalculateDistance(inputPoint, closest);
        foreach (IntPoint point in pointsList)
        {
            double distance = CalculateDistance(inputPoint, point);
            if (distance < minDistance)
            {
                minDistance = distance;
                closest = point;
            }
        }

        return closest;
    }
}
