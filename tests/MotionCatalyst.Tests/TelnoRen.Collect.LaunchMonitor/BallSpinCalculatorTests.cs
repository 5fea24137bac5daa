using TelnoRen.Collect.LaunchMonitor;
using TelnoRen.Common;
using Xunit;

namespace MotionCatalyst.Tests.CollectLaunchMonitor
{
    /// <summary>
    /// Ball spin from the launch monitor's spin axis angles: the total spin is split into side and back spin by the
    /// roll of the spin axis, and the axes are handed over in TrackMan coordinates (X forward, Y up, Z right).
    /// </summary>
    public sealed class BallSpinCalculatorTests
    {
        [Theory]
        [InlineData(0.0)]
        [InlineData(30.0)]
        [InlineData(-45.0)]
        public void Side_and_back_spin_split_the_total_by_the_roll_of_the_spin_axis(double verticalAxisDegrees)
        {
            // A horizontal axis angle of 90 degrees cancels the calculator's -90 degree yaw, so the vertical angle is the
            // whole roll.
            var info = BallSpinCalculator.GetBallSpinInfo(3000, 90, verticalAxisDegrees);

            Assert.Equal(verticalAxisDegrees, info.SpinAxisRollAngleDegrees, 6);
            Assert.Equal(3000 * Math.Sin(verticalAxisDegrees * Math.PI / 180), info.SideSpinRpm, 6);
            Assert.Equal(3000 * Math.Cos(verticalAxisDegrees * Math.PI / 180), info.BackSpinRpm, 6);
            Assert.Equal(3000, info.TotalSpinRpm);
        }

        [Fact]
        public void Reference_axes_are_given_in_trackman_coordinates()
        {
            var info = BallSpinCalculator.GetBallSpinInfo(3000, 0, 0);

            AssertVector(1, 0, 0, info.DownTheLineAxis);
            AssertVector(0, 1, 0, info.UpAxis);
            AssertVector(0, 0, 1, info.RightAxis);
        }

        [Fact]
        public void An_xna_vector_maps_to_trackman_forward_up_right()
        {
            // XNA looks down -Z: XNA (x, y, z) is TrackMan (-z, y, x).
            AssertVector(-3, 2, 1, BallSpinCalculator.XnaToTrackManVector(new Vector3(1, 2, 3)));
        }

        private static void AssertVector(double x, double y, double z, Vector3 v)
        {
            Assert.Equal(x, v.X, 9);
            Assert.Equal(y, v.Y, 9);
            Assert.Equal(z, v.Z, 9);
        }
    }
}
