/*
 * Converts a 4x4 Matrix of the imported utility type into WPF's Matrix3D by copying all sixteen
 * elements to the same row and column positions.
 */
using MelraLin.Utils.Types;
using System.Windows.Media.Media3D;

namespace TelnoRen.ViewModel.Extensions {
    public static class Matrix3DExtensions {
        public static Matrix3D ToMatrix3D(this Matrix matrix) {
            // Matrix3D's constructor takes its elements row by row, and its fourth row is OffsetX,
            // OffsetY, OffsetZ and M44, so M41 to M43 become the translation part.
            return new Matrix3D(
                    matrix.M11
                  , matrix.M12
                  , matrix.M13
                  , matrix.M14
                  , matrix.M21
                  , matrix.M22
                  , matrix.M23
                  , matrix.M24
                  , matrix.M31
                  , matrix.M32
                  , matrix.M33
                  , matrix.M34
                  , matrix.M41
                  , matrix.M42
                  , matrix.M43
                  , matrix.M44
                );
        }
    }
}
