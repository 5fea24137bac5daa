/*
 * Pins the extension methods that link the PvAPI interop enums tImageFormat and tBayerPattern, and
 * the UniTransform library's E_UNI_BAYER_PATTERN, to the program's pixel formats and colour
 * filters. GetName gives the attribute text for a driver format, GetVideoPixelFormat builds a
 * program format from a tFrame's Format and BayerPattern together, and the filter-to-pattern
 * mappings are checked in both directions. Values with no mapping are handled three ways: GetName
 * throws, a tFrame gets Unknown with no filter, and the four-colour CYGM pattern gives None.
 */
using System;
using TelnoRen.Video.Interfaces;
using TelnoRen.Video.Prosilica.GigE;
using TelnoRen.Video.Prosilica.GigE.Interop;
using Xunit;
using E_UNI_BAYER_PATTERN = TelnoRen.Video.Prosilica.GigE.Interop.UniTransform.E_UNI_BAYER_PATTERN;

namespace MotionCatalyst.Tests.TelnoRenVideoProsilicaGigE
{
    /// <summary>
    /// The mapping between the driver's image formats and Bayer layouts and the program's pixel formats.
    /// </summary>
    public class ProsilicaGigEPixelFormatTests
    {
        [Theory]
        [InlineData(tImageFormat.eFmtMono8, "Mono8")]
        [InlineData(tImageFormat.eFmtBayer16, "Bayer16")]
        [InlineData(tImageFormat.eFmtYuv422, "Yuv422")]
        [InlineData(tImageFormat.eFmtBgra32, "Bgra32")]
        public void Each_driver_format_has_the_name_the_camera_attribute_takes(tImageFormat format, string name)
        {
            // The name is the enum member name without its eFmt prefix, e.g. eFmtMono8 gives
            // "Mono8".
            Assert.Equal(name, format.GetName());
        }

        [Fact]
        public void A_format_outside_the_list_has_no_name()
        {
            // An out-of-range value throws rather than producing some fallback name.
            Assert.Throws<ArgumentOutOfRangeException>(() => ((tImageFormat)99).GetName());
        }

        [Theory]
        [InlineData(tImageFormat.eFmtBayer8, tBayerPattern.eBayerGRBG, VideoPixelFormatEnum.Raw8, VideoColorFilterEnum.Bayer_GRBG)]
        [InlineData(tImageFormat.eFmtBayer16, tBayerPattern.eBayerBGGR, VideoPixelFormatEnum.Raw16, VideoColorFilterEnum.Bayer_BGGR)]
        [InlineData(tImageFormat.eFmtBgr24, tBayerPattern.eBayerGBRG, VideoPixelFormatEnum.BGR24, VideoColorFilterEnum.Bayer_GBRG)]
        // Rgb48 is not in the table: the frame gets the default pixel format and no colour filter.
        [InlineData(tImageFormat.eFmtRgb48, tBayerPattern.eBayerBGGR, VideoPixelFormatEnum.Unknown, VideoColorFilterEnum.None)]
        public void A_frame_gets_the_pixel_format_of_its_driver_format_and_the_filter_of_its_bayer_layout(
            tImageFormat format, tBayerPattern pattern, VideoPixelFormatEnum pixelFormat, VideoColorFilterEnum filter)
        {
            // Only Format and BayerPattern are set; every other field of the frame keeps its
            // default.
            var frame = new tFrame { Format = format, BayerPattern = pattern };

            // In the Bgr24 row the GBRG filter is kept even though the format is not raw, while
            // for Rgb48 the BGGR pattern is dropped together with the format.
            Assert.Equal(VideoPixelFormat.FromEnum(pixelFormat, filter), frame.GetVideoPixelFormat());
        }

        [Theory]
        [InlineData(VideoColorFilterEnum.Bayer_RGGB, E_UNI_BAYER_PATTERN.E_BP_RGGB)]
        [InlineData(VideoColorFilterEnum.Bayer_GBRG, E_UNI_BAYER_PATTERN.E_BP_GBRG)]
        [InlineData(VideoColorFilterEnum.None, E_UNI_BAYER_PATTERN.E_BP_NONE)]
        public void Colour_filters_map_to_the_transform_library_patterns_and_back(VideoColorFilterEnum filter, E_UNI_BAYER_PATTERN pattern)
        {
            Assert.Equal(pattern, filter.GetUniTransformBayerPattern());
            // The reverse lookup must give back the original filter, so these three pairs map one
            // to one.
            Assert.Equal(filter, pattern.GetVideoColorFilter());
        }

        [Fact]
        public void A_four_colour_transform_pattern_has_no_colour_filter()
        {
            // CYGM has no program filter and gives None instead of throwing.
            Assert.Equal(VideoColorFilterEnum.None, E_UNI_BAYER_PATTERN.E_BP_CYGM.GetVideoColorFilter());
        }
    }
}
