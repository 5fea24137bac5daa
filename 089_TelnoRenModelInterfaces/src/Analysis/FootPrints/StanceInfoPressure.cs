/*
 * Derives stance measurements at a given time from left and right footprints plus pressure
 * statistics, using each footprint's outline-analysis center. The arithmetic matches
 * StanceInfoForce, except that the normal-stance angle uses +90° when left-handed and −90°
 * otherwise. The foot centers are read from the footprints on each access rather than stored. When
 * only one outline analysis exists, only Center is set.
 */
using System;
using MelraLin.MotionCatalyst.DomainModel.Analysis.FootPrints;
using MelraLin.MotionCatalyst.DomainModel.Types;
using UnitsNet;
using UnitsNet.NumberExtensions.NumberToAngle;

namespace TelnoRen.Model.Interfaces.Analysis.FootPrints;
using StanceOrientation = MelraLin.MotionCatalyst.DomainModel.Analysis.FootPrints.StanceOrientation;
using IStanceInfo = MelraLin.MotionCatalyst.DomainModel.Analysis.FootPrints.IStanceInfo;

public sealed class StanceInfoPressure : IStanceInfo
{
    /// <summary>
    /// Both footprints and the stats are required, but either footprint's OutlineAnalysis may be null.
    /// Stance measures need both analyses.
    /// </summary>
    public StanceInfoPressure(TimeSpan time, FootPrint leftFoot, FootPrint rightFoot, PressureStats pressureStats, bool isLeftHanded)
    {
        Time = time;
        // The null checks run before any outline analysis is read, so a missing footprint or
        // missing stats throws instead of yielding a partial stance.
        PressureStats = pressureStats ?? throw new ArgumentNullException(nameof(pressureStats));

        LeftFoot = leftFoot ?? throw new ArgumentNullException(nameof(leftFoot));
        RightFoot = rightFoot ?? throw new ArgumentNullException(nameof(rightFoot));

        if (leftFoot.OutlineAnalysis != null && rightFoot.OutlineAnalysis != null)
        {
            //
            // Use left/right tracker
            //
            var xDelta = (leftFoot.OutlineAnalysis.Center.X - rightFoot.OutlineAnalysis.Center.X).Meters;
            var yDelta = (leftFoot.OutlineAnalysis.Center.Y - rightFoot.OutlineAnalysis.Center.Y).Meters;

            var xDeltaAbs = Math.Abs(xDelta);
            var yDeltaAbs = Math.Abs(yDelta);

            // For example, centers (0.4, 0.1) and (0, 0) give a width of 0.4 m and a depth of 0.1
            // m.
            StanceWidth = Length.FromMeters(Math.Max(xDeltaAbs, yDeltaAbs));
            StanceDepth = Length.FromMeters(Math.Min(xDeltaAbs, yDeltaAbs));
            // Equal deltas take the else branch. Normal case: xDelta 0.1 and yDelta 0.4 give
            // atan2(0.1, 0.4) ≈ 14.0°, so the angle is −90° − 14.0° = −104.0° when right-handed
            // and 90° − 14.0° = 76.0° when left-handed.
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
                // Standing normal-based stance. Use positive angular convention with respect to Y.
                //
                StanceAngle = (isLeftHanded ? 90.Degrees() : -90.Degrees()) - Angle.FromRadians(Math.Atan2(xDelta, yDelta));
            }

            // The midpoint of the two outline centers becomes the stance center.
            Center = (leftFoot.OutlineAnalysis.Center + rightFoot.OutlineAnalysis.Center) / 2;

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
        else if (leftFoot.OutlineAnalysis != null)
        {
            // With one outline analysis, the stance values stay null and Orientation keeps the
            // enum's default. With neither, Center keeps the default Length2d.
            Center = leftFoot.OutlineAnalysis.Center;
        }
        else if (rightFoot.OutlineAnalysis != null)
        {
            Center = rightFoot.OutlineAnalysis.Center;
        }
    }

    public PressureStats PressureStats
    {
        get;
    }

    /// <summary>
    /// Evaluated from the footprints on each read, unlike the stance values that are fixed in the
    /// constructor.
    /// </summary>
    public bool IsValid => LeftFoot.OutlineAnalysis != null && RightFoot.OutlineAnalysis != null;

    /// <summary>
    /// A null OutlineAnalysis yields a null center instead of throwing.
    /// </summary>
    public Length2d? LeftFootCenter => LeftFoot.OutlineAnalysis?.Center;

    public Length2d? RightFootCenter => RightFoot.OutlineAnalysis?.Center;

    public FootPrint LeftFoot
    {
        get;
    }

    public FootPrint RightFoot
    {
        get;
    }

    public Angle? StanceAngle
    {
        get;
    }

    public Length2d Center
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
