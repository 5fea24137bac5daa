/*
 * Classifies ImagePixelFormatEnum values into Bayer, gray, tensor and D3D11 texture families and
 * derives per-format facts from them: bits per sample, bytes per row, the 16-bit format a packed
 * one unpacks to, the factor that stretches 10- or 12-bit samples to the 16-bit range, and whether
 * the colour range is full or limited. Most helpers are switch expressions over explicit member
 * lists. The rest are range tests whose answers depend on the numeric order of the enum members.
 * Lookups with no answer either throw (bits per pixel, line sizes, unpacked format, element size)
 * or return a neutral value (false, 1.0, null, Unknown), so callers usually test the family first.
 * The FourCC helpers are separate and pack or unpack four 8-bit characters in a 32-bit code.
 */
using MelraLin.MotionCatalyst.DomainModel.Video;
using MotionCatalyst.Logging;
using System;
using System.Collections.Generic;

namespace MelraLin.Video.Core.Extensions
{
    /// <summary>
    /// Stateless extension methods; the only shared state is the Bayer8Formats list.
    /// </summary>
    public static class ImagePixelFormatExtensions
    {
        /// <summary>
        /// Lists the eight 10-bit packed Bayer members explicitly (the p and Packed spellings, four
        /// CFA orders each), so unlike the range tests below it does not depend on enum ordering;
        /// 12-bit packed formats return false.
        /// </summary>
        public static bool IsBayer10BitPackedFormat(this ImagePixelFormatEnum pixelFormatEnum)
        {
            return pixelFormatEnum == ImagePixelFormatEnum.Bayer10p_RGGB ||
                   pixelFormatEnum == ImagePixelFormatEnum.Bayer10p_GRBG ||
                   pixelFormatEnum == ImagePixelFormatEnum.Bayer10p_GBRG ||
                   pixelFormatEnum == ImagePixelFormatEnum.Bayer10p_BGGR ||
                   pixelFormatEnum == ImagePixelFormatEnum.Bayer10Packed_RGGB ||
                   pixelFormatEnum == ImagePixelFormatEnum.Bayer10Packed_GRBG ||
                   pixelFormatEnum == ImagePixelFormatEnum.Bayer10Packed_GBRG ||
                   pixelFormatEnum == ImagePixelFormatEnum.Bayer10Packed_BGGR;
        }
        #region Basic

        /// <summary>
        /// Puts ch0 in the lowest byte and ch3 in the highest, so 'A','B','C','D' gives 0x44434241;
        /// each char is cut to its low 8 bits first, so a character above 255 loses its high byte.
        /// </summary>
        public static uint MakeFourCC(char ch0, char ch1, char ch2, char ch3)
        {
            return ((byte)ch0) | ((uint)(byte)ch1 << 8) | ((uint)(byte)ch2 << 16) | ((uint)(byte)ch3 << 24);
        }

        /// <summary>
        /// Reverses MakeFourCC on a signed int: byte 0 goes to ch0 up through byte 3 to ch3, each
        /// char in the range 0–255.
        /// </summary>
        public static void ParseFourCC(int fourCC, out char ch0, out char ch1, out char ch2, out char ch3)
        {
            ch0 = (char)(fourCC & 0xFF);
            ch1 = (char)((fourCC & 0xFF00) >> 8);
            ch2 = (char)((fourCC & 0xFF0000) >> 16);
            // The long mask widens fourCC, so a negative code still yields its top byte: -1 gives
            // ch3 = (char)0xFF.
            ch3 = (char)((fourCC & 0xFF000000L) >> 24);
        }

        /// <summary>
        /// Characters come out in byte order, low byte first; a MakeFourCC result cast to int
        /// round-trips when every input char was below 256, and zero bytes stay in the string as
        /// '\0' characters.
        /// </summary>
        public static string ParseFourCC(int fourCC)
        {
            ParseFourCC(fourCC, out char ch0, out char ch1, out char ch2, out char ch3);

            return $"{ch0}{ch1}{ch2}{ch3}";
        }

        #endregion Basic

        #region Bayer helpers

        /// <summary>
        /// One shared list of the four 8-bit Bayer CFA orders; readonly applies to the field, not
        /// to the list's contents.
        /// </summary>
        public static readonly List<ImagePixelFormatEnum> Bayer8Formats = new()
        {
            ImagePixelFormatEnum.Bayer8_RGGB,
            ImagePixelFormatEnum.Bayer8_GRBG,
            ImagePixelFormatEnum.Bayer8_GBRG,
            ImagePixelFormatEnum.Bayer8_BGGR
        };

        /// <summary>
        /// Returns the sample bit depth, not the storage size: packed and unpacked 10-bit both give
        /// 10, and Bayer16 gives 16. Any non-Bayer format, such as GRAY8, throws
        /// NotSupportedException instead of returning a default.
        /// </summary>
        public static int GetBayerBitsPerPixel(this ImagePixelFormatEnum pixelFormatEnum)
        {
            return pixelFormatEnum switch
            {
                ImagePixelFormatEnum.Bayer8_RGGB or ImagePixelFormatEnum.Bayer8_GRBG or
                ImagePixelFormatEnum.Bayer8_GBRG or ImagePixelFormatEnum.Bayer8_BGGR => 8,

                ImagePixelFormatEnum.Bayer10_RGGB or ImagePixelFormatEnum.Bayer10_GRBG or
                ImagePixelFormatEnum.Bayer10_GBRG or ImagePixelFormatEnum.Bayer10_BGGR or
                ImagePixelFormatEnum.Bayer10p_RGGB or ImagePixelFormatEnum.Bayer10p_GRBG or
                ImagePixelFormatEnum.Bayer10p_GBRG or ImagePixelFormatEnum.Bayer10p_BGGR or
                ImagePixelFormatEnum.Bayer10Packed_RGGB or 
                ImagePixelFormatEnum.Bayer10Packed_GRBG or 
                ImagePixelFormatEnum.Bayer10Packed_GBRG or 
                ImagePixelFormatEnum.Bayer10Packed_BGGR => 10,
                
                ImagePixelFormatEnum.Bayer12_GRBG or ImagePixelFormatEnum.Bayer12_GBRG or
                ImagePixelFormatEnum.Bayer12_BGGR or ImagePixelFormatEnum.Bayer12_RGGB or
                ImagePixelFormatEnum.Bayer12p_RGGB or ImagePixelFormatEnum.Bayer12p_GRBG or
                ImagePixelFormatEnum.Bayer12p_GBRG or ImagePixelFormatEnum.Bayer12p_BGGR or
                ImagePixelFormatEnum.Bayer12Packed_RGGB or 
                ImagePixelFormatEnum.Bayer12Packed_GRBG or 
                ImagePixelFormatEnum.Bayer12Packed_GBRG or 
                ImagePixelFormatEnum.Bayer12Packed_BGGR => 12,
                
                ImagePixelFormatEnum.Bayer16_RGGB or ImagePixelFormatEnum.Bayer16_GRBG or
                ImagePixelFormatEnum.Bayer16_GBRG or ImagePixelFormatEnum.Bayer16_BGGR => 16,
                
                _ => throw new NotSupportedException()
            };
        }

        /// <summary>
        /// In patterns, and binds tighter than or, so this is two inclusive spans:
        /// Bayer10p_RGGB..Bayer10Packed_BGGR and Bayer12p_RGGB..Bayer12Packed_BGGR. Adding an enum
        /// member inside either span changes the result. Packed gray formats are handled by
        /// IsGrayPackedFormat instead.
        /// </summary>
        public static bool IsBayerPackedFormat(this ImagePixelFormatEnum pixelFormatEnum)
        {
            return pixelFormatEnum is >= ImagePixelFormatEnum.Bayer10p_RGGB and <= ImagePixelFormatEnum.Bayer10Packed_BGGR or
                   >= ImagePixelFormatEnum.Bayer12p_RGGB and <= ImagePixelFormatEnum.Bayer12Packed_BGGR;
        }

        /// <summary>
        /// Performs the same two-span test as IsBayerPackedFormat, so both methods give the same
        /// answer for every value.
        /// </summary>
        public static bool IsPackedBayerFormat(this ImagePixelFormatEnum pixelFormat)
        {
            return pixelFormat is >= ImagePixelFormatEnum.Bayer10p_RGGB and <= ImagePixelFormatEnum.Bayer10Packed_BGGR or
                   >= ImagePixelFormatEnum.Bayer12p_RGGB and <= ImagePixelFormatEnum.Bayer12Packed_BGGR;
        }

        /// <summary>
        /// A single span from Bayer8_RGGB to Bayer16_BGGR, so it matches every Bayer member only
        /// when they are declared contiguously; any other member declared between those bounds
        /// would also test true.
        /// </summary>
        public static bool IsBayerFormat(this ImagePixelFormatEnum pixelFormatEnum)
        {
            return pixelFormatEnum is >= ImagePixelFormatEnum.Bayer8_RGGB and <= ImagePixelFormatEnum.Bayer16_BGGR;
        }

        /// <summary>
        /// True when one sample does not fit in 8 bits, so it needs a 16-bit working buffer. Every
        /// non-listed format returns false.
        /// </summary>
        public static bool Requires16BitProcessing(this ImagePixelFormatEnum pixelFormat)
        {
            // GRAY8, the Bayer8 formats and every format outside these lists fall to the default
            // false. Packed formats are listed because their samples are 10 or 12 bits once
            // unpacked.
            return pixelFormat switch
            {
                // Gray formats
                ImagePixelFormatEnum.GRAY10 or
                ImagePixelFormatEnum.GRAY12 or
                ImagePixelFormatEnum.GRAY10Packed or
                ImagePixelFormatEnum.GRAY12Packed or
                ImagePixelFormatEnum.GRAY16LE or
                
                // Bayer 10-12 bit formats
                ImagePixelFormatEnum.Bayer10_RGGB or ImagePixelFormatEnum.Bayer10_GRBG or
                    ImagePixelFormatEnum.Bayer10_GBRG or ImagePixelFormatEnum.Bayer10_BGGR or
                ImagePixelFormatEnum.Bayer10p_RGGB or ImagePixelFormatEnum.Bayer10p_GRBG or
                    ImagePixelFormatEnum.Bayer10p_GBRG or ImagePixelFormatEnum.Bayer10p_BGGR or
                ImagePixelFormatEnum.Bayer10Packed_RGGB or ImagePixelFormatEnum.Bayer10Packed_GRBG or
                    ImagePixelFormatEnum.Bayer10Packed_GBRG or ImagePixelFormatEnum.Bayer10Packed_BGGR or
                ImagePixelFormatEnum.Bayer12_GRBG or ImagePixelFormatEnum.Bayer12_GBRG or
                    ImagePixelFormatEnum.Bayer12_BGGR or ImagePixelFormatEnum.Bayer12_RGGB or
                ImagePixelFormatEnum.Bayer12p_RGGB or ImagePixelFormatEnum.Bayer12p_GRBG or
                    ImagePixelFormatEnum.Bayer12p_GBRG or ImagePixelFormatEnum.Bayer12p_BGGR or
                ImagePixelFormatEnum.Bayer12Packed_RGGB or ImagePixelFormatEnum.Bayer12Packed_GRBG or
                    ImagePixelFormatEnum.Bayer12Packed_GBRG or ImagePixelFormatEnum.Bayer12Packed_BGGR or
                
                // True 16-bit formats
                ImagePixelFormatEnum.Bayer16_RGGB or ImagePixelFormatEnum.Bayer16_GRBG or
                ImagePixelFormatEnum.Bayer16_GBRG or ImagePixelFormatEnum.Bayer16_BGGR => true,
                
                _ => false
            };
        }

        #endregion

        #region Bayer helpers

        /// <summary>
        /// Bytes per row of raw data, without stride padding. Packed widths round up to a whole
        /// group: 10-bit width 6 gives (6+3)/4 = 2 groups × 5 = 10 bytes, and 12-bit width 5 gives
        /// (5+1)/2 = 3 pairs × 3 = 9 bytes. Width 0 gives 0, and a format outside the Bayer lists
        /// throws ArgumentException.
        /// </summary>
        public static int GetBayerLineSize(this ImagePixelFormatEnum pixelFormat, int width)
        {
            return pixelFormat switch
            {
                // 8-bit formats: 1 byte per pixel
                ImagePixelFormatEnum.Bayer8_RGGB or ImagePixelFormatEnum.Bayer8_GRBG or
                ImagePixelFormatEnum.Bayer8_GBRG or ImagePixelFormatEnum.Bayer8_BGGR 
                    => width,
                
                // Unpacked formats: 2 bytes per pixel
                ImagePixelFormatEnum.Bayer10_RGGB or ImagePixelFormatEnum.Bayer10_GRBG or
                ImagePixelFormatEnum.Bayer10_GBRG or ImagePixelFormatEnum.Bayer10_BGGR or
                ImagePixelFormatEnum.Bayer12_GRBG or ImagePixelFormatEnum.Bayer12_GBRG or
                ImagePixelFormatEnum.Bayer12_BGGR or ImagePixelFormatEnum.Bayer12_RGGB or
                ImagePixelFormatEnum.Bayer16_RGGB or ImagePixelFormatEnum.Bayer16_GRBG or
                ImagePixelFormatEnum.Bayer16_GBRG or ImagePixelFormatEnum.Bayer16_BGGR 
                    => width * 2,
                
                // Packed formats: 4 pixels per 5 bytes (Aravis/FFmpeg convention: RAW10 = 4 samples per 5 bytes,
                // sBPP=20, no zero padding).
                ImagePixelFormatEnum.Bayer10p_RGGB or ImagePixelFormatEnum.Bayer10p_GRBG or
                ImagePixelFormatEnum.Bayer10p_GBRG or ImagePixelFormatEnum.Bayer10p_BGGR or
                ImagePixelFormatEnum.Bayer10Packed_RGGB or ImagePixelFormatEnum.Bayer10Packed_GRBG or
                ImagePixelFormatEnum.Bayer10Packed_GBRG or ImagePixelFormatEnum.Bayer10Packed_BGGR
                    => ((width + 3) / 4) * 5,
                
                // 4 pixels per 6 bytes (Aravis/FFmpeg convention for 8-stripe packing).
                ImagePixelFormatEnum.Bayer12p_RGGB or ImagePixelFormatEnum.Bayer12p_GRBG or
                ImagePixelFormatEnum.Bayer12p_GBRG or ImagePixelFormatEnum.Bayer12p_BGGR or
                ImagePixelFormatEnum.Bayer12Packed_RGGB or ImagePixelFormatEnum.Bayer12Packed_GRBG or
                ImagePixelFormatEnum.Bayer12Packed_GBRG or ImagePixelFormatEnum.Bayer12Packed_BGGR 
                    => ((width + 1) / 2) * 3,
                
                _ => throw new System.ArgumentException($"Not a Bayer format: {pixelFormat}", nameof(pixelFormat))
            };
        }

        /// <summary>
        /// Get unpacked equivalent for packed Bayer format (all bit depths).
        /// </summary>
        public static ImagePixelFormatEnum GetUnpackedBayerFormat(this ImagePixelFormatEnum pixelFormat)
        {
            // Both 10- and 12-bit packed inputs map to the Bayer16 member with the same CFA order,
            // so unpacked samples go into a 16-bit container. Bayer8, unpacked Bayer10/Bayer12 and
            // Bayer16 themselves throw ArgumentException.
            return pixelFormat switch
            {
                // 10p → Bayer16
                ImagePixelFormatEnum.Bayer10p_RGGB => ImagePixelFormatEnum.Bayer16_RGGB,
                ImagePixelFormatEnum.Bayer10p_GRBG => ImagePixelFormatEnum.Bayer16_GRBG,
                ImagePixelFormatEnum.Bayer10p_GBRG => ImagePixelFormatEnum.Bayer16_GBRG,
                ImagePixelFormatEnum.Bayer10p_BGGR => ImagePixelFormatEnum.Bayer16_BGGR,
                ImagePixelFormatEnum.Bayer10Packed_RGGB => ImagePixelFormatEnum.Bayer16_RGGB,
                ImagePixelFormatEnum.Bayer10Packed_GRBG => ImagePixelFormatEnum.Bayer16_GRBG,
                ImagePixelFormatEnum.Bayer10Packed_GBRG => ImagePixelFormatEnum.Bayer16_GBRG,
                ImagePixelFormatEnum.Bayer10Packed_BGGR => ImagePixelFormatEnum.Bayer16_BGGR,
                
                // 12p → Bayer16
                ImagePixelFormatEnum.Bayer12p_RGGB => ImagePixelFormatEnum.Bayer16_RGGB,
                ImagePixelFormatEnum.Bayer12p_GRBG => ImagePixelFormatEnum.Bayer16_GRBG,
                ImagePixelFormatEnum.Bayer12p_GBRG => ImagePixelFormatEnum.Bayer16_GBRG,
                ImagePixelFormatEnum.Bayer12p_BGGR => ImagePixelFormatEnum.Bayer16_BGGR,
                ImagePixelFormatEnum.Bayer12Packed_RGGB => ImagePixelFormatEnum.Bayer16_RGGB,
                ImagePixelFormatEnum.Bayer12Packed_GRBG => ImagePixelFormatEnum.Bayer16_GRBG,
                ImagePixelFormatEnum.Bayer12Packed_GBRG => ImagePixelFormatEnum.Bayer16_GBRG,
                ImagePixelFormatEnum.Bayer12Packed_BGGR => ImagePixelFormatEnum.Bayer16_BGGR,
                
                _ => throw new System.ArgumentException($"Not a packed Bayer format: {pixelFormat}", nameof(pixelFormat))
            };
        }
        
        /// <summary>
        /// Gray counterpart of GetUnpackedBayerFormat: both packed depths map to GRAY16LE, while
        /// GRAY8, GRAY10, GRAY12 and GRAY16LE throw ArgumentException.
        /// </summary>
        public static ImagePixelFormatEnum GetUnpackedGrayFormat(this ImagePixelFormatEnum pixelFormat)
        {
            return pixelFormat switch
            {
                // Packed gray → GRAY16LE
                ImagePixelFormatEnum.GRAY10Packed => ImagePixelFormatEnum.GRAY16LE,
                ImagePixelFormatEnum.GRAY12Packed => ImagePixelFormatEnum.GRAY16LE,
                
                _ => throw new System.ArgumentException($"Not a packed Gray format: {pixelFormat}", nameof(pixelFormat))
            };
        }

        /// <summary>
        /// Get normalization scale for converting bit-packed bit depth to 16-bit.
        /// Returns 1.0 for pixel formats that don't need normalization.
        /// </summary>
        public static float GetBitDepthNormalizationScale(this ImagePixelFormatEnum pixelFormat)
        {
            // The factor multiplies a sample to reach 0–65535: the 10-bit maximum 1023 ×
            // (65535/1023) = 65535, and 512 becomes about 32800; the 12-bit factor is about 16.0.
            // GRAY16LE and every unlisted format, including the tensor formats, reach the default
            // 1.0, so this method never throws.
            return pixelFormat switch
            {
                // Formats that don't need normalization (already full 0-255 or 0-65535 range)
                ImagePixelFormatEnum.Bayer8_RGGB or ImagePixelFormatEnum.Bayer8_GRBG or 
                ImagePixelFormatEnum.Bayer8_GBRG or ImagePixelFormatEnum.Bayer8_BGGR 
                    => 1.0f,
                    
                // For 10-bit: scale from 10-bit max to 16-bit max
                ImagePixelFormatEnum.Bayer10_RGGB or ImagePixelFormatEnum.Bayer10_GRBG or 
                ImagePixelFormatEnum.Bayer10_GBRG or ImagePixelFormatEnum.Bayer10_BGGR
                    => 65535.0f / 1023.0f,
                    
                // For 12-bit: scale from 12-bit max to 16-bit max
                ImagePixelFormatEnum.Bayer12_GRBG or ImagePixelFormatEnum.Bayer12_GBRG or 
                ImagePixelFormatEnum.Bayer12_BGGR or ImagePixelFormatEnum.Bayer12_RGGB
                    => 65535.0f / 4095.0f,
                    
                // For 16-bit: already full range
                ImagePixelFormatEnum.Bayer16_RGGB or ImagePixelFormatEnum.Bayer16_GRBG or
                ImagePixelFormatEnum.Bayer16_GBRG or ImagePixelFormatEnum.Bayer16_BGGR 
                    => 1.0f,
                    
                // For packed formats: already unpacked by this point, so no normalization needed
                ImagePixelFormatEnum.Bayer10p_RGGB or ImagePixelFormatEnum.Bayer10p_GRBG or 
                ImagePixelFormatEnum.Bayer10p_GBRG or ImagePixelFormatEnum.Bayer10p_BGGR or
                ImagePixelFormatEnum.Bayer10Packed_RGGB or ImagePixelFormatEnum.Bayer10Packed_GRBG or 
                ImagePixelFormatEnum.Bayer10Packed_GBRG or ImagePixelFormatEnum.Bayer10Packed_BGGR or
                ImagePixelFormatEnum.Bayer12p_RGGB or ImagePixelFormatEnum.Bayer12p_GRBG or 
                ImagePixelFormatEnum.Bayer12p_GBRG or ImagePixelFormatEnum.Bayer12p_BGGR or
                ImagePixelFormatEnum.Bayer12Packed_RGGB or ImagePixelFormatEnum.Bayer12Packed_GRBG or 
                ImagePixelFormatEnum.Bayer12Packed_GBRG or ImagePixelFormatEnum.Bayer12Packed_BGGR 
                    => 1.0f,
                    
                // Gray 10-bit: scale from 10-bit max to 16-bit max
                ImagePixelFormatEnum.GRAY10 
                    => 65535.0f / 1023.0f,
                    
                // Gray 12-bit: scale from 12-bit max to 16-bit max
                ImagePixelFormatEnum.GRAY12 
                    => 65535.0f / 4095.0f,
                    
                // Gray packed already unpacked
                ImagePixelFormatEnum.GRAY10Packed or ImagePixelFormatEnum.GRAY12Packed
                    => 1.0f,
                    
                _ => 1.0f
            };
        }

        /// <summary>
        /// A single inclusive span with Bayer12_GRBG as its lower bound, matching the GRBG-first
        /// order used in the switches here; the result depends on the numeric order of those
        /// members.
        /// </summary>
        public static bool IsBayer12BitUnpackedFormat(this ImagePixelFormatEnum pixelFormatEnum)
        {
            return pixelFormatEnum is >= ImagePixelFormatEnum.Bayer12_GRBG and <= ImagePixelFormatEnum.Bayer12_RGGB;
        }

        /// <summary>
        /// The same inclusive range test as the pattern forms, written with comparison operators.
        /// </summary>
        public static bool IsBayer16Format(this ImagePixelFormatEnum pixelFormat)
        {
            return pixelFormat >= ImagePixelFormatEnum.Bayer16_RGGB && pixelFormat <= ImagePixelFormatEnum.Bayer16_BGGR;
        }

        #endregion Bayer helpers

        #region Gray helpers

        /// <summary>
        /// An inclusive span from GRAY8 to GRAY12Packed; whether GRAY16LE falls inside depends on
        /// where it is declared in the enum.
        /// </summary>
        public static bool IsGrayFormat(this ImagePixelFormatEnum pixelFormatEnum)
        {
            return pixelFormatEnum is >= ImagePixelFormatEnum.GRAY8 and <= ImagePixelFormatEnum.GRAY12Packed;
        }

        public static bool IsGrayPackedFormat(this ImagePixelFormatEnum pixelFormatEnum)
        {
            return pixelFormatEnum is ImagePixelFormatEnum.GRAY10Packed or ImagePixelFormatEnum.GRAY12Packed;
        }

        public static bool IsGray10BitPackedFormat(this ImagePixelFormatEnum pixelFormatEnum)
        {
            return pixelFormatEnum == ImagePixelFormatEnum.GRAY10Packed;
        }

        public static bool IsGray12BitUnpackedFormat(this ImagePixelFormatEnum pixelFormatEnum)
        {
            return pixelFormatEnum == ImagePixelFormatEnum.GRAY12;
        }

        /// <summary>
        /// Excludes GRAY8 and GRAY16LE, so it matches only 10- and 12-bit gray samples, packed or
        /// unpacked.
        /// </summary>
        public static bool IsHighBitDepthGrayFormat(this ImagePixelFormatEnum pixelFormatEnum)
        {
            return pixelFormatEnum is ImagePixelFormatEnum.GRAY10 or ImagePixelFormatEnum.GRAY12
                or ImagePixelFormatEnum.GRAY10Packed or ImagePixelFormatEnum.GRAY12Packed;
        }

        /// <summary>
        /// Uses the same rounding as the Bayer helper: GRAY10Packed at width 6 needs 10 bytes,
        /// GRAY12Packed at width 5 needs 9, and GRAY16LE at width 6 needs 12. Any other format,
        /// including every Bayer format, throws ArgumentException.
        /// </summary>
        public static int GetGrayLineSize(this ImagePixelFormatEnum pixelFormat, int width)
        {
            return pixelFormat switch
            {
                // Unpacked gray formats: 1 byte per pixel (8-bit)
                ImagePixelFormatEnum.GRAY8 => width,
                
                // High-bit-depth unpacked: 2 bytes per pixel (10/12/16-bit in 16-bit container)
                ImagePixelFormatEnum.GRAY10 or ImagePixelFormatEnum.GRAY12 or ImagePixelFormatEnum.GRAY16LE => width * 2,
                
                // Packed GRAY10: 4 pixels per 5 bytes (Aravis/FFmpeg RAW10 actual wire size, sBPP=20,
                // no zero padding). Wire format: [P0[9:2]] [P1[9:2]] [P2[9:2]] [P3[9:2]] [P0[1:0]P1[1:0]P2[1:0]P3[1:0]].
                ImagePixelFormatEnum.GRAY10Packed => ((width + 3) / 4) * 5,
                
                // Packed GRAY12: 4 pixels per 6 bytes (2 pixels per 3 bytes).
                // Wire format: [P0[11:4]] [P1[11:4]] [P0[3:0]P1[3:0]] for each pair.
                ImagePixelFormatEnum.GRAY12Packed => ((width + 1) / 2) * 3,
                
                _ => throw new System.ArgumentException($"Not a Gray format: {pixelFormat}", nameof(pixelFormat))
            };
        }
        #endregion Gray helpers

        #region Image helpers

        /// <summary>
        /// Determine if an image should be treated as full range or limited range.
        /// This is a problem on Windows, sometimes FFmpeg read them as limited range, sometimes as full range,
        /// (mainly condition FFmpeg version/condition specific), so we use this information to adjust the color range on recording for a consistent standard
        /// </summary>
        /// <param name="pixelFormatEnum"></param>
        /// <returns></returns>
        // http://stackoverflow.com/questions/11056770/is-this-csp-full-color-range-rgb-yuv-80-235-16-240
        public static bool? IsFullRange(this ImagePixelFormatEnum pixelFormatEnum)
        {
            // Returns three values. RGB, palette, gray, the YUVJ planar formats, Bayer8, Bayer16
            // and the D3D11 BGR0 texture are full range. The non-J YUV formats, NV12, NV21 and the
            // D3D11 NV12 texture are limited. Everything else returns null, including the 10- and
            // 12-bit Bayer formats, packed Bayer and the tensor formats.
            switch (pixelFormatEnum)
            {
                case ImagePixelFormatEnum.MONOBLACK:
                case ImagePixelFormatEnum.MONOWHITE:
                case ImagePixelFormatEnum.RGB1:
                case ImagePixelFormatEnum.RGB4:
                case ImagePixelFormatEnum.RGB8:
                case ImagePixelFormatEnum.RGB16_555:
                case ImagePixelFormatEnum.RGB16_565:
                case ImagePixelFormatEnum.RGB24:
                case ImagePixelFormatEnum.RGBA32:
                case ImagePixelFormatEnum.RGBX32:
                case ImagePixelFormatEnum.ARGB32:
                case ImagePixelFormatEnum.XRGB32:
                case ImagePixelFormatEnum.BGR1:
                case ImagePixelFormatEnum.BGR4:
                case ImagePixelFormatEnum.BGR8:
                case ImagePixelFormatEnum.BGR16_555:
                case ImagePixelFormatEnum.BGR16_565:
                case ImagePixelFormatEnum.BGR24:
                case ImagePixelFormatEnum.BGRA32:
                case ImagePixelFormatEnum.BGRX32:
                case ImagePixelFormatEnum.ABGR32:
                case ImagePixelFormatEnum.XBGR32:
                case ImagePixelFormatEnum.PAL8:
                case ImagePixelFormatEnum.GRAY8:
                case ImagePixelFormatEnum.GRAY10:
                case ImagePixelFormatEnum.GRAY12:
                case ImagePixelFormatEnum.GRAY16LE:
                case ImagePixelFormatEnum.GRAY10Packed:
                case ImagePixelFormatEnum.GRAY12Packed:
                case ImagePixelFormatEnum.YUVJ411P:
                case ImagePixelFormatEnum.YUVJ420P:
                case ImagePixelFormatEnum.YUVJ422P:
                case ImagePixelFormatEnum.YUVJ444P:
                case ImagePixelFormatEnum.YUVJ440P:
                case ImagePixelFormatEnum.Bayer8_RGGB:
                case ImagePixelFormatEnum.Bayer8_GRBG:
                case ImagePixelFormatEnum.Bayer8_GBRG:
                case ImagePixelFormatEnum.Bayer8_BGGR:
                case ImagePixelFormatEnum.Bayer16_RGGB:
                case ImagePixelFormatEnum.Bayer16_GRBG:
                case ImagePixelFormatEnum.Bayer16_GBRG:
                case ImagePixelFormatEnum.Bayer16_BGGR:
                case ImagePixelFormatEnum.D3D11Texture_BGR0:
                    return true;
                case ImagePixelFormatEnum.UYVY422:
                case ImagePixelFormatEnum.YUYV422:
                case ImagePixelFormatEnum.UYYVYY411:
                case ImagePixelFormatEnum.YUV410P:
                case ImagePixelFormatEnum.YUV411P:
                case ImagePixelFormatEnum.YUV420P:
                case ImagePixelFormatEnum.YUV422P:
                case ImagePixelFormatEnum.YUV440P:
                case ImagePixelFormatEnum.YUV444P:
                case ImagePixelFormatEnum.YUV420P10:
                case ImagePixelFormatEnum.YUV422P10:
                case ImagePixelFormatEnum.YUV444P10:
                case ImagePixelFormatEnum.NV12:
                case ImagePixelFormatEnum.NV21:
                case ImagePixelFormatEnum.D3D11Texture_NV12:
                    return false;
                default:
                    return null;
            }
        }

        /// <summary>
        /// Guess color range (full vs limited) for a pixel format and save that info to master image
        /// so the output file doesnt do flickering changes between full and limited range
        /// </summary>
        /// <param name="pixelFormat"></param>
        /// <returns></returns>
        public static ColorRange GuessColorRange(this ImagePixelFormatEnum pixelFormat)
        {
            // A null result becomes Unknown instead of a guessed range, so a caller can tell when
            // IsFullRange has no mapping for the format.
            bool? isFullRange = pixelFormat.IsFullRange();

            if (isFullRange == null)
                return ColorRange.Unknown;

            if (isFullRange == false)
                return ColorRange.Limited;

            return ColorRange.Full;
        }

        /// <summary>
        /// Check if a pixel format is a tensor format.
        /// </summary>
        /// <param name="pixelFormat">The pixel format to check</param>
        /// <returns>True if the format is a tensor format</returns>
        public static bool IsTensorFormat(this ImagePixelFormatEnum pixelFormat)
        {
            // Covers the CHW and CWH layouts, each with U8, F16 and F32 elements; GetElementSize
            // accepts exactly these six members.
            return pixelFormat is 
                ImagePixelFormatEnum.CHWTensorU8 or 
                ImagePixelFormatEnum.CHWTensorF16 or 
                ImagePixelFormatEnum.CHWTensorF32 or 
                ImagePixelFormatEnum.CWHTensorU8 or 
                ImagePixelFormatEnum.CWHTensorF16 or 
                ImagePixelFormatEnum.CWHTensorF32;
        }

        #endregion Image helpers

        #region D3D11-backed helpers

        /// <summary>
        /// Determine whether the pixel format encodes a D3D11-backed image
        /// produced by the AMD zero-copy capture path (AMFCapture_D3D11).
        /// Such buffers carry a <c>ID3D11Texture2D*</c> in their NativeBuffer
        /// and must NOT be treated as CPU-mapped if started.
        /// </summary>
        public static bool IsD3DTexture(this ImagePixelFormatEnum pixelFormat)
        {
            // Matches only the two D3D11 texture members; IsFullRange rates BGR0 as full range and
            // NV12 as limited.
            return pixelFormat is
                ImagePixelFormatEnum.D3D11Texture_BGR0 or
                ImagePixelFormatEnum.D3D11Texture_NV12;
        }

        #endregion D3D11-backed helpers

        /// <summary>
        /// Get the element size in bytes for a pixel format.
        /// </summary>
        /// <param name="format">The pixel format</param>
        /// <returns>Element size in bytes</returns>
        /// <exception cref="ArgumentException">Thrown for unsupported formats</exception>
        public static int GetElementSize(this ImagePixelFormatEnum format)
        {
            // Bytes per tensor element: U8 is 1, F16 is 2 and F32 is 4, whatever the CHW or CWH
            // order, so a 3×224×224 F16 tensor takes 150528 × 2 = 301056 bytes. Every non-tensor
            // format throws ArgumentException, so check IsTensorFormat first.
            return format switch
            {
                ImagePixelFormatEnum.CHWTensorU8 => 1,
                ImagePixelFormatEnum.CHWTensorF16 => 2,
                ImagePixelFormatEnum.CHWTensorF32 => 4,
                ImagePixelFormatEnum.CWHTensorU8 => 1,
                ImagePixelFormatEnum.CWHTensorF16 => 2,
                ImagePixelFormatEnum.CWHTensorF32 => 4,
                _ => throw new ArgumentException($"Unsupported format for element size calculation: {format}")
            };
        }
    }
}
