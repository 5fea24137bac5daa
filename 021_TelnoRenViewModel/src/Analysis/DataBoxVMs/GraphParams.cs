/*
 * Holds the inputs for drawing one time-series graph: the samples, a value formatter, bookmarks,
 * the sport, an optional ideal range and the Y-axis zero. The constructor keeps the input list as
 * RawValues. Unless resampling is turned off, it also builds Values by fitting a cubic spline to
 * the samples and reading it every 5 ms. ToString writes a multi-line summary of the settings.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Text;
using DynamicData.Kernel;
using MelraLin.ObvaNex.Dto;
using MelraLin.Utils;
using MelraLin.Utils.Extensions;
using MelraLin.Utils.Types;
using MathNet.Numerics.Interpolation;
using TelnoRen.Model.Interfaces.Analysis;
using TelnoRen.Model.Interfaces.Analysis.Bookmarks;

namespace TelnoRen.ViewModel.Analysis.DataBoxVMs
{
    public class GraphParams
    {
        public readonly Optional<SportEnum> Sport;
        /// <summary>
        /// Either the 5 ms spline resampling of the input or, when resampling is off, the input
        /// list itself.
        /// </summary>
        public readonly IList<TimeSample<double>> Values;
        public readonly IList<TimeSample<double>> RawValues;
        public readonly MinMaxValue<double> IdealRange;
        public readonly double? MaxYAxisRangeForColorGradient;
        public readonly Func<double, string> ValueFormatter;

        public readonly double YAxisZero;
        public readonly BookmarkList Bookmarks;

        public GraphParams(double yAxisZero, IList<TimeSample<double>> values, Func<double, string> valueFormatter, BookmarkList bookmarks, Optional<SportEnum> sport, MinMaxValue<double> idealRange = null, bool enableDownSampling = true)
        {
            YAxisZero = yAxisZero;
            RawValues = values;

            if (enableDownSampling)
            {
                // ToList runs the lazy iterator right away, so the spline work happens here and
                // not on first read.
                Values = SplineReinterpolate(values, TimeSpan.FromMilliseconds(5)).ToList();
            }
            else
            {
                Values = values ?? throw new ArgumentNullException(nameof(values));
            }
            ValueFormatter = valueFormatter ?? throw new ArgumentNullException(nameof(valueFormatter));

            IdealRange = idealRange;
            // Null when no ideal range is given; otherwise the upper bound of that range.
            MaxYAxisRangeForColorGradient = idealRange?.Max;
            Bookmarks = bookmarks;
            Sport = sport;
        }

        protected static IEnumerable<TimeSample<double>> SplineReinterpolate(IList<TimeSample<double>> samples, TimeSpan pointInterval)
        {

            // Keeps the first sample at each distinct time, since a spline needs strictly
            // different x values.
            samples = samples.DistinctBy(v => v.Time).ToList();

            // Fewer than two distinct times give no span to interpolate, so the result is empty.
            if (samples.Count < 2)
            {
                yield break;
            }

            var xtimes = samples.Select(v => v.Time.TotalSeconds).ToList();


            // Two to four points use a natural spline; five or more use Akima, which needs at
            // least five points in MathNet.
            var interpolation = samples.Count < 5
                ? MathNet.Numerics.Interpolation.CubicSpline.InterpolateNatural(xtimes, samples.Select(v => v.Data))
                : MathNet.Numerics.Interpolation.CubicSpline.InterpolateAkima(xtimes, samples.Select(v => v.Data));

            var start = samples.First().Time;
            var lastTime = samples.Last().Time;

            // The last time is excluded: samples at 0 and 12 ms give points at 0, 5 and 10 ms.
            for (var t = start; t < lastTime; t += pointInterval)
            {
                var timeInSeconds = t.TotalSeconds;
                var interpolatedValue = interpolation.Interpolate(timeInSeconds);
                yield return new TimeSample<double>(t, interpolatedValue);
            }

        }


        public override string ToString()
        {
            var str = new StringBuilder();

            str.AppendLine("--- GraphParams instance ---");

            if (IdealRange != null)
            {
                str.AppendLine($"Ideal range: max: {IdealRange.Max}, min: {IdealRange.Min}");
            }

            str.AppendLine($"Max Y axis range for colour gradient: {this.MaxYAxisRangeForColorGradient}");
            str.AppendLine($"Y axis zero point: {this.YAxisZero}");
            str.AppendLine($"# values:  {Values.Count}");
            // Count() walks the whole bookmark sequence.
            str.AppendLine($"# bookmarks: {Bookmarks.Count()}");

            str.AppendLine($"Enable ideal range in UI: {IdealRange != null}");
            str.AppendLine("--- END GraphParams instance ---");
            return str.ToString();
        }
    }
}
