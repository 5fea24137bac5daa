/*
 * Checks the format tables of the GPU conversion stages through their static members only, so no
 * device is created. Converter info both lists formats (CreateVideoFormats) and tests a single
 * format (CanConvert). Each read-back class filters a requested list against a comparer, and
 * BgraToTensorCompute computes batch sizes. Matching uses the Exact comparer, which counts colour
 * space and range as well as pixel format.
 */
using MelraLin.MotionCatalyst.DomainModel.Video;
using MelraLin.Utils.Types;
using MelraLin.Video.Core;
using MelraLin.Video.Filtering;
using MelraLin.Video.Filtering.DirectX;
using MelraLin.Video.Filtering.DirectX.Convert;
using MelraLin.Video.Filtering.DirectX.Convert.Output;
using Xunit;

namespace MotionCatalyst.Tests.Video.Filtering
{
    /// <summary>
    /// The format rules of the GPU chain that are settled before any device is made: which input
    /// formats the upload converters take, which output formats each read-back path offers, and the
    /// tensor layouts of the batch read-back.
    /// </summary>
    public sealed class ConversionFormatTests
    {
        /// <summary>
        /// Range and space must match too, so a format offered only in limited range does not
        /// satisfy a full-range request.
        /// </summary>
        private static readonly VideoFormatComparer Exact = new(considerColorSpace: true, considerColorRange: true);

        [Fact]
        public void A_converter_lists_every_format_range_and_space_combination_but_accepts_by_pixel_format_alone()
        {
            var formats = ConvertGray.ConvertInfo.CreateVideoFormats().ToList();

            // The listing is the full product of the converter's pixel formats, ranges and spaces:
            // eight entries, all distinct. CanConvert, though, looks only at the pixel format:
            // Gray16 in limited BT2020 is taken, while NV12 is refused whatever its range and
            // space.
            Assert.Equal(4 * 1 * 2, formats.Count);
            Assert.Equal(8, formats.Distinct().Count());
            Assert.True(ConvertGray.ConvertInfo.CanConvert(new ImageFormat(ImagePixelFormatEnum.Gray16, ColorRange.Limited, ColorSpace.BT2020_NCL)));
            Assert.False(ConvertGray.ConvertInfo.CanConvert(new ImageFormat(ImagePixelFormatEnum.NV12, ColorRange.Full, ColorSpace.Smpte170m)));
        }

        [Theory]
        [InlineData(ImagePixelFormatEnum.NV12, true)]
        [InlineData(ImagePixelFormatEnum.NV21, true)]
        [InlineData(ImagePixelFormatEnum.YUV420P, true)]
        [InlineData(ImagePixelFormatEnum.YUV420P10LE, true)]
        [InlineData(ImagePixelFormatEnum.P010Le, true)]
        [InlineData(ImagePixelFormatEnum.YUYV422, true)]
        [InlineData(ImagePixelFormatEnum.UYVY422, true)]
        [InlineData(ImagePixelFormatEnum.Gray8, false)]
        [InlineData(ImagePixelFormatEnum.BGRA32, false)]
        [InlineData(ImagePixelFormatEnum.AV_PIX_FMT_BAYER_RGGB8, false)]
        public void Yuv_input_goes_through_the_yuv_converter_in_both_ranges_and_its_two_colour_spaces(ImagePixelFormatEnum pixelFormat, bool accepted)
        {
            var offered = ConvertYuv.ConvertInfo.CreateVideoFormats().ToList();

            Assert.Equal(accepted, ConvertYuv.ConvertInfo.CanConvert(new ImageFormat(pixelFormat)));
            // Each accepted YUV format is listed four times, once for each of two ranges times two
            // spaces, and refused formats are not listed at all.
            Assert.Equal(accepted ? 4 : 0, offered.Count(f => f.PixelFormat == pixelFormat));
            if (accepted)
            {
                Assert.Contains(new ImageFormat(pixelFormat, ColorRange.Limited, ColorSpace.Bt709), offered);
                Assert.Contains(new ImageFormat(pixelFormat, ColorRange.Full, ColorSpace.Bt2020), offered);
            }
        }

        [Fact]
        public void The_chain_input_formats_are_listed_once_each_and_raw_bayer_only_as_full_range_srgb()
        {
            var supported = EffectFactory.SupportedFormats;

            // No format appears twice in the chain's input list.
            Assert.Equal(supported.Length, supported.Distinct().Count());
            Assert.Contains(new ImageFormat(ImagePixelFormatEnum.NV12, ColorRange.Limited, ColorSpace.Bt709), supported);
            Assert.Contains(new ImageFormat(ImagePixelFormatEnum.AV_PIX_FMT_BAYER_GRBG12LE, ColorRange.Full, ColorSpace.Srgb), supported);
            // 12-bit Bayer appears exactly once, as full-range sRGB.
            Assert.Single(supported, f => f.PixelFormat == ImagePixelFormatEnum.AV_PIX_FMT_BAYER_GRBG12LE);
        }

        /// <summary>
        /// Each row names the single read-back path expected to offer the format; "none" means no
        /// path offers it.
        /// </summary>
        public static TheoryData<ImageFormat, string> ReadBackFormats() => new()
        {
            { new ImageFormat(ImagePixelFormatEnum.NV12, ColorRange.Limited, ColorSpace.BT709), "yuv" },
            { new ImageFormat(ImagePixelFormatEnum.P010LE, ColorRange.Full, ColorSpace.BT2020_NCL), "yuv" },
            // The planar targets come from the (source, target) pairs of the planar read-back.
            { new ImageFormat(ImagePixelFormatEnum.Yuv422P10, ColorRange.Limited, ColorSpace.SMPTE170M), "yuv" },
            { new ImageFormat(ImagePixelFormatEnum.gray8, ColorRange.Jpeg, ColorSpace.Gbr), "gray" },
            { new ImageFormat(ImagePixelFormatEnum.bgr, ColorRange.Jpeg, ColorSpace.Gbr), "bgr" },
            { new ImageFormat(ImagePixelFormatEnum.RGBA32, ColorRange.Full, ColorSpace.BT709), "bgra" },
            { new ImageFormat(ImagePixelFormatEnum.BFLOAT16, ColorRange.Full, ColorSpace.BT709), "tensor" },
            // Limited-range gray and a 12-bit planar target the planar pairs do not list have no GPU read-back.
            { new ImageFormat(ImagePixelFormatEnum.gray8, ColorRange.Limited, ColorSpace.Gbr), "none" },
            { new ImageFormat(ImagePixelFormatEnum.YUV420P12LE, ColorRange.Limited, ColorSpace.BT709), "none" },
        };

        [Theory]
        [MemberData(nameof(ReadBackFormats))]
        public void Each_output_format_is_offered_by_the_read_back_path_made_for_it(ImageFormat format, string path)
        {
            ImageFormat[] requested = [format];
            // All five paths are asked about the one requested format. The YUV path counts as
            // offering it when the format is among the outputs of either its packed or its planar
            // converter.
            var offeredBy = new Dictionary<string, bool>
            {
                // What the YUV read-back offers: its packed and its planar stage.
                ["yuv"] = requested.Intersect(BgraToYuvPacked.ConvertInfo.CreateVideoFormats().Concat(BgraToYuvPlanar.ConvertInfo.CreateVideoFormats()), Exact).Any(),
                ["gray"] = GpuCopyBackGray.FilterAcceptableFormats(requested, Exact).Any(),
                ["bgr"] = GpuCopyBackBGR.FilterAcceptableFormats(requested, Exact).Any(),
                ["bgra"] = GpuCopyBackBGRA.FilterAcceptableFormats(requested, Exact).Any(),
                ["tensor"] = GpuCopyBackTensorBatch.FilterAcceptableFormats(requested, Exact).Any(),
            };

            // Exactly the named path must offer the format, and no other. For "none" the list of
            // offering paths must be empty, so every format here has at most one read-back path.
            Assert.Equal(path == "none" ? [] : [path], offeredBy.Where(p => p.Value).Select(p => p.Key).ToArray());
        }

        [Theory]
        [InlineData(ImagePixelFormatEnum.Float32)]
        [InlineData(ImagePixelFormatEnum.Float16)]
        [InlineData(ImagePixelFormatEnum.U8)]
        public void A_tensor_batch_stacks_its_frames_and_holds_three_colour_planes_per_frame(ImagePixelFormatEnum tensor)
        {
            var frame = new Size(640, 480);

            // The output media type stacks the batch vertically: four 480-row frames give a height
            // of 1920.
            Assert.Equal(new Size(640, 480 * 4), BgraToTensorCompute.GetOutputMediaTypeSize(tensor, frame, 4));
            // The texture holds three colour planes per frame: 480 * 3 * 4 = 5760 rows.
            Assert.Equal(new Size(640, 480 * 3 * 4), BgraToTensorCompute.GetTensorTextureSize(tensor, frame, 4));
        }

        [Fact]
        public void Tensor_sizes_are_refused_for_a_format_that_is_not_a_tensor()
        {
            // BGRA32 is not a tensor format, so no tensor size exists and the call throws
            // ArgumentOutOfRangeException.
            Assert.Throws<ArgumentOutOfRangeException>(() => BgraToTensorCompute.GetTensorTextureSize(ImagePixelFormatEnum.BGRA32, new Size(8, 8), 1));
        }
    }
}
