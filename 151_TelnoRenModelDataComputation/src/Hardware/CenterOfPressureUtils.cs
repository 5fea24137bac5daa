using TelnoRen.Common.Units;
using TelnoRen.Collect.HardwareVersions;
using TelnoRen.Model.Interfaces;
using TelnoRen.Utilities.Math;

namespace TelnoRen.Model.DataComputation.Hardware
{
    /// <summary>
    /// Center of pressure and weight split for a stance, from force plate corner loads or pressure
    /// pad foot prints.
    /// </summary>
    public static class CenterOfPressureUtils
    {
        const double AverageFootLengthMeters = 0.2;
        /// <summary>
        /// Half an average foot length, so a heel/toe shift of ±0.1 m from the stance center spans
        /// the full 0 to 1 fraction.
        /// </summary>
        const double MaxHeelToeCopMeters = AverageFootLengthMeters / 2;

        public static SIDistance2D GetCopFromForcePlateData(bool isLeftHanded, ForcePlateVersion fpVersion, double frontLeftKg, double frontRightKg, double backLeftKg, double backRightKg)
        {
            var sum = frontLeftKg + frontRightKg + backLeftKg + backRightKg;
            // Below 3 kg total the weighted mean is dominated by noise, and a zero sum would
            // divide by zero.
            if (sum < 3.0)
            {
                // assume COP is in center of plate if basically no weight, which happens when plate just starts recording
                return fpVersion.Center;
            }

            SIDistance2D weightedSum;
            // For a left-handed golfer each load is paired with the diagonally opposite corner,
            // mirroring the plate in both axes.
            if (isLeftHanded)
            {
                weightedSum = (frontLeftKg    * fpVersion.BackRightZ) +
                              (frontRightKg   * fpVersion.BackLeftZ) +
                              (backLeftKg     * fpVersion.FrontRightZ) +
                              (backRightKg    * fpVersion.FrontLeftZ);
            }
            else
            {
                weightedSum = (frontLeftKg    * fpVersion.FrontLeftZ) +
                              (frontRightKg   * fpVersion.FrontRightZ) +
                              (backLeftKg     * fpVersion.BackLeftZ) +
                              (backRightKg    * fpVersion.BackRightZ);
            }

            // Weighted mean of corner positions, e.g. 30/10/30/10 kg puts the result a quarter of
            // the way from the left pair to the right pair.
            var res = weightedSum / sum;

            // Clamp to the bounds of the force plate.
            var resMeters = res.Meters;
            // Clamping keeps the result within 0 to the plate dimensions on each axis, even if
            // corner positions or loads push it outside.
            var fpDimsMeters = fpVersion.Dimensions.Meters;
            res.Meters = new System.Windows.Point(
                MathUtils.Clamp(0.0, resMeters.X, fpDimsMeters.X),
                MathUtils.Clamp(0.0, resMeters.Y, fpDimsMeters.Y));

            return res;
        }

        /// <summary>
        /// This function gets the center of pressure for any two arbitrary foot prints based on the actual pressure data
        /// instead of the force plate cop.
        /// </summary>
        /// <param name="copPosition">Center of Pressure</param>
        /// <param name="leftFoot">Foot print on left side of pad</param>
        /// <param name="rightFoot">Foot print on right side of pad</param>
        /// <returns>SIDistribution2 about the line connecting the two foot centers, defining the distribution of weight from the center of two footprints to the cop.</returns>
        public static SIDistribution2? GetCopDistributionFromCopVsStance(SIDistance2D copPosition, IFootPrint leftFoot, IFootPrint rightFoot)
        {
            // Both feet need an analysis to place the cop between them; otherwise a single known
            // foot takes all the weight, or null is returned.
            if (leftFoot != null && leftFoot.Analysis != null &&
                rightFoot != null && rightFoot.Analysis != null)
            {
                // first distribution is right/left which maps to X, 2nd is heel/toe which maps to Y
                var footLeftCenter = leftFoot.Analysis.Center;
                var footRightCenter = rightFoot.Analysis.Center;
                var footCenter = (footLeftCenter + footRightCenter) / 2.0;

                var cop = copPosition.Meters;

                // Lerp maps the right foot center X to 0 and the left foot center X to 1, so a cop
                // midway between the feet gives 0.5.
                var firstFraction = MathUtils.Lerp(
                    cop.X,
                    footRightCenter.Meters.X, // we only map to a fraction of 0, which is the first distribution, so we want the 1st distribution to map to no weight shift in Cop
                    footLeftCenter.Meters.X,  // and the 2nd distribution (1) to a 100% weight shift, which is the very center of the foot
                    0, 1);

                var firstDistribution = SIDistribution.FromFirstFraction(firstFraction);

                // Heel/toe is measured from the midpoint of the two foot centers, not from either
                // foot.
                var secondDistribution = GetHeelToeDistribution(copPosition, footCenter);

                return new SIDistribution2(firstDistribution, secondDistribution);
            }

            return GetStancelessDistribution(copPosition, leftFoot, rightFoot);
        }

        /// <summary>
        /// Gets the distribution about some arbitrary fixed point around a center of pressure.
        /// </summary>
        public static SIDistribution2? GetCopDistribution(IStanceInfo baseStance, SIDistance2D copPosition, double leftFootPressureSum, double rightFootPressureSum)
        {
            // With no base stance the left/right split comes from the pressure sums alone and
            // heel/toe is reported as even.
            if (baseStance == null)
            {
                var secondDist = SIDistribution.Even;
                var firstDist = GetLeftRightDistribution(leftFootPressureSum, rightFootPressureSum);
                if (!firstDist.HasValue)
                {
                    return null;
                }

                return new SIDistribution2(firstDist.Value, secondDist);
            }

            var leftFoot = baseStance.LeftFoot;
            var rightFoot = baseStance.RightFoot;
            if (leftFoot != null && leftFoot.Analysis != null &&
                rightFoot != null && rightFoot.Analysis != null)
            {
                // first distribution is right/left which maps to X, 2nd is heel/toe which maps to Y
                var leftFootCenter = leftFoot.Analysis.Center;
                var rightFootCenter = rightFoot.Analysis.Center;
                // Left/right here comes from pressure sums, not from the cop X as in
                // GetCopDistributionFromCopVsStance; only heel/toe uses the cop.
                return GetCopDistributionFromFeet(copPosition, leftFootCenter, rightFootCenter, leftFootPressureSum, rightFootPressureSum);
            }

            return GetStancelessDistribution(copPosition, leftFoot, rightFoot);
        }

        private static SIDistribution2? GetStancelessDistribution(SIDistance2D copPosition, IFootPrint leftFoot,IFootPrint rightFoot)
        {
            // The left foot is tried first, so when only one foot has an analysis that foot takes
            // 100% of the left/right weight.
            if (leftFoot != null && leftFoot.Analysis != null)
            {
                return GetCopDistributionFromSingleFoot(leftFoot.Analysis.Center, copPosition, Foot.Left);
            }
            
            if (rightFoot != null && rightFoot.Analysis != null)
            {
                return GetCopDistributionFromSingleFoot(rightFoot.Analysis.Center, copPosition, Foot.Right);
            }
            
            return null;
        }

        private static SIDistribution2? GetCopDistributionFromFeet(SIDistance2D copPosition, SIDistance2D leftFootCenter, SIDistance2D rightFootCenter, double leftFootPressureSum, double rightFootPressureSum)
        {
            var footCenter = (leftFootCenter + rightFootCenter) / 2.0;

            var firstDist = GetLeftRightDistribution(leftFootPressureSum, rightFootPressureSum);

            if (!firstDist.HasValue)
            {
                return null;
            }
                
            var secondDist = GetHeelToeDistribution(copPosition, footCenter);
            return new SIDistribution2(firstDist.Value, secondDist);
        }

        private static SIDistribution? GetLeftRightDistribution(double leftFootPressureSum, double rightFootPressureSum)
        {
            var totalPressureSum = leftFootPressureSum + rightFootPressureSum;
            // Returns null rather than dividing by zero when neither foot carries pressure.
            if (totalPressureSum == 0)
            {
                return null;
            }

            // Fraction on the left foot, e.g. 60 and 40 give 0.6.
            var footSumFrac = leftFootPressureSum / totalPressureSum;
            var firstDist = SIDistribution.FromFirstFraction(footSumFrac);
            return firstDist;
        }

        static SIDistribution GetHeelToeDistribution(SIDistance2D copPosition, SIDistance2D stanceCenter)
        {
            var stanceToCop = copPosition - stanceCenter;
            // Cop Y offset from the stance center mapped from -0.1..0.1 m onto 0..1, so a zero
            // offset gives 0.5.
            var secondFraction = MathUtils.Lerp(stanceToCop.Meters.Y, -MaxHeelToeCopMeters, MaxHeelToeCopMeters, 0, 1); // We start in the middle of the foot, which is the 0.5 behind the center, and add a copPosition "lerp" to move it forward or back 50% maximum.
            var secondDist = SIDistribution.FromFirstFraction(secondFraction);
            return secondDist;
        }

        // single foot case, we'll just map everything to that foot.
        private static SIDistribution2 GetCopDistributionFromSingleFoot(SIDistance2D footCenter, SIDistance2D copPosition, Foot foot)
        {
            var secondDist = GetHeelToeDistribution(copPosition, footCenter);
            // Left foot gets fractions (1, 0), right foot (0, 1).
            var firstDist = foot == Foot.Left ? SIDistribution.FromFractions(1.0, 0.0) :
                                                SIDistribution.FromFractions(0.0, 1.0);

            return new SIDistribution2(firstDist, secondDist);
        }
    }
}
