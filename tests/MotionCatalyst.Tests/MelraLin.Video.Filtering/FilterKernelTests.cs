using MelraLin.Video.Filtering.Kernels;
using Xunit;

namespace MotionCatalyst.Tests.Video.Filtering
{
    /// <summary>
    /// The blur kernels the GPU blur passes are built from: binomial (Gaussian) weights given as
    /// one side of a mirrored kernel, the reduced variant and the merged taps for linear sampling.
    /// </summary>
    public sealed class FilterKernelTests
    {
        private static double MirroredSum(FilterKernel1D k) => k.Weights[0] + 2 * k.Weights.Skip(1).Sum();

        [Fact]
        public void Binomial_rows_are_pascals_triangle()
        {
            Assert.Equal([1L, 4, 6, 4, 1], BinomialCofficient.CalculateRow(4));
            Assert.Equal(0, BinomialCofficient.Calculate(3, 5));
        }

        [Theory]
        [InlineData(5, 0, 0, new[] { 6 / 16.0, 4 / 16.0, 1 / 16.0 })]
        // Row 6 widened by one step, then its outermost coefficient dropped on each side and the rest renormalised.
        [InlineData(5, 1, 1, new[] { 20 / 62.0, 15 / 62.0, 6 / 62.0 })]
        public void Gaussian_weights_are_one_side_of_a_binomial_row_summing_to_one(int taps, int expandBy, int reduceBy, double[] expected)
        {
            var kernel = FilterKernelGaussian.Gaussian(taps, expandBy, reduceBy);

            Assert.Equal(expected.Length, kernel.Weights.Length);
            for (var i = 0; i < expected.Length; i++)
            {
                Assert.Equal(expected[i], kernel.Weights[i], 12);
                Assert.Equal(i, kernel.Offsets[i]);
            }

            Assert.Equal(1.0, MirroredSum(kernel), 12);
        }

        [Fact]
        public void A_kernel_without_a_single_centre_tap_is_refused()
        {
            Assert.Throws<ArgumentException>(() => FilterKernelGaussian.Gaussian(4));
        }

        [Fact]
        public void Linear_sampling_merges_neighbouring_taps_at_their_weighted_position()
        {
            var five = FilterKernelGaussian.GaussianLinear(5);
            Assert.Equal([6 / 16.0, 5 / 16.0], five.Weights);
            Assert.Equal(0.0, five.Offsets[0]);
            Assert.Equal(1.2, five.Offsets[1], 12);

            // Seven taps: one centre, one merged pair, and the odd outer tap kept as it is.
            var seven = FilterKernelGaussian.GaussianLinear(7);
            Assert.Equal(3, seven.Weights.Length);
            Assert.Equal(21 / 64.0, seven.Weights[1], 12);
            Assert.Equal(27 / 21.0, seven.Offsets[1], 12);
            Assert.Equal((1 / 64.0, 3.0), (seven.Weights[2], seven.Offsets[2]));
            Assert.Equal(1.0, MirroredSum(seven), 12);
        }
    }
}
