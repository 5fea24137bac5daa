// Stand-in for Xceed.Utils (Xceed's shared utility library): the layout, focus, transform and geometry
// helpers the ListBox panels use.
using System;
using System.Collections.Generic;
using System.Windows;
using System.Windows.Input;
using System.Windows.Media;

namespace Xceed.Wpf.Utils
{
  public static class LayoutUtils
  {
    /// <summary>
    /// True when two layout values differ only by rounding noise (relative 1e-9, like WPF's own
    /// layout comparisons); equal infinities count as close.
    /// </summary>
    public static bool AreClose( double value1, double value2 )
    {
      if( value1 == value2 )
        return true;

      double epsilon = ( Math.Abs( value1 ) + Math.Abs( value2 ) + 10d ) * 1e-9;
      double delta = value1 - value2;

      return ( -epsilon < delta ) && ( epsilon > delta );
    }
  }

  public static class FocusHelper
  {
    /// <summary>
    /// True when the element or one of its descendants has the keyboard focus.
    /// </summary>
    public static bool HasFocus( UIElement element )
    {
      return ( element != null ) && element.IsKeyboardFocusWithin;
    }
  }

  public static class TransformHelper
  {
    /// <summary>
    /// A modifiable copy of the transform (identity for none).
    /// </summary>
    public static Transform CreateTransformClone( Transform transform )
    {
      if( transform == null )
        return Transform.Identity.Clone();

      return transform.Clone();
    }
  }

  public static class GeometryHelper
  {
    /// <summary>
    /// The start and end points of every segment of a flattened path, in order, each point once.
    /// </summary>
    public static List<Point> GetPointsOnFlattenedPath( PathGeometry flattenedGeometry )
    {
      var points = new List<Point>();
      if( flattenedGeometry == null )
        return points;

      foreach( PathFigure figure in flattenedGeometry.Figures )
      {
        points.Add( figure.StartPoint );

        foreach( PathSegment segment in figure.Segments )
        {
          LineSegment line = segment as LineSegment;
          if( line != null )
          {
            points.Add( line.Point );
            continue;
          }

          PolyLineSegment polyLine = segment as PolyLineSegment;
          if( polyLine != null )
            points.AddRange( polyLine.Points );
        }
      }

      return points;
    }
  }
}
