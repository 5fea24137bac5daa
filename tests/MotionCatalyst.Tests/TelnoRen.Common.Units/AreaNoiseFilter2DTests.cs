using TelnoRen.Common.Units;
using Xunit;

namespace MotionCatalyst.Tests.TelnoRenCommonUnits
{
    public class AreaNoiseFilter2DTests
    {
        // T1 = 100, T2 = 1300, one neighbour at or above T1 needed in a 3 x 3 area.
        private static AreaNoiseFilter2D CreateFilter()
        {
            return new AreaNoiseFilter2D(3, 3, 100, 1300, 1, false);
        }

        [Fact]
        public void Readings_below_T1_are_noise()
        {
            var data = new[,] { { 99, 50 }, { 0, 99 } };
            Assert.Equal(new int[2, 2], CreateFilter().FilterNoise(data));
        }

        [Fact]
        public void A_lone_weak_reading_is_dropped_but_a_strong_one_is_kept()
        {
            var data = new int[5, 5];
            data[0, 0] = 500;
            data[4, 4] = 2000;

            var result = CreateFilter().FilterNoise(data);

            Assert.Equal(0, result[0, 0]);
            Assert.Equal(2000, result[4, 4]);
            Assert.Equal(500, data[0, 0]);
        }

        [Fact]
        public void Weak_readings_with_neighbours_in_the_area_are_kept()
        {
            var data = new int[5, 5];
            data[2, 2] = 500;
            data[3, 3] = 150;
            data[0, 4] = 150;

            var result = CreateFilter().FilterNoise(data);

            Assert.Equal(500, result[2, 2]);
            Assert.Equal(150, result[3, 3]);
            Assert.Equal(0, result[0, 4]);
        }

        [Fact]
        public void Counting_the_centre_cell_keeps_a_lone_reading()
        {
            var data = new int[3, 3];
            data[1, 1] = 500;
            Assert.Equal(500, new AreaNoiseFilter2D(3, 3, 100, 1300, 1, true).FilterNoise(data)[1, 1]);
        }

        [Fact]
        public void Invalid_parameters_leave_the_old_ones()
        {
            var filter = CreateFilter();

            filter.Parameters = new double[] { 2000, 1000, 1 };
            Assert.Equal(new double[] { 100, 1300, 1 }, filter.Parameters);

            filter.Parameters = new double[] { 50, 60, 2 };
            Assert.Equal(new double[] { 50, 60, 2 }, filter.Parameters);
        }
    }
}
