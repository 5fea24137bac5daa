/*
 * Checks the colour matrices from YuvColorMatrix and ColorScience by pushing sample values through
 * them as row vectors with a trailing 1, so the matrix's fourth row adds the range offsets. The
 * tests cover code values of black and white for each range, the luma weight of red for each
 * colour space, an RGB to YUV to RGB round trip for every supported space in both ranges, the
 * contrast and black inputs of the decoder, the white adaptation matrix at 6504 K, and refusal of
 * spaces without luma weights.
 */
using MelraLin.MotionCatalyst.DomainModel.Video;
using MelraLin.Video.Core;
using MelraLin.Video.Filtering.DirectX.Convert;
using MelraLin.Video.Filtering.DirectX.Effects;
using SharpDX;
using Xunit;

namespace MotionCatalyst.Tests.Video.Filtering
{
    /// <summary>
    /// The colour matrices the GPU converters upload: RGB to YUV for the YUV read-back, YUV to RGB for
    /// YUV input, per colour space and code range (row vectors, [R G B 1] * M = [Y U V 1]).
    /// </summary>
    public sealed class YuvColorMatrixTests
    {
        /// <summary>
        /// The fourth component of 1 makes the bottom matrix row act as an offset, which is how
        /// limited range adds its 16/255 to luma and how chroma gets its 128/255 midpoint.
        /// </summary>
        private static Vector4 Apply(Matrix m, float a, float b, float c) => Vector4.Transform(new Vector4(a, b, c, 1f), m);

        [Theory]
        [InlineData(ColorRange.Limited, 16f, 235f)]
        [InlineData(ColorRange.Full, 0f, 255f)]
        public void Black_and_white_get_the_code_values_of_the_range_and_neutral_chroma(ColorRange range, float black, float white)
        {
            var m = YuvColorMatrix.CalculateRgbToYuvMatrix(ImagePixelFormatEnum.NV12, ColorSpace.BT709, range);

            // The matrices work on values from 0 to 1, so multiplying by 255 gives 8-bit code
            // values: for limited range, black is 16 and white 235; for full range, 0 and 255.
            var yuvBlack = Apply(m, 0, 0, 0) * 255f;
            var yuvWhite = Apply(m, 1, 1, 1) * 255f;

            Assert.Equal(black, yuvBlack.X, 3);
            Assert.Equal(white, yuvWhite.X, 3);
            Assert.Equal(128f, yuvWhite.Y, 3);
            Assert.Equal(128f, yuvWhite.Z, 3);
            Assert.Equal(128f, yuvBlack.Z, 3);
        }

        [Theory]
        [InlineData(ColorSpace.BT709, 0.2126f)]
        [InlineData(ColorSpace.SMPTE170M, 0.299f)]
        [InlineData(ColorSpace.BT2020_NCL, 0.2627f)]
        public void Luma_of_pure_red_is_the_red_weight_of_the_colour_space(ColorSpace space, float kr)
        {
            var m = YuvColorMatrix.CalculateRgbToYuvMatrix(ImagePixelFormatEnum.NV12, space, ColorRange.Full);

            // With full range, luma has no scale or offset, so red (1, 0, 0) gives Y = Kr exactly:
            // 0.2126 for BT.709.
            Assert.Equal(kr, Apply(m, 1, 0, 0).X, 4);
        }

        public static TheoryData<ColorSpace, ColorRange> SpacesAndRanges()
        {
            var data = new TheoryData<ColorSpace, ColorRange>();
            // Every space listed in SupportedColorSpaces gets two rows, one for each range, so
            // adding a space to that list brings it into the round trip.
            foreach (var space in YuvColorMatrix.SupportedColorSpaces)
            {
                data.Add(space, ColorRange.Limited);
                data.Add(space, ColorRange.Full);
            }

            return data;
        }

        [Theory]
        [MemberData(nameof(SpacesAndRanges))]
        public void Yuv_to_rgb_undoes_rgb_to_yuv(ColorSpace space, ColorRange range)
        {
            var toYuv = YuvColorMatrix.CalculateRgbToYuvMatrix(ImagePixelFormatEnum.NV12, space, range);
            // A contrast of 1 and a black of 0 leave the decoded values unchanged, so the decoder
            // has to invert the encoder exactly.
            var toRgb = YuvColorMatrix.CalculateYuvToRgbMatrix(new YuvColorMatrix.Input(ImagePixelFormatEnum.NV12, space, range, 1f, 0f));

            // Each channel has a different value, so swapped channels or a wrong chroma weight
            // would fail the four-decimal check.
            var yuv = Apply(toYuv, 0.2f, 0.5f, 0.8f);
            var rgb = Apply(toRgb, yuv.X, yuv.Y, yuv.Z);

            Assert.Equal(0.2f, rgb.X, 4);
            Assert.Equal(0.5f, rgb.Y, 4);
            Assert.Equal(0.8f, rgb.Z, 4);
        }

        [Fact]
        public void Contrast_scales_and_black_lifts_the_decoded_rgb()
        {
            var toYuv = YuvColorMatrix.CalculateRgbToYuvMatrix(ImagePixelFormatEnum.NV12, ColorSpace.BT709, ColorRange.Limited);
            // The decoded RGB comes out as contrast * rgb + black. For R: 0.2 * 2 + 0.1 = 0.5; for
            // G: 0.3 * 2 + 0.1 = 0.7; for B: 0.4 * 2 + 0.1 = 0.9.
            var toRgb = YuvColorMatrix.CalculateYuvToRgbMatrix(new YuvColorMatrix.Input(ImagePixelFormatEnum.NV12, ColorSpace.BT709, ColorRange.Limited, 2f, 0.1f));

            var yuv = Apply(toYuv, 0.2f, 0.3f, 0.4f);
            var rgb = Apply(toRgb, yuv.X, yuv.Y, yuv.Z);

            Assert.Equal(0.5f, rgb.X, 4);
            Assert.Equal(0.7f, rgb.Y, 4);
            Assert.Equal(0.9f, rgb.Z, 4);
        }

        [Theory]
        [InlineData(true)]
        [InlineData(false)]
        public void A_6504_K_white_without_tint_is_already_D65_so_white_adaptation_leaves_colours_unchanged(bool bradford)
        {
            // The three output rows are flattened in row-major order. With or without Bradford,
            // each entry has to match the identity to two decimals.
            ColorScience.BuildAdaptationMatrix(6504f, 0f, bradford, out var row0, out var row1, out var row2);

            var identity = new[] { 1f, 0f, 0f, 0f, 1f, 0f, 0f, 0f, 1f };
            var actual = new[] { row0.X, row0.Y, row0.Z, row1.X, row1.Y, row1.Z, row2.X, row2.Y, row2.Z };
            for (var i = 0; i < identity.Length; i++)
                Assert.Equal(identity[i], actual[i], 2);
        }

        [Theory]
        [InlineData(ColorSpace.RGB)]
        [InlineData(ColorSpace.UNSPECIFIED)]
        public void A_colour_space_without_luma_weights_is_refused(ColorSpace space)
        {
            // RGB and UNSPECIFIED give no red or blue weight to build luma from, so the matrix
            // build throws instead of returning a matrix.
            Assert.Throws<ArgumentOutOfRangeException>(() =>
                YuvColorMatrix.CalculateRgbToYuvMatrix(ImagePixelFormatEnum.NV12, space, ColorRange.Limited));
        }
    }
}
