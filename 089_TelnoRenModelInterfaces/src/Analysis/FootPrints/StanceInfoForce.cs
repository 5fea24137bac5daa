/*
 * Builds stance measurements at a given time from optional left and right foot centers. With both
 * centers it derives width, depth, angle, midpoint and orientation. With only one center, just
 * Center is set and the stance values stay null. IsValid reports whether both centers were
 * supplied.
 */
using System;
using MelraLin.MotionCatalyst.DomainModel.Analysis.FootPrints;
using MelraLin.MotionCatalyst.DomainModel.Types;
using UnitsNet;
using UnitsNet.NumberExtensions.NumberToAngle;

namespace TelnoRen.Model.Interfaces.Analysis.FootPrints;
using StanceOrientation = MelraLin.MotionCatalyst.DomainModel.Analysis.FootPrints.StanceOrientation;
using IStanceInfo = MelraLin.MotionCatalyst.DomainModel.Analysis.FootPrints.IStanceInfo;

public sealed class StanceInfoForce : IStanceInfo
{
    public StanceInfoForce(TimeSpan time, Length2d? leftFootCenter, Length2d? rightFootCenter, bool isLeftHanded)
    {
        Time = time;
        LeftFootCenter = leftFootCenter;
        RightFootCenter = rightFootCenter;

        if (LeftFootCenter != null && RightFootCenter != null)
        {
            //
            // Use left/right tracker
            //
            var xDelta = (leftFootCenter!.Value.X - rightFootCenter!.Value.X).Meters;
            var yDelta = (leftFootCenter.Value.Y - rightFootCenter.Value.Y).Meters;

            var xDeltaAbs = Math.Abs(xDelta);
            var yDeltaAbs = Math.Abs(yDelta);

            // Width is the larger axis difference and depth the smaller; for example, centers
            // (0.4, 0.1) and (0, 0) give a width of 0.4 m and a depth of 0.1 m.
            StanceWidth = Length.FromMeters(Math.Max(xDeltaAbs, yDeltaAbs));
            StanceDepth = Length.FromMeters(Math.Min(xDeltaAbs, yDeltaAbs));
            // Equal deltas fall to the else branch. Wide case: xDelta 0.4 and yDelta 0.1 give
            // atan2(0.1, 0.4) ≈ 14.0°. Normal case: xDelta 0.1 and yDelta 0.4 give 90° − 14.0° =
            // 76.0° when right-handed and −104.0° when left-handed.
            if (xDeltaAbs > yDeltaAbs)
            {
                //
                // Standing wide-foot apart stance. Use positive angular convention with respect to X.
                //
                StanceAngle = Angle.FromRadians(Math.Atan2(yDelta, xDelta));
            }
            else
            {
                //
                // Standing normal-based stance. Use negative angular convention with respect to Y.
                //
                StanceAngle = (isLeftHanded ? -90.Degrees() : 90.Degrees()) - Angle.FromRadians(Math.Atan2(xDelta, yDelta));
            }

            Center = (leftFootCenter.Value + rightFootCenter.Value) / 2d;

            // A depth within plus or minus NeutralDepthTolerance counts as Neutral, and a depth
            // above it counts as Open.
            if (StanceDepth < -StanceInfoConstants.NeutralDepthTolerance)
            {
                Orientation = StanceOrientation.Closed;
            }
            else if (StanceDepth > StanceInfoConstants.NeutralDepthTolerance)
            {
                Orientation = StanceOrientation.Open;
            }
            else
            {
                Orientation = StanceOrientation.Neutral;
            }
        }
        else if (leftFootCenter != null)
        {
            // With a single center, the stance values stay null and Orientation keeps the enum's
            // default. With no center, Center keeps the default Length2d.
            Center = leftFootCenter.Value;
        }
        else if (rightFootCenter != null)
        {
            Center = rightFootCenter.Value;
        }
    }

    public Length2d Center
    {
        get;
    }

    public bool IsValid => LeftFootCenter != null && RightFootCenter != null;

    public Length2d? LeftFootCenter
    {
        get;
    }

    public Length2d? RightFootCenter
    {
        get;
    }

    public Angle? StanceAngle
    {
        get;
    }

    public Length? StanceDepth
    {
        get;
    }

    public Length? StanceWidth
    {
        get;
    }

    public TimeSpan Time
    {
        get;
    }

    public StanceOrientation Orientation
    {
        get;
    }
}
