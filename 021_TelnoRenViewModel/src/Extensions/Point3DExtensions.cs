/*
 * Converts points between the imported domain Point3D and WPF's Media3D Point3D in both
 * directions, copying X, Y and Z unchanged.
 */
using MelraLin.MotionCatalyst.DomainModel.Types;

namespace TelnoRen.ViewModel.Extensions {
    public static class Point3DExtensions {
        public static System.Windows.Media.Media3D.Point3D Adapt(this Point3D p) {
            return new System.Windows.Media.Media3D.Point3D(p.X, p.Y, p.Z);
        }

        public static Point3D Adapt(this System.Windows.Media.Media3D.Point3D p) {
            return new Point3D(p.X, p.Y, p.Z);
        }
    }
}
