/*
 * Pairs a pixel layout with an optional Bayer colour filter as an immutable value, and converts it
 * to and from DirectShow media subtype GUIDs. GUIDs are built from two static tables: RgbSubTypes
 * gives the RGB formats fixed GUIDs, and FourCCs lists the FourCC codes of each YUV or compressed
 * format, which FourCCToGuid turns into GUIDs. FromDSGuid searches both tables in reverse, and
 * GetDSGuid looks them up forward. Instances come only from the static fields, FromEnum and
 * DeepCopy, and compare by value, so a new instance equals the matching static one.
 */
using System;
using System.Collections.Generic;

namespace TelnoRen.Video.Interfaces
{
    /// <summary>
    /// A pixel layout (VideoPixelFormatEnum) with, for raw sensor data, the Bayer pattern of its
    /// colour filter. Two instances are equal when both parts are equal. Formats map to and from
    /// DirectShow media subtype GUIDs: a FourCC subtype is the code in the first GUID group
    /// followed by the fixed FourCC tail; the RGB subtypes have GUIDs of their own.
    /// </summary>
    public sealed class VideoPixelFormat : IEquatable<VideoPixelFormat>
    {
        /// <summary>
        /// Appended after the eight hex digits that FourCCToGuid builds, this completes a GUID
        /// string in the usual 8-4-4-4-12 form.
        /// </summary>
        private const string FourCCGuidTail = "-0000-0010-8000-00AA00389B71";

        // DirectShow RGB subtypes are stored bottom-up in BGR(A) byte order.
        private static readonly Dictionary<VideoPixelFormatEnum, Guid> RgbSubTypes = new Dictionary<VideoPixelFormatEnum, Guid>
        {
            { VideoPixelFormatEnum.BGR16_565, new Guid("e436eb7b-524f-11ce-9f53-0020af0ba770") },
            { VideoPixelFormatEnum.BGR16_555, new Guid("e436eb7c-524f-11ce-9f53-0020af0ba770") },
            { VideoPixelFormatEnum.BGR24, new Guid("e436eb7d-524f-11ce-9f53-0020af0ba770") },
            { VideoPixelFormatEnum.BGRA32, new Guid("e436eb7e-524f-11ce-9f53-0020af0ba770") },
        };

        // ARGB32 is a second DirectShow subtype with the BGRA byte order.
        private static readonly Guid ArgbSubType = new Guid("773c9ac0-3274-11d0-b724-00aa006c1a01");

        // The first code of a format is the one written; all of them are read.
        private static readonly Dictionary<VideoPixelFormatEnum, string[]> FourCCs = new Dictionary<VideoPixelFormatEnum, string[]>
        {
            { VideoPixelFormatEnum.YUV411, new[] { "Y411", "Y41P" } },
            { VideoPixelFormatEnum.YUV422, new[] { "YUY2", "YUYV", "YUNV", "V422" } },
            { VideoPixelFormatEnum.UYVY422, new[] { "UYVY", "HDYC", "UYNV" } },
            { VideoPixelFormatEnum.I420, new[] { "I420" } },
            { VideoPixelFormatEnum.IYUV, new[] { "IYUV" } },
            { VideoPixelFormatEnum.Y422, new[] { "Y422" } },
            { VideoPixelFormatEnum.YV12, new[] { "YV12" } },
            { VideoPixelFormatEnum.YV16, new[] { "YV16" } },
            { VideoPixelFormatEnum.NV12, new[] { "NV12" } },
            { VideoPixelFormatEnum.Y800, new[] { "Y800" } },
            { VideoPixelFormatEnum.Y8, new[] { "Y8  " } },
            { VideoPixelFormatEnum.Y160, new[] { "Y160" } },
            { VideoPixelFormatEnum.Huffyuv, new[] { "HFYU" } },
            { VideoPixelFormatEnum.Lagarith, new[] { "LAGS" } },
            { VideoPixelFormatEnum.DVSD, new[] { "dvsd", "DVSD" } },
            { VideoPixelFormatEnum.MJPEG, new[] { "MJPG" } },
            { VideoPixelFormatEnum.AYUV, new[] { "AYUV" } },
            { VideoPixelFormatEnum.IMC1, new[] { "IMC1" } },
            { VideoPixelFormatEnum.IMC2, new[] { "IMC2" } },
            { VideoPixelFormatEnum.IMC3, new[] { "IMC3" } },
            { VideoPixelFormatEnum.IMC4, new[] { "IMC4" } },
        };

        /// <summary>
        /// These shared instances are convenient constants, but a format built by FromEnum with the
        /// same parts is equal to them under Equals and ==.
        /// </summary>
        public static readonly VideoPixelFormat Unknown = new VideoPixelFormat(VideoPixelFormatEnum.Unknown);
        public static readonly VideoPixelFormat Rgb24 = new VideoPixelFormat(VideoPixelFormatEnum.RGB24);
        public static readonly VideoPixelFormat Bgr24 = new VideoPixelFormat(VideoPixelFormatEnum.BGR24);
        public static readonly VideoPixelFormat Rgba32 = new VideoPixelFormat(VideoPixelFormatEnum.RGBA32);
        public static readonly VideoPixelFormat Bgra32 = new VideoPixelFormat(VideoPixelFormatEnum.BGRA32);
        public static readonly VideoPixelFormat Gray8 = new VideoPixelFormat(VideoPixelFormatEnum.Gray8);
        public static readonly VideoPixelFormat Gray16LE = new VideoPixelFormat(VideoPixelFormatEnum.Gray16LE);
        public static readonly VideoPixelFormat Huffyuv = new VideoPixelFormat(VideoPixelFormatEnum.Huffyuv);
        public static readonly VideoPixelFormat DVSD = new VideoPixelFormat(VideoPixelFormatEnum.DVSD);
        public static readonly VideoPixelFormat MJPEG = new VideoPixelFormat(VideoPixelFormatEnum.MJPEG);

        /// <summary>Raw 8 bit sensor data with no colour filter pattern given.</summary>
        public static readonly VideoPixelFormat Bayer8 = new VideoPixelFormat(VideoPixelFormatEnum.Raw8);
        /// <summary>
        /// The raw formats differ only by VideoColorFilter, so Bayer8_RGGB and Bayer8_BGGR are
        /// unequal and hash differently even though PixelFormat matches.
        /// </summary>
        public static readonly VideoPixelFormat Bayer8_RGGB = new VideoPixelFormat(VideoPixelFormatEnum.Raw8, VideoColorFilterEnum.Bayer_RGGB);
        public static readonly VideoPixelFormat Bayer8_GRBG = new VideoPixelFormat(VideoPixelFormatEnum.Raw8, VideoColorFilterEnum.Bayer_GRBG);
        public static readonly VideoPixelFormat Bayer8_GBRG = new VideoPixelFormat(VideoPixelFormatEnum.Raw8, VideoColorFilterEnum.Bayer_GBRG);
        public static readonly VideoPixelFormat Bayer8_BGGR = new VideoPixelFormat(VideoPixelFormatEnum.Raw8, VideoColorFilterEnum.Bayer_BGGR);
        public static readonly VideoPixelFormat Bayer16_RGGB = new VideoPixelFormat(VideoPixelFormatEnum.Raw16, VideoColorFilterEnum.Bayer_RGGB);
        public static readonly VideoPixelFormat Bayer16_GRBG = new VideoPixelFormat(VideoPixelFormatEnum.Raw16, VideoColorFilterEnum.Bayer_GRBG);
        public static readonly VideoPixelFormat Bayer16_GBRG = new VideoPixelFormat(VideoPixelFormatEnum.Raw16, VideoColorFilterEnum.Bayer_GBRG);
        public static readonly VideoPixelFormat Bayer16_BGGR = new VideoPixelFormat(VideoPixelFormatEnum.Raw16, VideoColorFilterEnum.Bayer_BGGR);

        /// <summary>
        /// Being private, the constructor keeps creation inside this class; both properties have
        /// private setters that are written only here, so an instance never changes after
        /// construction.
        /// </summary>
        private VideoPixelFormat(VideoPixelFormatEnum pixelFormat, VideoColorFilterEnum videoColorFilter = VideoColorFilterEnum.None)
        {
            PixelFormat = pixelFormat;
            VideoColorFilter = videoColorFilter;
        }

        public VideoPixelFormatEnum PixelFormat { get; private set; }

        public VideoColorFilterEnum VideoColorFilter { get; private set; }

        /// <summary>
        /// Bits one pixel takes in memory; planar and subsampled YUV layouts give their average
        /// (12 for 4:2:0). Compressed formats give 0.
        /// </summary>
        public int BitsPerPixel
        {
            // The result makes buffer sizes computable, e.g. a 640x480 I420 frame takes 640 * 480
            // * 12 / 8 = 460800 bytes. The colour filter plays no part, so every Raw8 variant
            // gives 8.
            get
            {
                switch (PixelFormat)
                {
                    case VideoPixelFormatEnum.Gray8:
                    case VideoPixelFormatEnum.Raw8:
                    case VideoPixelFormatEnum.Y800:
                    case VideoPixelFormatEnum.Y8:
                        return 8;
                    case VideoPixelFormatEnum.YUV411:
                    case VideoPixelFormatEnum.I420:
                    case VideoPixelFormatEnum.IYUV:
                    case VideoPixelFormatEnum.YV12:
                    case VideoPixelFormatEnum.NV12:
                    case VideoPixelFormatEnum.IMC1:
                    case VideoPixelFormatEnum.IMC2:
                    case VideoPixelFormatEnum.IMC3:
                    case VideoPixelFormatEnum.IMC4:
                        return 12;
                    case VideoPixelFormatEnum.Gray16LE:
                    case VideoPixelFormatEnum.BGR16_555:
                    case VideoPixelFormatEnum.BGR16_565:
                    case VideoPixelFormatEnum.Raw16:
                    case VideoPixelFormatEnum.YUV422:
                    case VideoPixelFormatEnum.UYVY422:
                    case VideoPixelFormatEnum.Y422:
                    case VideoPixelFormatEnum.YV16:
                    case VideoPixelFormatEnum.Y160:
                        return 16;
                    case VideoPixelFormatEnum.RGB24:
                    case VideoPixelFormatEnum.BGR24:
                    case VideoPixelFormatEnum.YUV444:
                        return 24;
                    case VideoPixelFormatEnum.BGRA32:
                    case VideoPixelFormatEnum.RGBA32:
                    case VideoPixelFormatEnum.ARGB32:
                    case VideoPixelFormatEnum.ABGR32:
                    case VideoPixelFormatEnum.AYUV:
                        return 32;
                    // Unknown, Raw formats outside the cases above and the compressed codes such
                    // as Huffyuv, Lagarith, DVSD and MJPEG all end here.
                    default:
                        return 0;
                }
            }
        }

        public static VideoPixelFormat FromEnum(VideoPixelFormatEnum pixelFormat, VideoColorFilterEnum videoColorFilter = VideoColorFilterEnum.None)
        {
            return new VideoPixelFormat(pixelFormat, videoColorFilter);
        }

        /// <summary>
        /// The format of a DirectShow media subtype; Unknown when the subtype is none of the known
        /// ones.
        /// </summary>
        public static VideoPixelFormat FromDSGuid(Guid subType)
        {
            // ARGB32 is tested first and mapped to the Bgra32 instance, so the round trip is
            // lossy: GetDSGuid on that result returns the BGRA32 GUID from RgbSubTypes, not this
            // one.
            if (subType == ArgbSubType)
            {
                return Bgra32;
            }
            // The tables are keyed by format, so a GUID lookup is a linear scan over their
            // entries.
            foreach (var pair in RgbSubTypes)
            {
                if (pair.Value == subType)
                {
                    return FromEnum(pair.Key);
                }
            }
            // Every alias is compared, not just the first. For example, the GUID of "YUYV" yields
            // YUV422, and GetDSGuid on that yields the GUID of "YUY2". Case matters because the
            // characters go into the number, which is why both "dvsd" and "DVSD" are listed.
            foreach (var pair in FourCCs)
            {
                foreach (var fourCC in pair.Value)
                {
                    if (FourCCToGuid(fourCC) == subType)
                    {
                        return FromEnum(pair.Key);
                    }
                }
            }
            // Unknown is the shared static instance, so callers can test the result with ==
            // Unknown.
            return Unknown;
        }

        /// <summary>
        /// Same as FromDSGuid: formats are named by their media subtype GUID.
        /// </summary>
        public static VideoPixelFormat FromGuid(Guid subType)
        {
            return FromDSGuid(subType);
        }

        /// <summary>
        /// The DirectShow media subtype of this format; Guid.Empty when DirectShow has none for it.
        /// </summary>
        public Guid GetDSGuid()
        {
            // VideoColorFilter is ignored here, and formats in neither table (RGB24, RGBA32,
            // Gray8, Gray16LE, Raw8, Raw16 and others) fall through to Guid.Empty.
            Guid subType;
            if (RgbSubTypes.TryGetValue(PixelFormat, out subType))
            {
                return subType;
            }
            string[] fourCCs;
            if (FourCCs.TryGetValue(PixelFormat, out fourCCs))
            {
                // Only the first code of the list is written, as the FourCCs table rule says.
                return FourCCToGuid(fourCCs[0]);
            }
            return Guid.Empty;
        }

        /// <summary>
        /// The string must have at least four characters or indexing throws; "Y8  " is padded with
        /// two spaces to reach four.
        /// </summary>
        private static Guid FourCCToGuid(string fourCC)
        {
            // The first group is the four characters as a little-endian 32 bit number.
            uint code = (uint)fourCC[0] | ((uint)fourCC[1] << 8) | ((uint)fourCC[2] << 16) | ((uint)fourCC[3] << 24);
            // "X8" gives exactly eight uppercase hex digits, padding with leading zeros, which is
            // the length the GUID constructor needs for the first group.
            return new Guid(code.ToString("X8") + FourCCGuidTail);
        }

        public VideoPixelFormat DeepCopy()
        {
            // Both parts are enums, so this copy is complete; it compares equal to the source but
            // is a different reference.
            return new VideoPixelFormat(PixelFormat, VideoColorFilter);
        }

        public bool Equals(VideoPixelFormat other)
        {
            // The type is sealed, so matching both fields is the whole equality; comparing with
            // null is false rather than an exception.
            if (ReferenceEquals(other, null)) return false;
            return PixelFormat == other.PixelFormat && VideoColorFilter == other.VideoColorFilter;
        }

        public override bool Equals(object obj)
        {
            // The as cast turns an object of any other type into null, and the typed Equals then
            // returns false for it.
            return Equals(obj as VideoPixelFormat);
        }

        public override int GetHashCode()
        {
            // Both parts feed the hash, matching Equals, so instances that are equal always hash
            // alike and work as dictionary keys.
            return ((int)PixelFormat * 397) ^ (int)VideoColorFilter;
        }

        public static bool operator ==(VideoPixelFormat left, VideoPixelFormat right)
        {
            // The null check on left comes first so that null == null is true and null == x does
            // not call a method on null.
            if (ReferenceEquals(left, null)) return ReferenceEquals(right, null);
            return left.Equals(right);
        }

        public static bool operator !=(VideoPixelFormat left, VideoPixelFormat right)
        {
            return !(left == right);
        }

        public override string ToString()
        {
            // A plain format prints as its enum name, e.g. "Gray8", while a filtered one adds the
            // filter, e.g. "Raw8 Bayer_RGGB".
            return VideoColorFilter == VideoColorFilterEnum.None
                ? PixelFormat.ToString()
                : PixelFormat + " " + VideoColorFilter;
        }
    }
}
