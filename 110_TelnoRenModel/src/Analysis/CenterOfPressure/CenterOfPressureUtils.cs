/*
 * Turns a center-of-pressure position, or force and pressure totals, into a Ratio2 pair made of a
 * left-right share and a heel-toe share, each built as a decimal fraction. Every heel-toe value
 * comes from GetHeelToeDistribution, which measures the CoP's Y offset from a stance or foot
 * center. Foot-center cases go through GetStanceDistribution, which picks the two-foot,
 * single-foot or null result by which centers are present. The class is static and keeps no state
 * between calls.
 */
using MelraLin.MotionCatalyst.DomainModel;
using MelraLin.MotionCatalyst.DomainModel.Analysis.FootPrints;
using MelraLin.MotionCatalyst.DomainModel.Collect.ForcePlate;
using MelraLin.MotionCatalyst.DomainModel.Types;
using MelraLin.Utils.Math;
using System;

namespace TelnoRen.Model.Analysis.CenterOfPressure;

public static class CenterOfPressureUtils {
    /// <summary>
    /// Half of this length sets the heel end of the heel-toe range, so 0.2 m puts it at -0.1 m from
    /// the center.
    /// </summary>
    private const double AverageFootLengthMeters = 0.2;
    /// <summary>
    /// Toe end of the heel-toe range; together with the heel end it spans -0.1 m to +0.1 m around
    /// the center.
    /// </summary>
    private const double MaxHeelToeCopMeters = 0.1;

    public static Ratio2? GetCopDistribution(double leftFootPressureSum, double rightFootPressureSum) {
        // Pressure sums carry no front-back information, so the heel-toe share is fixed at 0.5.
        var eqBalance = UnitsNet.Ratio.FromDecimalFractions(0.5);

        var leftRightDistribution = GetLeftRightDistribution(leftFootPressureSum, rightFootPressureSum);
        // A combined sum under 0.001 gives null from the left-right step, and that makes the whole
        // result null.
        if (!leftRightDistribution.HasValue) {
            return null;
        }

        return new Ratio2(leftRightDistribution.Value, eqBalance);
    }

    public static Ratio2? GetCopDistribution(
        IStanceSample stance,
        Length2d? copPosition)
    {
        // A missing CoP gives a zero-zero pair rather than null, and it is checked before the
        // stance, so an invalid stance does not throw when there is no CoP.
        if (copPosition == null)
        {
            return new Ratio2(
                UnitsNet.Ratio.Zero,
                UnitsNet.Ratio.Zero);
        }

        if (!stance.IsValid)
        {
            throw new ArgumentException("Value should be valid.", nameof(stance));
        }

        return GetStanceDistribution(copPosition.Value, stance.LeftFootCenter, stance.RightFootCenter);
    }

    public static Ratio2? GetDualForcePlateDistribution(
        IStanceSample? stance,
        Length2d copPosition,
        ForceSample forcesFront,
        ForceSample forcesBack)
    {
        // Without a stance, heel-toe is measured from the point 50 cm, 50 cm.
        var center = stance?.Center ?? Length2d.FromCentimeters(50, 50);
        var heelToeDistribution = GetHeelToeDistribution(copPosition, center);

        // Front or back Fz under 0.001 kgf, negative readings included, counts as zero.
        var fzf = forcesFront.Fz.KilogramsForce < 0.001
            ? UnitsNet.Force.Zero
            : forcesFront.Fz;
        
        var fzb = forcesBack.Fz.KilogramsForce < 0.001
            ? UnitsNet.Force.Zero
            : forcesBack.Fz;
        
        var fzSum = fzf + fzb;
        // in Kilograms, not percent
        if (fzSum.KilogramsForce < 0.001)
        {
            return null;
        }

        // A total at or below the minimum person weight is treated as nobody on the plates; the
        // kgf value is compared with that weight's kilogram value.
        if (fzSum.KilogramsForce <= PersonWeightConstants.MinimumPersonWeight.Kilograms) {
            return null;
        }

        // The left-right share is the front plate's part of the total vertical force; for example
        // 40 kgf front and 20 kgf back give 40/60, about 0.67.
        var leftRightDistribution = UnitsNet.Ratio.FromDecimalFractions(fzf / fzSum);
        return new Ratio2(leftRightDistribution, heelToeDistribution);
    }

    public static Ratio2? GetCopDistributionFromCopVsStance(Length2d copPosition, Length2d? leftFootCenter, Length2d? rightFootCenter) {
        // With both centers this builds the same two ratios as GetCopDistributionFromFeet;
        // otherwise GetStanceDistribution covers the single-foot and no-foot cases.
        if (leftFootCenter.HasValue && rightFootCenter.HasValue) {    
            var leftRightDistribution = UnitsNet.Ratio.FromDecimalFractions(MathUtils.Lerp(
                copPosition.X.Meters, 
                rightFootCenter.Value.X.Meters, 
                leftFootCenter.Value.X.Meters, 
                0, 1));
            
            var stanceCenter = (leftFootCenter.Value + rightFootCenter.Value) / 2;
            var heelToeDistribution = GetHeelToeDistribution(copPosition, stanceCenter);

            return new Ratio2(leftRightDistribution, heelToeDistribution);
        }
        
        return GetStanceDistribution(copPosition, leftFootCenter, rightFootCenter);
    }

    private enum Foot
    {
        Left,
        Right
    }

    private static Ratio2? GetCopDistributionFromFeet(
        Length2d copPosition,
        Length2d leftFootCenter,
        Length2d rightFootCenter)
    {
        // The call pairs the right foot's X with 0 and the left foot's X with 1, so the share
        // rises as the CoP moves toward the left foot.
        var leftRightDistribution = UnitsNet.Ratio.FromDecimalFractions(MathUtils.Lerp(
            copPosition.X.Meters,
            rightFootCenter.X.Meters,
            leftFootCenter.X.Meters,
            0,
            1));

        var stanceCenter = (leftFootCenter + rightFootCenter) / 2;
        var heelToeDistribution = GetHeelToeDistribution(copPosition, stanceCenter);

        return new Ratio2(leftRightDistribution, heelToeDistribution);
    }

    private static Ratio2 GetCopDistributionFromSingleFoot(
        Length2d footCenter,
        Length2d copPosition,
        Foot foot)
        
    {
        var heelToeDistribution = GetHeelToeDistribution(copPosition, footCenter);

        // With only one foot known, the whole share goes to it: 1 for left and 0 for right, the
        // same ends the two-foot mapping gives each foot.
        var leftRightDistribution = foot == Foot.Left
            ? UnitsNet.Ratio.FromDecimalFractions(1)
            : UnitsNet.Ratio.FromDecimalFractions(0);
        
        return new Ratio2(leftRightDistribution, heelToeDistribution);
    }

    private static UnitsNet.Ratio GetHeelToeDistribution(Length2d copPosition, Length2d stanceCenter)
    { 
        var maxHeelToeCop = MaxHeelToeCopMeters;
        var minHeelToeCop = -(AverageFootLengthMeters / 2);

        // Only the Y part of the offset is used; -0.1 m pairs with 0 and +0.1 m with 1, so a zero
        // offset lies halfway between the input ends.
        var copYOffset = copPosition - stanceCenter;
        var heelToeDistribution = UnitsNet.Ratio.FromDecimalFractions(MathUtils.Lerp(
            copYOffset.Y.Meters,
            minHeelToeCop,
            maxHeelToeCop,
            0,
            1));

        return heelToeDistribution;

    }
    
    private static UnitsNet.Ratio? GetLeftRightDistribution(double leftFootPressureSum, double rightFootPressureSum) {
        var sum = leftFootPressureSum + rightFootPressureSum;
        // A sum under 0.001, including a negative one, gives null instead of a division by a
        // near-zero total; otherwise, for example, 30 and 10 give 30/40 = 0.75.
        if (sum < 0.001)
        {
            return null;
        }
        var leftRightDistribution = UnitsNet.Ratio.FromDecimalFractions(leftFootPressureSum / sum);
        return leftRightDistribution;

    }
    
    private static Ratio2? GetStanceDistribution(Length2d copPosition,
        Length2d? leftFootCenter,
        Length2d? rightFootCenter)
    {
        // The order matters: both feet first, then the left foot alone, then the right foot alone;
        // with neither center the result is null.
        if (leftFootCenter.HasValue && rightFootCenter.HasValue)
        {
            return GetCopDistributionFromFeet(copPosition, leftFootCenter.Value, rightFootCenter.Value);
        }

        if (leftFootCenter.HasValue)
        {
            return GetCopDistributionFromSingleFoot(leftFootCenter.Value, copPosition, Foot.Left);
        }

        if (rightFootCenter.HasValue)
        {
            return GetCopDistributionFromSingleFoot(rightFootCenter.Value, copPosition, Foot.Right);
        }

        return null;
    }
}
