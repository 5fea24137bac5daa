/*
 * Translates between the program's VideoPixelFormatEnum, the DirectShow-specific
 * DSVideoPixelFormatEnum and DirectShow media subtype GUIDs. Two static tables drive it: one maps
 * each program format to one or more DS formats, the other maps each DS format to one or more
 * GUIDs. A table of FourCC codes is derived from the second one when the type initializes. Forward
 * lookups take the first element of an array, and reverse lookups scan the arrays for a match, so
 * the order inside each array decides which value is preferred when writing. MakeGuid,
 * GetFourCCFromGuid and GetStringFromFourCC convert between FourCC codes, FourCC-based GUIDs and
 * printable text.
 */
using DirectShowLib;
using MelraLin.Collect.Core.Video;
using MotionCatalyst.Logging;

namespace MelraLin.Video.DirectShow
{
    public static class DSVideoPixelFormat
    {
        /// <summary>
        /// Static field initializers run in textual order, and DSGuidMapping uses this suffix both
        /// through MakeGuid and directly, so it has to stay declared above that table or it would
        /// still be null while the table is built.
        /// </summary>
        public static readonly string DirectShowFourCCGuidSuffix = "-0000-0010-8000-00AA00389B71";

        /// <summary>
        /// The first DS format in each array is the one GetDSVideoPixelFormat picks, while the
        /// reverse lookup accepts any element. Because the reverse lookup returns the first key
        /// found whose array contains a format, a DS format listed under two keys would resolve to
        /// only one of them.
        /// </summary>
        public static readonly Dictionary<VideoPixelFormatEnum, DSVideoPixelFormatEnum[]>
            VideoPixelFormatEnum_DSVideoPixelFormatEnum = new()
            {
                { VideoPixelFormatEnum.Unknown, new[] { DSVideoPixelFormatEnum.Unknown }},
                { VideoPixelFormatEnum.Huffyuv, new[] { DSVideoPixelFormatEnum.Huffyuv }},
                { VideoPixelFormatEnum.Lagarith, new[] { DSVideoPixelFormatEnum.Lagarith }},
                { VideoPixelFormatEnum.DVSD, new[] { DSVideoPixelFormatEnum.DVSD }},
                { VideoPixelFormatEnum.MJPEG, new[] { DSVideoPixelFormatEnum.MJPEG }},

                { VideoPixelFormatEnum.RGB15555, new[] { DSVideoPixelFormatEnum.RGB1 }},
                { VideoPixelFormatEnum.RGB24, new[] { DSVideoPixelFormatEnum.RGB4 }},
                { VideoPixelFormatEnum.RGB32, new[] { DSVideoPixelFormatEnum.RGB8 }},
                { VideoPixelFormatEnum.RGB16555, new[] { DSVideoPixelFormatEnum.RGB16_555 }},
                { VideoPixelFormatEnum.RGB16565, new[] { DSVideoPixelFormatEnum.RGB16_565 }},
                { VideoPixelFormatEnum.RGB24_1, new[] { DSVideoPixelFormatEnum.RGB24 }},
                { VideoPixelFormatEnum.RGB32_1, new[] { DSVideoPixelFormatEnum.RGB32 }},
                { VideoPixelFormatEnum.YUV411P, new[] { DSVideoPixelFormatEnum.Y41B }},
                { VideoPixelFormatEnum.YUV422P, new[] { DSVideoPixelFormatEnum._422P,
                    DSVideoPixelFormatEnum.Y42B, DSVideoPixelFormatEnum.P422 }},
                { VideoPixelFormatEnum.YUV420P, new[] { DSVideoPixelFormatEnum.I420,
                    DSVideoPixelFormatEnum.IYUV }},
                { VideoPixelFormatEnum.YUV422,
                    new[]
                    {
                        DSVideoPixelFormatEnum.YUY2, DSVideoPixelFormatEnum.V422, DSVideoPixelFormatEnum.YUNV,
                        DSVideoPixelFormatEnum.VYUY, DSVideoPixelFormatEnum.YUVS, DSVideoPixelFormatEnum.YUYV
                    }
                },
                { VideoPixelFormatEnum.YUV411, new[] {DSVideoPixelFormatEnum.Y411, DSVideoPixelFormatEnum.IYU1 }},
                {
                    VideoPixelFormatEnum.YUV422_1,
                    new[]
                    {
                        DSVideoPixelFormatEnum.UYVY, DSVideoPixelFormatEnum.HDYC, DSVideoPixelFormatEnum.UYNV,
                        DSVideoPixelFormatEnum.UYNY, DSVideoPixelFormatEnum.Y422
                    }
                },
                { VideoPixelFormatEnum.NV12, new[] {DSVideoPixelFormatEnum.NV12}},
                { VideoPixelFormatEnum.NV21, new[] {DSVideoPixelFormatEnum.NV21}},
                { VideoPixelFormatEnum.GRAY, new[] { DSVideoPixelFormatEnum.Y800,
                    DSVideoPixelFormatEnum.Y8, DSVideoPixelFormatEnum.GREY }},
                { VideoPixelFormatEnum.GRAY16LE, new[] { DSVideoPixelFormatEnum.Y16 }},
                { VideoPixelFormatEnum.BayerBGGR8, new[] { DSVideoPixelFormatEnum.BGGR,
                    DSVideoPixelFormatEnum.BA81 }},
                { VideoPixelFormatEnum.BayerGBRG8, new[] { DSVideoPixelFormatEnum.GBRG }},
                { VideoPixelFormatEnum.BayerGRBG8, new[] { DSVideoPixelFormatEnum.GRBG }},
                { VideoPixelFormatEnum.BayerRGGB8, new[] { DSVideoPixelFormatEnum.RGGB }},
                { VideoPixelFormatEnum.BayerBGGR16, new[] { DSVideoPixelFormatEnum.BGCp }},
                { VideoPixelFormatEnum.BayerGBRG16, new[] { DSVideoPixelFormatEnum.GBCp }},
                { VideoPixelFormatEnum.BayerGRBG16, new[] { DSVideoPixelFormatEnum.GRCp }},
                { VideoPixelFormatEnum.BayerRGGB16, new[] { DSVideoPixelFormatEnum.RGCp }},
                { VideoPixelFormatEnum.BayerBGGR16_1, new[] { DSVideoPixelFormatEnum.BG16 }},
                { VideoPixelFormatEnum.BayerGBRG16_1, new[] { DSVideoPixelFormatEnum.GB16 }},
                { VideoPixelFormatEnum.BayerGRBG16_1, new[] { DSVideoPixelFormatEnum.GR16 }},
                { VideoPixelFormatEnum.BayerRGGB16_1, new[] { DSVideoPixelFormatEnum.RG16 }} };

        /// <summary>
        /// Several entries list a second, case-variant GUID so FromDSGuid recognizes either
        /// spelling; GetDSGuid returns only the first. Keys missing here, including Unknown, make
        /// GetDSGuid throw and GetDSGuids return an empty sequence.
        /// </summary>
        public static readonly Dictionary<DSVideoPixelFormatEnum, Guid[]> DSGuidMapping = new()
        {
            { DSVideoPixelFormatEnum.RGB1, new[] { MediaSubType.RGB1 } },
            { DSVideoPixelFormatEnum.RGB4, new[] { MediaSubType.RGB4 } },
            { DSVideoPixelFormatEnum.RGB8, new[] { MediaSubType.RGB8 } },
            { DSVideoPixelFormatEnum.RGB16_555, new[] { MediaSubType.RGB555 } },
            { DSVideoPixelFormatEnum.RGB16_565, new[] { MediaSubType.RGB565 } },
            { DSVideoPixelFormatEnum.RGB24, new[] { MediaSubType.RGB24 } },
            { DSVideoPixelFormatEnum.RGB32, new[] { MediaSubType.RGB32 } },
            { DSVideoPixelFormatEnum.ARGB32, new[] { MediaSubType.ARGB32 } },
            { DSVideoPixelFormatEnum.Y41B, new[] { MakeGuid('Y', '4', '1', 'B'), MakeGuid('y', '4', '1', 'B') } },
            { DSVideoPixelFormatEnum.P422, new[] { MakeGuid('P', '4', '2', '2'), MakeGuid('p', '4', '2', '2') } },
            { DSVideoPixelFormatEnum._422P, new[] { MakeGuid('4', '2', '2', 'P'), MakeGuid('4', '2', '2', 'p') } },
            { DSVideoPixelFormatEnum.Y42B, new[] { MakeGuid('Y', '4', '2', 'B'), MakeGuid('y', '4', '2', 'B') } },
            { DSVideoPixelFormatEnum.PAL8, new[] { MakeGuid('P', 'A', 'L', '8') } },
            { DSVideoPixelFormatEnum.YUV9, new[] { MakeGuid('Y', 'U', 'V', '9') } },
            { DSVideoPixelFormatEnum.YVU9, new[] { MakeGuid('Y', 'V', 'U', '9') } },
            {
                DSVideoPixelFormatEnum.YUY2,
                new[] { MediaSubType.YUY2, MakeGuid('y', 'u', 'y', '2') }
            },
            { DSVideoPixelFormatEnum.V422, new[] { MakeGuid('V', '4', '2', '2'), MakeGuid('y', '4', '2', '2') } },
            { DSVideoPixelFormatEnum.YUNV, new[] { MakeGuid('Y', 'U', 'N', 'V'), MakeGuid('y', 'u', 'n', 'v') } },
            { DSVideoPixelFormatEnum.VYUY, new[] { MakeGuid('V', 'Y', 'U', 'Y'), MakeGuid('V', 'Y', 'U', 'V') } },
            { DSVideoPixelFormatEnum.YUVS, new[] { MakeGuid('Y', 'U', 'V', 'S'), MakeGuid('y', 'u', 'v', 's') } },
            { DSVideoPixelFormatEnum.YUV2, new[] { MakeGuid('Y', 'U', 'V', '2'), MakeGuid('y', 'u', 'v', '2') } },
            { DSVideoPixelFormatEnum.YUYV, new[] { MediaSubType.YUYV } },
            { DSVideoPixelFormatEnum.YVYU, new[] { MediaSubType.YVYU } },
            { DSVideoPixelFormatEnum.Y411, new[] { MakeGuid('Y', '4', '1', '1') } },
            { DSVideoPixelFormatEnum.IYU1, new[] { MakeGuid('I', 'Y', 'U', '1') } },
            { DSVideoPixelFormatEnum.IYU2, new[] { MakeGuid('I', 'Y', 'U', '2') } },
            {
                DSVideoPixelFormatEnum.UYVY,
                new[] { MediaSubType.UYVY, MakeGuid('u', 'y', 'v', 'y') }
            },
            { DSVideoPixelFormatEnum.Y422, new[] { MakeGuid('Y', '4', '2', '2') } },
            { DSVideoPixelFormatEnum.UYNV, new[] { MakeGuid('U', 'Y', 'N', 'V') } },
            { DSVideoPixelFormatEnum.UYNY, new[] { MakeGuid('U', 'Y', 'N', 'Y') } },
            { DSVideoPixelFormatEnum.HDYC, new[] { MakeGuid('H', 'D', 'Y', 'C') } },
            { DSVideoPixelFormatEnum.I420, new[] { MediaSubType.I420 } },
            { DSVideoPixelFormatEnum.IYUV, new[] { MediaSubType.IYUV } },
            {
                DSVideoPixelFormatEnum.NV12,
                new[] { MakeGuid('N', 'V', '1', '2'), MakeGuid('n', 'V', '1', '2') }
            },
            {
                DSVideoPixelFormatEnum.NV21,
                new[] { MakeGuid('N', 'V', '2', '1'), MakeGuid('n', 'V', '2', '1') }
            },
            {
                DSVideoPixelFormatEnum.YV12,
                new[] { MakeGuid('Y', 'V', '1', '2'), MakeGuid('y', 'V', '1', '2') }
            },
            {
                DSVideoPixelFormatEnum.YV16,
                new[] { MakeGuid('Y', 'V', '1', '6'), MakeGuid('y', 'V', '1', '6') }
            },
            {
                DSVideoPixelFormatEnum.YV24,
                new[] { MakeGuid('Y', 'V', '2', '4'), MakeGuid('y', 'V', '2', '4') }
            },
            { DSVideoPixelFormatEnum.GREY, new[] { MakeGuid('G', 'R', 'E', 'Y') } },
            { DSVideoPixelFormatEnum.Y800, new[] { MakeGuid('Y', '8', '0', '0') } },
            { DSVideoPixelFormatEnum.Y8, new[] { MakeGuid('Y', '8', ' ', ' ') } },
            { DSVideoPixelFormatEnum.Y16, new[] { MakeGuid('Y', '1', '6', ' ') } },
            { DSVideoPixelFormatEnum.IMC1, new[] { MediaSubType.IMC1 } },
            { DSVideoPixelFormatEnum.IMC2, new[] { MediaSubType.IMC2 } },
            { DSVideoPixelFormatEnum.IMC3, new[] { MediaSubType.IMC3 } },
            { DSVideoPixelFormatEnum.IMC4, new[] { MediaSubType.IMC4 } },

            { DSVideoPixelFormatEnum.BA81, new[] { MakeGuid('B', 'A', '8', '1') } },
            { DSVideoPixelFormatEnum.BGGR, new[] { MakeGuid('B', 'G', 'G', 'R') } },
            { DSVideoPixelFormatEnum.GBRG, new[] { MakeGuid('G', 'B', 'R', 'G') } },
            { DSVideoPixelFormatEnum.GRBG, new[] { MakeGuid('G', 'R', 'B', 'G') } },
            { DSVideoPixelFormatEnum.RGGB, new[] { MakeGuid('R', 'G', 'G', 'B') } },
            { DSVideoPixelFormatEnum.GRCp, new[] { MakeGuid('G', 'R', 'C', 'p') } },
            { DSVideoPixelFormatEnum.RGCp, new[] { MakeGuid('R', 'G', 'C', 'p') } },
            { DSVideoPixelFormatEnum.GBCp, new[] { MakeGuid('G', 'B', 'C', 'p') } },
            { DSVideoPixelFormatEnum.BGCp, new[] { MakeGuid('B', 'G', 'C', 'p') } },
            { DSVideoPixelFormatEnum.GR16, new[] { MakeGuid('G', 'R', '1', '6') } },
            { DSVideoPixelFormatEnum.RG16, new[] { MakeGuid('R', 'G', '1', '6') } },
            { DSVideoPixelFormatEnum.GB16, new[] { MakeGuid('G', 'B', '1', '6') } },
            { DSVideoPixelFormatEnum.BG16, new[] { MakeGuid('B', 'G', '1', '6') } },

            { DSVideoPixelFormatEnum.Huffyuv, new[] {new Guid("55594648" + DirectShowFourCCGuidSuffix)}},
            { DSVideoPixelFormatEnum.Lagarith, new[] {new Guid("5347414C" + DirectShowFourCCGuidSuffix)}},
            { DSVideoPixelFormatEnum.DVSD, new[] { MakeGuid('d', 'v', 's', 'd'), MakeGuid('D', 'V', 'S', 'D') } },
            { DSVideoPixelFormatEnum.MJPEG, new[] { MakeGuid('M', 'J', 'P', 'G'), MakeGuid('m', 'j', 'p', 'g') } },
        };

        /// <summary>
        /// Built once from DSGuidMapping, which must already exist. GUIDs without the FourCC suffix
        /// give null and are dropped, so a key can end up with fewer codes than GUIDs, or with an
        /// empty array.
        /// </summary>
        public static readonly Dictionary<DSVideoPixelFormatEnum, uint[]> DSFourCCMapping = DSGuidMapping.
            ToDictionary(kv => kv.Key,
                kv => kv.Value.Select(GetFourCCFromGuid).Where(v => v.HasValue).Select(v => v!.Value).ToArray());

        public static Guid MakeGuid(uint fourcc)
        {
            // The X8 format writes eight uppercase hex digits, which the Guid parser reads as its
            // first field (Data1); for example, 0x12345678 gives
            // 12345678-0000-0010-8000-00AA00389B71.
            return new Guid($"{fourcc:X8}{DirectShowFourCCGuidSuffix}");
        }

        public static Guid MakeGuid(char ch0, char ch1, char ch2, char ch3)
        {
            return MakeGuid(VideoPixelFormatExtensions.MakeFourCC(ch0, ch1, ch2, ch3));
        }

        public static uint? GetFourCCFromGuid(Guid guid)
        {
            // Guid.ToString produces lowercase hex, so the uppercase suffix only matches because
            // the comparison ignores case; a GUID with any other tail yields null.
            if (!guid.ToString().EndsWith(DirectShowFourCCGuidSuffix, StringComparison.OrdinalIgnoreCase))
            {
                return null;
            }

            // ToByteArray stores Data1 little-endian in the first four bytes, so reading them
            // lowest byte first recovers what MakeGuid was given: Data1 0x12345678 arrives as
            // bytes 78 56 34 12 and is reassembled as 0x12345678.
            var bytes = guid.ToByteArray();
            var fourcc = (uint)bytes[0] | ((uint)bytes[1] << 8) | ((uint)bytes[2] << 16) |
                                  ((uint)bytes[3] << 24);

            return fourcc;
        }

        public static string GetStringFromFourCC(uint guid)
        {
            // Characters are read from the lowest byte upward, so byte 0 becomes the first
            // character of the string; each byte becomes the char with that code point.
            var ch0 = (char)(guid & 0xFF);
            var ch1 = (char)((guid >> 8) & 0xFF);
            var ch2 = (char)((guid >> 16) & 0xFF);
            var ch3 = (char)((guid >> 24) & 0xFF);

            // Zero bytes become spaces so the text stays four printable characters; a value of 0
            // gives four spaces.
            if (ch0 == 0)
            {
                ch0 = ' ';
            }

            if (ch1 == 0)
            {
                ch1 = ' ';
            }

            if (ch2 == 0)
            {
                ch2 = ' ';
            }

            if (ch3 == 0)
            {
                ch3 = ' ';
            }

            return $"{ch0}{ch1}{ch2}{ch3}";
        }

        public static DSVideoPixelFormatEnum FromDSGuid(Guid guid)
        {
            // Linear scan of every entry and every GUID; the key of the first entry found whose
            // array contains the guid is returned.
            foreach (var kv in DSGuidMapping)
            {
                if (kv.Value.Contains(guid))
                {
                    return kv.Key;
                }
            }

            // The FourCC text is added to the warning only when the guid carries the FourCC
            // suffix.
            var fourcc = GetFourCCFromGuid(guid);
            if (fourcc is not null)
            {
                var fourccString = GetStringFromFourCC(fourcc.Value);
                Log.Video.Warn($"Did not recognize guid: ({guid}). FourCC: {fourccString}.");
            }
            else
            {
                Log.Video.Warn($"Did not recognize guid: ({guid})");
            }

            // Unrecognized GUIDs yield Unknown instead of an exception, so callers have to check
            // for it.
            return DSVideoPixelFormatEnum.Unknown;
        }

        public static Guid GetDSGuid(this DSVideoPixelFormatEnum pixelFormatEnum)
        {
            // Only the first GUID of the matching array is returned, so YUY2 gives
            // MediaSubType.YUY2 and never its lowercase variant.
            foreach (var kv in DSGuidMapping)
            {
                if (kv.Key == pixelFormatEnum)
                {
                    return kv.Value.First();
                }
            }

            // Reached for every format without an entry in DSGuidMapping, Unknown included.
            throw new ArgumentException("This video format is not supported");
        }

        public static DSVideoPixelFormatEnum GetDSVideoPixelFormat(this VideoPixelFormatEnum format)
        {
            foreach (var kv in VideoPixelFormatEnum_DSVideoPixelFormatEnum)
            {
                if (kv.Key == format)
                {
                    // For example, YUV422 gives YUY2 and YUV422P gives _422P; formats without an
                    // entry, such as YUV444P, fall through to Unknown.
                    return kv.Value.First();
                }
            }

            return DSVideoPixelFormatEnum.Unknown;
        }

        public static IEnumerable<Guid> GetDSGuids(this DSVideoPixelFormatEnum pixelFormatEnum)
        {
            Guid[]? guids;
            // A missing key gives an empty sequence instead of throwing; otherwise the stored
            // array itself is returned.
            if (!DSGuidMapping.TryGetValue(pixelFormatEnum, out guids))
            {
                return Enumerable.Empty<Guid>();
            }

            return guids;
        }

        public static IEnumerable<Guid> GetDSGuids(this VideoPixelFormatEnum pixelFormatEnum)
        {
            // Only the first DS format is used, so YUV420P yields the I420 GUID but not IYUV's. An
            // unmapped format becomes Unknown, which DSGuidMapping lacks, so the result is empty.
            var tet = GetDSVideoPixelFormat(pixelFormatEnum);
            return GetDSGuids(tet);
        }

        public static VideoPixelFormatEnum GetVideoPixelFormatFromDSVideoPixelFormatEnum(this DSVideoPixelFormatEnum format, out bool mustSwapUv)
        {
            // YV12, YV16 and YV24 appear in no array of the forward table. They are planar formats
            // with V stored before U, so they map to the matching planar format with mustSwapUv
            // set, telling the caller to exchange the chroma planes.
            switch (format)
            {
                case DSVideoPixelFormatEnum.YV12:
                    mustSwapUv = true;
                    return VideoPixelFormatEnum.YUV420P;
                case DSVideoPixelFormatEnum.YV16:
                    mustSwapUv = true;
                    return VideoPixelFormatEnum.YUV422P;
                case DSVideoPixelFormatEnum.YV24:
                    mustSwapUv = true;
                    return VideoPixelFormatEnum.YUV444P;
            }
            // Every other format goes through a reverse search of the forward table, so any listed
            // alias maps back: IYUV gives YUV420P and UYNV gives YUV422_1. Formats listed nowhere,
            // such as ARGB32, give Unknown.
            mustSwapUv = false;
            foreach (var kv in VideoPixelFormatEnum_DSVideoPixelFormatEnum)
            {
                var fourCcs = kv.Value;
                foreach (var dsVideoPixelFormatEnum in fourCcs)
                {
                    if (dsVideoPixelFormatEnum == format)
                    {
                        return kv.Key;
                    }
                }
            }

            return VideoPixelFormatEnum.Unknown;
        }
    }
}
