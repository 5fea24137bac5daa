/*
 * Copies X, Y and Z between the domain Point3D and WPF's Media3D Point3D in both directions, with
 * no scaling or axis change.
 */
using MC = MelraLin.MotionCatalyst.DomainModel;
using Point3D = System.Windows.Media.Media3D.Point3D;

namespace TelnoRen.ViewModel.Extensions;

public static class Point3DExtensions
{
    public static Point3D Adapt(this MC.Types.Point3D p)
    {
        return new Point3D(p.X, p.Y, p.Z);
    }
    public static MC.Types.Point3D Adapt(this Point3D p)
    {
        return new MC.Types.Point3D(p.X, p.Y, p.Z);
    }
}
