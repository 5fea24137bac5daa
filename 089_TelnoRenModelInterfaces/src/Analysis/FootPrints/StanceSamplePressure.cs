/*
 * Builds a stance sample from two footprints and the overall pressure statistics. After an
 * optional left-handed swap, each foot's center of pressure feeds the same width, depth and angle
 * calculation that the force sample uses. Center, however, comes from the overall statistics
 * rather than the midpoint. Validity depends on the outline analyses, not on the centers.
 */
using System.Runtime.CompilerServices;
using MelraLin.MotionCatalyst.DomainModel.Analysis.FootPrints;
using MelraLin.MotionCatalyst.DomainModel.Types;
using UnitsNet;
using UnitsNet.NumberExtensions.NumberToAngle;

namespace TelnoRen.Model.Interfaces.Analysis.FootPrints;
using StanceOrientation = MelraLin.MotionCatalyst.DomainModel.Analysis.FootPrints.StanceOrientation;

public sealed class
    StanceSamplePressure : IStanceSample
{
    public StanceSamplePressure(TimeSpan time, FootPrint leftFoot, FootPrint rightFoot, PressureStats pressureStats, bool isLeftHanded)
    {
        Time = time;
        // The stats are null-checked first, and the feet only after the swap, so for left-handed
        // subjects the exception names the swapped parameter.
        PressureStats = pressureStats ?? throw new ArgumentNullException(nameof(pressureStats));
        if (isLeftHanded)
        {
            (rightFoot, leftFoot) = (leftFoot, rightFoot);
        }

        LeftFoot = leftFoot ?? throw new ArgumentNullException(nameof(leftFoot));
        RightFoot = rightFoot ?? throw new ArgumentNullException(nameof(rightFoot));

        // A foot without stats gives a null center, which sends the constructor to the single-foot
        // branches below.
        var leftCenter = leftFoot.PressureStats?.CenterOfPressure;
        var rightCenter = rightFoot.PressureStats?.CenterOfPressure;
        LeftFootCenter = leftCenter;
        RightFootCenter = rightCenter;

        if (leftCenter.HasValue && rightCenter.HasValue)
        {
            // The differences are taken as left minus right, in meters; width takes the larger
            // absolute offset and depth the smaller.
            var dx = leftCenter.Value.X!.Meters - rightCenter.Value.X!.Meters;
            var dy = leftCenter.Value.Y!.Meters - rightCenter.Value.Y!.Meters;

            var absdy = Math.Abs(dy);
            var absdx = Math.Abs(dx);

            StanceWidth = Length.FromMeters(Math.Max(absdx, absdy));
            StanceDepth = Length.FromMeters(Math.Min(absdx, absdy));
            // The angle matches the force sample except when the Y offset dominates, where the
            // result is subtracted from -90 degrees instead of 90. For example, dx 0.1 and dy 0.4
            // give about -104 degrees.
            if (absdx > absdy)
            {
                StanceAngle = Angle.FromRadians(Math.Atan2(dy, dx));
            }
            else
            {
                StanceAngle = -90.Degrees() - Angle.FromRadians(Math.Atan2(dx, dy));
            }

            // Center uses the overall center of pressure, not the average of the two foot centers.
            Center = PressureStats.CenterOfPressure;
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

        // With only one foot center, that center becomes Center, and angle, width, depth and
        // orientation keep their defaults.
        if (leftCenter.HasValue)
        {
            Center = leftCenter.Value;
            return;
        }

        if (rightCenter.HasValue)
        {
            Center = rightCenter.Value;
        }
    }

    public PressureStats? PressureStats { get; }
    /// <summary>
    /// Validity checks the outline analyses, so a sample can be valid with no foot centers, or
    /// invalid with both.
    /// </summary>
    public bool IsValid => LeftFoot.OutlineAnalysis != null || RightFoot.OutlineAnalysis != null;

    public Length2d? LeftFootCenter { get; }
    public Length2d? RightFootCenter { get; }

    public FootPrint LeftFoot { get; }
    public FootPrint RightFoot { get; }

    public Angle? StanceAngle { get; }

    public Length2d Center { get; }

    public Length? StanceDepth { get; }

    public Length? StanceWidth { get; }
    public TimeSpan Time { get; }
    public StanceOrientation Orientation { get; }
}
