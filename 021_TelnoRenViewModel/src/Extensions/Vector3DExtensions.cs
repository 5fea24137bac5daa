/*
 * Converts between the imported Vector3D and WPF's Media3D Vector3D in both directions, and turns
 * an imported Vector3 into a WPF Point3D or Vector3D by copying X, Y and Z.
 */
using MelraLin.MotionCatalyst.DomainModel.Types;
using MelraLin.Utils.Types;

namespace TelnoRen.ViewModel.Extensions {
    public static class Vector3DExtensions {
        public static System.Windows.Media.Media3D.Vector3D Adapt(this Vector3D p) {
            return new System.Windows.Media.Media3D.Vector3D(p.X, p.Y, p.Z);
        }

        public static Vector3D Adapt(this System.Windows.Media.Media3D.Vector3D p) {
            return new Vector3D(p.X, p.Y, p.Z);
        }

        /// <summary>
        /// The same three components can be read as a position or as a direction, and WPF applies
        /// translation to a Point3D but not to a Vector3D.
        /// </summary>
        public static System.Windows.Media.Media3D.Point3D ToPoint3D(this Vector3 p) {
            return new System.Windows.Media.Media3D.Point3D(p.X, p.Y, p.Z);
        }

        public static System.Windows.Media.Media3D.Vector3D ToVector3D(this Vector3 p) {
            return new System.Windows.Media.Media3D.Vector3D(p.X, p.Y, p.Z);
        }
    }
}
