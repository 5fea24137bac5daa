/*
 * Turns graph parameters into drawing data for a left value series and an optional right series
 * that share one time window. The left series gets its axis bounds, tick step and color-gradient
 * span from ComputeRanges. The right series first has its ideal range and gradient span carried
 * over from the left data's min-max onto its own, then goes through ComputeRanges too. The time
 * window comes from GraphTrimmerHelper, or from the left data's first and last sample when that
 * returns TimeInterval.Zero.
 */
using MelraLin.MotionCatalyst.DomainModel.Types;
using MelraLin.Utils;
using MelraLin.Utils.Extensions;
using MelraLin.Utils.Math;
using MelraLin.Utils.Types;
using TelnoRen.Model.DataComputation;
using TelnoRen.Model.Interfaces.Analysis;
using TelnoRen.ViewModel.Interfaces;
using TelnoRen.ViewModel.Interfaces.DataBoxes.Graph;
using System;
using System.Collections.Generic;
using System.Linq;

namespace TelnoRen.Model.Analysis.DataViews
{
    /// <summary>
    /// Контейнер для методов, подготавливающих данные для демонстрации в LineGraph
    /// на экране аналитики.
    /// </summary>
    public static class ForceGraphDataHelper
    {
        /// <summary>
        /// Подготавливает данные для демонстрации в LineGraph на экране аналитики.
        /// </summary>
        /// <param name="graphParams">Параметры для генерации графика.</param>
        /// <param name="valueFormatterLeft">Форматирующая функция для данных левого ряда.</param>
        /// <param name="valueFormatterRight">Форматирующая функция для данных правого ряда.</param>
        /// <param name="graphDataLeft">Подготовленные данные для левого ряда.</param>
        /// <param name="graphDataRight">Подготовленные данные для правого ряда.</param>
        /// <param name="scaleMarkersLeft">Подготовленные маркеры на шкале для левого ряда.</param>
        /// <param name="scaleMarkersRight">Подготовленные маркеры на шкале для правого ряда.</param>
        public static void GetGraphData(
            GraphParams graphParams,
            Func<double, string> valueFormatterLeft,
            Func<double, string> valueFormatterRight,
            out GraphVisualHostData graphDataLeft,
            out GraphVisualHostData graphDataRight,
            out GraphScaleMarkersVisualHostData scaleMarkersLeft,
            out GraphScaleMarkersVisualHostData scaleMarkersRight)
        {
            var dataLeft = graphParams.ValuesLeft;
            var rawDataLeft = graphParams.RawValuesLeft;
            var dataRight = graphParams.ValuesRight;
            var rawDataRight = graphParams.RawValuesRight;
            var leftMaxYAxisRangeForColorGradient = graphParams.MaxYAxisRangeForColorGradientLeft;
            var bookmarks = graphParams.Bookmarks;
            var sport = graphParams.Sport;

            double maxYaxisLeft;
            double minYaxisLeft;
            double yAxisStepLeft;
            double maxYAxisRangeLeft;

            // Passed by ref, so the caller's YAxisZeroLeft is clipped into [minYaxisLeft,
            // maxYaxisLeft] before the constructors below read it. ComputeRanges takes Min and Max
            // of dataLeft, so the left series must hold at least one sample.
            ComputeRanges(graphParams.IdealRangeLeft, dataLeft, leftMaxYAxisRangeForColorGradient, ref graphParams.YAxisZeroLeft, out maxYaxisLeft, out minYaxisLeft,
                out yAxisStepLeft, out maxYAxisRangeLeft);


            TimeInterval trimmingTimeInterval = GraphTrimmerHelper.GetTrimmingTimeInterval(bookmarks, sport);

            // Zero means there are no usable bookmarks or no sport, so the whole left series is
            // shown, from its first sample's time to its last.
            if (trimmingTimeInterval == TimeInterval.Zero)
            {
                trimmingTimeInterval = new TimeInterval(dataLeft.First().Time, dataLeft.Last().Time);
            }

            graphDataLeft = new GraphVisualHostData(
                dataLeft,
                rawDataLeft,
                bookmarks,
                minYaxisLeft,
                maxYaxisLeft,
                graphParams.IdealRangeLeft,
                graphParams.YAxisZeroLeft,
                maxYAxisRangeLeft,
                trimmingTimeInterval,
                valueFormatterLeft);

            scaleMarkersLeft = new GraphScaleMarkersVisualHostData(minYaxisLeft, maxYaxisLeft, yAxisStepLeft, graphParams.YAxisZeroLeft, valueFormatterLeft);

            // The right series is built only when both its values and its raw values are present;
            // otherwise both right outputs are null.
            if (dataRight != null && rawDataRight != null)
            {
                // Collecting absolute min-max values
                var absoluteMinMaxLeft = new MinMaxValue<double>(dataLeft.Min(s => s.Data), dataLeft.Max(s => s.Data));
                // The two data min-max spans tell Map how to carry left-axis values to the right
                // axis. The ideal range and the gradient span are both mapped with them, and stay
                // null when the left value is null.
                var absoluteMinMaxRight = new MinMaxValue<double>(dataRight.Min(s => s.Data), dataRight.Max(s => s.Data));

                // Calculate ideal range mapped to a new axis
                var idealRangeRight = graphParams.IdealRangeLeft?.Map(absoluteMinMaxLeft, absoluteMinMaxRight);

                // Calculate max y-axis range mapped to a new axis for right data
                double? maxYAxisRangeForColorGradientRight = leftMaxYAxisRangeForColorGradient == null ? (double?)null : leftMaxYAxisRangeForColorGradient.Value.Map(absoluteMinMaxLeft,
                    absoluteMinMaxRight);

                // Start value only: ComputeRanges clips it, but it is replaced once the right
                // scale is known.
                var yAxisZeroRight = 0.0;

                double maxYaxisRight;
                double minYaxisRight;
                double yAxisStepRight;
                double maxYAxisRangeRight;

                ComputeRanges(idealRangeRight, dataRight, maxYAxisRangeForColorGradientRight, ref yAxisZeroRight,
                    out maxYaxisRight, out minYaxisRight, out yAxisStepRight, out maxYAxisRangeRight);

                // The left baseline is mapped from the left scale's [min, max] onto the right
                // scale's, then clipped in case the mapped value falls outside the right scale.
                yAxisZeroRight = graphParams.YAxisZeroLeft.Map(
                    new MinMaxValue<double>(minYaxisLeft, maxYaxisLeft),
                    new MinMaxValue<double>(minYaxisRight, maxYaxisRight));

                ClipBaseline(ref yAxisZeroRight, minYaxisRight, maxYaxisRight);

                // Null is passed for the ideal range, so the right series is handed no ideal band
                // of its own.
                graphDataRight = new GraphVisualHostData(
                    dataRight,
                    rawDataRight,
                    bookmarks,
                    minYaxisRight,
                    maxYaxisRight,
                    null,
                    yAxisZeroRight,
                    maxYAxisRangeRight,
                    trimmingTimeInterval,
                    valueFormatterRight);

                scaleMarkersRight = new GraphScaleMarkersVisualHostData(minYaxisRight, maxYaxisRight, yAxisStepRight, yAxisZeroRight, valueFormatterRight);
            }
            else
            {
                graphDataRight = null;
                scaleMarkersRight = null;
            }
        }

        /// <summary>
        /// Clamps baseline into [min, max]: with min -2 and max 8, -5 becomes -2, 10 becomes 8 and
        /// 3 stays 3.
        /// </summary>
        private static void ClipBaseline(ref double baseline, double min, double max)
        {
            if (baseline < min)
            {
                baseline = min;
            }
            else if (baseline > max)
            {
                baseline = max;
            }
        }

        /// <summary>
        /// Builds a five-step scale. With an ideal range, the step is a fifth of |idealRange.Max|
        /// and the bounds cover both the ideal range and the data. Without one, the step is a fifth
        /// of the data span. The bounds are then rounded by MathUtils to the step. For example,
        /// idealRange.Max 50 gives a step of 10, while data from 3 to 18 with no ideal range gives
        /// a span of 15 and a step of 3.
        /// </summary>
        private static void ComputeRanges(MinMaxValue<double> idealRange, IList<TimeSample<double>> data, double? maxYAxisRangeForColorGradient, ref double yAxisZero, out double maxScale,
            out double minScale, out double yAxisStep, out double maxYAxisRange)
        {
            if (idealRange != null)
            {
                yAxisStep = Math.Abs(idealRange.Max) / 5.0;

                maxScale = MathUtils.RoundUpToNearest(
                    Math.Max(idealRange.Max, data.Max(x => x.Data)), yAxisStep);

                minScale = MathUtils.RoundDownToNearest(
                    Math.Min(idealRange.Min, data.Min(x => x.Data)), yAxisStep);

                // With an ideal range, the gradient span must not be null, since its Value is read
                // here.
                maxYAxisRange = maxYAxisRangeForColorGradient.Value;
            }
            else
            {
                var dataMax = data.Max(x => x.Data);
                var dataMin = data.Min(x => x.Data);

                maxYAxisRange = Math.Abs(dataMax - dataMin);

                yAxisStep = maxYAxisRange / 5.0;
                maxScale = MathUtils.RoundUpToNearest(dataMax, yAxisStep);
                minScale = MathUtils.RoundDownToNearest(dataMin, yAxisStep);
            }

            // Для пустого или непоследовательного диапазона устанавливается минимальное дефолтное значение maxScale, minScale и yAxisStep.
            if (minScale >= maxScale)
            {
                // Suppose every sample equals 7: the span and the step are then 0. If rounding
                // leaves minScale at or above maxScale, the bounds are widened by 1 on each side,
                // with a range of 2 and a step of 0.4.
                maxYAxisRange = 2;

                minScale = minScale - 1;
                maxScale = maxScale + 1;

                yAxisStep = 0.4;
            }

            // After widening, the range can still be inverted only if minScale was at least 2
            // above maxScale. That case throws with all three values in the message.
            if (minScale >= maxScale)
            {
                throw new InvalidProgramException("minScale=" + minScale + ", maxScale=" + maxScale + ", yAxisStep=" + yAxisStep);
            }

            // Clipped last, so the baseline also fits the widened fallback bounds.
            ClipBaseline(ref yAxisZero, minScale, maxScale);
        }
    }
}
