// Stand-in for Xceed.Utils (Xceed's shared utility library): the geometry helper the path layouts use.
using System;
using System.Windows.Media;

namespace Xceed.Wpf.Utils
{
  public class PathGeometryHelper
  {
    /// <summary>
    /// The geometry as line segments only, within the given tolerance; null for no geometry.
    /// </summary>
    public PathGeometry FlattenGeometry( Geometry geometry, double tolerance )
    {
      if( geometry == null )
        return null;

      return geometry.GetFlattenedPathGeometry( tolerance, ToleranceType.Absolute );
    }
  }
}
