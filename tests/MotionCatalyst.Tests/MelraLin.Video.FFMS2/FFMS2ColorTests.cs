/*
 * Checks ToOurColorRange and ToOurColorSpace, which convert FFMS2's native colour enums into the
 * domain model's ColorRange and ColorSpace. Each defined native value maps to exactly one domain
 * value, and an undefined one throws ArgumentOutOfRangeException instead of being passed through.
 */
using MelraLin.MotionCatalyst.DomainModel.Video;
using MelraLin.Video.FFMS2;
using Xunit;
using static MelraLin.Video.FFMS2.Interop.FFMS2;

namespace MotionCatalyst.Tests.Video.FFMS2
{
    /// <summary>
    /// The colour range and colour space FFMS2 reports for a decoded frame, as the frame's image format.
    /// </summary>
    public sealed class FFMS2ColorTests
    {
        [Theory]
        [InlineData(FFMS_ColorRanges.FFMS_CR_UNSPECIFIED, ColorRange.UNSPECIFIED)]
        [InlineData(FFMS_ColorRanges.FFMS_CR_MPEG, ColorRange.Limited)]
        [InlineData(FFMS_ColorRanges.FFMS_CR_JPEG, ColorRange.Full)]
        public void Colour_ranges_map_to_the_image_format_range(FFMS_ColorRanges ffms, ColorRange expected)
        {
            // MPEG range becomes Limited and JPEG range becomes Full, as the inline rows give.
            Assert.Equal(expected, ffms.ToOurColorRange());
        }

        [Theory]
        [InlineData(FFMS_ColorSpaces.FFMS_CS_RGB, ColorSpace.RGB)]
        [InlineData(FFMS_ColorSpaces.FFMS_CS_BT709, ColorSpace.BT709)]
        [InlineData(FFMS_ColorSpaces.FFMS_CS_UNSPECIFIED, ColorSpace.UNSPECIFIED)]
        [InlineData(FFMS_ColorSpaces.FFMS_CS_FCC, ColorSpace.FCC)]
        [InlineData(FFMS_ColorSpaces.FFMS_CS_BT470BG, ColorSpace.BT470BG)]
        [InlineData(FFMS_ColorSpaces.FFMS_CS_SMPTE170M, ColorSpace.SMPTE170M)]
        [InlineData(FFMS_ColorSpaces.FFMS_CS_SMPTE240M, ColorSpace.SMPTE240M)]
        [InlineData(FFMS_ColorSpaces.FFMS_CS_YCOCG, ColorSpace.YCOCG)]
        [InlineData(FFMS_ColorSpaces.FFMS_CS_BT2020_NCL, ColorSpace.BT2020_NCL)]
        [InlineData(FFMS_ColorSpaces.FFMS_CS_BT2020_CL, ColorSpace.BT2020_CL)]
        public void Colour_spaces_map_to_the_same_matrix(FFMS_ColorSpaces ffms, ColorSpace expected)
        {
            // Same numbering on both sides (the native values skip 3 in both).
            Assert.Equal(expected, ffms.ToOurColorSpace());
            // The int comparison shows that the two enums share numbering for every listed member.
            Assert.Equal((int)ffms, (int)expected);
        }

        [Fact]
        public void Values_the_native_library_does_not_define_are_refused()
        {
            // Neither 7 as a range nor 3 as a space is a defined member, so each conversion throws
            // instead of casting through.
            Assert.Throws<ArgumentOutOfRangeException>(() => ((FFMS_ColorRanges)7).ToOurColorRange());
            Assert.Throws<ArgumentOutOfRangeException>(() => ((FFMS_ColorSpaces)3).ToOurColorSpace());
        }
    }
}
