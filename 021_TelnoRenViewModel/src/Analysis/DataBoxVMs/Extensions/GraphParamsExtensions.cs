/*
 * Builds what a chart needs from one or more GraphParams series: a display time range taken from
 * bookmarks and clamped to the series, per-series x/y arrays sliced to that range, and padded
 * y-axis scales. Several series can first be filtered by DataBoxType and merged into one combined
 * GraphParams before scaling. SetScalePercentage clamps the series' YAxisZero in place, and its
 * result feeds SetScaleAbsolute, so it must run first. Slicing scans samples linearly and expects
 * them sorted by time.
 */
using MelraLin.DomainModel.Core;
using MelraLin.MotionCatalyst.DomainModel.Types;
using MelraLin.Utils;
using MelraLin.Utils.Extensions;
using TimeInterval = MelraLin.Utils.Types.TimeInterval; // only this type: MelraLin.Utils.Types.TimeSample<> would clash with the DomainModel one GraphParams holds
using MelraLin.Utils.Types.Extensions;
using MotionCatalyst.Logging;
using MotionCatalyst.Settings.Gui;
using TelnoRen.Model.Analysis.Utils;
using TelnoRen.Model.Interfaces.Analysis;
using TelnoRen.Model.Interfaces.Analysis.Bookmarks;
using System;
using System.Collections.Generic;
using System.Linq;

namespace TelnoRen.ViewModel.Analysis.DataBoxVMs.Extensions
{
    public static class GraphParamsExtensions
    {
        /// <summary>
        /// A trimming interval of 2s–10s on a series spanning 0s–8s yields 2s–8s; an interval of
        /// 12s–15s clamps to 12s–8s, which is inverted, so the whole series span 0s–8s is used
        /// instead.
        /// </summary>
        public static TimeInterval SetRangeToDisplay(this GraphParams graphParams, BookmarkList? bookmarks)
        {
            var rangeToDisplay = GraphTrimmerHelper.GetTrimmingTimeInterval(bookmarks, graphParams.Activity);

            var firstSampleTime = graphParams.Percentage.Values.FirstOrDefault().Time;
            var lastSampleTime = graphParams.Percentage.Values.LastOrDefault().Time;

            if (rangeToDisplay == TimeInterval.Zero) //no time range found, set time range to length of series
                rangeToDisplay = new TimeInterval(firstSampleTime, lastSampleTime);

            //time series may be smaller than time range
            rangeToDisplay = new TimeInterval(
                rangeToDisplay.Start.Max(firstSampleTime),
                rangeToDisplay.End.Min(lastSampleTime));

            //if time range is completely outside the series, set time range to length of series
            if (rangeToDisplay.Start > rangeToDisplay.End)
                rangeToDisplay = new TimeInterval(firstSampleTime, lastSampleTime);
            return rangeToDisplay;
        }

        /// <summary>
        /// Series with no samples inside the range are logged and left out, so the returned list
        /// can be shorter than the input and its indexes need not match it.
        /// </summary>
        public static List<(GraphParams Series, TimeSpan[] XValues, double[] YValues)> GetSeriesSlices(
            this GraphParams[] graphParamsArray, TimeInterval rangeToDisplay)
        {
            var seriesSlices = new List<(GraphParams, TimeSpan[], double[])>(graphParamsArray.Length);

            foreach (var gp in graphParamsArray)
            {
                GetGraphValuesToDisplay(gp, rangeToDisplay, out _, out _, out var xValues, out var yValues);

                if (xValues.Length == 0)
                {
                    Log.VM.Debug($"No samples to display for series {gp.Chart.DataBoxType}: {gp.Percentage.Values.Count} samples, range {rangeToDisplay.Start} to {rangeToDisplay.End}");
                    continue;
                }
                seriesSlices.Add((gp, xValues, yValues));
            }
            return seriesSlices;
        }

        /// <summary>
        /// Splits the sliced percentage samples into parallel time and value arrays for plotting;
        /// the absolute samples are cut with the same range and come back null when the series has
        /// no absolute values.
        /// </summary>
        public static void GetGraphValuesToDisplay(
            this GraphParams graphParams,
            TimeInterval rangeToDisplay,
            out TimeSample<double>[] yValuesPercentage,
            out TimeSample<double>[] yValuesAbsolute,
            out TimeSpan[] xValues,
            out double[] yValues)
        {
            var yV = graphParams.Percentage.Values;
            yValuesPercentage = SliceByTimeRange(yV, rangeToDisplay.Start, rangeToDisplay.End);

            var count = yValuesPercentage.Length;
            xValues = new TimeSpan[count];
            yValues = new double[count];

            for (int i = 0; i < count; i++)
            {
                xValues[i] = yValuesPercentage[i].Time;
                yValues[i] = yValuesPercentage[i].Data;
            }

            var yVA = graphParams.Absolute?.Values;
            yValuesAbsolute = yVA != null ? SliceByTimeRange(yVA, rangeToDisplay.Start, rangeToDisplay.End) : null;
        }

        /// <summary>
        /// Scans for the first sample at or after <paramref name="rangeStart"/>,
        /// then copies the samples up to the end boundary. Series data is time-ordered.
        /// </summary>
        private static TimeSample<T>[] SliceByTimeRange<T>(
            IList<TimeSample<T>> values, TimeSpan rangeStart, TimeSpan rangeEnd)
        {
            var n = values.Count;

            // Find first index >= rangeStart
            int lo = 0;
            while (lo < n && values[lo].Time < rangeStart)
                lo++;

            // Find first index > rangeEnd (upper bound linear scan from lo)
            int hi = lo;
            while (hi < n && values[hi].Time <= rangeEnd)
                hi++;

            // Both bounds are inclusive: times 0,1,2,3,4 with range 1..3 give lo=1 and hi=4, so
            // three samples. An inverted range yields zero samples because the second scan stops
            // at once.
            int count = hi - lo;
            var result = new TimeSample<T>[count];
            for (int i = 0; i < count; i++)
            {
                result[i] = values[lo + i];
            }
            return result;
        }

        /// <summary>
        /// As a side effect, the series' own Percentage.YAxisZero is clamped into the unpadded data
        /// range.
        /// </summary>
        public static MinMaxValue<double> SetScalePercentage(this GraphParams combinedGraphParams)
        {
            ComputeScale(combinedGraphParams.Percentage.IdealRange,
                combinedGraphParams.Percentage.Values,
                ref combinedGraphParams.Percentage.YAxisZero, out var scalePercentage);
            return scalePercentage;
        }

        public static MinMaxValue<double> SetScaleAbsolute(this GraphParams combinedGraphParams, MinMaxValue<double> scalePercentage)
        {
            // Without absolute values or raw values, the percentage scale is reused as a new
            // instance.
            if (combinedGraphParams.Absolute?.Values == null || combinedGraphParams.Absolute?.RawValues == null)
            {
                return new MinMaxValue<double>(scalePercentage.Min, scalePercentage.Max);
            }

            // A throwaway zero line, since only the scale of the absolute data is needed.
            var yAxisZero = 0d;
            ComputeScale(combinedGraphParams.Percentage.IdealRange,
                combinedGraphParams.Absolute.Values,
                ref yAxisZero,
                out var scaleAbsolute);
            // The minimum keeps min/max equal to the percentage scale's ratio, so both axes put
            // zero at the same height: a percentage scale of -10..110 and an absolute maximum of
            // 55 give -5..55.
            return new MinMaxValue<double>(scalePercentage.Min * scaleAbsolute.Max / scalePercentage.Max,
                scaleAbsolute.Max);
        }

        public static GraphParams GetCombinedGraphParams(this GraphParams[] graphParamsArray, List<DataBoxType> dataBoxTypes)
        {
            // A single series is returned as is, without applying the DataBoxType filter.
            if (graphParamsArray.Length == 1)
            {
                return graphParamsArray.First();
            }

            var graphParamsFilter = GetFilteredGraphParams(graphParamsArray, dataBoxTypes);

            if (graphParamsFilter.Length == 1)
            {
                return graphParamsFilter.First();
            }

            // The totals size the combined lists up front; cScale ends as the lowest YAxisZero
            // among the filtered series, e.g. 5, -2 and 0 give -2.
            var pSeriesLength = 0;
            var aSeriesLength = 0;
            var cScale = double.MaxValue;

            for (var i = 0; i < graphParamsFilter.Length; i++)
            {
                pSeriesLength += graphParamsFilter[i].Percentage.Values.Count;
                if (graphParamsFilter[i].Absolute?.Values != null)
                {
                    aSeriesLength += graphParamsFilter[i].Absolute!.Values!.Count;
                }

                var zeroValue = graphParamsFilter[i].Percentage.YAxisZero;
                if (zeroValue < cScale)
                {
                    cScale = zeroValue;
                }
            }

            // With no series left after filtering, cScale would stay double.MaxValue, so it is
            // reset to 0.
            if (graphParamsFilter.Length == 0) cScale = 0;

            var cp = new List<TimeSample<double>>(pSeriesLength);
            var ca = new List<TimeSample<double>>(aSeriesLength);

            // Samples are appended series after series in filter order, not merged by time.
            for (var i = 0; i < graphParamsFilter.Length; i++)
            {
                cp.AddRange(graphParamsFilter[i].Percentage.Values);
                if (graphParamsFilter[i].Absolute?.Values != null)
                {
                    ca.AddRange(graphParamsFilter[i].Absolute!.Values!);
                }
            }

            // When nothing passed the filter, firstGp is null and the fallbacks below supply chart
            // type, DataBoxType and activity, with null ideal range and formatters.
            var firstGp = graphParamsFilter.FirstOrDefault();

            var gcC = new GraphParamsChart(
                string.Empty,
                firstGp?.Chart.Type ?? ChartTypeEnum.Mountain,
                ChartColorEnum.Color03_MainSeries,
                firstGp?.Chart.DataBoxType ?? default
            );
            var gcP = new GraphParamsPercentage(
                cp,
                cScale,
                firstGp?.Percentage.IdealRange,
                firstGp?.Percentage.ValueFormatter);
            var gcA = new GraphParamsAbsolute(
                ca,
                firstGp?.Absolute?.ValueFormatter);

            return new GraphParams(gcC, gcP, gcA, firstGp?.Activity ?? ActivityEnum.Swing);
        }

        public static GraphParams[] GetFilteredGraphParams(this GraphParams[] graphParamsArray, List<DataBoxType> dataBoxTypes)
        {
            // A one-element array is returned as the same instance, whatever its DataBoxType.
            if (graphParamsArray.Length == 1) //early exit
            {
                return graphParamsArray;
            }
            // An empty dataBoxTypes list keeps every series.
            return graphParamsArray.Where(w => dataBoxTypes.Contains(w.Chart.DataBoxType) || dataBoxTypes.Count == 0).ToArray();
        }

        private static void ComputeScale(MinMaxValue<double> idealRange, IList<TimeSample<double>> data, ref double yAxisZero, out MinMaxValue<double> scale)
        {
            // The ideal range, when present, only widens the data's min and max.
            var (min, max) = MinMax(data);
            double minScale, maxScale;

            if (idealRange != null)
            {
                maxScale = Math.Max(idealRange.Max, max);
                minScale = Math.Min(idealRange.Min, min);
            }
            else
            {
                maxScale = max;
                minScale = min;
            }

            // Flat data widens by one each way: all values 50 without an ideal range give 49..51,
            // padded to 48.9..51.1.
            if (minScale >= maxScale)
            {
                minScale--;
                maxScale++;
            }

            // Still reached when values are so large that adding one leaves the double unchanged,
            // e.g. around 1e17.
            if (minScale >= maxScale)
            {
                throw new InvalidProgramException($"minScale={minScale}, maxScale={maxScale}");
            }

            // The zero line is clamped before the spacer is added.
            yAxisZero = yAxisZero.Clamp(minScale, maxScale);

            // Five percent of the span goes on each side, so 0..100 becomes -5..105.
            var spacer = (maxScale - minScale) * 0.05;

            //Scale
            scale = new MinMaxValue<double>(minScale - spacer, maxScale + spacer);
        }

        private static (double min, double max) MinMax(IList<TimeSample<double>> data)
        {
            if (data.Count == 0)
            {
                // An empty series yields 0..0, which ComputeScale widens to -1..1 when no ideal
                // range applies.
                return (0, 0);
            }

            double min = data[0].Data;
            double max = data[0].Data;

            for (int i = 1; i < data.Count; i++)
            {
                double d = data[i].Data;
                if (d > max)
                {
                    max = d;
                }
                if (d < min)
                {
                    min = d;
                }
            }

            return (min, max);
        }
    }
}
