using System.Collections.Generic;
using FFmpeg.AutoGen.Bindings.DllImport;
using MelraLin.Utils;

namespace MelraLin.Video.FFmpeg.Utils
{
    /// <summary>
    /// Every query method returns a non-empty list: when the codec is null or reports nothing, a
    /// fixed default stands in, so callers can take the first element without a count check.
    /// </summary>
    internal static class FFMpegUtils
    {
        /// <summary>
        /// Unmarshals an AVPixelFormat terminated array (e.g. AVCodec::pix_fmts) into a list.
        /// Stops at terminator (-1 / AVPixelFormat::AV_PIX_FMT_NONE) which is excluded from results.
        /// </summary>
        public static unsafe List<AVPixelFormat>? UnmarshalArray(AVPixelFormat* arrayPtr, int terminator = -1)
        {
            // Null means the codec publishes no list at all, which callers treat differently from
            // an empty list.
            if (arrayPtr == null)
            {
                return null;
            }

            var list = new List<AVPixelFormat>();
            // The element is read as a 32-bit int so it can be compared with the integer
            // terminator; with no terminator in memory the loop runs past the end of the native
            // array.
            for (int* p = (int*)arrayPtr; *p != terminator; p++)
            {
                list.Add((AVPixelFormat)(*p));
            }
            return list;
        }

        /// <summary>
        /// Unmarshals an AVSampleFormat terminated array (e.g. AVCodec::sample_fmts) into a list.
        /// Stops at terminator (-1 / AVSampleFormat::AV_SAMPLE_FMT_NONE) which is excluded from results.
        /// </summary>
        public static unsafe List<AVSampleFormat>? UnmarshalArray(AVSampleFormat* arrayPtr, int terminator = -1)
        {
            if (arrayPtr == null)
            {
                return null;
            }

            var list = new List<AVSampleFormat>();
            // Same int reinterpretation as the pixel-format overload, since the enum is 32 bits
            // wide and the default -1 terminator is a plain int.
            for (int* p = (int*)arrayPtr; *p != terminator; p++)
            {
                list.Add((AVSampleFormat)(*p));
            }
            return list;
        }

        /// <summary>
        /// Unmarshals a zero-terminated int array (e.g. AVCodec::supported_samplerates) into a list.
        /// Stops at the terminator (default 0).
        /// </summary>
        public static unsafe List<int>? UnmarshalArray(int* arrayPtr, int terminator = 0)
        {
            if (arrayPtr == null)
            {
                return null;
            }

            var list = new List<int>();
            // A zero terminator means a zero value can never appear in the returned list.
            for (int* p = arrayPtr; *p != terminator; p++)
            {
                list.Add(*p);
            }
            return list;
        }

        /// <summary>
        /// Unmarshals a zero-terminated ulong array (e.g. channel layout masks) into a list.
        /// Stops at the terminator (default 0).
        /// </summary>
        public static unsafe List<ulong>? UnmarshalArray(ulong* arrayPtr, ulong terminator = 0)
        {
            if (arrayPtr == null)
            {
                return null;
            }

            var list = new List<ulong>();
            // Channel layout masks are 64-bit, so this overload walks ulong slots; a mask of 0
            // ends the list.
            for (ulong* p = arrayPtr; *p != terminator; p++)
            {
                list.Add(*p);
            }
            return list;
        }

        /// <summary>
        /// Gets all supported pixel formats for a given codec.
        /// Prefers avcodec_get_supported_config (FFmpeg 6.1+) which reports both
        /// hardware and software formats. Falls back to the hardware configs, then AVCodec::pix_fmts.
        /// </summary>
        public static unsafe List<AVPixelFormat> GetSupportedPixelFormats(AVCodec* codec)
        {
            // With no codec, a single planar 4:2:0 entry is returned so callers always have a
            // usable format.
            if (codec == null)
            {
                return [AVPixelFormat.AV_PIX_FMT_YUV420P];
            }

            // 1. Public API: format-agnostic constraints (includes HW + SW formats)
            List<AVPixelFormat> formats = new();
            void* constraints = null;
            int count = 0;
            // A null context asks for every value the codec could accept, not values limited by
            // one encoder's settings.
            int res = ffmpeg.avcodec_get_supported_config(
                null, codec, AVCodecConfig.AV_CODEC_CONFIG_PIX_FORMAT, 0, &constraints, &count);
            // A negative result, null array or zero count all fall through to the next source
            // rather than throwing.
            if (res >= 0 && constraints != null && count > 0)
            {
                AVPixelFormat* pixFmts = (AVPixelFormat*)constraints;
                for (int i = 0; i < count; i++)
                {
                    // The entry equal to the none value is skipped, so a list made only of
                    // terminators counts as empty and falls through.
                    if (((int*)pixFmts)[i] != (int)AVPixelFormat.AV_PIX_FMT_NONE)
                    {
                        formats.Add((AVPixelFormat)((int*)pixFmts)[i]);
                    }
                }
                if (formats.Count > 0)
                {
                    return formats;
                }
            }

            // 2. Fallback: iterate hardware config sets
            int configIndex = 0;
            // Hardware configs are indexed from 0 until the library returns null; duplicates
            // across configs are dropped.
            while (true)
            {
                AVCodecHWConfig* config = ffmpeg.avcodec_get_hw_config(codec, configIndex);
                if (config == null)
                {
                    break;
                }
                if (config->pix_fmt != AVPixelFormat.AV_PIX_FMT_NONE && !formats.Contains(config->pix_fmt))
                {
                    formats.Add(config->pix_fmt);
                }
                configIndex++;
            }
            if (formats.Count > 0)
            {
                return formats;
            }

            // 3. Fallback: codec->pix_fmts (can be empty on FFmpeg 6.1+ since constraints moved to state)
            var fallback = UnmarshalArray(codec->pix_fmts);
            // If all three sources yield nothing, the same default as the null-codec case is
            // returned.
            if (fallback == null || fallback.Count == 0)
            {
                return [AVPixelFormat.AV_PIX_FMT_YUV420P];
            }
            return fallback;
        }

        /// <summary>
        /// Gets all supported audio sample formats for a given codec.
        /// Prefers avcodec_get_supported_config (FFmpeg 6.1+), falls back to codec->sample_fmts.
        /// </summary>
        public static unsafe List<AVSampleFormat> GetSupportedSampleFormats(AVCodec* codec)
        {
            // Planar float is the default when there is no codec or no published list.
            if (codec == null)
            {
                return [AVSampleFormat.AV_SAMPLE_FMT_FLTP];
            }

            // 1. Public API
            List<AVSampleFormat> formats = new();
            void* constraints = null;
            int count = 0;
            int res = ffmpeg.avcodec_get_supported_config(
                null, codec, AVCodecConfig.AV_CODEC_CONFIG_SAMPLE_FORMAT, 0, &constraints, &count);
            if (res >= 0 && constraints != null && count > 0)
            {
                AVSampleFormat* sampleFmts = (AVSampleFormat*)constraints;
                for (int i = 0; i < count; i++)
                {
                    if (((int*)sampleFmts)[i] != (int)AVSampleFormat.AV_SAMPLE_FMT_NONE)
                    {
                        formats.Add((AVSampleFormat)((int*)sampleFmts)[i]);
                    }
                }
                if (formats.Count > 0)
                {
                    return formats;
                }
            }

            // 2. Fallback
            var fallback = UnmarshalArray(codec->sample_fmts);
            if (fallback == null || fallback.Count == 0)
            {
                return [AVSampleFormat.AV_SAMPLE_FMT_FLTP];
            }
            return fallback;
        }

        /// <summary>
        /// Gets all supported audio sample rates for a given codec.
        /// Prefers avcodec_get_supported_config (FFmpeg 6.1+), falls back to codec->supported_samplerates.
        /// </summary>
        public static unsafe List<int> GetSupportedSampleRates(AVCodec* codec)
        {
            if (codec == null)
            {
                // Two common rates stand in when nothing else is known.
                return [44100, 48000];
            }

            // 1. Public API
            List<int> rates = new();
            void* constraints = null;
            int count = 0;
            int res = ffmpeg.avcodec_get_supported_config(
                null, codec, AVCodecConfig.AV_CODEC_CONFIG_SAMPLE_RATE, 0, &constraints, &count);
            if (res >= 0 && constraints != null && count > 0)
            {
                int* rateArray = (int*)constraints;
                for (int i = 0; i < count; i++)
                {
                    // Only positive rates are kept, so zero or negative entries in the returned
                    // block are ignored.
                    if (rateArray[i] > 0)
                    {
                        rates.Add(rateArray[i]);
                    }
                }
                if (rates.Count > 0)
                {
                    return rates;
                }
            }

            // 2. Fallback
            var fallback = UnmarshalArray(codec->supported_samplerates);
            // An absent or empty rate list gets the same two-rate default as a null codec.
            if (fallback == null || fallback.Count == 0)
            {
                return [44100, 48000];
            }
            return fallback;
        }

        /// <summary>
        /// Gets all supported audio channel layouts for a given codec.
        /// Prefers avcodec_get_supported_config (FFmpeg 6.1+), falls back to stereo.
        /// </summary>
        public static unsafe List<ulong> GetSupportedChannelLayouts(AVCodec* codec)
        {
            if (codec == null)
            {
                // Stereo is the only fallback here; no older per-codec field is consulted.
                return [ffmpeg.AV_CH_LAYOUT_STEREO];
            }

            // 1. Public API
            List<ulong> layouts = new();
            void* constraints = null;
            int count = 0;
            int res = ffmpeg.avcodec_get_supported_config(
                null, codec, AVCodecConfig.AV_CODEC_CONFIG_CHANNEL_LAYOUT, 0, &constraints, &count);
            if (res >= 0 && constraints != null && count > 0)
            {
                // Entries are layout structures; the mask of each native-order layout is kept and
                // a zero mask is skipped.
                AVChannelLayout* layoutArray = (AVChannelLayout*)constraints;
                for (int i = 0; i < count; i++)
                {
                    if (layoutArray[i].order == AVChannelOrder.AV_CHANNEL_ORDER_NATIVE && layoutArray[i].u.mask != 0)
                    {
                        layouts.Add(layoutArray[i].u.mask);
                    }
                }
                if (layouts.Count > 0)
                {
                    return layouts;
                }
            }

            // 2. Fallback
            return [ffmpeg.AV_CH_LAYOUT_STEREO];
        }

        /// <summary>
        /// Gets all supported color spaces for a given codec.
        /// Prefers avcodec_get_supported_config (FFmpeg 6.1+) with AV_CODEC_CONFIG_COLOR_SPACE,
        /// then falls back to the unspecified color space.
        /// </summary>
        public static unsafe List<AVColorSpace> GetSupportedColorSpaces(AVCodec* codec)
        {
            if (codec == null)
            {
                return [AVColorSpace.AVCOL_SPC_UNSPECIFIED];
            }

            // 1. Public API: format-agnostic constraints
            List<AVColorSpace> spaces = new();
            void* constraints = null;
            int count = 0;
            int res = ffmpeg.avcodec_get_supported_config(
                null, codec, AVCodecConfig.AV_CODEC_CONFIG_COLOR_SPACE, 0, &constraints, &count);
            if (res >= 0 && constraints != null && count > 0)
            {
                AVColorSpace* spaceArray = (AVColorSpace*)constraints;
                for (int i = 0; i < count; i++)
                {
                    // Unspecified entries are dropped so that only concrete spaces are kept; an
                    // empty result becomes a single unspecified entry below.
                    if (((int*)spaceArray)[i] != (int)AVColorSpace.AVCOL_SPC_UNSPECIFIED)
                    {
                        spaces.Add((AVColorSpace)((int*)spaceArray)[i]);
                    }
                }
            }

            // 2. Fallback
            if (spaces.Count == 0)
            {
                spaces.Add(AVColorSpace.AVCOL_SPC_UNSPECIFIED);
            }

            return spaces;
        }

        /// <summary>
        /// Gets all supported color ranges for a given codec.
        /// Prefers avcodec_get_supported_config (FFmpeg 6.1+) with AV_CODEC_CONFIG_COLOR_RANGE,
        /// then falls back to the default color range.
        /// </summary>
        public static unsafe List<AVColorRange> GetSupportedColorRanges(AVCodec* codec)
        {
            if (codec == null)
            {
                return [AVColorRange.AVCOL_RANGE_UNSPECIFIED];
            }

            // 1. Public API
            List<AVColorRange> ranges = new();
            void* constraints = null;
            int count = 0;
            int res = ffmpeg.avcodec_get_supported_config(
                null, codec, AVCodecConfig.AV_CODEC_CONFIG_COLOR_RANGE, 0, &constraints, &count);
            if (res >= 0 && constraints != null && count > 0)
            {
                AVColorRange* rangeArray = (AVColorRange*)constraints;
                for (int i = 0; i < count; i++)
                {
                    // Unspecified entries are removed here too, and the list falls back to one
                    // unspecified entry when nothing else remains.
                    if (((int*)rangeArray)[i] != (int)AVColorRange.AVCOL_RANGE_UNSPECIFIED)
                    {
                        ranges.Add((AVColorRange)((int*)rangeArray)[i]);
                    }
                }
            }

            // 2. Fallback
            if (ranges.Count == 0)
            {
                ranges.Add(AVColorRange.AVCOL_RANGE_UNSPECIFIED);
            }

            return ranges;
        }

        /// <summary>
        /// Gets all supported frame rates for a given codec.
        /// Prefers avcodec_get_supported_config (FFmpeg 6.1+), falls back to codec->supported_framerates.
        /// </summary>
        public static unsafe List<AVRational> GetSupportedFrameRates(AVCodec* codec)
        {
            if (codec == null)
            {
                // A 0/1 rate stands for "no fixed rate" and is also the final fallback below.
                return [new AVRational { num = 0, den = 1 }];
            }

            // 1. Public API
            List<AVRational> rates = new();
            void* constraints = null;
            int count = 0;
            int res = ffmpeg.avcodec_get_supported_config(
                null, codec, AVCodecConfig.AV_CODEC_CONFIG_FRAME_RATE, 0, &constraints, &count);
            if (res >= 0 && constraints != null && count > 0)
            {
                AVRational* rateArray = (AVRational*)constraints;
                for (int i = 0; i < count; i++)
                {
                    // Only an all-zero pair is dropped, so 0/1 or 25/0 would still be kept.
                    if (rateArray[i].num != 0 || rateArray[i].den != 0)
                    {
                        rates.Add(rateArray[i]);
                    }
                }
            }

            // 2. Fallback
            if (rates.Count == 0)
            {
                AVRational* fallbackRates = codec->supported_framerates;
                if (fallbackRates != null)
                {
                    // The older per-codec array ends at the first entry whose denominator is 0.
                    while (fallbackRates->den != 0)
                    {
                        rates.Add(*fallbackRates);
                        fallbackRates++;
                    }
                }
            }

            if (rates.Count == 0)
            {
                // The 0/1 sentinel keeps the list non-empty for callers.
                rates.Add(new AVRational { num = 0, den = 1 });
            }

            return rates;
        }

        /// <summary>
        /// Queries all codec capability constraints in a single call.
        /// </summary>
        public static unsafe CodecCapabilities GetCodecCapabilities(AVCodec* codec) => new CodecCapabilities()
        {
                PixelFormats = GetSupportedPixelFormats(codec),
                SampleFormats = GetSupportedSampleFormats(codec),
                SampleRates = GetSupportedSampleRates(codec),
                ChannelLayouts = GetSupportedChannelLayouts(codec),
                ColorSpaces = GetSupportedColorSpaces(codec),
                ColorRanges = GetSupportedColorRanges(codec),
                FrameRates = GetSupportedFrameRates(codec)
            };

        /// <summary>
        /// Represents all supported constraints and encoding capabilities of a codec.
        /// </summary>
        public sealed class CodecCapabilities
        {
            public List<AVPixelFormat> PixelFormats { get; set; } = new();
            public List<AVSampleFormat> SampleFormats { get; set; } = new();
            public List<int> SampleRates { get; set; } = new();
            public List<ulong> ChannelLayouts { get; set; } = new();
            public List<AVColorSpace> ColorSpaces { get; set; } = new();
            public List<AVColorRange> ColorRanges { get; set; } = new();
            public List<AVRational> FrameRates { get; set; } = new();
        }
    }
}
