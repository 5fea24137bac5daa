using System;

namespace MelraLin.Utils.Types {
    /// <summary>
    /// A three-dimensional vector of doubles, with the axis names of a right-handed system where
    /// Y is up (Up, Right, Forward as in XNA). Methods return new vectors.
    /// </summary>
    public struct Vector3 : IEquatable<Vector3> {
        public double X;
        public double Y;
        public double Z;

        public Vector3(double x, double y, double z) {
            X = x;
            Y = y;
            Z = z;
        }

        public static Vector3 Zero => new Vector3(0, 0, 0);
        public static Vector3 One => new Vector3(1, 1, 1);
        public static Vector3 UnitX => new Vector3(1, 0, 0);
        public static Vector3 UnitY => new Vector3(0, 1, 0);
        public static Vector3 UnitZ => new Vector3(0, 0, 1);
        public static Vector3 Up => new Vector3(0, 1, 0);
        public static Vector3 Down => new Vector3(0, -1, 0);
        public static Vector3 Right => new Vector3(1, 0, 0);
        public static Vector3 Left => new Vector3(-1, 0, 0);
        public static Vector3 Forward => new Vector3(0, 0, -1);
        public static Vector3 Backward => new Vector3(0, 0, 1);

        public double Length() => System.Math.Sqrt(LengthSquared());

        public double LengthSquared() => X * X + Y * Y + Z * Z;

        public double Dot(Vector3 other) => X * other.X + Y * other.Y + Z * other.Z;

        public Vector3 Cross(Vector3 other) =>
            new Vector3(Y * other.Z - Z * other.Y, Z * other.X - X * other.Z, X * other.Y - Y * other.X);

        /// <summary>
        /// The vector scaled to length one; a zero vector is returned as it is.
        /// </summary>
        public Vector3 Normalize() {
            var length = Length();
            return length > 0 ? this / length : this;
        }

        /// <summary>
        /// Row vector times matrix (v * M), so the fourth row of the matrix is the translation.
        /// </summary>
        public Vector3 Transform(Matrix matrix) =>
            new Vector3(
                X * matrix.M11 + Y * matrix.M21 + Z * matrix.M31 + matrix.M41,
                X * matrix.M12 + Y * matrix.M22 + Z * matrix.M32 + matrix.M42,
                X * matrix.M13 + Y * matrix.M23 + Z * matrix.M33 + matrix.M43);

        /// <summary>
        /// Rotates the vector by the quaternion, which should be of unit length.
        /// </summary>
        public Vector3 Transform(Quaternion rotation) {
            var q = new Vector3(rotation.X, rotation.Y, rotation.Z);
            var t = 2 * q.Cross(this);
            return this + rotation.W * t + q.Cross(t);
        }

        public static double Distance(Vector3 a, Vector3 b) => (a - b).Length();

        public static Vector3 operator +(Vector3 a, Vector3 b) => new Vector3(a.X + b.X, a.Y + b.Y, a.Z + b.Z);
        public static Vector3 operator -(Vector3 a, Vector3 b) => new Vector3(a.X - b.X, a.Y - b.Y, a.Z - b.Z);
        public static Vector3 operator -(Vector3 v) => new Vector3(-v.X, -v.Y, -v.Z);
        public static Vector3 operator *(Vector3 v, double s) => new Vector3(v.X * s, v.Y * s, v.Z * s);
        public static Vector3 operator *(double s, Vector3 v) => new Vector3(v.X * s, v.Y * s, v.Z * s);
        public static Vector3 operator /(Vector3 v, double s) => new Vector3(v.X / s, v.Y / s, v.Z / s);
        public static bool operator ==(Vector3 a, Vector3 b) => a.Equals(b);
        public static bool operator !=(Vector3 a, Vector3 b) => !a.Equals(b);

        public bool Equals(Vector3 other) => X.Equals(other.X) && Y.Equals(other.Y) && Z.Equals(other.Z);

        public override bool Equals(object obj) => obj is Vector3 other && Equals(other);

        public override int GetHashCode() => HashCode.Combine(X, Y, Z);

        public override string ToString() => $"({X}, {Y}, {Z})";
    }
}
