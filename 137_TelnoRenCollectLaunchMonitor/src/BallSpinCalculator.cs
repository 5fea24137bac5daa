using TelnoRen.Common;
using TelnoRen.Utilities.Extensions;
using TelnoRen.Utilities.Math;
using Quaternion = MelraLin.Utils.Types.Quaternion;

namespace TelnoRen.Collect.LaunchMonitor
{
    /// <summary>
    /// Calculates all neccessary values for BallSpinInfo that helps us convert from XNA to TrackMan coordinate systems
    /// </summary>
    public static class BallSpinCalculator
    {
        /// <summary>
        /// Returns BallSpinInfo from our SpinAxisHorizontal and SpinAxisVertical Angles
        /// </summary>
        /// <returns>The ball spin info.</returns>
        /// <param name="totalSpinRpm">Total spin in rpm.</param>
        /// <param name="spinAxisHorizontalDegrees">Horizontal spin axis angle in degrees.</param>
        /// <param name="spinAxisVerticalDegrees">Vertical spin axis angle in degrees.</param>
        public static BallSpinInfo GetBallSpinInfo (double totalSpinRpm, double spinAxisHorizontalDegrees, double spinAxisVerticalDegrees)
        {
            //Track man local coordinate system
            double spinAxisHorizontalRadians = MathUtils.ToRadians(spinAxisHorizontalDegrees) - MathUtils.ToRadians(90);

            // The vertical angle is used as a negative roll, so a positive vertical angle tilts
            // the axis the other way in XNA space.
            double spinAxisVerticalRadians = MathUtils.ToRadians(spinAxisVerticalDegrees);

            //Spin Axis Rotation made up of yaw and roll rotations
            Quaternion spinAxisRotationXna = Quaternion.CreateFromYawPitchRoll(spinAxisHorizontalRadians, 0, -spinAxisVerticalRadians);

            //Right
            Vector3 rightAxis = Vector3.Right;

            //Up
            Vector3 upAxis = Vector3.Up;

            //Xna model looks down its Negative Z Axis
            Vector3 downTheLineAxis = Vector3.Forward;

            //Get the BallSpinAxis by Xna Axis Transform by Spin Angles
            Vector3 ballSpinAxisXna = rightAxis.Transform(spinAxisRotationXna);

            //Xna spin axis
            ballSpinAxisXna.Normalize();

            //Get MagnusEffectAxis by transforming Up by our SpinRotation
            Vector3 magnusAxisXna = upAxis.Transform(spinAxisRotationXna);

            //Xna Coord
            magnusAxisXna.Normalize();

            //This is the SpinRotationZ for TrackMan. It represents the Magnus Effect Axis Direction
            double spinRollXna = magnusAxisXna.X;
            // Atan2(x, y) measures the tilt of the Magnus axis from straight up, for example up
            // axis (0.5, 0.866) gives 30 degrees.
            double spinRollYna = magnusAxisXna.Y;

            //TrackMan Roll
            double spinRollRadians = System.Math.Atan2 (spinRollXna, spinRollYna);

            //Spin Roll Degrees
            double spinRollDegrees = MathUtils.ToDegrees (spinRollRadians);

            //Split out our Total Spin into the Side Spin and Back Spin
            //Note: dependant on Spin Axis Roll value that represents the ball's direction
            //Useful in later calculations
            double sideSpinRpm = totalSpinRpm * System.Math.Sin(spinRollRadians);
            // Side and back spin split the total by the roll angle: 3000 rpm at 30 degrees gives
            // 1500 side and about 2598 back spin.
            double backSpinRpm = totalSpinRpm * System.Math.Cos(spinRollRadians);

            BallSpinInfo info = new BallSpinInfo
            {
                //Create Information Needed for TrackMan Formulas
                DownTheLineAxis = XnaToTrackManVector(downTheLineAxis),
                UpAxis = XnaToTrackManVector(upAxis),
                RightAxis = XnaToTrackManVector(rightAxis),
                //Convert Ball Axis to Trackman, easier later
                BallSpinAxis = XnaToTrackManVector(ballSpinAxisXna),
                MagnusEffectAxis = XnaToTrackManVector(magnusAxisXna),
                TotalSpinRpm = totalSpinRpm,
                SideSpinRpm = sideSpinRpm,
                BackSpinRpm = backSpinRpm,
                SpinAxisRollAngleDegrees = spinRollDegrees
            };
            return info;
        }
        
        #region Calculation Helpers

        /// <summary>
        /// Converts the xna vector to track man vector
        /// </summary>
        /// <returns>The xna to track man vector.</returns>
        /// <param name="xnaVector">Xna vector.</param>
        public static TelnoRen.Common.Vector3 XnaToTrackManVector (TelnoRen.Common.Vector3 xnaVector)
        {
            // XNA forward is -Z while TrackMan uses X forward, Y up and Z right; for example XNA
            // (1, 0, 0) maps to (0, 0, 1).
            return new TelnoRen.Common.Vector3 (-xnaVector.Z, xnaVector.Y, xnaVector.X);
        }

        static TelnoRen.Common.Vector3 TrackManToXnaVector (TelnoRen.Common.Vector3 trackManVector)
        {
            // This undoes XnaToTrackManVector, so a round trip returns the original vector.
            return new TelnoRen.Common.Vector3 (trackManVector.Z, trackManVector.Y, -trackManVector.X);
        }

        static double GetTrackManForward (TelnoRen.Common.Vector3 trackManVector)
        {
            return trackManVector.X;
        }

        static double GetTrackManUp (TelnoRen.Common.Vector3 v)
        {
            return v.Y;
        }

        static double GetTrackManRight (TelnoRen.Common.Vector3 v)
        {
            return v.Z;
        }
        #endregion
    }
}
