/*
 * Maps Pv and UniTransform pixel-format and Bayer-pattern enums to the library's
 * VideoPixelFormatEnum and VideoColorFilterEnum, mostly through static lookup dictionaries.
 * GetVideoPixelFormat combines the two tables: it reads a frame's format and Bayer pattern and
 * builds one VideoPixelFormat. The two Bayer dictionaries share the same four filter values, so a
 * color filter can be moved between the Pv and UniTransform pattern types through
 * VideoColorFilterEnum. GetName is a separate switch that gives a display name.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using TelnoRen.Video.Interfaces;
using TelnoRen.Video.Prosilica.GigE.Interop;
using static TelnoRen.Video.Prosilica.GigE.Interop.UniTransform;

namespace TelnoRen.Video.Prosilica.GigE
{
    public static class ProsilicaGigEPixelFormatHelper
    {
        /// <summary>
        /// Hand-written names rather than enum ToString, so each one drops the "eFmt" prefix, e.g.
        /// eFmtRgb24 gives "Rgb24".
        /// </summary>
        public static string GetName(this tImageFormat imageFormat)
        {
            switch (imageFormat)
            {
                case tImageFormat.eFmtMono8:
                    return "Mono8";
                case tImageFormat.eFmtMono16:
                    return "Mono16";
                case tImageFormat.eFmtBayer8:
                    return "Bayer8";
                case tImageFormat.eFmtBayer16:
                    return "Bayer16";
                case tImageFormat.eFmtRgb24:
                    return "Rgb24";
                case tImageFormat.eFmtRgb48:
                    return "Rgb48";
                case tImageFormat.eFmtYuv411:
                    return "Yuv411";
                case tImageFormat.eFmtYuv422:
                    return "Yuv422";
                case tImageFormat.eFmtYuv444:
                    return "Yuv444";
                case tImageFormat.eFmtBgr24:
                    return "Bgr24";
                case tImageFormat.eFmtRgba32:
                    return "Rgba32";
                case tImageFormat.eFmtBgra32:
                    return "Bgra32";
            }
            // Reached for any value the switch lacks, including numeric values outside the
            // declared members.
            throw new ArgumentOutOfRangeException("imageFormat: " + imageFormat);
        }

        /// <summary>
        /// Both Bayer formats map to the Raw enums; the actual tile order travels separately as
        /// the color filter from the frame's BayerPattern.
        /// </summary>
        public static readonly Dictionary<tImageFormat, VideoPixelFormatEnum> tImageFormat_VideoPixelFormat =
            new Dictionary<tImageFormat, VideoPixelFormatEnum>()
            {
                {tImageFormat.eFmtBayer8, VideoPixelFormatEnum.Raw8},
                {tImageFormat.eFmtBayer16, VideoPixelFormatEnum.Raw16},
                {tImageFormat.eFmtMono8, VideoPixelFormatEnum.Gray8},
                {tImageFormat.eFmtMono16, VideoPixelFormatEnum.Gray16LE},
                {tImageFormat.eFmtRgb24, VideoPixelFormatEnum.RGB24},
                {tImageFormat.eFmtBgr24, VideoPixelFormatEnum.BGR24},
                {tImageFormat.eFmtRgba32, VideoPixelFormatEnum.RGBA32},
                {tImageFormat.eFmtBgra32, VideoPixelFormatEnum.BGRA32},
                {tImageFormat.eFmtYuv411, VideoPixelFormatEnum.YUV411},
                {tImageFormat.eFmtYuv422, VideoPixelFormatEnum.YUV422},
                {tImageFormat.eFmtYuv444, VideoPixelFormatEnum.YUV444},
            };

        /// <summary>
        /// A format missing from the table leaves the pixel enum at its default value from
        /// TryGetValue and the filter at None; VideoPixelFormat.FromEnum still receives both.
        /// </summary>
        public static VideoPixelFormat GetVideoPixelFormat(this tFrame frame)
        {
            VideoPixelFormatEnum videoPixelFormatEnum;
            var videoColorFilterEnum = VideoColorFilterEnum.None;
            if (tImageFormat_VideoPixelFormat.TryGetValue(frame.Format, out videoPixelFormatEnum))
            {
                // The Bayer pattern is read for every mapped format, not only the two Bayer ones,
                // so the result depends on whatever pattern the frame carries.
                videoColorFilterEnum = frame.BayerPattern.GetVideoColorFilter();
            }
            return VideoPixelFormat.FromEnum(videoPixelFormatEnum, videoColorFilterEnum);
        }

        /// <summary>
        /// Only the four real tile orders are listed; any other pattern value falls back to None in
        /// GetVideoColorFilter.
        /// </summary>
        public static readonly Dictionary<tBayerPattern, VideoColorFilterEnum> tBayerPattern_VideoColorFilter =
            new Dictionary<tBayerPattern, VideoColorFilterEnum>()
            {
                {tBayerPattern.eBayerRGGB, VideoColorFilterEnum.Bayer_RGGB},
                {tBayerPattern.eBayerGBRG, VideoColorFilterEnum.Bayer_GBRG},
                {tBayerPattern.eBayerGRBG, VideoColorFilterEnum.Bayer_GRBG},
                {tBayerPattern.eBayerBGGR, VideoColorFilterEnum.Bayer_BGGR},
            };

        /// <summary>
        /// Holds the same four filter values as tBayerPattern_VideoColorFilter, so a filter from a
        /// Pv frame can be turned into a UniTransform pattern.
        /// </summary>
        public static readonly Dictionary<E_UNI_BAYER_PATTERN, VideoColorFilterEnum> UniTransformBayerPattern_VideoColorFilter =
            new Dictionary<E_UNI_BAYER_PATTERN, VideoColorFilterEnum>()
            {
                {E_UNI_BAYER_PATTERN.E_BP_RGGB, VideoColorFilterEnum.Bayer_RGGB},
                {E_UNI_BAYER_PATTERN.E_BP_GBRG, VideoColorFilterEnum.Bayer_GBRG},
                {E_UNI_BAYER_PATTERN.E_BP_GRBG, VideoColorFilterEnum.Bayer_GRBG},
                {E_UNI_BAYER_PATTERN.E_BP_BGGR, VideoColorFilterEnum.Bayer_BGGR},
            };

        /// <summary>
        /// Reverse lookup by linear scan over the values; because each filter appears once, at most
        /// one entry matches.
        /// </summary>
        public static E_UNI_BAYER_PATTERN GetUniTransformBayerPattern(this VideoColorFilterEnum videoColorFilterEnum)
        {
            foreach (var colorFilter in UniTransformBayerPattern_VideoColorFilter.Where(colorFilter => colorFilter.Value == videoColorFilterEnum))
            {
                return colorFilter.Key;
            }
            // None, or any filter outside the four Bayer orders, ends up as E_BP_NONE.
            return E_UNI_BAYER_PATTERN.E_BP_NONE;
        }
        /// <summary>
        /// Forward lookup; E_BP_NONE and any unlisted pattern give None.
        /// </summary>
        public static VideoColorFilterEnum GetVideoColorFilter(this E_UNI_BAYER_PATTERN bayerPattern)
        {
            if (!UniTransformBayerPattern_VideoColorFilter.ContainsKey(bayerPattern))
            {
                return VideoColorFilterEnum.None;
            }
            return UniTransformBayerPattern_VideoColorFilter[bayerPattern];
        }

        /// <summary>
        /// E.g. eBayerGRBG gives Bayer_GRBG; any other value gives None, which is also what
        /// GetVideoPixelFormat stores for non-Bayer frames whose pattern is unlisted.
        /// </summary>
        public static VideoColorFilterEnum GetVideoColorFilter(this tBayerPattern bayerPattern)
        {
            if (!tBayerPattern_VideoColorFilter.ContainsKey(bayerPattern))
            {
                return VideoColorFilterEnum.None;
            }
            return tBayerPattern_VideoColorFilter[bayerPattern];
        }
    }
}
