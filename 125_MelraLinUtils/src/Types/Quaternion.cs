using System;

namespace MelraLin.Utils.Types {
    /// <summary>
    /// A rotation as a quaternion of doubles (X, Y, Z vector part, W scalar part).
    /// </summary>
    public readonly struct Quaternion : IEquatable<Quaternion> {
        public Quaternion(double x, double y, double z, double w) {
            X = x;
            Y = y;
            Z = z;
            W = w;
        }

        /// <summary>
        /// The rotation by angleInDegrees about axis, which need not be of unit length; a zero
        /// axis gives the identity.
        /// </summary>
        public Quaternion(Vector3 axis, double angleInDegrees) {
            var length = axis.Length();
            if (length == 0) {
                X = 0; Y = 0; Z = 0; W = 1;
                return;
            }
            var half = angleInDegrees * System.Math.PI / 360.0;
            var s = System.Math.Sin(half) / length;
            X = axis.X * s;
            Y = axis.Y * s;
            Z = axis.Z * s;
            W = System.Math.Cos(half);
        }

        public double X { get; }
        public double Y { get; }
        public double Z { get; }
        public double W { get; }

        public static Quaternion Identity => new Quaternion(0, 0, 0, 1);

        /// <summary>
        /// Angles in radians: yaw about Y, pitch about X, roll about Z, applied roll first, then
        /// pitch, then yaw.
        /// </summary>
        public static Quaternion CreateFromYawPitchRoll(double yaw, double pitch, double roll) {
            double sr = System.Math.Sin(roll * 0.5), cr = System.Math.Cos(roll * 0.5);
            double sp = System.Math.Sin(pitch * 0.5), cp = System.Math.Cos(pitch * 0.5);
            double sy = System.Math.Sin(yaw * 0.5), cy = System.Math.Cos(yaw * 0.5);
            return new Quaternion(
                cy * sp * cr + sy * cp * sr,
                sy * cp * cr - cy * sp * sr,
                cy * cp * sr - sy * sp * cr,
                cy * cp * cr + sy * sp * sr);
        }

        public static Quaternion operator *(Quaternion a, Quaternion b) =>
            new Quaternion(
                a.W * b.X + a.X * b.W + a.Y * b.Z - a.Z * b.Y,
                a.W * b.Y - a.X * b.Z + a.Y * b.W + a.Z * b.X,
                a.W * b.Z + a.X * b.Y - a.Y * b.X + a.Z * b.W,
                a.W * b.W - a.X * b.X - a.Y * b.Y - a.Z * b.Z);

        public bool Equals(Quaternion other) => X.Equals(other.X) && Y.Equals(other.Y) && Z.Equals(other.Z) && W.Equals(other.W);

        public override bool Equals(object obj) => obj is Quaternion other && Equals(other);

        public override int GetHashCode() => HashCode.Combine(X, Y, Z, W);

        public override string ToString() => $"({X}, {Y}, {Z}, {W})";
    }
}
