/*
 * Holds Euler angles and converts a System.Numerics.Quaternion into them with the usual ZYX
 * formulas: yaw about Z and roll about X from Atan2, pitch about Y from Asin. All three results
 * are in radians.
 */
using System.Diagnostics.CodeAnalysis;
using System.Numerics;

namespace MelraLin.Utils.Types;

[SuppressMessage("Design", "CA1034:Nested types should not be visible")]
public sealed record YawPitchRoll
{
    public double Yaw { get; set; }

    public double Pitch { get; set; }

    public double Roll { get; set; }

    /// <summary>
    /// Example: the identity quaternion (W=1, X=Y=Z=0) gives Atan2(0, 1) = 0 and Asin(0) = 0 for
    /// all three angles.
    /// </summary>
    public static YawPitchRoll CreateFromQuaternion(Quaternion quaternion) =>
        new()
        {
            Yaw = System.Math.Atan2(
                2 * (quaternion.W * quaternion.Z + quaternion.X * quaternion.Y),
                1 - 2 * (quaternion.Y * quaternion.Y + quaternion.Z * quaternion.Z)
            ),
            Pitch = System.Math.Asin(2 * (quaternion.W * quaternion.Y - quaternion.Z * quaternion.X)),
            Roll = System.Math.Atan2(
                2 * (quaternion.W * quaternion.X + quaternion.Y * quaternion.Z),
                1 - 2 * (quaternion.X * quaternion.X + quaternion.Y * quaternion.Y)
            )
        };
}
