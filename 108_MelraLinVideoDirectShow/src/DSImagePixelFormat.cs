/*
 * Translates between the core image pixel formats, DirectShow-specific format values and
 * DirectShow media subtype GUIDs. Two static tables drive the lookups. One maps each core format
 * to one or more DirectShow formats, and the other maps each DirectShow format to the subtype
 * GUIDs it accepts; a third table of FourCC codes is derived from the second. Forward lookups take
 * the first element of a table entry as the preferred value, while reverse lookups scan whole
 * entries, so several GUIDs or DirectShow formats can lead to the same result. The FourCC helpers
 * build and read GUIDs that end in the DirectShow FourCC suffix, and turn codes into text for log
 * messages.
 */
using DirectShowLib;
using MelraLin.Video.Core;
using MelraLin.Video.Core.Extensions;
using MotionCatalyst.Logging;
using System;
using System.Collections.Generic;
using System.Linq;

namespace MelraLin.Video.DirectShow
{
    public static class DSImagePixelFormat
    {
        /// <summary>
        /// Holds the fixed tail shared by FourCC-based subtype GUIDs. It must stay declared above
        /// DSGuidMapping. Static field initializers run in textual order, and MakeGuid reads this
        /// field while that table is built, so moved below it would still be unset and the table
        /// would fail to build.
        /// </summary>
        public static readonly string DirectShowFourCCGuidSuffix = "-0000-0010-8000-00AA00389B71";

        /// <summary>
        /// Writes the code as eight uppercase hex digits in front of the suffix, so the code
        /// becomes the GUID's first group; for example 0x11223344 gives
        /// 11223344-0000-0010-8000-00AA00389B71.
        /// </summary>
        public static Guid MakeGuid(uint fourcc) => new Guid($"{fourcc:X8}{DirectShowFourCCGuidSuffix}");

        /// <summary>
        /// Packs the four characters with MakeFourCC and wraps the result in a suffixed GUID; the
        /// tables use it for every hand-built FourCC entry.
        /// </summary>
        public static Guid MakeGuid(char ch0, char ch1, char ch2, char ch3) =>
            MakeGuid(ImagePixelFormatExtensions.MakeFourCC(ch0, ch1, ch2, ch3));

        public static uint? GetFourCCFromGuid(Guid guid)
        {
            // Guid.ToString gives lowercase hex and the suffix is written in uppercase, so the
            // comparison ignores case.
            if (!guid.ToString().EndsWith(DirectShowFourCCGuidSuffix, StringComparison.OrdinalIgnoreCase))
                return null;
            // ToByteArray writes the GUID's first group little-endian, so its first four bytes are
            // the FourCC with the low byte first.
            byte[] buffer = guid.ToByteArray();
            // Reassembles those bytes into the original value. For 11223344-0000-... the bytes are
            // 44 33 22 11 and the result is 0x11223344, which undoes MakeGuid(uint).
            return (uint)buffer[0] | (uint)buffer[1] << 8 | (uint)buffer[2] << 16 | (uint)buffer[3] << 24;
        }

        /// <summary>
        /// Backword conversion might fail for non-ascii characters
        /// </summary>
        /// <param name="guid">Format Guid</param>
        /// <returns>4 Character string</returns>
        public static string GetStringFromFourCC(uint guid)
        {
            // Reads the low byte as the first character, matching the byte order GetFourCCFromGuid
            // produces; for 0x00004241 the bytes 41 and 42 give A and B.
            char first = (char)((guid >> 0) & 0xff);
            char second = (char)((guid >> 8) & 0xff);
            char third = (char)((guid >> 16) & 0xff);
            char fourth = (char)((guid >> 24) & 0xff);
            // Zero bytes become spaces so a padded code still prints four characters; 0x00004241
            // becomes A, B and two spaces.
            if (first == 0) first = ' ';
            if (second == 0) second = ' ';
            if (third == 0) third = ' ';
            if (fourth == 0) fourth = ' ';
            return $"{first}{second}{third}{fourth}";
        }


        /// <summary>
        /// Maps a media subtype GUID to the DirectShow format whose entry lists it. It scans
        /// DSGuidMapping in enumeration order and returns the first match. A GUID found in no entry
        /// logs a warning and yields Unknown rather than throwing.
        /// </summary>
        public static DSImagePixelFormatEnum FromDSGuid(Guid guid)
        {
            foreach (var kv in DSGuidMapping)
                if (kv.Value.Contains(guid))
                    return kv.Key;
            // The FourCC can only be recovered from GUIDs with the DirectShow suffix, so only then
            // does the warning name the code; other GUIDs are logged bare.
            uint? fourCC = DSImagePixelFormat.GetFourCCFromGuid(guid);
            if(fourCC != null)
            {
                var fourCCStr = DSImagePixelFormat.GetStringFromFourCC(fourCC.Value);
                Log.Video.Warn($"Did not recognize guid: ({guid}). FourCC: {fourCCStr}.");
            }
            else
            {
                Log.Video.Warn($"Did not recognize guid: ({guid})");
            }
            
            return DSImagePixelFormatEnum.Unknown;
        }

        /// <summary>
        /// Maps each core format to the DirectShow formats that carry it. GetDSImagePixelFormat and
        /// GetDSGuids pick the first element of each array when converting forward. The later
        /// elements are only reached by the reverse scan in
        /// GetImagePixelFormatFromDSImagePixelFormatEnum.
        /// </summary>
        public static readonly Dictionary<ImagePixelFormatEnum, DSImagePixelFormatEnum[]> ImagePixelFormatEnum_DSImagePixelFormatEnum = new Dictionary<ImagePixelFormatEnum, DSImagePixelFormatEnum[]>()
        {
            { ImagePixelFormatEnum.Unknown, new DSImagePixelFormatEnum[]{ DSImagePixelFormatEnum.Unknown } },
            { ImagePixelFormatEnum.Huffyuv, new DSImagePixelFormatEnum[]{ DSImagePixelFormatEnum.Huffyuv } },
            { ImagePixelFormatEnum.Lagarith, new DSImagePixelFormatEnum[]{ DSImagePixelFormatEnum.Lagarith } },
            { ImagePixelFormatEnum.DSDV, new DSImagePixelFormatEnum[]{ DSImagePixelFormatEnum.DVSD } },
            { ImagePixelFormatEnum.MJPEG, new DSImagePixelFormatEnum[]{ DSImagePixelFormatEnum.MJPEG } },

            { ImagePixelFormatEnum.Rgb1, new DSImagePixelFormatEnum[]{ DSImagePixelFormatEnum.RGB1 } },
            { ImagePixelFormatEnum.Rgb4, new DSImagePixelFormatEnum[]{ DSImagePixelFormatEnum.RGB4 } },
            { ImagePixelFormatEnum.Rgb8, new DSImagePixelFormatEnum[]{ DSImagePixelFormatEnum.RGB8 } },
            { ImagePixelFormatEnum.Rgb16_555, new DSImagePixelFormatEnum[]{ DSImagePixelFormatEnum.RGB16_555 } },
            { ImagePixelFormatEnum.Rgb16_565, new DSImagePixelFormatEnum[]{ DSImagePixelFormatEnum.RGB16_565 } },
            { ImagePixelFormatEnum.Rgb24, new DSImagePixelFormatEnum[]{ DSImagePixelFormatEnum.RGB24 } },
            { ImagePixelFormatEnum.Rgb32, new DSImagePixelFormatEnum[]{ DSImagePixelFormatEnum.RGB32 } },

            { ImagePixelFormatEnum.Yuv_444, new DSImagePixelFormatEnum[]{ DSImagePixelFormatEnum.Y41B } },
            { ImagePixelFormatEnum.Yuv_422, new DSImagePixelFormatEnum[]{ DSImagePixelFormatEnum._422P, DSImagePixelFormatEnum.Y42B, DSImagePixelFormatEnum.P422 } },
            { ImagePixelFormatEnum.Yuv_420, new DSImagePixelFormatEnum[]{ DSImagePixelFormatEnum.I420, DSImagePixelFormatEnum.IYUV } },
            { ImagePixelFormatEnum.Yuv_422_YUY2, new DSImagePixelFormatEnum[]{ DSImagePixelFormatEnum.YUY2, DSImagePixelFormatEnum.V422, DSImagePixelFormatEnum.YUNV, DSImagePixelFormatEnum.VYUY, DSImagePixelFormatEnum.YUVS,  DSImagePixelFormatEnum.YUYV } },
            { ImagePixelFormatEnum.Yuv411, new DSImagePixelFormatEnum[]{ DSImagePixelFormatEnum.Y411, DSImagePixelFormatEnum.IYU1 } },

            { ImagePixelFormatEnum.YVYU_422, new DSImagePixelFormatEnum[]{ DSImagePixelFormatEnum.UYVY, DSImagePixelFormatEnum.HDYC, DSImagePixelFormatEnum.UYNV, DSImagePixelFormatEnum.UYNY, DSImagePixelFormatEnum.Y422 } },
            { ImagePixelFormatEnum.NV12, new DSImagePixelFormatEnum[]{ DSImagePixelFormatEnum.NV12 } },
            { ImagePixelFormatEnum.NV21, new DSImagePixelFormatEnum[]{ DSImagePixelFormatEnum.NV21 } },

            { ImagePixelFormatEnum.Monochrome8, new DSImagePixelFormatEnum[]{ DSImagePixelFormatEnum.Y800, DSImagePixelFormatEnum.Y8, DSImagePixelFormatEnum.GREY } },
            { ImagePixelFormatEnum.Monochrome16, new DSImagePixelFormatEnum[]{ DSImagePixelFormatEnum.Y16 } },

            { ImagePixelFormatEnum.CFA_BG, new DSImagePixelFormatEnum[]{ DSImagePixelFormatEnum.BGGR, DSImagePixelFormatEnum.BA81 } },
            { ImagePixelFormatEnum.CFA_GB, new DSImagePixelFormatEnum[]{ DSImagePixelFormatEnum.GBRG } },
            { ImagePixelFormatEnum.CFA_GR, new DSImagePixelFormatEnum[]{ DSImagePixelFormatEnum.GRBG } },
            { ImagePixelFormatEnum.CFA_RG, new DSImagePixelFormatEnum[]{ DSImagePixelFormatEnum.RGGB } },
            { ImagePixelFormatEnum.CFA_BG_Companded, new DSImagePixelFormatEnum[]{ DSImagePixelFormatEnum.BGCp } },
            { ImagePixelFormatEnum.CFA_GB_Companded, new DSImagePixelFormatEnum[]{ DSImagePixelFormatEnum.GBCp } },
            { ImagePixelFormatEnum.CFA_GR_Companded, new DSImagePixelFormatEnum[]{ DSImagePixelFormatEnum.GRCp } },
            { ImagePixelFormatEnum.CFA_RG_Companded, new DSImagePixelFormatEnum[]{ DSImagePixelFormatEnum.RGCp } },
            { ImagePixelFormatEnum.CFA_BG16, new DSImagePixelFormatEnum[]{ DSImagePixelFormatEnum.BG16 } },
            { ImagePixelFormatEnum.CFA_GB16, new DSImagePixelFormatEnum[]{ DSImagePixelFormatEnum.GB16 } },
            { ImagePixelFormatEnum.CFA_GR16, new DSImagePixelFormatEnum[]{ DSImagePixelFormatEnum.GR16 } },
            { ImagePixelFormatEnum.CFA_RG16, new DSImagePixelFormatEnum[]{ DSImagePixelFormatEnum.RG16 } },
        };

        /// <summary>
        /// Lists the subtype GUIDs accepted for each DirectShow format. GetDSGuid hands out the
        /// first GUID of each array, while FromDSGuid accepts any of them, which lets many formats
        /// match both upper- and lowercase FourCC spellings. Unknown has no entry, so GetDSGuid
        /// throws for it and GetDSGuids returns nothing.
        /// </summary>
        public static readonly Dictionary<DSImagePixelFormatEnum, Guid[]> DSGuidMapping = new Dictionary<DSImagePixelFormatEnum, Guid[]>
        {
            { DSImagePixelFormatEnum.RGB1, new Guid[] { MediaSubType.RGB1 } },
            { DSImagePixelFormatEnum.RGB4, new Guid[] { MediaSubType.RGB4 } },
            { DSImagePixelFormatEnum.RGB8, new Guid[] { MediaSubType.RGB8 } },
            { DSImagePixelFormatEnum.RGB16_555, new Guid[] { MediaSubType.RGB555 } },
            { DSImagePixelFormatEnum.RGB16_565, new Guid[] { MediaSubType.RGB565 } },
            { DSImagePixelFormatEnum.RGB24, new Guid[] { MediaSubType.RGB24 } },
            { DSImagePixelFormatEnum.RGB32, new Guid[] { MediaSubType.RGB32 } },
            { DSImagePixelFormatEnum.ARGB32, new Guid[] { MediaSubType.ARGB32 } },

            { DSImagePixelFormatEnum.Y41B, new Guid[] { MakeGuid('Y', '4', '1', 'B'), MakeGuid('y', '4', '1', 'B') } },
            { DSImagePixelFormatEnum.P422, new Guid[] { MakeGuid('P', '4', '2', '2'), MakeGuid('p', '4', '2', '2') } }, // This encoding defines a 4:2:2 format, which stores pixels on a per-row basis and the color data for the pixels are stored by "separate planes"
            { DSImagePixelFormatEnum._422P, new Guid[] { MakeGuid('4', '2', '2', 'P'), MakeGuid('4', '2', '2', 'p') } },
            { DSImagePixelFormatEnum.Y42B, new Guid[] { MakeGuid('Y', '4', '2', 'B'), MakeGuid('y', '4', '2', 'B') } },
            { DSImagePixelFormatEnum.PAL8, new Guid[] { MakeGuid('P', 'A', 'L', '8') } },

            { DSImagePixelFormatEnum.YUV9, new Guid[] { MakeGuid('Y', 'U', 'V', '9')} },
            { DSImagePixelFormatEnum.YVU9, new Guid[] { MakeGuid('Y', 'V', 'U', '9') } },

            { DSImagePixelFormatEnum.YUY2, new Guid[] { MediaSubType.YUY2, MakeGuid('y', 'u', 'y', '2') } },
            { DSImagePixelFormatEnum.V422, new Guid[] { MakeGuid('V', '4', '2', '2'), MakeGuid('y', '4', '2', '2') } },
            { DSImagePixelFormatEnum.YUNV, new Guid[] { MakeGuid('Y', 'U', 'N', 'V'), MakeGuid('y', 'u', 'n', 'v') } },
            { DSImagePixelFormatEnum.VYUY, new Guid[] { MakeGuid('V', 'Y', 'U', 'Y'), MakeGuid('V', 'Y', 'U', 'V') } },
            { DSImagePixelFormatEnum.YUVS, new Guid[] { MakeGuid('Y', 'U', 'V', 'S'), MakeGuid('y', 'u', 'v', 's') } },
            { DSImagePixelFormatEnum.YUV2, new Guid[] { MakeGuid('Y', 'U', 'V', '2'), MakeGuid('y', 'u', 'v', '2') } },
            { DSImagePixelFormatEnum.YUYV, new Guid[] { MediaSubType.YUYV } },
            { DSImagePixelFormatEnum.YVYU, new Guid[] { MediaSubType.YVYU } },

            { DSImagePixelFormatEnum.Y411, new Guid[] { MakeGuid('Y', '4', '1', '1') } },
            { DSImagePixelFormatEnum.IYU1, new Guid[] { MakeGuid('I', 'Y', 'U', '1') } },
            { DSImagePixelFormatEnum.IYU2, new Guid[] { MakeGuid('I', 'Y', 'U', '2') } },

            { DSImagePixelFormatEnum.UYVY, new Guid[] { MediaSubType.UYVY, MakeGuid('u', 'y', 'v', 'y') } },
            { DSImagePixelFormatEnum.Y422, new Guid[] { MakeGuid('Y', '4', '2', '2') } },
            { DSImagePixelFormatEnum.UYNV, new Guid[] { MakeGuid('U', 'Y', 'N', 'V') } },
            { DSImagePixelFormatEnum.UYNY, new Guid[] { MakeGuid('U', 'Y', 'N', 'Y') } },
            { DSImagePixelFormatEnum.HDYC, new Guid[] { MakeGuid('H', 'D', 'Y', 'C') } },

            { DSImagePixelFormatEnum.I420, new Guid[] { MediaSubType.I420 } },
            { DSImagePixelFormatEnum.IYUV, new Guid[] { MediaSubType.IYUV } },
            { DSImagePixelFormatEnum.NV12, new Guid[] { MakeGuid('N', 'V', '1', '2'), MakeGuid('n', 'V', '1', '2') } },
            { DSImagePixelFormatEnum.NV21, new Guid[] { MakeGuid('N', 'V', '2', '1'), MakeGuid('n', 'V', '2', '1') } },
            { DSImagePixelFormatEnum.YV12, new Guid[] { MakeGuid('Y', 'V', '1', '2'), MakeGuid('y', 'V', '1', '2') } },
            { DSImagePixelFormatEnum.YV16, new Guid[] { MakeGuid('Y', 'V', '1', '6'), MakeGuid('y', 'V', '1', '6') } },
            { DSImagePixelFormatEnum.YV24, new Guid[] { MakeGuid('Y', 'V', '2', '4'), MakeGuid('y', 'V', '2', '4') } },
            { DSImagePixelFormatEnum.GREY, new Guid[] { MakeGuid('G', 'R', 'E', 'Y') } },
            { DSImagePixelFormatEnum.Y800, new Guid[] { MakeGuid('Y', '8', '0', '0') } },
            { DSImagePixelFormatEnum.Y8, new Guid[] { MakeGuid('Y', '8', ' ', ' ') } },
            { DSImagePixelFormatEnum.Y16, new Guid[] { MakeGuid('Y', '1', '6', ' ') } },
            { DSImagePixelFormatEnum.IMC1, new Guid[] { MediaSubType.IMC1 } },
            { DSImagePixelFormatEnum.IMC2, new Guid[] { MediaSubType.IMC2 } },
            { DSImagePixelFormatEnum.IMC3, new Guid[] { MediaSubType.IMC3 } },
            { DSImagePixelFormatEnum.IMC4, new Guid[] { MediaSubType.IMC4 } },

            { DSImagePixelFormatEnum.BA81, new Guid[] { MakeGuid('B', 'A', '8', '1') } },
            { DSImagePixelFormatEnum.BGGR, new Guid[] { MakeGuid('B', 'G', 'G', 'R') } },
            { DSImagePixelFormatEnum.GBRG, new Guid[] { MakeGuid('G', 'B', 'R', 'G') } },
            { DSImagePixelFormatEnum.GRBG, new Guid[] { MakeGuid('G', 'R', 'B', 'G') } },
            { DSImagePixelFormatEnum.RGGB, new Guid[] { MakeGuid('R', 'G', 'G', 'B') } },
            { DSImagePixelFormatEnum.GRCp, new Guid[] { MakeGuid('G', 'R', 'C', 'p') } },
            { DSImagePixelFormatEnum.RGCp, new Guid[] { MakeGuid('R', 'G', 'C', 'p') } },
            { DSImagePixelFormatEnum.GBCp, new Guid[] { MakeGuid('G', 'B', 'C', 'p') } },
            { DSImagePixelFormatEnum.BGCp, new Guid[] { MakeGuid('B', 'G', 'C', 'p') } },
            { DSImagePixelFormatEnum.GR16, new Guid[] { MakeGuid('G', 'R', '1', '6') } },
            { DSImagePixelFormatEnum.RG16, new Guid[] { MakeGuid('R', 'G', '1', '6') } },
            { DSImagePixelFormatEnum.GB16, new Guid[] { MakeGuid('G', 'B', '1', '6') } },
            { DSImagePixelFormatEnum.BG16, new Guid[] { MakeGuid('B', 'G', '1', '6') } },

            { DSImagePixelFormatEnum.Huffyuv, new Guid[] { new Guid("55594648-0000-0010-8000-00AA00389B71") } }, // Huffyuv 4CC code
            { DSImagePixelFormatEnum.Lagarith, new Guid[] { new Guid("5347414C-0000-0010-8000-00AA00389B71") } }, // Lagarith 4CC code
            { DSImagePixelFormatEnum.DVSD, new Guid[] { MakeGuid('d', 'v', 's', 'd'), MakeGuid('D', 'V', 'S', 'D') } }, // dvsd
            { DSImagePixelFormatEnum.MJPEG, new Guid[] { MakeGuid('M', 'J', 'P', 'G'), MakeGuid('m', 'j', 'p', 'g') } },
        };

        /// <summary>
        /// Derived from DSGuidMapping, so it must stay declared after it. Each GUID is turned back
        /// into its FourCC. GUIDs without the DirectShow suffix give null and are dropped, so an
        /// entry may hold fewer codes than GUIDs, or none.
        /// </summary>
        public static readonly Dictionary<DSImagePixelFormatEnum, uint[]> DSFourCCMapping = DSGuidMapping.ToDictionary(kv => kv.Key, kv => kv.Value.Select(GetFourCCFromGuid).Where(v => v != null).Select(v => v.Value).ToArray());

        /// <summary>
        /// Returns the preferred GUID for a DirectShow format, and throws ArgumentException for a
        /// format with no entry, such as Unknown.
        /// </summary>
        public static Guid GetDSGuid(this DSImagePixelFormatEnum pixelFormatEnum) => DSGuidMapping.TryGetValue(pixelFormatEnum, out var guids) ? guids.First() : throw new ArgumentException("This video format is not supported");

        /// <summary>
        /// Converts a core format to its preferred DirectShow format, the first of its array;
        /// formats missing from the table become Unknown instead of throwing.
        /// </summary>
        public static DSImagePixelFormatEnum GetDSImagePixelFormat(this ImagePixelFormatEnum format) => ImagePixelFormatEnum_DSImagePixelFormatEnum.TryGetValue(format, out var dsFormats) ? dsFormats.First() : DSImagePixelFormatEnum.Unknown;

        public static IEnumerable<Guid> GetDSGuids(this DSImagePixelFormatEnum pixelFormatEnum) => DSGuidMapping.TryGetValue(pixelFormatEnum, out var guids) ? guids : Enumerable.Empty<Guid>();

        /// <summary>
        /// Returns only the GUIDs of the preferred DirectShow format, not those of the alternates.
        /// Yuv_420 resolves to I420 and yields MediaSubType.I420 but not MediaSubType.IYUV. An
        /// unmapped core format goes through Unknown and yields an empty sequence.
        /// </summary>
        public static IEnumerable<Guid> GetDSGuids(this ImagePixelFormatEnum pixelFormatEnum) => GetDSImagePixelFormat(pixelFormatEnum).GetDSGuids();

        /// <summary>
        /// Converts a DirectShow format back to a core format and reports through mustSwapUv
        /// whether the two chroma planes must be swapped. Every path assigns mustSwapUv before
        /// returning.
        /// </summary>
        public static ImagePixelFormatEnum GetImagePixelFormatFromDSImagePixelFormatEnum(this DSImagePixelFormatEnum format, out bool mustSwapUv)
        {
            switch (format)
            {
                // YV12, YV16 and YV24 are absent from the core-to-DirectShow table, so they are
                // handled here: each maps to a planar core format and sets mustSwapUv.
                case DSImagePixelFormatEnum.YV12:
                    mustSwapUv = true;
                    return ImagePixelFormatEnum.Yuv_420;
                case DSImagePixelFormatEnum.YV16:
                    mustSwapUv = true;
                    return ImagePixelFormatEnum.Yuv_422;
                case DSImagePixelFormatEnum.YV24:
                    mustSwapUv = true;
                    return ImagePixelFormatEnum.Yuv_444;
                default:
                    mustSwapUv = false;
                    // Scans every array, not just first elements, so alternates such as IYUV still
                    // map back to Yuv_420; a format found nowhere yields Unknown.
                    foreach (var kv in ImagePixelFormatEnum_DSImagePixelFormatEnum)
                    {
                        foreach (var f in kv.Value)
                        {
                            if (f == format)
                                return kv.Key;
                        }
                    }
                    return ImagePixelFormatEnum.Unknown;
            }
        }
    }
}
