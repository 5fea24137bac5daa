/*
 * Converts DataInfo values or points into lists of time samples. For points, X is read as seconds
 * and Y becomes the value, so (1.25, 3) gives a sample at 1250 ms with value 3.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Windows;
using TelnoRen.Common;
using MelraLin.Utils.Types;
using Point = System.Windows.Point;

namespace TelnoRen.DALRETIX.Analysis
{
    public static class TimeSampleHelper
    {
        public static IList<TimeSample<double>> ToTimeSamples(IEnumerable<DataInfo> v) {
            return new List<TimeSample<double>>(v.Select(p => new TimeSample<double>(p.Time, p.Value)));
            }
        public static IList<TimeSample<double>> ToTimeSamples(IEnumerable<Point> points) {
            return new List<TimeSample<double>>(points.Select(p => new TimeSample<double>(TimeSpan.FromSeconds(p.X), p.Y)));
            }
        }
}
