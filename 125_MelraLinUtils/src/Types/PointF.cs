/*
 * Holds an immutable pair of floats with value equality; the init accessors let a with-expression
 * copy a point with one coordinate changed.
 */
using System;

namespace MelraLin.Utils.Types {
    /// <summary>
    /// A floating-point point, as a position within an image.
    /// </summary>
    public readonly struct PointF : IEquatable<PointF> {
        public PointF(float x, float y) {
            X = x;
            Y = y;
        }

        public float X { get; init; }

        public float Y { get; init; }

        public static PointF Empty => default;

        /// <summary>
        /// Uses == on the floats, so (-0, 0) counts as empty, and a NaN coordinate never does.
        /// </summary>
        public bool IsEmpty => X == 0 && Y == 0;

        /// <summary>
        /// float.Equals counts NaN as equal to NaN, so a point with a NaN coordinate still equals
        /// itself.
        /// </summary>
        public bool Equals(PointF other) => X.Equals(other.X) && Y.Equals(other.Y);

        public override bool Equals(object obj) => obj is PointF other && Equals(other);

        public override int GetHashCode() => HashCode.Combine(X, Y);

        public static bool operator ==(PointF left, PointF right) => left.Equals(right);

        public static bool operator !=(PointF left, PointF right) => !left.Equals(right);

        public override string ToString() => $"{{X={X}, Y={Y}}}";
    }
}
