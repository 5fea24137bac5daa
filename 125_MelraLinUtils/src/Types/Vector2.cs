using System;

namespace MelraLin.Utils.Types {
    /// <summary>
    /// A two-dimensional vector of doubles. It is a mutable struct: Normalize changes the vector it
    /// is called on and also returns the result.
    /// </summary>
    public struct Vector2 : IEquatable<Vector2> {
        public double X;
        public double Y;

        public Vector2(double x, double y) {
            X = x;
            Y = y;
        }

        public static Vector2 Zero => new Vector2(0, 0);

        public static Vector2 UnitX => new Vector2(1, 0);

        public static Vector2 UnitY => new Vector2(0, 1);

        public double Length() => System.Math.Sqrt(LengthSquared());

        public double LengthSquared() => X * X + Y * Y;

        public double Dot(Vector2 other) => X * other.X + Y * other.Y;

        /// <summary>
        /// Scales this vector to length one; a zero vector is left as it is.
        /// </summary>
        public Vector2 Normalize() {
            var length = Length();
            if (length > 0) {
                X /= length;
                Y /= length;
            }
            return this;
        }

        public static double Distance(Vector2 a, Vector2 b) => (a - b).Length();

        /// <summary>
        /// The unsigned angle between the two vectors in degrees, 0 to 180; 0 when either is a
        /// zero vector.
        /// </summary>
        public static double AngleBetweenDegrees(Vector2 a, Vector2 b) => AngleBetween(a, b) * 180.0 / System.Math.PI;

        /// <summary>
        /// The unsigned angle between the two vectors in radians, 0 to π; 0 when either is a zero
        /// vector.
        /// </summary>
        public static double AngleBetween(Vector2 a, Vector2 b) {
            var lengths = a.Length() * b.Length();
            if (lengths == 0) return 0;
            var cos = a.Dot(b) / lengths;
            return System.Math.Acos(System.Math.Max(-1.0, System.Math.Min(1.0, cos)));
        }

        public static Vector2 operator +(Vector2 a, Vector2 b) => new Vector2(a.X + b.X, a.Y + b.Y);

        public static Vector2 operator -(Vector2 a, Vector2 b) => new Vector2(a.X - b.X, a.Y - b.Y);

        public static Vector2 operator -(Vector2 v) => new Vector2(-v.X, -v.Y);

        public static Vector2 operator *(Vector2 v, double s) => new Vector2(v.X * s, v.Y * s);

        public static Vector2 operator *(double s, Vector2 v) => new Vector2(v.X * s, v.Y * s);

        public static Vector2 operator /(Vector2 v, double s) => new Vector2(v.X / s, v.Y / s);

        public static bool operator ==(Vector2 a, Vector2 b) => a.Equals(b);

        public static bool operator !=(Vector2 a, Vector2 b) => !a.Equals(b);

        public bool Equals(Vector2 other) => X.Equals(other.X) && Y.Equals(other.Y);

        public override bool Equals(object obj) => obj is Vector2 other && Equals(other);

        public override int GetHashCode() => HashCode.Combine(X, Y);

        public override string ToString() => $"({X}, {Y})";
    }
}
