using MelraLin.Video.Filtering;
using Xunit;

namespace MotionCatalyst.Tests.Video.Filtering
{
    /// <summary>
    /// The CPU white balance estimators the automatic white balance runs on a downscaled BGRA copy of
    /// the frame: gray world / shades of gray, white patch, which pixels count, the gain limits and
    /// the confidence that decides whether a result is used.
    /// </summary>
    public sealed class WhiteBalanceAnalysisTests
    {
        private const int W = 100;
        private const int H = 100;
        private const int Stride = W * 4;

        /// <summary>A BGRA image of one colour, with the first <paramref name="otherCount"/> pixels in another.</summary>
        private static byte[] Image((byte R, byte G, byte B) colour, int otherCount = 0, (byte R, byte G, byte B) other = default)
        {
            var bgra = new byte[Stride * H];
            for (var i = 0; i < W * H; i++)
            {
                var c = i < otherCount ? other : colour;
                bgra[i * 4] = c.B;
                bgra[i * 4 + 1] = c.G;
                bgra[i * 4 + 2] = c.R;
                bgra[i * 4 + 3] = 255;
            }

            return bgra;
        }

        [Theory]
        [InlineData(false)] // sRGB input is linearised with gamma 2.2 first
        [InlineData(true)]
        public void Gray_world_gains_bring_red_and_blue_to_the_green_mean(bool inputIsLinear)
        {
            var result = WhiteBalanceAnalysis.GrayWorldWithConfidence(Image((200, 150, 100)), W, H, Stride, inputIsLinear);

            var exponent = inputIsLinear ? 1.0 : 2.2;
            Assert.Equal(1f, result.GainG);
            Assert.Equal(Math.Pow(150 / 200.0, exponent), result.GainR, 3);
            Assert.Equal(Math.Pow(150 / 100.0, exponent), result.GainB, 3);
        }

        [Fact]
        public void Gains_are_limited_to_half_and_three_times()
        {
            var (gR, gG, gB) = WhiteBalanceAnalysis.GrayWorld(Image((240, 60, 5)), W, H, Stride);

            Assert.Equal(0.5f, gR);
            Assert.Equal(1f, gG);
            Assert.Equal(3f, gB);
        }

        [Theory]
        [InlineData(0, 0, 0)]       // black
        [InlineData(255, 255, 255)] // clipped white
        [InlineData(128, 128, 2)]   // one channel near black is enough to skip the pixel
        public void Without_enough_usable_pixels_the_result_is_neutral_with_no_confidence(byte r, byte g, byte b)
        {
            // 4 % of the pixels are usable; 5 % are needed.
            var image = Image((r, g, b), otherCount: W * H * 4 / 100, other: (200, 150, 100));

            var result = WhiteBalanceAnalysis.ShadesOfGrayWithConfidence(image, W, H, Stride, p: 6);

            Assert.Equal((1f, 1f, 1f, 0f), (result.GainR, result.GainG, result.GainB, result.Confidence));
            Assert.Equal(0.04f, result.ValidPixelRatio, 3);
        }

        [Fact]
        public void Shades_of_gray_with_p_below_one_is_gray_world_and_a_higher_p_weights_the_bright_pixels()
        {
            // Half the pixels are a bright warm grey, half a darker cool one.
            var image = Image((100, 120, 130), otherCount: W * H / 2, other: (180, 150, 140));

            var grayWorld = WhiteBalanceAnalysis.GrayWorld(image, W, H, Stride);

            Assert.Equal(grayWorld, WhiteBalanceAnalysis.ShadesOfGray(image, W, H, Stride, p: 0));
            Assert.NotEqual(grayWorld, WhiteBalanceAnalysis.ShadesOfGray(image, W, H, Stride, p: 6));
        }

        [Fact]
        public void White_patch_takes_the_white_point_from_the_brightest_pixels_only()
        {
            // An orange scene with 1 % white highlights: the highlights say the light is neutral.
            var image = Image((120, 60, 30), otherCount: W * H / 100, other: (240, 240, 240));

            var whitePatch = WhiteBalanceAnalysis.WhitePatchPercentileWithConfidence(image, W, H, Stride, epsilonPercent: 1.0);
            var grayWorld = WhiteBalanceAnalysis.GrayWorldWithConfidence(image, W, H, Stride);

            Assert.Equal((1f, 1f, 1f), (whitePatch.GainR, whitePatch.GainG, whitePatch.GainB));
            Assert.True(grayWorld.GainB > 2f);
        }

        [Fact]
        public void White_patch_on_a_frame_with_no_bright_pixel_is_neutral()
        {
            var result = WhiteBalanceAnalysis.WhitePatchPercentileWithConfidence(Image((3, 3, 3)), W, H, Stride);

            Assert.Equal((1f, 1f, 1f, 0f), (result.GainR, result.GainG, result.GainB, result.Confidence));
        }

        [Theory]
        [InlineData(10, 10, 10, 0.0)]      // too dark: luminance below 1 %
        [InlineData(128, 128, 128, 1.0)]   // bright, neutral, every pixel usable
        [InlineData(200, 150, 100, 0.7937)] // strong cast (channel ratio above 4): cube root of 0.5
        public void Confidence_combines_brightness_usable_pixels_and_how_strong_the_cast_is(byte r, byte g, byte b, double expected)
        {
            var result = WhiteBalanceAnalysis.GrayWorldWithConfidence(Image((r, g, b)), W, H, Stride);

            Assert.Equal(expected, result.Confidence, 3);
        }
    }
}
