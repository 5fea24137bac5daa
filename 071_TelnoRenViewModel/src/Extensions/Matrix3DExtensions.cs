using MelraLin.Utils.Types;
using Matrix3D = System.Windows.Media.Media3D.Matrix3D;

namespace TelnoRen.ViewModel.Extensions;

public static class Matrix3DExtensions
{
    /// <summary>Converts the given <paramref name="matrix"/> to a <see cref="Matrix3D"/>.</summary>
    /// <param name="matrix">The Matrix value.</param>
    /// <returns>The <see cref="Matrix3D"/> instance.</returns>
    public static Matrix3D ToMatrix3D(this Matrix matrix)
    {
        // The elements are copied in the same row-major order. WPF's Matrix3D treats the fourth
        // row (M41 to M43) as the translation, so the source matrix must follow that layout.
        return new Matrix3D(
            matrix.M11, matrix.M12, matrix.M13, matrix.M14,
            matrix.M21, matrix.M22, matrix.M23, matrix.M24,
            matrix.M31, matrix.M32, matrix.M33, matrix.M34,
            matrix.M41, matrix.M42, matrix.M43, matrix.M44);
    }
}
