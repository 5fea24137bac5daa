using System;
using MelraLin.Utils.Types;

namespace TelnoRen.Utilities.Bvh.Types
{
    using Math = System.Math;

    public sealed record YawPitchRoll
    {
        /// <summary>
        /// Ranges [-pi to pi] radians or [-180 to 180] degrees
        /// </summary>
        public double Yaw { get; set; }
        /// <summary>
        /// Ranges [-pi / 2 to pi / 2] radians or [-90 to 90] degrees
        /// </summary>
        public double Pitch { get; set; }
        /// <summary>
        /// Ranges [-pi to pi] radians or [-180 to 180] degrees
        /// </summary>
        public double Roll { get; set; }
    

        /// <summary>
        /// Converts a unit quaternion to Z-Y-X Euler angles in radians; the result is undefined for
        /// non-normalized input.
        /// </summary>
        public static YawPitchRoll CreateFromQuaternion(Quaternion quaternion)
        {
            // Example: the identity quaternion (W=1) gives yaw, pitch and roll of 0.
            return new YawPitchRoll
            {
                Yaw = Math.Atan2(2.0 * (quaternion.W * quaternion.Z + quaternion.X * quaternion.Y), 1.0 - 2.0 * (quaternion.Y * quaternion.Y + quaternion.Z * quaternion.Z)),
                Pitch = Math.Asin(2.0 * (quaternion.W * quaternion.Y - quaternion.Z * quaternion.X)),
                Roll = Math.Atan2(2.0 * (quaternion.W * quaternion.X + quaternion.Y * quaternion.Z), 1.0 - 2.0 * (quaternion.X * quaternion.X + quaternion.Y * quaternion.Y))
            };
        }
    }
}
