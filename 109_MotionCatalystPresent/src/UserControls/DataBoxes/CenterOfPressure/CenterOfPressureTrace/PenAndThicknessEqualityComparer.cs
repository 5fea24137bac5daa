/*
 * Equality comparer for brush and thickness tuples: brushes match via Equals, thicknesses via
 * exact double equality.
 */
using System.Windows.Media;

namespace MotionCatalyst.Present.UserControls.DataBoxes.CenterOfPressure.CenterOfPressureTrace;

public sealed class PenAndThicknessEqualityComparer : IEqualityComparer<(Brush, double)>
{
  public bool Equals((Brush, double) x, (Brush, double) y)
    => x.Item1.Equals(y.Item1) && x.Item2.Equals(y.Item2);

  public int GetHashCode((Brush, double) obj)
  {
    var hashCode = obj.Item1.GetHashCode();
    // Multiplying by 29 before adding lets both parts affect the hash.
    hashCode = 29 * hashCode + obj.Item2.GetHashCode();
    return hashCode;
  }
}
