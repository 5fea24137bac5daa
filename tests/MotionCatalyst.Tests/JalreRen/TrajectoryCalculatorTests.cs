/*
 * Checks the flight path that TrajectoryCalculator.GetTrajectoryData returns for one set of launch
 * inputs: the height rises and then falls, point times step by 1/120 second, and side spins of
 * opposite sign end the flight on opposite sides.
 */
using JalreRen;
using Xunit;

namespace MotionCatalyst.Tests.JalreRen
{
    public class TrajectoryCalculatorTests
    {
        // Each point is { time, downrange yards, height feet, side yards, 0 }.
        [Fact]
        public void Ball_flight_rises_and_comes_down_downrange()
        {
            var points = new TrajectoryCalculator().GetTrajectoryData(95, 21, 0, 4151, -300);

            var apex = points.Max(p => p[2]);
            Assert.True(apex > 20);
            Assert.True(points[^1][2] < apex);
            Assert.True(points[^1][1] > 100);
            Assert.True(points[^1][0] > points[0][0]);
        }

        [Fact]
        public void Point_times_advance_one_integration_step_of_1_120_second()
        {
            var points = new TrajectoryCalculator().GetTrajectoryData(95, 21, 0, 4151, -300);

            Assert.Equal(1 / 120.0, points[1][0] - points[0][0], 6);
            Assert.InRange(points[^1][0], 1, 10);
        }

        [Fact]
        public void Side_spin_curves_the_flight_to_its_side()
        {
            var left = new TrajectoryCalculator().GetTrajectoryData(95, 21, 0, 4151, -600);
            var right = new TrajectoryCalculator().GetTrajectoryData(95, 21, 0, 4151, 600);

            // Opposite spins must end on opposite sides. The next check rules out both flights
            // ending at zero, which would also pass this sign comparison.
            Assert.True(Math.Sign(left[^1][3]) == -Math.Sign(right[^1][3]));
            Assert.NotEqual(0, right[^1][3]);
        }
    }
}
