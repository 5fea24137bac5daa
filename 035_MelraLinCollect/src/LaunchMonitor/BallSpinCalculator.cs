/*
 * Turns measured spin into a BallSpinInfo holding total, side and back spin, the spin-axis roll
 * angle, and unit spin-axis and force vectors. Both overloads call GetVectors, which rotates the
 * Right and Up vectors by a quaternion built from a yaw and the negated roll, then reorder the
 * axes with XnaToTrackManVector. The first overload splits a total rate by the roll angle, and the
 * second rebuilds the total rate and roll from back and side spin.
 */
namespace MelraLin.Collect.LaunchMonitor;

using System;
using MelraLin.Collect.Core.LaunchMonitor;
using MelraLin.Utils.Types;
using MelraLin.Utils.Types.Extensions;
using UnitsNet;

public static class BallSpinCalculator
{
    public static BallSpinInfo GetBallSpinInfo(RotationalSpeed spinRate, Angle spinAxisYaw, Angle spinAxisRoll)
    {
        // Only the vectors use the shifted yaw. The side and back split below depends on roll
        // alone.
        spinAxisYaw -= Angle.FromDegrees(90);

        GetVectors(spinAxisYaw, spinAxisRoll, out Vector3 spinAxis, out Vector3 forceVector);

        double xnaBackSpinRpm = spinRate.RevolutionsPerMinute;
        // Example: 3000 rpm at a roll of 30 degrees gives 1500 rpm side spin and about 2598 rpm
        // back spin.
        var    sideSpinRate   = RotationalSpeed.FromRevolutionsPerMinute(xnaBackSpinRpm * Math.Sin(spinAxisRoll.Radians));
        var    backSpinRate   = RotationalSpeed.FromRevolutionsPerMinute(xnaBackSpinRpm * Math.Cos(spinAxisRoll.Radians));

        var xnaToTrackmanSpinAxis   = XnaToTrackManVector(spinAxis);
        var xnaToTrackmanForceVector = XnaToTrackManVector(forceVector);

        return new BallSpinInfo(xnaToTrackmanSpinAxis, spinAxisRoll, spinRate, sideSpinRate, backSpinRate, xnaToTrackmanForceVector);
    }

    public static BallSpinInfo GetBallSpinInfo(RotationalSpeed backSpin, RotationalSpeed sideSpin)
    {
        double backSpinRpm = backSpin.RevolutionsPerMinute;
        double sideSpinRpm = sideSpin.RevolutionsPerMinute;

        // Example: back 3000 and side 4000 rpm give 5000 rpm total and a roll of about 53.1
        // degrees. Atan2 keeps the sign of the side spin, and zero for both gives a roll of 0.
        var    totalSpinRpm = Math.Sqrt(backSpinRpm * backSpinRpm + sideSpinRpm * sideSpinRpm);
        Angle  spinAxisRoll = Angle.FromRadians(Math.Atan2(sideSpinRpm, backSpinRpm));

        var    totalSpin    = RotationalSpeed.FromRevolutionsPerMinute(totalSpinRpm);

        // Angle.Zero is the other overload's yaw after its shift for the usual horizontal axis
        // angle of 90 degrees.
        GetVectors(Angle.Zero, spinAxisRoll, out Vector3 spinAxis, out Vector3 forceVector);

        // As in the other overload, these vectors are converted by XnaToTrackManVector.
        return new BallSpinInfo(XnaToTrackManVector(spinAxis), spinAxisRoll, totalSpin, sideSpin, backSpin, XnaToTrackManVector(forceVector));
    }

    private static Vector3 XnaToTrackManVector(Vector3 xnaVector)
    {
        // (x, y, z) becomes (-z, y, x), so (1, 2, 3) becomes (-3, 2, 1).
        return new Vector3(-xnaVector.Z, xnaVector.Y, xnaVector.X);
    }

    private static void GetVectors(Angle yaw, Angle roll, out Vector3 spinAxis, out Vector3 forceVector)
    {
        var  orientation = Quaternion.CreateFromYawPitchRoll(yaw.Radians, 0, -roll.Radians);

        Vector3 direction = Vector3.Right;
        Vector3 tmp       = Vector3Extensions.Transform(ref direction, ref orientation);
        spinAxis = Vector3Extensions.Normalize(ref tmp);

        direction    = Vector3.Up;
        tmp          = Vector3Extensions.Transform(ref direction, ref orientation);
        forceVector = Vector3Extensions.Normalize(ref tmp);
    }
}
