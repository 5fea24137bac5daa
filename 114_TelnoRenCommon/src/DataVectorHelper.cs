/*
 * Converts between DataInfo sequences and WPF points, with elapsed seconds as X and the value as
 * Y, so data can be plotted and rebuilt.
 */
using System;
using System.Windows;
using System.Collections.Generic;
using System.Linq;

namespace TelnoRen.Common
{
    public static class DataVectorHelper
    {
        public static IList<Point> ToPoints(IEnumerable<DataInfo> v)
        {
            return new List<Point>(v.Select(p => new Point(p.Time.TotalSeconds, p.Value)));
        }

        /// <summary>
        /// Each point becomes a DataInfo tagged with the unit's abbreviation; a point at X 2.5
        /// becomes TimeSpan 2.5 s.
        /// </summary>
        public static DataVector ToDataVector(IEnumerable<Point> points, Interfaces.SIUnitTypes unit)
        {
            return
                new DataVector(points.Select(p => new DataInfo(Units.SIUnits.GetAbbreviation(unit), p.Y, TimeSpan.FromSeconds(p.X))));
        }
    }
}
