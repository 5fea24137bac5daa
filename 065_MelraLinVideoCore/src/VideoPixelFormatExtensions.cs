/*
 * Converts VideoPixelFormatEnum to and from WPF and System.Drawing pixel formats through two
 * lookup tables, and packs FourCC codes into integers, GUIDs and strings. It also classifies
 * formats by Bayer bit depth and by full or partial color range, which GuessColorRange turns into
 * a ColorRange. The reverse lookups scan the tables' values, and every value in each table is
 * unique, so each enum value has at most one match.
 */
using System;
using System.Collections.Generic;
using System.Windows.Media;
using MelraLin.Collect.Core.Video;
using MelraLin.MotionCatalyst.DomainModel.Video;
using ColorRange = MelraLin.MotionCatalyst.DomainModel.Video.ColorRange;

namespace MelraLin.Video.Core
{
    public static class VideoPixelFormatExtensions
    {
        /// <summary>
        /// Unmapped enum values, for example the RGB16 variants, make GetMediaPixelFormat throw.
        /// </summary>
        private static readonly Dictionary<System.Windows.Media.PixelFormat, VideoPixelFormatEnum> PixelFormatMapping =
            new Dictionary<System.Windows.Media.PixelFormat, VideoPixelFormatEnum>
            {
                {PixelFormats.Bgr555, VideoPixelFormatEnum.BGR16_555},
                {PixelFormats.Bgr565, VideoPixelFormatEnum.BGR16_565},
                {PixelFormats.Rgb24, VideoPixelFormatEnum.RGB24},
                {PixelFormats.Bgr24, VideoPixelFormatEnum.BGR24},
                {PixelFormats.Bgr32, VideoPixelFormatEnum.BGRX32},
                {PixelFormats.Bgra32, VideoPixelFormatEnum.BGRA32}
            };

        /// <summary>
        /// GDI+ 24bpp and 32bpp formats store blue first in memory, which matches the BGR targets.
        /// The table also drives both directions of the System.Drawing conversion.
        /// </summary>
        private static readonly
            Dictionary<System.Drawing.Imaging.PixelFormat, VideoPixelFormatEnum> BitmapPixelFormatMapping =
                new Dictionary<System.Drawing.Imaging.PixelFormat, VideoPixelFormatEnum>
                {
                    {System.Drawing.Imaging.PixelFormat.Format16bppRgb555, VideoPixelFormatEnum.RGB16_555},
                    {System.Drawing.Imaging.PixelFormat.Format16bppRgb565, VideoPixelFormatEnum.RGB16_565},
                    {System.Drawing.Imaging.PixelFormat.Format24bppRgb, VideoPixelFormatEnum.BGR24},
                    {System.Drawing.Imaging.PixelFormat.Format32bppRgb, VideoPixelFormatEnum.BGRX32},
                    {System.Drawing.Imaging.PixelFormat.Format32bppArgb, VideoPixelFormatEnum.BGRA32}
                };

        /// <summary>
        /// Lists the four 8-bit layouts. GetBayerBitsPerPixel returns 8 for each of them.
        /// </summary>
        public static readonly List<VideoPixelFormatEnum> Bayer8Formats = new List<VideoPixelFormatEnum>
        {
            VideoPixelFormatEnum.Bayer8_RGGB,
            VideoPixelFormatEnum.Bayer8_GRBG,
            VideoPixelFormatEnum.Bayer8_GBRG,
            VideoPixelFormatEnum.Bayer8_BGGR,
        };

        /// <param name="ch0">LSB</param>
        /// <param name="ch3">MSB</param>
        public static uint MakeFourCC(char ch0, char ch1, char ch2, char ch3)
        {
            // Takes the low byte of each char with ch0 lowest. For example, 'Y','U','Y','2'
            // (0x59,0x55,0x59,0x32) becomes 0x32595559. Chars above 0xFF lose their high byte.
            return (uint) ((byte) ch0 | ((byte) ch1 << 8) | ((byte) ch2 << 16) | ((byte) ch3 << 24));
        }

        public static Guid MakeGuid(uint fourcc)
        {
            // Writes the code as eight uppercase hex digits for the first GUID group and appends a
            // fixed tail. GetFourCCFromGuid recognises the same tail.
            return new Guid(string.Format("{0:X8}-0000-0010-8000-00AA00389B71", fourcc));
        }

        public static Guid MakeGuid(char ch0, char ch1, char ch2, char ch3)
        {
            return MakeGuid(MakeFourCC(ch0, ch1, ch2, ch3));
        }

        public static uint GetFourCCFromGuid(Guid guid)
        {
            // Guid.ToString() produces lowercase text, so the lowercase tail is compared
            // ordinally. Any GUID with another tail returns 0.
            if (!guid.ToString().EndsWith("-0000-0010-8000-00aa00389b71", StringComparison.Ordinal)) return 0;
            // ToByteArray stores the first group little-endian, so bytes 0 to 3 rebuild the code.
            // For example, 0x32595559 round-trips through MakeGuid back to 0x32595559.
            var bytes = guid.ToByteArray();
            return (uint) bytes[0] | (uint) (bytes[1] << 8) | (uint) (bytes[2] << 16) | (uint) (bytes[3] << 24);
        }

        public static string GetStringFromFourCC(uint guid)
        {
            // Unpacks the low byte first, the reverse of MakeFourCC. For example, 0x32595559 gives
            // "YUY2".
            var char0 = (char) (guid & 0xFF);
            var char1 = (char) ((guid >> 8) & 0xFF);
            var char2 = (char) ((guid >> 16) & 0xFF);
            var char3 = (char) ((guid >> 24) & 0xFF);

            // Zero bytes become spaces so that the result is always four printable places. For
            // example, 0x00324D59 gives "YM2 ".
            if (char0 == '\0')
                char0 = ' ';
            if (char1 == '\0')
                char1 = ' ';
            if (char2 == '\0')
                char2 = ' ';
            if (char3 == '\0')
                char3 = ' ';

            return $"{char0}{char1}{char2}{char3}";
        }

        public static int GetBayerBitsPerPixel(this VideoPixelFormatEnum pixelFormatEnum)
        {
            // Covers exactly the eight formats that IsBayerFormat accepts. Any other format throws
            // NotSupportedException, so callers can check IsBayerFormat first.
            switch (pixelFormatEnum)
            {
                case VideoPixelFormatEnum.Bayer8_RGGB:
                case VideoPixelFormatEnum.Bayer8_GRBG:
                case VideoPixelFormatEnum.Bayer8_GBRG:
                case VideoPixelFormatEnum.Bayer8_BGGR:
                    return 8;

                case VideoPixelFormatEnum.Bayer16_RGGB:
                case VideoPixelFormatEnum.Bayer16_GRBG:
                case VideoPixelFormatEnum.Bayer16_GBRG:
                case VideoPixelFormatEnum.Bayer16_BGGR:
                    return 16;

                default:
                    throw new NotSupportedException();
            }
        }

        /// <summary>
        ///     throws exception if not found
        /// </summary>
        public static PixelFormat GetMediaPixelFormat(this VideoPixelFormatEnum pixelFormatEnum)
        {
            // Linear scan over the table's values. The exception type is plain Exception, not
            // KeyNotFoundException.
            foreach (var pixelFormatMap in PixelFormatMapping)
                if (pixelFormatMap.Value == pixelFormatEnum)
                    return pixelFormatMap.Key;
            throw new Exception($"VideoPixelFormatEnum.GetMediaPixelFormat: not supported pixel format: {pixelFormatEnum}");
        }

        /// <summary>
        ///     throws exception if not found
        /// </summary>
        public static System.Drawing.Imaging.PixelFormat GetImagingBitmapPixel(this VideoPixelFormatEnum pixelFormatEnum)
        {
            // Same value scan as GetMediaPixelFormat, over the System.Drawing table. For example,
            // BGR24 returns Format24bppRgb.
            foreach (var pixelFormatMap in BitmapPixelFormatMapping)
                if (pixelFormatMap.Value == pixelFormatEnum)
                    return pixelFormatMap.Key;
            throw new Exception(
                $"VideoPixelFormatEnum.GetImagingBitmapPixel: not supported pixel format: {pixelFormatEnum}");
        }

        /// <summary>
        ///     throws key not found exception
        /// </summary>
        public static VideoPixelFormatEnum GetVideoPixelFormatFromImagingPixelFormat(
            this System.Drawing.Imaging.PixelFormat bitmapPixelFormat)
        {
            // Uses the indexer, so an unmapped format such as Format8bppIndexed throws
            // KeyNotFoundException.
            return BitmapPixelFormatMapping[bitmapPixelFormat];
        }
        
        // Full Range color format has 0-255 values for Alpha or 0-1023 for 10 bits
        // Partial Range color format has 16-235 for luma(Y) and 16-240 for Cb and Cr, 64-940 for 10bits


        public static ColorRange GuessColorRange(this VideoPixelFormatEnum pixelFormat) => pixelFormat.IsFullRange() switch
        {
            null => ColorRange.Unknown,
            false => ColorRange.Partial,
            true => ColorRange.Full
        };

        /// <summary>
        ///     Determines whether this pixel format holds full-range color data
        ///     (0-255 instead of 16-235).
        /// </summary>
        /// <returns>True if this color format is Full range, false if it's Partial range and null if it's undefined</returns>
        public static bool? IsFullRange(this VideoPixelFormatEnum pixelFormatEnum)
        {
            // Three-way answer that GuessColorRange maps to Partial, Full or Unknown. For example,
            // YUV420P returns false and gives Partial, YUVJ420P returns true and gives Full, and
            // any format not listed returns null and gives Unknown.
            switch (pixelFormatEnum)
            {
                // these are 16-235/240 range formats
                case VideoPixelFormatEnum.UYVY422:
                case VideoPixelFormatEnum.YUYV422:
                case VideoPixelFormatEnum.UYYVYY411:
                case VideoPixelFormatEnum.YUV410P:
                case VideoPixelFormatEnum.YUV411P:
                case VideoPixelFormatEnum.YUV420P:
                case VideoPixelFormatEnum.YUV422P:
                case VideoPixelFormatEnum.YUV440P:
                case VideoPixelFormatEnum.YUV444P:
                case VideoPixelFormatEnum.YUV420P10:
                case VideoPixelFormatEnum.YUV422P10:
                case VideoPixelFormatEnum.YUV444P10:
                case VideoPixelFormatEnum.NV12:
                case VideoPixelFormatEnum.NV21:
                    return false;

                // these  formats can only be calculated as 0-255 range
                case VideoPixelFormatEnum.MONOBLACK:
                case VideoPixelFormatEnum.MONOWHITE:

                case VideoPixelFormatEnum.RGB1:
                case VideoPixelFormatEnum.RGB4:
                case VideoPixelFormatEnum.RGB8:
                case VideoPixelFormatEnum.RGB16_555:
                case VideoPixelFormatEnum.RGB16_565:
                case VideoPixelFormatEnum.RGB24:
                case VideoPixelFormatEnum.RGBA32:
                case VideoPixelFormatEnum.RGBX32:
                case VideoPixelFormatEnum.ARGB32:
                case VideoPixelFormatEnum.XRGB32:

                case VideoPixelFormatEnum.BGR1:
                case VideoPixelFormatEnum.BGR4:
                case VideoPixelFormatEnum.BGR8:
                case VideoPixelFormatEnum.BGR16_555:
                case VideoPixelFormatEnum.BGR16_565:
                case VideoPixelFormatEnum.BGR24:
                case VideoPixelFormatEnum.BGRA32:
                case VideoPixelFormatEnum.BGRX32:
                case VideoPixelFormatEnum.ABGR32:
                case VideoPixelFormatEnum.XBGR32:

                case VideoPixelFormatEnum.PAL8:
                case VideoPixelFormatEnum.GRAY8:
                case VideoPixelFormatEnum.GRAY16LE:
                case VideoPixelFormatEnum.YUVJ411P:
                case VideoPixelFormatEnum.YUVJ420P:
                case VideoPixelFormatEnum.YUVJ422P:
                case VideoPixelFormatEnum.YUVJ444P:
                case VideoPixelFormatEnum.YUVJ440P:

                case VideoPixelFormatEnum.Bayer8_RGGB:
                case VideoPixelFormatEnum.Bayer8_GRBG:
                case VideoPixelFormatEnum.Bayer8_GBRG:
                case VideoPixelFormatEnum.Bayer8_BGGR:
                case VideoPixelFormatEnum.Bayer16_RGGB:
                case VideoPixelFormatEnum.Bayer16_GRBG:
                case VideoPixelFormatEnum.Bayer16_GBRG:
                case VideoPixelFormatEnum.Bayer16_BGGR:
                    return true;
                default:
                    return null;
            }
        }

        public static bool IsBayerFormat(this VideoPixelFormatEnum pixelFormatEnum)
        {
            // Matches the same eight formats as GetBayerBitsPerPixel, so a true result means that
            // method will not throw.
            switch (pixelFormatEnum)
            {
                case VideoPixelFormatEnum.Bayer8_GBRG:
                case VideoPixelFormatEnum.Bayer8_BGGR:
                case VideoPixelFormatEnum.Bayer16_RGGB:
                case VideoPixelFormatEnum.Bayer16_GRBG:
                case VideoPixelFormatEnum.Bayer16_GBRG:
                case VideoPixelFormatEnum.Bayer16_BGGR:
                case VideoPixelFormatEnum.Bayer8_RGGB:
                case VideoPixelFormatEnum.Bayer8_GRBG:
                    return true;
                default:
                    return false;
            }

        }
    }
}
