// Stand-in for SciChart: the tick provider of numeric axes. Major ticks are the multiples of a 1-2-5 step inside the
// visible range, the step chosen so that the range holds about MaxTicks of them.
using System;
using System.Collections.Generic;
using SciChart.Charting.Visuals.Axes;

namespace SciChart.Charting.Numerics.TickProviders
{
    public class NumericTickProvider : ITickProvider
    {
        /// <summary>About how many major ticks a range gets.</summary>
        public int MaxTicks { get; set; } = 8;

        public virtual IList<double> GetMajorTicks(IAxisParams axis)
        {
            var ticks = new List<double>();
            var range = axis?.VisibleRange;
            if (range == null || !range.IsDefined)
            {
                return ticks;
            }
            double min = Convert.ToDouble(range.Min), max = Convert.ToDouble(range.Max);
            double span = max - min;
            if (span <= 0)
            {
                ticks.Add(min);
                return ticks;
            }
            double rough = span / Math.Max(1, MaxTicks);
            double magnitude = Math.Pow(10, Math.Floor(Math.Log10(rough)));
            double step = magnitude * (rough / magnitude <= 1 ? 1 : rough / magnitude <= 2 ? 2 : rough / magnitude <= 5 ? 5 : 10);
            for (double tick = Math.Ceiling(min / step) * step; tick <= max + step * 1e-9; tick += step)
            {
                ticks.Add(Math.Abs(tick) < step * 1e-9 ? 0 : tick);
            }
            return ticks;
        }
    }
}
