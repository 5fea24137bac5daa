/*
 * Adds each point from the sequence to the series in order, then returns the same series so calls
 * can be chained.
 */
using System.Collections.Generic;
using OxyPlot;
using OxyPlot.Series;

namespace TelnoRen.ViewModel.Helpers
{
    internal static class LineSeriesEx
    {
        public static LineSeries WithPoints(this LineSeries s, IEnumerable<DataPoint> points)
        {
            foreach (var point in points)
                s.Points.Add(point);

            return s;
        }
    }
}
