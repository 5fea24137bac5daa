using System;
using MelraLin.Utils.Types;

namespace TelnoRen.Common
{
    /// <summary>
    /// A 3D vector in the XNA convention: X right, Y up, and the model looking down its negative Z
    /// axis (Forward is (0, 0, -1)).
    /// </summary>
    public struct Vector3
    {
        public double X;
        public double Y;
        public double Z;

        public Vector3(double x, double y, double z)
        {
            X = x;
            Y = y;
            Z = z;
        }

        public static Vector3 Right
        {
            get { return new Vector3(1, 0, 0); }
        }

        public static Vector3 Up
        {
            get { return new Vector3(0, 1, 0); }
        }

        public static Vector3 Forward
        {
            get { return new Vector3(0, 0, -1); }
        }

        public double Length()
        {
            return Math.Sqrt(X * X + Y * Y + Z * Z);
        }

        /// <summary>
        /// Scales this vector to length one in place. A zero vector is left as it is. On a copy,
        /// such as a value returned from a property, the change is lost.
        /// </summary>
        public void Normalize()
        {
            var length = Length();
            if (length > 0)
            {
                X /= length;
                Y /= length;
                Z /= length;
            }
        }

        /// <summary>
        /// This vector rotated by the quaternion, which should be of unit length. This vector is
        /// not changed.
        /// </summary>
        public Vector3 Transform(Quaternion rotation)
        {
            // v' = v + 2w (q x v) + q x (2 (q x v)), with q the vector part of the rotation.
            double tx = 2 * (rotation.Y * Z - rotation.Z * Y);
            double ty = 2 * (rotation.Z * X - rotation.X * Z);
            double tz = 2 * (rotation.X * Y - rotation.Y * X);
            return new Vector3(
                X + rotation.W * tx + (rotation.Y * tz - rotation.Z * ty),
                Y + rotation.W * ty + (rotation.Z * tx - rotation.X * tz),
                Z + rotation.W * tz + (rotation.X * ty - rotation.Y * tx));
        }

        public override string ToString()
        {
            return string.Format("({0}, {1}, {2})", X, Y, Z);
        }
    }
}
