/*
 * Builds a matrix that rotates the direction of one vector onto another. Near-zero inputs and
 * already aligned directions give the identity. Opposite directions get a 180° turn about a
 * perpendicular axis, because their cross product is zero. All other cases rotate about the cross
 * product by the angle taken from the dot product.
 */
using System.Windows.Media.Media3D;

namespace TelnoRen.ViewModel.Analysis.DataVisuals.ForceVectors;

public static class Matrix3DUtils
{
    public static Matrix3D CreateRotationMatrix(Vector3D from, Vector3D to)
    {
        if (from.LengthSquared < 1e-6 || to.LengthSquared < 1e-6)
            return Matrix3D.Identity;

        // Vector3D is a struct, so normalizing these parameters does not change the caller's
        // vectors.
        from.Normalize();
        to.Normalize();

        var dot = Vector3D.DotProduct(from, to);

        if (Math.Abs(dot - 1.0) < 1e-6)
            return Matrix3D.Identity;

        if (Math.Abs(dot + 1.0) < 1e-6)
            return CreateOppositeRotation(from);

        return CreateAxisAngleRotation(from, to, dot);
    }

    private static Matrix3D CreateOppositeRotation(Vector3D vector)
    {
        // Both candidates are perpendicular, because their dot product with the vector is zero.
        // Choosing by the larger component avoids a zero result: for (0,0,1) the first test fails
        // and the axis becomes (0,1,0).
        var perpendicular = Math.Abs(vector.X) > Math.Abs(vector.Y)
                                ? new Vector3D(vector.Y, -vector.X, 0)
                                : new Vector3D(0,        vector.Z,  -vector.Y);
        perpendicular.Normalize();

        var quaternion = new Quaternion(perpendicular, 180.0);
        var matrix     = Matrix3D.Identity;
        matrix.Rotate(quaternion);

        return matrix;
    }

    private static Matrix3D CreateAxisAngleRotation(Vector3D from, Vector3D to, double dot)
    {
        var axis = Vector3D.CrossProduct(from, to);

        if (axis.LengthSquared < 1e-8)
            return Matrix3D.Identity;

        axis.Normalize();

        // Clamping keeps Acos from returning NaN when rounding pushes the dot product past ±1. The
        // result is in degrees because the Quaternion constructor takes degrees. For example,
        // (1,0,0) to (0,1,0) gives dot 0, angle 90 and axis (0,0,1).
        var angle = Math.Acos(Math.Max(-1.0, Math.Min(1.0, dot))) * (180.0 / Math.PI);

        if (Math.Abs(angle) < 1e-6)
            return Matrix3D.Identity;

        var quaternion = new Quaternion(axis, angle);
        var matrix     = Matrix3D.Identity;
        matrix.Rotate(quaternion);

        return matrix;
    }
}
