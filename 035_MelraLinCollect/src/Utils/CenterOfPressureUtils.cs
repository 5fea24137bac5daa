/*
 * Static helpers that express a centre of pressure as a pair of ratios: a side-to-side share
 * (front-back when two force plates are used) and a heel-toe share. The side share comes from the
 * foot pressure sums, from the X position of the centre of pressure between the two foot centres,
 * or from the front plate's share of vertical force. The heel-toe share comes from the Y offset of
 * the centre of pressure from a centre point, mapped across plus or minus half an average foot
 * length. The public entry points return null when they lack the data: no pressure, too little
 * force, or no foot centre.
 */
using System;
using System.Diagnostics.CodeAnalysis;
using MelraLin.MotionCatalyst.DomainModel;
using MelraLin.MotionCatalyst.DomainModel.Analysis.FootPrints;
using MelraLin.MotionCatalyst.DomainModel.Collect.ForcePlate;
using MelraLin.MotionCatalyst.DomainModel.Types;
using MelraLin.Utils.Math;
using UnitsNet;

namespace MelraLin.Collect.Utils
{
    public static class CenterOfPressureUtils
    {
        private enum Foot
        {
            Left,
            Right
        }

        #region Constants
        private const double AverageFootLengthMeters = 0.2;
        /// <summary>
        /// Half of the 0.2 m average foot length, so 0.1 m; a Y offset of -0.1 m maps to 0, zero
        /// offset to 0.5 and +0.1 m to 1.
        /// </summary>
        private const double MaxHeelToeCopMeters = AverageFootLengthMeters * 0.5;
        #endregion Constants

        public static Ratio2? GetCopDistribution(double leftFootPressureSum, double rightFootPressureSum)
        {
            // Pressure sums carry no position, so the heel-toe share is fixed at the midpoint.
            Ratio heelToeDistribution = Ratio.FromDecimalFractions(0.5);

            // Null when the two sums together are under 0.001, which also avoids a division by
            // zero.
            Ratio? leftRightDistribution = GetLeftRightDistribution(leftFootPressureSum, rightFootPressureSum);
            if (!leftRightDistribution.HasValue)
            {
                return null;
            }

            return new Ratio2(leftRightDistribution.Value, heelToeDistribution);
        }

        public static Ratio2? GetCopDistribution(IStanceInfo stance, Length2d copPosition)
        {
            if (!stance.IsValid)
            {
                // An invalid stance throws here instead of yielding null.
                throw new ArgumentException("Value should be valid.", nameof(stance));
            }

            return GetStanceDistribution(copPosition, stance.LeftFootCenter, stance.RightFootCenter);
        }

        public static Ratio2? GetDualForcePlateDistribution(IStanceInfo stance, Length2d copPosition, ForceSample forcesFront, ForceSample forcesBack)
        {
            // Without a stance, a fixed centre at 50 cm, 50 cm is used for the heel-toe offset.
            Length2d fpCenter = stance?.Center ?? Length2d.FromCentimeters(50, 50);

            Ratio heelToeDistribution = GetHeelToeDistribution(copPosition, fpCenter);

            // Readings under 0.001 kgf, negatives included, are treated as zero so that they
            // cannot shift the front share.
            Force Fz_Front = (forcesFront.Fz.KilogramsForce < 0.001) ? Force.Zero : forcesFront.Fz;
            Force Fz_Back = (forcesBack.Fz.KilogramsForce < 0.001) ? Force.Zero : forcesBack.Fz;
            Force grossForce = Fz_Front + Fz_Back;

            // Null unless the total force exceeds the minimum person weight, with kilograms-force
            // compared against kilograms.
            if (grossForce.KilogramsForce < 0.001
                || grossForce.KilogramsForce <= MelraLin.MotionCatalyst.DomainModel.PersonWeightConstants.MinimumPersonWeight.Kilograms)
            {
                return null;
            }

            // For example, 30 kgf on the front plate and 50 kgf on the back gives 30 / 80 = 0.375.
            Ratio fbDistribution = Ratio.FromDecimalFractions(Fz_Front / grossForce);

            return new Ratio2(fbDistribution, heelToeDistribution);
        }

        public static Ratio2? GetCopDistributionFromCopVsStance(
            Length2d copPosition,
            Length2d? leftFootCenter,
            Length2d? rightFootCenter)
        {
            // With both feet this matches GetCopDistributionFromFeet; with one foot or none it
            // falls back to the stance helper.
            if (leftFootCenter.HasValue && rightFootCenter.HasValue)
            {
                // The right foot's X maps to 0 and the left foot's X maps to 1, so a centre of
                // pressure midway between them gives 0.5.
                Ratio leftRightDistribution =
                    Ratio.FromDecimalFractions(
                        MathUtils.Lerp(copPosition.X.Meters, rightFootCenter.Value.X.Meters, leftFootCenter.Value.X.Meters, 0.0, 1.0));

                // The midpoint of the two foot centres is the reference for the heel-toe offset.
                var stanceCenter = leftFootCenter.Value + rightFootCenter.Value;
                stanceCenter /= 2.0;

                Ratio heelToeDistribution = GetHeelToeDistribution(copPosition, stanceCenter);

                return new Ratio2(leftRightDistribution, heelToeDistribution);
            }

            return GetStanceDistribution(copPosition, leftFootCenter, rightFootCenter);
        }

        private static Ratio2? GetCopDistributionFromFeet(Length2d copPosition, Length2d leftFootCenter, Length2d rightFootCenter)
        {
            Ratio leftRightDistribution =
                Ratio.FromDecimalFractions(
                    MathUtils.Lerp(copPosition.X.Meters, rightFootCenter.X.Meters, leftFootCenter.X.Meters, 0.0, 1.0));

            Length2d stanceCenter = leftFootCenter + rightFootCenter;
            stanceCenter /= 2.0;

            Ratio heelToeDistribution = GetHeelToeDistribution(copPosition, stanceCenter);

            return new Ratio2(leftRightDistribution, heelToeDistribution);
        }

        private static Ratio2 GetCopDistributionFromSingleFoot(Length2d footCenter, Length2d copPosition, Foot foot)
        {
            Ratio heelToeDistribution = GetHeelToeDistribution(copPosition, footCenter);
            // One foot carries all the weight: 1 for the left foot and 0 for the right, on the
            // same scale as the two-foot side share.
            return new Ratio2(foot == Foot.Left ? Ratio.FromDecimalFractions(1.0) : Ratio.FromDecimalFractions(0.0), heelToeDistribution);
        }

        private static Ratio GetHeelToeDistribution(Length2d copPosition, Length2d stanceCenter)
        {
            // Only the Y component of this offset is used; the X part is ignored.
            Length2d diff = copPosition - stanceCenter;

            Ratio heelToe =
                Ratio.FromDecimalFractions(
                    MathUtils.Lerp(diff.Y.Meters, -MaxHeelToeCopMeters, MaxHeelToeCopMeters, 0.0, 1.0));
            return heelToe;
        }

        private static Ratio? GetLeftRightDistribution(double leftFootPressureSum, double rightFootPressureSum)
        {
            // For example, left 30 and right 10 gives 30 / 40 = 0.75.
            double sum = leftFootPressureSum + rightFootPressureSum;
            if (sum < 0.001)
            {
                return null;
            }

            return Ratio.FromDecimalFractions(leftFootPressureSum / sum);
        }

        private static Ratio2? GetStanceDistribution(Length2d copPosition, Length2d? leftFootCenter, Length2d? rightFootCenter)
        {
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

            // No foot centre at all gives no distribution.
            return null;
        }
    }
}
