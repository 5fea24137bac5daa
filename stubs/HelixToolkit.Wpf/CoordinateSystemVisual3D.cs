// Stand-in for HelixToolkit.Wpf: the coordinate-system marker of a viewport. The project only tests
// viewport children for this type (it never creates one), so the stand-in draws nothing.
using System.Windows.Media.Media3D;

namespace HelixToolkit.Wpf;

/// <summary>
/// Shows the X, Y and Z axes at the origin.
/// </summary>
public class CoordinateSystemVisual3D : ModelVisual3D
{
}
