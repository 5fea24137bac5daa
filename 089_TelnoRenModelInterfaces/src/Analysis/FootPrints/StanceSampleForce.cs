/*
 * Builds a stance sample from a time and two optional foot centers. When both centers exist, the
 * constructor derives width, depth, angle, midpoint and orientation. When only one exists, that
 * center becomes Center and the stance measures stay null. All values are fixed at construction
 * and exposed through read-only properties.
 */
using System.Runtime.CompilerServices;
using MelraLin.MotionCatalyst.DomainModel.Analysis.FootPrints;
using MelraLin.MotionCatalyst.DomainModel.Types;
using UnitsNet;
using UnitsNet.NumberExtensions.NumberToAngle;

namespace TelnoRen.Model.Interfaces.Analysis.FootPrints;
using StanceOrientation = MelraLin.MotionCatalyst.DomainModel.Analysis.FootPrints.StanceOrientation;

public sealed
    class StanceSampleForce : IStanceSample
{
    public StanceSampleForce(TimeSpan time, Length2d? leftFootCenter, Length2d? rightFootCenter, bool isLeftHanded)
    {
        Time = time;
        // For left-handed subjects the two centers are swapped before anything is stored, so every
        // later value uses the swapped sides.
        if (isLeftHanded)
        {
            (rightFootCenter, leftFootCenter) = (leftFootCenter, rightFootCenter);
        }

        LeftFootCenter = leftFootCenter;
        RightFootCenter = rightFootCenter;
        if (LeftFootCenter.HasValue && RightFootCenter.HasValue)
        {
            // The differences are taken as left minus right, in meters, and their signs feed the
            // angle below.
            var dx = leftFootCenter.Value.X!.Meters - rightFootCenter.Value.X!.Meters;
            var dy = leftFootCenter.Value.Y!.Meters - rightFootCenter.Value.Y!.Meters;

            var absdy = Math.Abs(dy);
            var absdx = Math.Abs(dx);

            // Width is the larger axis offset and depth the smaller, so the feet's layout decides
            // which axis counts as width. For example, dx 0.4 and dy -0.1 give a width of 0.4 m
            // and a depth of 0.1 m.
            StanceWidth = Length.FromMeters(Math.Max(absdx, absdy));
            StanceDepth = Length.FromMeters(Math.Min(absdx, absdy));
            // The angle is measured from the dominant axis. With dx 0.4 and dy -0.1, atan2(dy, dx)
            // is about -14 degrees. Equal offsets take the else branch, which gives 90 degrees
            // minus atan2(dx, dy).
            if (absdx > absdy)
            {
                StanceAngle = Angle.FromRadians(Math.Atan2(dy, dx));
            }
            else
            {
                StanceAngle = 90.Degrees() - Angle.FromRadians(Math.Atan2(dx, dy));
            }

            // Center is the midpoint of the two foot centers.
            Center = (leftFootCenter.Value + rightFootCenter.Value) / 2d;
            // Orientation compares StanceDepth with NeutralDepthTolerance: Back below its
            // negative, Front above it and Neutral otherwise.
            if (StanceDepth < -StanceSampleConstants.NeutralDepthTolerance)
            {
                Orientation = StanceOrientation.Back;
            }
            else
            {
                Orientation = StanceDepth > StanceSampleConstants.NeutralDepthTolerance ? StanceOrientation.Front : StanceOrientation.Neutral;
            }

            return;
        }

        // With only one center, that center becomes Center, while angle, width and depth stay null
        // and Orientation keeps its default. With neither center, Center also stays default.
        if (leftFootCenter.HasValue)
        {
            Center = leftFootCenter.Value;
            return;
        }

        if (rightFootCenter.HasValue)
        {
            Center = rightFootCenter.Value;
        }
    }

    public Length2d Center { get; }
    /// <summary>
    /// A sample is valid when at least one foot center is present.
    /// </summary>
    public bool IsValid => LeftFootCenter != null || RightFootCenter != null;

    public Length2d? LeftFootCenter { get; }

    public Length2d? RightFootCenter { get; }

    public Angle? StanceAngle { get; }

    public Length? StanceDepth { get; }

    public Length? StanceWidth { get; }
    public TimeSpan Time { get; }
    public StanceOrientation Orientation { get; }
}
