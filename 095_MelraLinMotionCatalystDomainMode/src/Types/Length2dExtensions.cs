/*
 * Rotates 2D length points counter-clockwise by a UnitsNet Angle, either about the origin or about
 * a given center, by applying the standard rotation matrix to the X and Y components.
 */
using UnitsNet;

namespace MelraLin.MotionCatalyst.DomainModel.Types;

public static class Length2dExtensions
{
    /// <summary>
    /// Rotates the point counter-clockwise about the origin.
    /// </summary>
    public static Length2d Rotate(this Length2d point, Angle angleCCW)
    {
        var cosTheta = Math.Cos(angleCCW.Radians);
        var sinTheta = Math.Sin(angleCCW.Radians);
        return new Length2d(cosTheta * point.X - sinTheta * point.Y, sinTheta * point.X + cosTheta * point.Y);
    }

    public static Length2d RotateAround(this Length2d pointToRotate, Length2d centerPoint, Angle angleCCW)
    {
        // Example: 90° around (1,1) maps (2,1) to (1,2).
        var angleRad = angleCCW.Radians;
        var cosTheta = Math.Cos(angleRad);
        var sinTheta = Math.Sin(angleRad);
        // Shifts the center to the origin, rotates, then shifts back when returning; without both
        // shifts the point would rotate about the origin instead.
        var relative = pointToRotate - centerPoint;
        var newX = cosTheta * relative.X - sinTheta * relative.Y;
        var newY = sinTheta * relative.X + cosTheta * relative.Y;

        return new Length2d(newX, newY) + centerPoint;
    }
}
