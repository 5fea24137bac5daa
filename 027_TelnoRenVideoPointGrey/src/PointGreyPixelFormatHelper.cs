/*
 * Translates between FlyCapture2 pixel and Bayer tile formats and the program's own
 * VideoPixelFormatEnum and VideoColorFilterEnum. Two dictionaries hold the pairs. The GetProsilica
 * extensions find a native key from a program value by scanning the values. GetVideoColorFilter
 * looks up the other way by key and throws when nothing matches. GetPointGreyVideoPixelFormat
 * combines both lookups to describe a captured fc2Image. Bayer order is kept apart from pixel
 * layout, so a raw frame maps to Raw8 or Raw16 plus a separate color filter.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using TelnoRen.Video.PointGrey.Interop;

namespace TelnoRen.Video.PointGrey
{
    public static class PointGreyPixelFormatHelper
    {
        #region Video Format Mapping Pt Grey

        /// <summary>
        /// No two native formats share a program value, so the reverse scans below find at most one
        /// match; native formats missing here have no program equivalent.
        /// </summary>
        public static readonly Dictionary<fc2PixelFormat, Interfaces.VideoPixelFormatEnum> PixelFormat_VideoPixelFormat = new Dictionary<fc2PixelFormat, Interfaces.VideoPixelFormatEnum>
                                                                                                                        {
                                                                                                                            // mono
                                                                                                                            {fc2PixelFormat.FC2_PIXEL_FORMAT_RAW8,  Interfaces.VideoPixelFormatEnum.Raw8},
                                                                                                                            {fc2PixelFormat.FC2_PIXEL_FORMAT_RAW16, Interfaces.VideoPixelFormatEnum.Raw16},
                                                                                                                            {fc2PixelFormat.FC2_PIXEL_FORMAT_MONO8, Interfaces.VideoPixelFormatEnum.Gray8},
                                                                                                                            {fc2PixelFormat.FC2_PIXEL_FORMAT_MONO16, Interfaces.VideoPixelFormatEnum.Gray16LE},

                                                                                                                            // RGB
                                                                                                                            {fc2PixelFormat.FC2_PIXEL_FORMAT_RGB8, Interfaces.VideoPixelFormatEnum.RGB24},
                                                                                                                            {fc2PixelFormat.FC2_PIXEL_FORMAT_BGR, Interfaces.VideoPixelFormatEnum.BGR24},
                                                                                                                            {fc2PixelFormat.FC2_PIXEL_FORMAT_RGBU, Interfaces.VideoPixelFormatEnum.RGBA32},
                                                                                                                            {fc2PixelFormat.FC2_PIXEL_FORMAT_BGRU, Interfaces.VideoPixelFormatEnum.BGRA32},
                                                                                                                        };

        /// <summary>
        /// Its values are color filters, one for each of the four Bayer orders plus None.
        /// </summary>
        public static readonly Dictionary<fc2BayerTileFormat, Interfaces.VideoColorFilterEnum> BayerTileFormat_VideoPixelFormat = new Dictionary<fc2BayerTileFormat, Interfaces.VideoColorFilterEnum>
                                                                                                                            {
                                                                                                                               {fc2BayerTileFormat.FC2_BT_NONE, Interfaces.VideoColorFilterEnum.None},
                                                                                                                               {fc2BayerTileFormat.FC2_BT_RGGB, Interfaces.VideoColorFilterEnum.Bayer_RGGB},
                                                                                                                               {fc2BayerTileFormat.FC2_BT_GBRG, Interfaces.VideoColorFilterEnum.Bayer_GBRG},
                                                                                                                               {fc2BayerTileFormat.FC2_BT_GRBG, Interfaces.VideoColorFilterEnum.Bayer_GRBG},
                                                                                                                               {fc2BayerTileFormat.FC2_BT_BGGR, Interfaces.VideoColorFilterEnum.Bayer_BGGR}
                                                                                                                            };

        public static fc2PixelFormat GetProsilicaPixelFormat(this Interfaces.VideoPixelFormat format)
        {
            // A linear scan by value. A format with no entry yields default(fc2PixelFormat), the
            // enum's zero value, instead of an error. Example: a format whose PixelFormat is BGR24
            // returns FC2_PIXEL_FORMAT_BGR.
            return PixelFormat_VideoPixelFormat.Where(videoPixelFormat => videoPixelFormat.Value == format.PixelFormat).Select(videoPixelFormat => videoPixelFormat.Key).FirstOrDefault();
        }

        public static fc2BayerTileFormat GetProsilicaBayerFormat(this Interfaces.VideoColorFilterEnum videoColorFilterEnum)
        {
            // The same reverse scan for color filters: Bayer_GRBG returns FC2_BT_GRBG, and a
            // filter with no entry returns the enum's zero value.
            return BayerTileFormat_VideoPixelFormat.Where(videoPixelFormat => videoPixelFormat.Value == videoColorFilterEnum).Select(videoPixelFormat => videoPixelFormat.Key).FirstOrDefault();
        }

        public static Interfaces.VideoColorFilterEnum GetVideoColorFilter(this fc2BayerTileFormat bayerTileFormat)
        {
            Interfaces.VideoColorFilterEnum videoColorFilterEnum;

            // Unlike the reverse lookups, a missing entry here is an error rather than a default.
            if (BayerTileFormat_VideoPixelFormat.TryGetValue(bayerTileFormat, out videoColorFilterEnum))
            {
                return videoColorFilterEnum;
            }

            throw new ArgumentException("Can not find the VideoColorFilter for " + bayerTileFormat);
        }

        public static Interfaces.VideoPixelFormat GetPointGreyVideoPixelFormat(this fc2Image frame)
        {
            Interfaces.VideoPixelFormatEnum videoPixelFormat;
            // Stays 0 when the pixel format is unknown, so the frame's Bayer field is then not
            // consulted.
            Interfaces.VideoColorFilterEnum videoColorFilter = 0;

            // When nothing matches, TryGetValue leaves videoPixelFormat at its zero value, and
            // that value is passed on to FromEnum unchanged.
            if (PixelFormat_VideoPixelFormat.TryGetValue(frame.format, out videoPixelFormat))
            {
                // Reached only for listed formats, so a frame whose bayerFormat has no entry
                // throws here. Example: RAW8 with FC2_BT_RGGB yields Raw8 with Bayer_RGGB, and
                // MONO8 with FC2_BT_NONE yields Gray8 with None.
                videoColorFilter = frame.bayerFormat.GetVideoColorFilter();
            }

            return Interfaces.VideoPixelFormat.FromEnum(videoPixelFormat, videoColorFilter);
        }

        #endregion
    }
}
