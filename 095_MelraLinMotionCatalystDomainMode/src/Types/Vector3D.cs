/*
 * A direction in space stored as three plain doubles with no unit. Length, Normalized and the
 * operators each build a new vector and never change one. Equality compares the three components
 * exactly.
 */
namespace MelraLin.MotionCatalyst.DomainModel.Types;

/// <summary>
/// A direction and magnitude in space, such as a force or an offset.
/// </summary>
public readonly struct Vector3D : IEquatable<Vector3D>
{
    public Vector3D(double x, double y, double z)
    {
        X = x;
        Y = y;
        Z = z;
    }

    public double X { get; }

    public double Y { get; }

    public double Z { get; }

    /// <summary>
    /// For example, (2, 3, 6) has LengthSquared 49 and Length 7.
    /// </summary>
    public double Length => Math.Sqrt(LengthSquared);

    public double LengthSquared => X * X + Y * Y + Z * Z;

    /// <summary>
    /// The vector scaled to length 1; the zero vector stays zero.
    /// </summary>
    public Vector3D Normalized()
    {
        var length = Length;
        // The exact test for zero avoids the 0/0 division, which would give NaN components. A
        // vector that is very short but not zero is still divided. A NaN component makes length
        // NaN, which is not 0, so the result is NaN.
        return length == 0 ? this : this / length;
    }

    /// <summary>
    /// For example, (1, 0, 0) · (0, 1, 0) = 0 for perpendicular vectors.
    /// </summary>
    public static double DotProduct(Vector3D a, Vector3D b) => a.X * b.X + a.Y * b.Y + a.Z * b.Z;

    /// <summary>
    /// For example, (1, 0, 0) × (0, 1, 0) = (0, 0, 1); swapping the arguments negates the result.
    /// </summary>
    public static Vector3D CrossProduct(Vector3D a, Vector3D b) =>
        new(a.Y * b.Z - a.Z * b.Y, a.Z * b.X - a.X * b.Z, a.X * b.Y - a.Y * b.X);

    public static Vector3D operator +(Vector3D a, Vector3D b) => new(a.X + b.X, a.Y + b.Y, a.Z + b.Z);

    public static Vector3D operator -(Vector3D a, Vector3D b) => new(a.X - b.X, a.Y - b.Y, a.Z - b.Z);

    public static Vector3D operator -(Vector3D a) => new(-a.X, -a.Y, -a.Z);

    public static Vector3D operator *(Vector3D a, double factor) => new(a.X * factor, a.Y * factor, a.Z * factor);

    public static Vector3D operator *(double factor, Vector3D a) => a * factor;

    /// <summary>
    /// A divisor of 0 gives infinite or NaN components and throws no exception.
    /// </summary>
    public static Vector3D operator /(Vector3D a, double divisor) => new(a.X / divisor, a.Y / divisor, a.Z / divisor);

    public static bool operator ==(Vector3D a, Vector3D b) => a.Equals(b);

    public static bool operator !=(Vector3D a, Vector3D b) => !a.Equals(b);

    /// <summary>
    /// As with double.Equals, NaN components compare equal here, so Equals stays consistent with
    /// GetHashCode.
    /// </summary>
    public bool Equals(Vector3D other) => X.Equals(other.X) && Y.Equals(other.Y) && Z.Equals(other.Z);

    public override bool Equals(object? obj) => obj is Vector3D other && Equals(other);

    public override int GetHashCode() => HashCode.Combine(X, Y, Z);

    public override string ToString() => $"{X},{Y},{Z}";
}
