/*
 * Maps a layout progression percentage to a z-index between 0 and 99999 by piecewise linear
 * interpolation over ZIndexStops, each of which pairs an offset with a factor. The stops are
 * sorted by offset on every call, and the interpolated factor is clamped to 0..1 before it is
 * scaled.
 */
using System;
using System.Windows;
using Xceed.Wpf.Toolkit;
using System.Collections.Generic;
using System.Windows.Controls;
using System.Windows.Controls.Primitives;
using Xceed.Wpf.ListBox;
using System.Collections.ObjectModel;
using System.Linq;

namespace Xceed.Wpf.ListBox.PositioningFunction
{
    internal class ZIndexFunction : IZIndexFunction
    {
        internal const int MaxZIndex = 99999;
        internal const int NoZIndex = -1;
       
        internal ZIndexFunction()
        {
            this.ZIndexStops = new ObservableCollection<ZIndexStop>();            
        }

        internal ObservableCollection<ZIndexStop> ZIndexStops
        {
            get;
            set; 
        }

        /// <summary>
        /// Evaluates at x the straight line through (x1, y1) and (x2, y2).
        /// </summary>
        private double ApplyLinearInterpolation( double x, double x1, double x2, double y1, double y2 )
        {
            double cx2_x1 = ( x2 - x1 );
            double a = ( y2 - y1 ) / cx2_x1;
            double b = y1 - ( a * x1 );

            return (( a * x ) + b);
        }
      
        int IZIndexFunction.GetZIndex( int percentage, bool forcedInViewport, bool isGroupDataItem )
        {
            // With no stops or only one stop there is nothing to interpolate, so every container
            // gets the maximum.
            if( this.ZIndexStops.Count <= 1 )
            {
                return MaxZIndex;
            }

            double progressionValue = ( double )percentage / 100; // From 0 to 1

            List<ZIndexStop> orderedStops = this.ZIndexStops.OrderBy( stop => stop.Offset ).ToList();

            ZIndexStop firstZIndexStops = orderedStops[ 0 ];
            ZIndexStop secondZIndexStops = orderedStops[ 1 ];

            int orderedStopsCount = orderedStops.Count;

            // Slides the pair forward until the second stop's offset reaches the progression. Past
            // the last stop the final pair is kept and extrapolated, and the clamp below limits
            // the result.
            for (int index = 2; index < orderedStopsCount; index++)
            {                
                if( progressionValue <= secondZIndexStops.Offset )
                {
                    break;
                }

                firstZIndexStops = secondZIndexStops;
                secondZIndexStops = orderedStops[ index ];
            }

            // Here we have the two stops to interpolate between
            double zIndexFactor = this.ApplyLinearInterpolation(
                firstZIndexStops.Offset + ( progressionValue - firstZIndexStops.Offset ),
                firstZIndexStops.Offset,
                secondZIndexStops.Offset,
                firstZIndexStops.ZIndexFactor,
                secondZIndexStops.ZIndexFactor );

            // The first interpolation argument reduces to progressionValue. Example: stops (0, 0)
            // and (1, 1) at 40 percent give 0.4, and 99999 * 0.4 = 39999.6 rounds to 40000.
            zIndexFactor = Math.Min( 1.0, zIndexFactor );
            zIndexFactor = Math.Max( 0.0, zIndexFactor );

            return Convert.ToInt32( ( ZIndexFunction.MaxZIndex ) * zIndexFactor );               
        }      
    }
}
