/*
 * Maps a percentage to a scaling factor by piecewise linear interpolation between stops.
 * ScalingStop pairs an offset with a factor and orders itself by offset. ScalingStopFunction keeps
 * an observable collection of stops and sorts a copy of it on every call. It then picks the
 * segment around the input and interpolates between that segment's two factors.
 */
using System;
using System.Linq;
using System.Collections.ObjectModel;

namespace Xceed.Wpf.ListBox
{
    public class ScalingStop : IComparable
    {
        public double Offset { get; set; }

        public double ScalingFactor { get; set; }

        #region IComparable Members

        int IComparable.CompareTo( object obj )
        {
            ScalingStop stop = obj as ScalingStop;

            if( stop == null )
                throw new InvalidOperationException( "Cannot compare ScalingStop with a type other than ScalingStop." );

            if( this.Offset == stop.Offset )
                return 0;

            if( this.Offset < stop.Offset )
                return -1;

            return 1;
        }

        #endregion IComparable Members
    }

    internal class ScalingStopFunction : IScalingFunction
    {
        internal ScalingStopFunction()
        {
            this.ScalingStops = new ObservableCollection<ScalingStop>();
        }

        internal ObservableCollection<ScalingStop> ScalingStops { get; set; }

        #region Private Methods

        /// <summary>
        /// Evaluates the straight line through (x1, y1) and (x2, y2) at x; an x outside that span
        /// is extrapolated along the same line.
        /// </summary>
        private double ApplyLinearInterpolation( double x, double x1, double x2, double y1, double y2 )
        {
            double hx = x2 - x1;
            double m = ( y2 - y1 ) / hx;
            double b = y1 - ( m * x1 );
            return ( m * x ) + b;
        }

        #endregion

        #region IScalingFunction Members

        double IScalingFunction.GetScalingFactor( int percentage, bool forcedInViewport, bool isGroupDataItem )
        {
            // With zero or one stop there is no segment to interpolate along, so the scaling stays
            // neutral at 1.0.
            if( this.ScalingStops.Count <= 1 )
                return 1.0;

            // Percentages become offsets on the same 0-to-1 scale the stops use, so 75 becomes
            // 0.75.
            double x = (double)percentage / 100.0d;
            var stops = this.ScalingStops.OrderBy( stop => stop.Offset ).ToList();

            // We need at least two stops to interpolate.
            ScalingStop stop1 = stops[ 0 ];
            ScalingStop stop2 = stops[ 1 ];

            // Walks forward until the upper stop reaches x. Example: stops (0, 0.5), (0.5, 1) and
            // (1, 0.5) with percentage 75 give x 0.75, which skips past 0.5 and lands on segment
            // 0.5–1. The slope is then -1 and the result 0.75.
            for( int i = 2; i < stops.Count; i++ )
            {
                if( x <= stop2.Offset )
                    break;

                stop1 = stop2;
                stop2 = stops[ i ];
            }

            return ApplyLinearInterpolation( stop1.Offset + ( x - stop1.Offset ), stop1.Offset, stop2.Offset, stop1.ScalingFactor, stop2.ScalingFactor );
        }

        #endregion

    }
}
