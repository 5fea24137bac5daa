/*
 * Exposes the native avformat-53 library to C# as one static class. It holds constants for format,
 * disposition, seek and I/O flags; P/Invoke declarations for probing, opening, reading, seeking,
 * writing and byte-level I/O; and sequential structs that mirror the native records those calls
 * pass by pointer. The static constructor runs the avutil and avcodec initializers first, then
 * loads this library and checks that its license text contains LGPL, so the first call into the
 * class sets off that chain once. Callers work with raw pointers in unsafe code: a context from
 * avformat_open_input or avformat_alloc_context goes to the read, seek and write entry points, and
 * its fields are read in place through the structs here. Because the structs overlay native
 * memory, their field order and sizes must follow the loaded library exactly.
 */
using System;
using System.Security.Permissions;
using System.Runtime.InteropServices;
using System.Runtime.CompilerServices;

using TelnoRen.Utilities;
using TelnoRen.Services.Logging;

using TelnoRen.Video.FFmpeg.Interop.avutil;
using TelnoRen.Video.FFmpeg.Interop.avcodec;
using static TelnoRen.Video.FFmpeg.Interop.avutil.libavutil;
using static TelnoRen.Video.FFmpeg.Interop.avcodec.libavcodec;

namespace TelnoRen.Video.FFmpeg.Interop.avformat 
{
   public static partial class libavformat
   {
        #region version

        /// <summary>
        /// Probe functions rate how well a format matches on a scale that tops out at this value;
        /// av_probe_input_format2 and av_probe_input_format3 report that score through their int
        /// pointer argument.
        /// </summary>
        public const int AVPROBE_SCORE_MAX = 100;
        /// <summary>
        /// This is the number of extra padding bytes a probe buffer carries past buf_size in
        /// AVProbeData.
        /// </summary>
        public const int AVPROBE_PADDING_SIZE = 32;
        /// <summary>
        /// The AVFMT_ values up to AVFMT_TS_NONSTRICT are single-bit masks tested against the flags
        /// field of AVInputFormat and AVOutputFormat, and they combine with OR: AVFMT_NOFILE |
        /// AVFMT_GLOBALHEADER is 1 | 64 = 65.
        /// </summary>
        public const int AVFMT_NOFILE = 1;
        public const int AVFMT_NEEDNUMBER = 2;
        public const int AVFMT_SHOW_IDS = 8;
        public const int AVFMT_RAWPICTURE = 32;
        public const int AVFMT_GLOBALHEADER = 64;
        public const int AVFMT_NOTIMESTAMPS = 128;
        public const int AVFMT_GENERIC_INDEX = 256;
        public const int AVFMT_TS_DISCONT = 512;
        public const int AVFMT_VARIABLE_FPS = 1024;
        public const int AVFMT_NODIMENSIONS = 2048;
        public const int AVFMT_NOSTREAMS = 4096;
        public const int AVFMT_NOBINSEARCH = 8192;
        public const int AVFMT_NOGENSEARCH = 16384;
        public const int AVFMT_NO_BYTE_SEEK = 32768;
        public const int AVFMT_ALLOW_FLUSH = 65536;
        /// <summary>
        /// 134217728 is 1 &lt;&lt; 27, well above the 1 &lt;&lt; 16 of AVFMT_ALLOW_FLUSH, so it
        /// cannot overlap any lower mask.
        /// </summary>
        public const int AVFMT_TS_NONSTRICT = 134217728;
        /// <summary>
        /// The AV_DISPOSITION_ bits are set in AVStream.disposition; a stream marked both default
        /// and forced holds 0x0001 | 0x0040 = 0x0041.
        /// </summary>
        public const int AV_DISPOSITION_DEFAULT = 0x0001;

		public const int AV_DISPOSITION_DUB = 0x0002;

		public const int AV_DISPOSITION_ORIGINAL = 0x0004;

		public const int AV_DISPOSITION_COMMENT = 0x0008;

		public const int AV_DISPOSITION_LYRICS = 0x0010;
		 
		public const int AV_DISPOSITION_KARAOKE = 0x0020;

		public const int AV_DISPOSITION_FORCED = 0x0040;

		public const int AV_DISPOSITION_HEARING_IMPAIRED = 0x0080;
		 
		public const int AV_DISPOSITION_VISUAL_IMPAIRED = 0x0100;
		 
		public const int AV_DISPOSITION_CLEAN_EFFECTS = 0x0200;

        /// <summary>
        /// Bit tested in AVProgram.flags.
        /// </summary>
        public const int AV_PROGRAM_RUNNING = 1;
        /// <summary>
        /// Bit for AVFormatContext.ctx_flags, the field whose note points to AVFMTCTX_ values.
        /// </summary>
        public const int AVFMTCTX_NOHEADER = 0x0001;
        /// <summary>
        /// The AVSEEK_FLAG_ values are OR'ed into the flags argument of av_seek_frame,
        /// avformat_seek_file and avio_seek_time; BACKWARD | ANY gives 1 | 4 = 5.
        /// </summary>
        public const int AVSEEK_FLAG_BACKWARD = 1;
        public const int AVSEEK_FLAG_BYTE = 2;
        public const int AVSEEK_FLAG_ANY = 4;
        public const int AVSEEK_FLAG_FRAME = 8;
        /// <summary>
        /// Bit for AVIOContext.seekable; a context whose seekable is 0 reports no normal seeking.
        /// </summary>
        public const int AVIO_SEEKABLE_NORMAL = 0x0001;

        /// <summary>
        /// Bits for URLProtocol.flags; a protocol with both a nested scheme and network access
        /// holds 1 | 2 = 3.
        /// </summary>
        public const int URL_PROTOCOL_FLAG_NESTED_SCHEME = 1;
        public const int URL_PROTOCOL_FLAG_NETWORK = 2;

        /// <summary>
        /// Both sit above the standard whence values 0, 1 and 2, so either can be OR'ed onto the
        /// whence passed to avio_seek without disturbing its low bits.
        /// </summary>
        public const int AVSEEK_SIZE = 0x10000;
        public const int AVSEEK_FORCE = 0x20000;

        /// <summary>
        /// The AVIO_FLAG_ values make up the flags argument of avio_open, avio_open2 and
        /// avio_check. READ_WRITE is 1 | 2 = 3, and NONBLOCK can be added to any mode, for example
        /// 3 | 8 = 11.
        /// </summary>
        public const int AVIO_FLAG_READ = 1;
        public const int AVIO_FLAG_WRITE = 2;
        public const int AVIO_FLAG_READ_WRITE = (AVIO_FLAG_READ | AVIO_FLAG_WRITE);
        public const int AVIO_FLAG_NONBLOCK = 8;
        #endregion

        #region native functions

        /// <summary>
        /// Every DllImport below binds by this file name, and Initialize loads the same file name
        /// from an FFmpeg subfolder, so renaming the library means changing both places.
        /// </summary>
        private const string AVFORMAT_DLL_NAME = "avformat-53.dll";
        /// <summary>
        /// Initialize reads this flag first and sets it once the load has succeeded, so a repeat
        /// call does not load again.
        /// </summary>
        private static bool _initialized;

        /// <summary>
        /// All imports share one pattern. ExactSpelling stops the runtime from trying A- or
        /// W-suffixed entry names. CharSet.Ansi marshals each C# string as a temporary
        /// null-terminated ANSI copy that lives only for the call. Cdecl matches the C calling
        /// convention. Methods marked Obsolete still bind, but any use draws a compiler warning.
        /// </summary>
        [DllImport(AVFORMAT_DLL_NAME, EntryPoint = "av_metadata_get", ExactSpelling = true, CharSet = CharSet.Ansi, CallingConvention = CallingConvention.Cdecl)]
        [Obsolete]
        public static extern unsafe AVDictionaryEntry* av_metadata_get(AVDictionary* m, sbyte* key, [In] AVDictionaryEntry* prev, int flags);

        /// <summary>
        /// The double pointer lets the native side create or grow the dictionary and write its new
        /// address back into the caller's variable.
        /// </summary>
        [DllImport(AVFORMAT_DLL_NAME, EntryPoint = "av_metadata_set2", ExactSpelling = true, CharSet = CharSet.Ansi, CallingConvention = CallingConvention.Cdecl)]
        [Obsolete]
        public static extern unsafe int av_metadata_set2(AVDictionary** pm, sbyte* key, sbyte* value, int flags);

        [DllImport(AVFORMAT_DLL_NAME, EntryPoint = "av_metadata_conv", ExactSpelling = true, CharSet = CharSet.Ansi, CallingConvention = CallingConvention.Cdecl)]
        [Obsolete]
        public static extern unsafe void av_metadata_conv(AVFormatContext* ctx, [In] AVMetadataConv* d_conv, [In] AVMetadataConv* s_conv);

        [DllImport(AVFORMAT_DLL_NAME, EntryPoint = "av_metadata_copy", ExactSpelling = true, CharSet = CharSet.Ansi, CallingConvention = CallingConvention.Cdecl)]
        [Obsolete]
        public static extern unsafe void av_metadata_copy(AVDictionary** dst, AVDictionary* src, int flags);

        [DllImport(AVFORMAT_DLL_NAME, EntryPoint = "av_metadata_free", ExactSpelling = true, CharSet = CharSet.Ansi, CallingConvention = CallingConvention.Cdecl)]
        [Obsolete]
        public static extern unsafe void av_metadata_free(AVDictionary** m);

        /// <summary>
        /// Reads up to size bytes from the I/O context into a new packet; a negative result signals
        /// failure.
        /// </summary>
        [DllImport(AVFORMAT_DLL_NAME, EntryPoint = "av_get_packet", ExactSpelling = true, CharSet = CharSet.Ansi, CallingConvention = CallingConvention.Cdecl)]
        public static extern unsafe int av_get_packet(AVIOContext* s, AVPacket* pkt, int size);

        /// <summary>
        /// Works like av_get_packet but adds the bytes onto the data the packet already holds.
        /// </summary>
        [DllImport(AVFORMAT_DLL_NAME, EntryPoint = "av_append_packet", ExactSpelling = true, CharSet = CharSet.Ansi, CallingConvention = CallingConvention.Cdecl)]
        public static extern unsafe int av_append_packet(AVIOContext* s, AVPacket* pkt, int size);

        /// <summary>
        /// Returns a packed version number, which the Version property splits into its three parts.
        /// </summary>
        [DllImport(AVFORMAT_DLL_NAME, EntryPoint = "avformat_version", ExactSpelling = true, CharSet = CharSet.Ansi, CallingConvention = CallingConvention.Cdecl)]
        public static extern uint avformat_version();

        /// <summary>
        /// The returned string lives in native memory; the License property copies such a string
        /// into a managed one instead of keeping the pointer.
        /// </summary>
        [DllImport(AVFORMAT_DLL_NAME, EntryPoint = "avformat_configuration", ExactSpelling = true, CharSet = CharSet.Ansi, CallingConvention = CallingConvention.Cdecl)]
        public static extern unsafe sbyte* avformat_configuration();

        [DllImport(AVFORMAT_DLL_NAME, EntryPoint = "avformat_license", ExactSpelling = true, CharSet = CharSet.Ansi, CallingConvention = CallingConvention.Cdecl)]
        public static extern unsafe sbyte* avformat_license();

        /// <summary>
        /// Registers the library's formats and protocols; lookups and walkers such as
        /// av_find_input_format and av_iformat_next work over that registry, so this call belongs
        /// before them.
        /// </summary>
        [DllImport(AVFORMAT_DLL_NAME, EntryPoint = "av_register_all", ExactSpelling = true, CharSet = CharSet.Ansi, CallingConvention = CallingConvention.Cdecl)]
        public static extern void av_register_all();

        [DllImport(AVFORMAT_DLL_NAME, EntryPoint = "av_register_input_format", ExactSpelling = true, CharSet = CharSet.Ansi, CallingConvention = CallingConvention.Cdecl)]
        public static extern unsafe void av_register_input_format(AVInputFormat* format);

        [DllImport(AVFORMAT_DLL_NAME, EntryPoint = "av_register_output_format", ExactSpelling = true, CharSet = CharSet.Ansi, CallingConvention = CallingConvention.Cdecl)]
        public static extern unsafe void av_register_output_format(AVOutputFormat* format);

        /// <summary>
        /// Network setup and teardown come as a pair, and each deinit balances an earlier init.
        /// </summary>
        [DllImport(AVFORMAT_DLL_NAME, EntryPoint = "avformat_network_init", ExactSpelling = true, CharSet = CharSet.Ansi, CallingConvention = CallingConvention.Cdecl)]
        public static extern int avformat_network_init();

        [DllImport(AVFORMAT_DLL_NAME, EntryPoint = "avformat_network_deinit", ExactSpelling = true, CharSet = CharSet.Ansi, CallingConvention = CallingConvention.Cdecl)]
        public static extern int avformat_network_deinit();

        /// <summary>
        /// Passing null yields the first registered input format, and passing a format yields the
        /// one after it, so a walk loops until null comes back; av_oformat_next works the same way
        /// for output formats.
        /// </summary>
        [DllImport(AVFORMAT_DLL_NAME, EntryPoint = "av_iformat_next", ExactSpelling = true, CharSet = CharSet.Ansi, CallingConvention = CallingConvention.Cdecl)]
        public static extern unsafe AVInputFormat* av_iformat_next(AVInputFormat* f);

        [DllImport(AVFORMAT_DLL_NAME, EntryPoint = "av_oformat_next", ExactSpelling = true, CharSet = CharSet.Ansi, CallingConvention = CallingConvention.Cdecl)]
        public static extern unsafe AVOutputFormat* av_oformat_next(AVOutputFormat* f);

        /// <summary>
        /// A context made here is released with avformat_free_context, not with any managed call.
        /// </summary>
        [DllImport(AVFORMAT_DLL_NAME, EntryPoint = "avformat_alloc_context", ExactSpelling = true, CharSet = CharSet.Ansi, CallingConvention = CallingConvention.Cdecl)]
        public static extern unsafe AVFormatContext* avformat_alloc_context();

        [DllImport(AVFORMAT_DLL_NAME, EntryPoint = "avformat_free_context", ExactSpelling = true, CharSet = CharSet.Ansi, CallingConvention = CallingConvention.Cdecl)]
        public static extern unsafe void avformat_free_context(AVFormatContext* s);

        [DllImport(AVFORMAT_DLL_NAME, EntryPoint = "avformat_get_class", ExactSpelling = true, CharSet = CharSet.Ansi, CallingConvention = CallingConvention.Cdecl)]
        public static extern unsafe AVClass* avformat_get_class();

        /// <summary>
        /// The new stream is appended to the context's streams array, and nb_streams grows by one.
        /// </summary>
        [DllImport(AVFORMAT_DLL_NAME, EntryPoint = "avformat_new_stream", ExactSpelling = true, CharSet = CharSet.Ansi, CallingConvention = CallingConvention.Cdecl)]
        public static extern unsafe AVStream* avformat_new_stream(AVFormatContext* s, AVCodec* c);

        [DllImport(AVFORMAT_DLL_NAME, EntryPoint = "av_new_program", ExactSpelling = true, CharSet = CharSet.Ansi, CallingConvention = CallingConvention.Cdecl)]
        public static extern unsafe AVProgram* av_new_program(AVFormatContext* s, int id);

        [DllImport(AVFORMAT_DLL_NAME, EntryPoint = "av_guess_image2_codec", ExactSpelling = true, CharSet = CharSet.Ansi, CallingConvention = CallingConvention.Cdecl)]
        [Obsolete]
        public static extern CodecID av_guess_image2_codec([In] string filename);

        [DllImport(AVFORMAT_DLL_NAME, EntryPoint = "av_pkt_dump", ExactSpelling = true, CharSet = CharSet.Ansi, CallingConvention = CallingConvention.Cdecl)]
        [Obsolete]
        public static extern unsafe void av_pkt_dump(IntPtr* f, AVPacket* pkt, int dump_payload);

        [DllImport(AVFORMAT_DLL_NAME, EntryPoint = "av_pkt_dump_log", ExactSpelling = true, CharSet = CharSet.Ansi, CallingConvention = CallingConvention.Cdecl)]
        [Obsolete]
        public static extern unsafe void av_pkt_dump_log(void* avcl, int level, AVPacket* pkt, int dump_payload);

        [DllImport(AVFORMAT_DLL_NAME, EntryPoint = "avformat_alloc_output_context", ExactSpelling = true, CharSet = CharSet.Ansi, CallingConvention = CallingConvention.Cdecl)]
        [Obsolete]
        public static extern unsafe AVFormatContext* avformat_alloc_output_context(sbyte* format, AVOutputFormat* oformat, [In] string filename);

        /// <summary>
        /// Writes the new context through ctx and returns an int status, unlike
        /// avformat_alloc_output_context, which returns the pointer itself.
        /// </summary>
        [DllImport(AVFORMAT_DLL_NAME, EntryPoint = "avformat_alloc_output_context2", ExactSpelling = true, CharSet = CharSet.Ansi, CallingConvention = CallingConvention.Cdecl)]
        public static extern unsafe int avformat_alloc_output_context2(AVFormatContext** ctx, AVOutputFormat* oformat, string format_name, [In] string filename);

        [DllImport(AVFORMAT_DLL_NAME, EntryPoint = "av_find_input_format", ExactSpelling = true, CharSet = CharSet.Ansi, CallingConvention = CallingConvention.Cdecl)]
        public static extern unsafe AVInputFormat* av_find_input_format(string short_name);

        [DllImport(AVFORMAT_DLL_NAME, EntryPoint = "av_probe_input_format", ExactSpelling = true, CharSet = CharSet.Ansi, CallingConvention = CallingConvention.Cdecl)]
        public static extern unsafe AVInputFormat* av_probe_input_format(AVProbeData* pd, int is_opened);

        /// <summary>
        /// score_max works both ways: the caller seeds it with the lowest score to accept, and on a
        /// match it holds the winning score.
        /// </summary>
        [DllImport(AVFORMAT_DLL_NAME, EntryPoint = "av_probe_input_format2", ExactSpelling = true, CharSet = CharSet.Ansi, CallingConvention = CallingConvention.Cdecl)]
        public static extern unsafe AVInputFormat* av_probe_input_format2(AVProbeData* pd, int is_opened, int* score_max);

        /// <summary>
        /// score_ret is output only and receives the score of the returned format.
        /// </summary>
        [DllImport(AVFORMAT_DLL_NAME, EntryPoint = "av_probe_input_format3", ExactSpelling = true, CharSet = CharSet.Ansi, CallingConvention = CallingConvention.Cdecl)]
        public static extern unsafe AVInputFormat* av_probe_input_format3(AVProbeData* pd, int is_opened, int* score_ret);

        /// <summary>
        /// Probes bytes read from pb and writes the chosen format through fmt; offset and
        /// max_probe_size bound the region examined, and a negative result signals failure.
        /// </summary>
        [DllImport(AVFORMAT_DLL_NAME, EntryPoint = "av_probe_input_buffer", ExactSpelling = true, CharSet = CharSet.Ansi, CallingConvention = CallingConvention.Cdecl)]
        public static extern unsafe int av_probe_input_buffer(AVIOContext* pb, AVInputFormat** fmt, [In] string filename, void* logctx, uint offset, uint max_probe_size);

        [DllImport(AVFORMAT_DLL_NAME, EntryPoint = "av_open_input_stream", ExactSpelling = true, CharSet = CharSet.Ansi, CallingConvention = CallingConvention.Cdecl)]
        [Obsolete]
        public static extern unsafe int av_open_input_stream(AVFormatContext** ic_ptr, AVIOContext* pb, [In] string filename, AVInputFormat* fmt, AVFormatParameters* ap);

        [DllImport(AVFORMAT_DLL_NAME, EntryPoint = "av_open_input_file", ExactSpelling = true, CharSet = CharSet.Ansi, CallingConvention = CallingConvention.Cdecl)]
        [Obsolete]
        public static extern unsafe int av_open_input_file(AVFormatContext** ic_ptr, [In] string filename, AVInputFormat* fmt, int buf_size, AVFormatParameters* ap);

        /// <summary>
        /// ps is a double pointer so the native side can allocate the context and hand it back;
        /// options, when not null, passes settings in and gets back the entries that were not used.
        /// </summary>
        [DllImport(AVFORMAT_DLL_NAME, EntryPoint = "avformat_open_input", ExactSpelling = true, CharSet = CharSet.Ansi, CallingConvention = CallingConvention.Cdecl)]
        public static extern unsafe int avformat_open_input(AVFormatContext** ps, [In] string filename, AVInputFormat* fmt, AVDictionary** options);

        [DllImport(AVFORMAT_DLL_NAME, EntryPoint = "av_demuxer_open", ExactSpelling = true, CharSet = CharSet.Ansi, CallingConvention = CallingConvention.Cdecl)]
        public static extern unsafe int av_demuxer_open(AVFormatContext* ic, AVFormatParameters* ap);

        [DllImport(AVFORMAT_DLL_NAME, EntryPoint = "av_find_stream_info", ExactSpelling = true, CharSet = CharSet.Ansi, CallingConvention = CallingConvention.Cdecl)]
        [Obsolete]
        public static extern unsafe int av_find_stream_info(AVFormatContext* ic);

        /// <summary>
        /// When options is not null it points to one dictionary per stream of ic.
        /// </summary>
        [DllImport(AVFORMAT_DLL_NAME, EntryPoint = "avformat_find_stream_info", ExactSpelling = true, CharSet = CharSet.Ansi, CallingConvention = CallingConvention.Cdecl)]
        public static extern unsafe int avformat_find_stream_info(AVFormatContext* ic, AVDictionary** options);

        [DllImport(AVFORMAT_DLL_NAME, EntryPoint = "av_find_program_from_stream", ExactSpelling = true, CharSet = CharSet.Ansi, CallingConvention = CallingConvention.Cdecl)]
        public static extern unsafe AVProgram* av_find_program_from_stream(AVFormatContext* ic, AVProgram* last, int s);

        /// <summary>
        /// Returns the chosen stream index or a negative error code; when decoder_ret is not null
        /// it also receives the decoder for that stream.
        /// </summary>
        [DllImport(AVFORMAT_DLL_NAME, EntryPoint = "av_find_best_stream", ExactSpelling = true, CharSet = CharSet.Ansi, CallingConvention = CallingConvention.Cdecl)]
        public static extern unsafe int av_find_best_stream(AVFormatContext* ic, AVMediaType type, int wanted_stream_nb, int related_stream, AVCodec** decoder_ret, int flags);

        /// <summary>
        /// Returns raw packets as the demuxer produces them, while av_read_frame returns whole
        /// frames with timestamps filled in.
        /// </summary>
        [DllImport(AVFORMAT_DLL_NAME, EntryPoint = "av_read_packet", ExactSpelling = true, CharSet = CharSet.Ansi, CallingConvention = CallingConvention.Cdecl)]
        public static extern unsafe int av_read_packet(AVFormatContext* s, AVPacket* pkt);

        /// <summary>
        /// Each call fills pkt with one frame, and a negative result signals end of input or an
        /// error.
        /// </summary>
        [DllImport(AVFORMAT_DLL_NAME, EntryPoint = "av_read_frame", ExactSpelling = true, CharSet = CharSet.Ansi, CallingConvention = CallingConvention.Cdecl)]
        public static extern unsafe int av_read_frame(AVFormatContext* s, AVPacket* pkt);

        /// <summary>
        /// timestamp counts in the time_base of stream_index; flags takes the AVSEEK_FLAG_ values.
        /// </summary>
        [DllImport(AVFORMAT_DLL_NAME, EntryPoint = "av_seek_frame", ExactSpelling = true, CharSet = CharSet.Ansi, CallingConvention = CallingConvention.Cdecl)]
        public static extern unsafe int av_seek_frame(AVFormatContext* s, int stream_index, long timestamp, int flags);

        /// <summary>
        /// Seeks to a point inside the range min_ts to max_ts that lies as close to ts as the
        /// format allows.
        /// </summary>
        [DllImport(AVFORMAT_DLL_NAME, EntryPoint = "avformat_seek_file", ExactSpelling = true, CharSet = CharSet.Ansi, CallingConvention = CallingConvention.Cdecl)]
        public static extern unsafe int avformat_seek_file(AVFormatContext* s, int stream_index, long min_ts, long ts, long max_ts, int flags);

        /// <summary>
        /// av_read_play and av_read_pause start and pause a network-based stream and return a
        /// negative code on failure.
        /// </summary>
        [DllImport(AVFORMAT_DLL_NAME, EntryPoint = "av_read_play", ExactSpelling = true, CharSet = CharSet.Ansi, CallingConvention = CallingConvention.Cdecl)]
        public static extern unsafe int av_read_play(AVFormatContext* s);

        [DllImport(AVFORMAT_DLL_NAME, EntryPoint = "av_read_pause", ExactSpelling = true, CharSet = CharSet.Ansi, CallingConvention = CallingConvention.Cdecl)]
        public static extern unsafe int av_read_pause(AVFormatContext* s);

        [DllImport(AVFORMAT_DLL_NAME, EntryPoint = "av_close_input_stream", ExactSpelling = true, CharSet = CharSet.Ansi, CallingConvention = CallingConvention.Cdecl)]
        [Obsolete]
        public static extern unsafe void av_close_input_stream(AVFormatContext* s);

        [DllImport(AVFORMAT_DLL_NAME, EntryPoint = "av_close_input_file", ExactSpelling = true, CharSet = CharSet.Ansi, CallingConvention = CallingConvention.Cdecl)]
        [Obsolete]
        public static extern unsafe void av_close_input_file(AVFormatContext* s);

        /// <summary>
        /// Takes the address of the caller's pointer so the input can be closed and that pointer
        /// cleared in one step.
        /// </summary>
        [DllImport(AVFORMAT_DLL_NAME, EntryPoint = "avformat_close_input", ExactSpelling = true, CharSet = CharSet.Ansi, CallingConvention = CallingConvention.Cdecl)]
        public static extern unsafe void avformat_close_input(AVFormatContext** s);

        [DllImport(AVFORMAT_DLL_NAME, EntryPoint = "av_new_stream", ExactSpelling = true, CharSet = CharSet.Ansi, CallingConvention = CallingConvention.Cdecl)]
        [Obsolete]
        public static extern unsafe AVStream* av_new_stream(AVFormatContext* s, int id);

        /// <summary>
        /// pts_num / pts_den sets the stream's time base, for example 1 / 90000; pts_wrap_bits
        /// gives the bit width at which timestamps wrap.
        /// </summary>
        [DllImport(AVFORMAT_DLL_NAME, EntryPoint = "av_set_pts_info", ExactSpelling = true, CharSet = CharSet.Ansi, CallingConvention = CallingConvention.Cdecl)]
        [Obsolete]
        public static extern unsafe void av_set_pts_info(AVStream* s, int pts_wrap_bits, uint pts_num, uint pts_den);

        [DllImport(AVFORMAT_DLL_NAME, EntryPoint = "av_seek_frame_binary", ExactSpelling = true, CharSet = CharSet.Ansi, CallingConvention = CallingConvention.Cdecl)]
        [Obsolete]
        public static extern unsafe int av_seek_frame_binary(AVFormatContext* s, int stream_index, long target_ts, int flags);

        [DllImport(AVFORMAT_DLL_NAME, EntryPoint = "av_update_cur_dts", ExactSpelling = true, CharSet = CharSet.Ansi, CallingConvention = CallingConvention.Cdecl)]
        [Obsolete]
        public static extern unsafe void av_update_cur_dts(AVFormatContext* s, AVStream* ref_st, long timestamp);

        [DllImport(AVFORMAT_DLL_NAME, EntryPoint = "av_gen_search", ExactSpelling = true, CharSet = CharSet.Ansi, CallingConvention = CallingConvention.Cdecl)]
        [Obsolete]
        public static extern unsafe long av_gen_search(AVFormatContext* s, int stream_index, long target_ts, long pos_min, long pos_max, long pos_limit, long ts_min, long ts_max, int flags, long* ts_ret, IntPtr read_timestamp);

        [DllImport(AVFORMAT_DLL_NAME, EntryPoint = "av_set_parameters", ExactSpelling = true, CharSet = CharSet.Ansi, CallingConvention = CallingConvention.Cdecl)]
        [Obsolete]
        public static extern unsafe int av_set_parameters(AVFormatContext* s, AVFormatParameters* ap);

        /// <summary>
        /// Output runs in this order: the header, then frames through av_write_frame or
        /// av_interleaved_write_frame, then av_write_trailer to finish the file.
        /// </summary>
        [DllImport(AVFORMAT_DLL_NAME, EntryPoint = "avformat_write_header", ExactSpelling = true, CharSet = CharSet.Ansi, CallingConvention = CallingConvention.Cdecl)]
        public static extern unsafe int avformat_write_header(AVFormatContext* s, AVDictionary** options);

        [DllImport(AVFORMAT_DLL_NAME, EntryPoint = "av_write_header", ExactSpelling = true, CharSet = CharSet.Ansi, CallingConvention = CallingConvention.Cdecl)]
        [Obsolete]
        public static extern unsafe int av_write_header(AVFormatContext* s);

        [DllImport(AVFORMAT_DLL_NAME, EntryPoint = "av_write_frame", ExactSpelling = true, CharSet = CharSet.Ansi, CallingConvention = CallingConvention.Cdecl)]
        public static extern unsafe int av_write_frame(AVFormatContext* s, AVPacket* pkt);

        /// <summary>
        /// Buffers and reorders packets by dts across streams before writing, while av_write_frame
        /// writes each packet as it is given.
        /// </summary>
        [DllImport(AVFORMAT_DLL_NAME, EntryPoint = "av_interleaved_write_frame", ExactSpelling = true, CharSet = CharSet.Ansi, CallingConvention = CallingConvention.Cdecl)]
        public static extern unsafe int av_interleaved_write_frame(AVFormatContext* s, AVPacket* pkt);

        /// <summary>
        /// A nonzero flush drains the packets held for interleaving rather than waiting for more.
        /// </summary>
        [DllImport(AVFORMAT_DLL_NAME, EntryPoint = "av_interleave_packet_per_dts", ExactSpelling = true, CharSet = CharSet.Ansi, CallingConvention = CallingConvention.Cdecl)]
        public static extern unsafe int av_interleave_packet_per_dts(AVFormatContext* s, AVPacket* @out, AVPacket* pkt, int flush);

        [DllImport(AVFORMAT_DLL_NAME, EntryPoint = "av_write_trailer", ExactSpelling = true, CharSet = CharSet.Ansi, CallingConvention = CallingConvention.Cdecl)]
        public static extern unsafe int av_write_trailer(AVFormatContext* s);

        /// <summary>
        /// Any of the three strings may be null; the match is made from whichever of name, filename
        /// extension and MIME type are given.
        /// </summary>
        [DllImport(AVFORMAT_DLL_NAME, EntryPoint = "av_guess_format", ExactSpelling = true, CharSet = CharSet.Ansi, CallingConvention = CallingConvention.Cdecl)]
        public static extern unsafe AVOutputFormat* av_guess_format([In] string short_name, [In] string filename, [In] string mime_type);

        [DllImport(AVFORMAT_DLL_NAME, EntryPoint = "av_guess_codec", ExactSpelling = true, CharSet = CharSet.Ansi, CallingConvention = CallingConvention.Cdecl)]
        public static extern unsafe CodecID av_guess_codec(AVOutputFormat* fmt, sbyte* short_name, [In] string filename, sbyte* mime_type, AVMediaType type);

        [DllImport(AVFORMAT_DLL_NAME, EntryPoint = "av_get_output_timestamp", ExactSpelling = true, CharSet = CharSet.Ansi, CallingConvention = CallingConvention.Cdecl)]
        public static extern unsafe int av_get_output_timestamp(AVFormatContext* s, int stream, long* dts, long* wall);

        [DllImport(AVFORMAT_DLL_NAME, EntryPoint = "av_hex_dump", ExactSpelling = true, CharSet = CharSet.Ansi, CallingConvention = CallingConvention.Cdecl)]
        public static extern unsafe void av_hex_dump(IntPtr* f, byte* buf, int size);

        [DllImport(AVFORMAT_DLL_NAME, EntryPoint = "av_hex_dump_log", ExactSpelling = true, CharSet = CharSet.Ansi, CallingConvention = CallingConvention.Cdecl)]
        public static extern unsafe void av_hex_dump_log(void* avcl, int level, byte* buf, int size);

        [DllImport(AVFORMAT_DLL_NAME, EntryPoint = "av_pkt_dump2", ExactSpelling = true, CharSet = CharSet.Ansi, CallingConvention = CallingConvention.Cdecl)]
        public static extern unsafe void av_pkt_dump2(IntPtr* f, AVPacket* pkt, int dump_payload, AVStream* st);

        [DllImport(AVFORMAT_DLL_NAME, EntryPoint = "av_pkt_dump_log2", ExactSpelling = true, CharSet = CharSet.Ansi, CallingConvention = CallingConvention.Cdecl)]
        public static extern unsafe void av_pkt_dump_log2(void* avcl, int level, AVPacket* pkt, int dump_payload, AVStream* st);

        /// <summary>
        /// tags points to a list of codec tag tables, like those from avformat_get_riff_video_tags;
        /// av_codec_get_tag makes the reverse lookup from codec id to tag.
        /// </summary>
        [DllImport(AVFORMAT_DLL_NAME, EntryPoint = "av_codec_get_id", ExactSpelling = true, CharSet = CharSet.Ansi, CallingConvention = CallingConvention.Cdecl)]
        public static extern CodecID av_codec_get_id(IntPtr tags, uint tag);

        [DllImport(AVFORMAT_DLL_NAME, EntryPoint = "av_codec_get_tag", ExactSpelling = true, CharSet = CharSet.Ansi, CallingConvention = CallingConvention.Cdecl)]
        public static extern uint av_codec_get_tag(IntPtr tags, CodecID id);

        [DllImport(AVFORMAT_DLL_NAME, EntryPoint = "av_find_default_stream_index", ExactSpelling = true, CharSet = CharSet.Ansi, CallingConvention = CallingConvention.Cdecl)]
        public static extern unsafe int av_find_default_stream_index(AVFormatContext* s);

        /// <summary>
        /// Searches the stream's index_entries for timestamp and returns an entry position or a
        /// negative value; AVSEEK_FLAG_BACKWARD in flags picks the entry at or before the target.
        /// </summary>
        [DllImport(AVFORMAT_DLL_NAME, EntryPoint = "av_index_search_timestamp", ExactSpelling = true, CharSet = CharSet.Ansi, CallingConvention = CallingConvention.Cdecl)]
        public static extern unsafe int av_index_search_timestamp(AVStream* st, long timestamp, int flags);

        /// <summary>
        /// Adds an entry to the stream's index, kept ordered by timestamp, and returns its position
        /// or a negative value.
        /// </summary>
        [DllImport(AVFORMAT_DLL_NAME, EntryPoint = "av_add_index_entry", ExactSpelling = true, CharSet = CharSet.Ansi, CallingConvention = CallingConvention.Cdecl)]
        public static extern unsafe int av_add_index_entry(AVStream* st, long pos, long timestamp, int size, int distance, int flags);

        /// <summary>
        /// Each output is a caller buffer followed by its size, and the parts of url are written
        /// into those buffers; port_ptr receives the port number.
        /// </summary>
        [DllImport(AVFORMAT_DLL_NAME, EntryPoint = "av_url_split", ExactSpelling = true, CharSet = CharSet.Ansi, CallingConvention = CallingConvention.Cdecl)]
        public static extern unsafe void av_url_split(sbyte* proto, int proto_size, sbyte* authorization, int authorization_size, sbyte* hostname, int hostname_size, int* port_ptr, sbyte* path, int path_size, sbyte* url);

        [DllImport(AVFORMAT_DLL_NAME, EntryPoint = "dump_format", ExactSpelling = true, CharSet = CharSet.Ansi, CallingConvention = CallingConvention.Cdecl)]
        [Obsolete]
        public static extern unsafe void dump_format(AVFormatContext* ic, int index, sbyte* url, int is_output);

        /// <summary>
        /// is_output chooses whether ic is described as an input or an output context.
        /// </summary>
        [DllImport(AVFORMAT_DLL_NAME, EntryPoint = "av_dump_format", ExactSpelling = true, CharSet = CharSet.Ansi, CallingConvention = CallingConvention.Cdecl)]
        public static extern unsafe void av_dump_format(AVFormatContext* ic, int index, [In] string url, int is_output);

        [DllImport(AVFORMAT_DLL_NAME, EntryPoint = "parse_date", ExactSpelling = true, CharSet = CharSet.Ansi, CallingConvention = CallingConvention.Cdecl)]
        [Obsolete]
        public static extern unsafe long parse_date(sbyte* datestr, int duration);

        /// <summary>
        /// Returns the current wall-clock time in microseconds.
        /// </summary>
        [DllImport(AVFORMAT_DLL_NAME, EntryPoint = "av_gettime", ExactSpelling = true, CharSet = CharSet.Ansi, CallingConvention = CallingConvention.Cdecl)]
        public static extern long av_gettime();

        [DllImport(AVFORMAT_DLL_NAME, EntryPoint = "find_info_tag", ExactSpelling = true, CharSet = CharSet.Ansi, CallingConvention = CallingConvention.Cdecl)]
        [Obsolete]
        public static extern unsafe int find_info_tag(sbyte* arg, int arg_size, sbyte* tag1, sbyte* info);

        /// <summary>
        /// Expands the frame-number pattern in path using number and writes the result into buf, so
        /// "img%03d.jpg" with 7 gives "img007.jpg"; a negative result means path has no such
        /// pattern.
        /// </summary>
        [DllImport(AVFORMAT_DLL_NAME, EntryPoint = "av_get_frame_filename", ExactSpelling = true, CharSet = CharSet.Ansi, CallingConvention = CallingConvention.Cdecl)]
        public static extern unsafe int av_get_frame_filename(sbyte* buf, int buf_size, sbyte* path, int number);

        /// <summary>
        /// Returns nonzero when filename contains a frame-number pattern of the kind
        /// av_get_frame_filename expands.
        /// </summary>
        [DllImport(AVFORMAT_DLL_NAME, EntryPoint = "av_filename_number_test", ExactSpelling = true, CharSet = CharSet.Ansi, CallingConvention = CallingConvention.Cdecl)]
        public static extern int av_filename_number_test([In] string filename);

        /// <summary>
        /// Writes an SDP description covering the n_files contexts in ac into buf, which holds size
        /// bytes.
        /// </summary>
        [DllImport(AVFORMAT_DLL_NAME, EntryPoint = "av_sdp_create", ExactSpelling = true, CharSet = CharSet.Ansi, CallingConvention = CallingConvention.Cdecl)]
        public static extern unsafe int av_sdp_create(AVFormatContext** ac, int n_files, sbyte* buf, int size);

        [DllImport(AVFORMAT_DLL_NAME, EntryPoint = "avf_sdp_create", ExactSpelling = true, CharSet = CharSet.Ansi, CallingConvention = CallingConvention.Cdecl)]
        [Obsolete]
        public static extern unsafe int avf_sdp_create(AVFormatContext** ac, int n_files, sbyte* buff, int size);

        /// <summary>
        /// extensions is a comma-separated list, and the result is nonzero when filename ends in
        /// one of them.
        /// </summary>
        [DllImport(AVFORMAT_DLL_NAME, EntryPoint = "av_match_ext", ExactSpelling = true, CharSet = CharSet.Ansi, CallingConvention = CallingConvention.Cdecl)]
        public static extern unsafe int av_match_ext([In] string filename, sbyte* extensions);

        /// <summary>
        /// Returns 1 when ofmt can store codec_id at the given compliance level, 0 when it cannot,
        /// and a negative value when that cannot be determined.
        /// </summary>
        [DllImport(AVFORMAT_DLL_NAME, EntryPoint = "avformat_query_codec", ExactSpelling = true, CharSet = CharSet.Ansi, CallingConvention = CallingConvention.Cdecl)]
        public static extern unsafe int avformat_query_codec(AVOutputFormat* ofmt, CodecID codec_id, int std_compliance);

        [DllImport(AVFORMAT_DLL_NAME, EntryPoint = "avformat_get_riff_video_tags", ExactSpelling = true, CharSet = CharSet.Ansi, CallingConvention = CallingConvention.Cdecl)]
        public static extern unsafe AVCodecTag* avformat_get_riff_video_tags();

        [DllImport(AVFORMAT_DLL_NAME, EntryPoint = "avformat_get_riff_audio_tags", ExactSpelling = true, CharSet = CharSet.Ansi, CallingConvention = CallingConvention.Cdecl)]
        public static extern unsafe AVCodecTag* avformat_get_riff_audio_tags();

        /// <summary>
        /// Reports which AVIO_FLAG_ access modes url allows, as a mask, or returns a negative error
        /// code.
        /// </summary>
        [DllImport(AVFORMAT_DLL_NAME, EntryPoint = "avio_check", ExactSpelling = true, CharSet = CharSet.Ansi, CallingConvention = CallingConvention.Cdecl)]
        public static extern int avio_check(string url, int flags);

        [DllImport(AVFORMAT_DLL_NAME, EntryPoint = "avio_set_interrupt_cb", ExactSpelling = true, CharSet = CharSet.Ansi, CallingConvention = CallingConvention.Cdecl)]
        [Obsolete]
        public static extern void avio_set_interrupt_cb(IntPtr interrupt_cb);

        /// <summary>
        /// The three IntPtr callbacks are native function pointers. If they come from
        /// Marshal.GetFunctionPointerForDelegate, the delegates must stay referenced for as long as
        /// the context can call them, or the garbage collector may reclaim them. opaque is passed
        /// back unchanged to every callback.
        /// </summary>
        [DllImport(AVFORMAT_DLL_NAME, EntryPoint = "avio_alloc_context", ExactSpelling = true, CharSet = CharSet.Ansi, CallingConvention = CallingConvention.Cdecl)]
        public static extern unsafe AVIOContext* avio_alloc_context(sbyte* buffer, int buffer_size, int write_flag, void* opaque, IntPtr read_packet, IntPtr write_packet, IntPtr seek);

        /// <summary>
        /// In the writer names, l and b stand for little- and big-endian and the digit is the bit
        /// width; avio_wb32 of 0x01020304 emits bytes 01 02 03 04, while avio_wl32 emits 04 03 02
        /// 01.
        /// </summary>
        [DllImport(AVFORMAT_DLL_NAME, EntryPoint = "avio_w8", ExactSpelling = true, CharSet = CharSet.Ansi, CallingConvention = CallingConvention.Cdecl)]
        public static extern unsafe void avio_w8(AVIOContext* s, int b);

        [DllImport(AVFORMAT_DLL_NAME, EntryPoint = "avio_write", ExactSpelling = true, CharSet = CharSet.Ansi, CallingConvention = CallingConvention.Cdecl)]
        public static extern unsafe void avio_write(AVIOContext* s, [In] sbyte* buf, int size);

        [DllImport(AVFORMAT_DLL_NAME, EntryPoint = "avio_wl64", ExactSpelling = true, CharSet = CharSet.Ansi, CallingConvention = CallingConvention.Cdecl)]
        public static extern unsafe void avio_wl64(AVIOContext* s, ulong val);

        [DllImport(AVFORMAT_DLL_NAME, EntryPoint = "avio_wb64", ExactSpelling = true, CharSet = CharSet.Ansi, CallingConvention = CallingConvention.Cdecl)]
        public static extern unsafe void avio_wb64(AVIOContext* s, ulong val);

        [DllImport(AVFORMAT_DLL_NAME, EntryPoint = "avio_wl32", ExactSpelling = true, CharSet = CharSet.Ansi, CallingConvention = CallingConvention.Cdecl)]
        public static extern unsafe void avio_wl32(AVIOContext* s, uint val);

        [DllImport(AVFORMAT_DLL_NAME, EntryPoint = "avio_wb32", ExactSpelling = true, CharSet = CharSet.Ansi, CallingConvention = CallingConvention.Cdecl)]
        public static extern unsafe void avio_wb32(AVIOContext* s, uint val);

        [DllImport(AVFORMAT_DLL_NAME, EntryPoint = "avio_wl24", ExactSpelling = true, CharSet = CharSet.Ansi, CallingConvention = CallingConvention.Cdecl)]
        public static extern unsafe void avio_wl24(AVIOContext* s, uint val);

        [DllImport(AVFORMAT_DLL_NAME, EntryPoint = "avio_wb24", ExactSpelling = true, CharSet = CharSet.Ansi, CallingConvention = CallingConvention.Cdecl)]
        public static extern unsafe void avio_wb24(AVIOContext* s, uint val);

        [DllImport(AVFORMAT_DLL_NAME, EntryPoint = "avio_wl16", ExactSpelling = true, CharSet = CharSet.Ansi, CallingConvention = CallingConvention.Cdecl)]
        public static extern unsafe void avio_wl16(AVIOContext* s, uint val);

        [DllImport(AVFORMAT_DLL_NAME, EntryPoint = "avio_wb16", ExactSpelling = true, CharSet = CharSet.Ansi, CallingConvention = CallingConvention.Cdecl)]
        public static extern unsafe void avio_wb16(AVIOContext* s, uint val);

        /// <summary>
        /// Writes the string including its terminating zero and returns the number of bytes
        /// written.
        /// </summary>
        [DllImport(AVFORMAT_DLL_NAME, EntryPoint = "avio_put_str", ExactSpelling = true, CharSet = CharSet.Ansi, CallingConvention = CallingConvention.Cdecl)]
        public static extern unsafe int avio_put_str(AVIOContext* s, sbyte* str);

        /// <summary>
        /// Writes the UTF-8 input as UTF-16LE and returns the number of bytes written.
        /// </summary>
        [DllImport(AVFORMAT_DLL_NAME, EntryPoint = "avio_put_str16le", ExactSpelling = true, CharSet = CharSet.Ansi, CallingConvention = CallingConvention.Cdecl)]
        public static extern unsafe int avio_put_str16le(AVIOContext* s, sbyte* str);

        /// <summary>
        /// whence takes the standard values 0, 1 and 2, optionally combined with AVSEEK_SIZE or
        /// AVSEEK_FORCE; the result is the new position or a negative error code.
        /// </summary>
        [DllImport(AVFORMAT_DLL_NAME, EntryPoint = "avio_seek", ExactSpelling = true, CharSet = CharSet.Ansi, CallingConvention = CallingConvention.Cdecl)]
        public static extern unsafe long avio_seek(AVIOContext* s, long offset, int whence);

        [DllImport(AVFORMAT_DLL_NAME, EntryPoint = "avio_skip", ExactSpelling = true, CharSet = CharSet.Ansi, CallingConvention = CallingConvention.Cdecl)]
        public static extern unsafe long avio_skip(AVIOContext* s, long offset);

        [DllImport(AVFORMAT_DLL_NAME, EntryPoint = "avio_size", ExactSpelling = true, CharSet = CharSet.Ansi, CallingConvention = CallingConvention.Cdecl)]
        public static extern unsafe long avio_size(AVIOContext* s);

        /// <summary>
        /// Returns nonzero once the end of input has been reached.
        /// </summary>
        [DllImport(AVFORMAT_DLL_NAME, EntryPoint = "url_feof", ExactSpelling = true, CharSet = CharSet.Ansi, CallingConvention = CallingConvention.Cdecl)]
        public static extern unsafe int url_feof(AVIOContext* s);

        /// <summary>
        /// Pushes buffered written bytes through to the underlying output.
        /// </summary>
        [DllImport(AVFORMAT_DLL_NAME, EntryPoint = "avio_flush", ExactSpelling = true, CharSet = CharSet.Ansi, CallingConvention = CallingConvention.Cdecl)]
        public static extern unsafe void avio_flush(AVIOContext* s);

        /// <summary>
        /// Returns the number of bytes actually read, which can be less than size near the end of
        /// input.
        /// </summary>
        [DllImport(AVFORMAT_DLL_NAME, EntryPoint = "avio_read", ExactSpelling = true, CharSet = CharSet.Ansi, CallingConvention = CallingConvention.Cdecl)]
        public static extern unsafe int avio_read(AVIOContext* s, sbyte* buf, int size);

        /// <summary>
        /// The readers mirror the writers: avio_rl16 on bytes 34 12 gives 0x1234, and avio_rb16 on
        /// the same bytes gives 0x3412.
        /// </summary>
        [DllImport(AVFORMAT_DLL_NAME, EntryPoint = "avio_r8", ExactSpelling = true, CharSet = CharSet.Ansi, CallingConvention = CallingConvention.Cdecl)]
        public static extern unsafe int avio_r8(AVIOContext* s);

        [DllImport(AVFORMAT_DLL_NAME, EntryPoint = "avio_rl16", ExactSpelling = true, CharSet = CharSet.Ansi, CallingConvention = CallingConvention.Cdecl)]
        public static extern unsafe uint avio_rl16(AVIOContext* s);

        [DllImport(AVFORMAT_DLL_NAME, EntryPoint = "avio_rl24", ExactSpelling = true, CharSet = CharSet.Ansi, CallingConvention = CallingConvention.Cdecl)]
        public static extern unsafe uint avio_rl24(AVIOContext* s);

        [DllImport(AVFORMAT_DLL_NAME, EntryPoint = "avio_rl32", ExactSpelling = true, CharSet = CharSet.Ansi, CallingConvention = CallingConvention.Cdecl)]
        public static extern unsafe uint avio_rl32(AVIOContext* s);

        [DllImport(AVFORMAT_DLL_NAME, EntryPoint = "avio_rl64", ExactSpelling = true, CharSet = CharSet.Ansi, CallingConvention = CallingConvention.Cdecl)]
        public static extern unsafe ulong avio_rl64(AVIOContext* s);

        [DllImport(AVFORMAT_DLL_NAME, EntryPoint = "avio_rb16", ExactSpelling = true, CharSet = CharSet.Ansi, CallingConvention = CallingConvention.Cdecl)]
        public static extern unsafe uint avio_rb16(AVIOContext* s);

        [DllImport(AVFORMAT_DLL_NAME, EntryPoint = "avio_rb24", ExactSpelling = true, CharSet = CharSet.Ansi, CallingConvention = CallingConvention.Cdecl)]
        public static extern unsafe uint avio_rb24(AVIOContext* s);

        [DllImport(AVFORMAT_DLL_NAME, EntryPoint = "avio_rb32", ExactSpelling = true, CharSet = CharSet.Ansi, CallingConvention = CallingConvention.Cdecl)]
        public static extern unsafe uint avio_rb32(AVIOContext* s);

        [DllImport(AVFORMAT_DLL_NAME, EntryPoint = "avio_rb64", ExactSpelling = true, CharSet = CharSet.Ansi, CallingConvention = CallingConvention.Cdecl)]
        public static extern unsafe ulong avio_rb64(AVIOContext* s);

        [DllImport(AVFORMAT_DLL_NAME, EntryPoint = "avio_get_str", ExactSpelling = true, CharSet = CharSet.Ansi, CallingConvention = CallingConvention.Cdecl)]
        public static extern unsafe int avio_get_str(AVIOContext* pb, int maxlen, char* buf, int buflen);

        [DllImport(AVFORMAT_DLL_NAME, EntryPoint = "avio_get_str16le", ExactSpelling = true, CharSet = CharSet.Ansi, CallingConvention = CallingConvention.Cdecl)]
        public static extern unsafe int avio_get_str16le(AVIOContext* pb, int maxlen, char* buf, int buflen);

        [DllImport(AVFORMAT_DLL_NAME, EntryPoint = "avio_get_str16be", ExactSpelling = true, CharSet = CharSet.Ansi, CallingConvention = CallingConvention.Cdecl)]
        public static extern unsafe int avio_get_str16be(AVIOContext* pb, int maxlen, char* buf, int buflen);

        /// <summary>
        /// Opens url in an AVIO_FLAG_ mode and writes the new context into s, to be released later
        /// with avio_close.
        /// </summary>
        [DllImport(AVFORMAT_DLL_NAME, EntryPoint = "avio_open", ExactSpelling = true, CharSet = CharSet.Ansi, CallingConvention = CallingConvention.Cdecl)]
        public static extern unsafe int avio_open(AVIOContext** s, string url, int flags);

        /// <summary>
        /// Adds an interrupt callback and an options dictionary to what avio_open takes; either may
        /// be null.
        /// </summary>
        [DllImport(AVFORMAT_DLL_NAME, EntryPoint = "avio_open2", ExactSpelling = true, CharSet = CharSet.Ansi, CallingConvention = CallingConvention.Cdecl)]
        public static extern unsafe int avio_open2(AVIOContext** s, string url, int flags, AVIOInterruptCB* int_cb, AVDictionary** options);

        [DllImport(AVFORMAT_DLL_NAME, EntryPoint = "avio_close", ExactSpelling = true, CharSet = CharSet.Ansi, CallingConvention = CallingConvention.Cdecl)]
        public static extern unsafe int avio_close(AVIOContext* s);

        /// <summary>
        /// A dynamic buffer grows in memory as bytes are written. avio_close_dyn_buf ends it,
        /// stores the buffer address through pbuffer and returns its size in bytes, and the caller
        /// then owns that buffer.
        /// </summary>
        [DllImport(AVFORMAT_DLL_NAME, EntryPoint = "avio_open_dyn_buf", ExactSpelling = true, CharSet = CharSet.Ansi, CallingConvention = CallingConvention.Cdecl)]
        public static extern unsafe int avio_open_dyn_buf(AVIOContext** s);

        [DllImport(AVFORMAT_DLL_NAME, EntryPoint = "avio_close_dyn_buf", ExactSpelling = true, CharSet = CharSet.Ansi, CallingConvention = CallingConvention.Cdecl)]
        public static extern unsafe int avio_close_dyn_buf(AVIOContext* s, byte** pbuffer);

        /// <summary>
        /// Begin with *opaque set to null; each call returns the next protocol name and returns
        /// null after the last. A nonzero output lists output protocols, zero lists input
        /// protocols.
        /// </summary>
        [DllImport(AVFORMAT_DLL_NAME, EntryPoint = "avio_enum_protocols", ExactSpelling = true, CharSet = CharSet.Ansi, CallingConvention = CallingConvention.Cdecl)]
        public static extern unsafe sbyte* avio_enum_protocols(void** opaque, int output);

        /// <summary>
        /// A nonzero pause pauses the stream and zero resumes it.
        /// </summary>
        [DllImport(AVFORMAT_DLL_NAME, EntryPoint = "avio_pause", ExactSpelling = true, CharSet = CharSet.Ansi, CallingConvention = CallingConvention.Cdecl)]
        public static extern unsafe int avio_pause(AVIOContext* h, int pause);

        [DllImport(AVFORMAT_DLL_NAME, EntryPoint = "avio_seek_time", ExactSpelling = true, CharSet = CharSet.Ansi, CallingConvention = CallingConvention.Cdecl)]
        public static extern unsafe long avio_seek_time(AVIOContext* h, int stream_index, long timestamp, int flags);
        #endregion

        #region initialization

        /// <summary>
        /// The dependent initializers run first, so avutil and avcodec are ready before this
        /// library loads. If any of the three throws, the runtime wraps the exception in a
        /// TypeInitializationException, and the class stays unusable for the rest of the process.
        /// </summary>
        static libavformat()
        {
            libavutil.Initialize();
            libavcodec.Initialize();
            Initialize();
        }

        public static unsafe string License
        {
            get
            {
                sbyte* license = avformat_license();
                // PtrToStringAnsi copies the native bytes into a managed string, so no native
                // pointer leaves the getter; a null pointer makes it return null.
                return Marshal.PtrToStringAnsi((IntPtr)license);
            }
        }

        public static string Version
        {
            get
            {
                uint version = avformat_version();
                // The masks and shifts unpack three bytes. With version 0x00350A64 they give 0x35
                // = 53, 0x0A = 10 and 0x64 = 100, so the result is "53.10.100"; any bits above the
                // lowest 24 are dropped.
                uint major = (version & 0xFF0000) >> 16;
                uint minor = (version & 0xFF00) >> 8;
                uint micro = version & 0xFF;
                return string.Format("{0}.{1}.{2}", major, minor, micro);
            }
        }

        /// <summary>
        /// Loads the native library, then checks its license, and returns the loaded flag. Once a
        /// load has succeeded, later calls skip the whole block. Every failure is logged and
        /// rethrown to the caller.
        /// </summary>
        public static bool Initialize()
        {
            if (!_initialized)
            {
                try
                {
                    try
                    {
                        // The relative path names the same file as AVFORMAT_DLL_NAME, placed
                        // inside an FFmpeg subfolder.
                        NativeLibLoader.LoadFromStandardPath("FFmpeg\\avformat-53.dll");
                        // Reading Version here is the first call through P/Invoke, so a library
                        // that loads but lacks avformat_version also fails inside this try.
                        Log.Video.Info("swscale.Initialize: Loaded native dlls, version: " + Version);
                        _initialized = true;
                    }
                    catch (Exception ex)
                    {
                        // A load or version-read failure is wrapped, with the original kept as the
                        // inner exception, and then reaches the outer catch.
                        throw new Exception("Failed to load native dlls", ex);
                    }
                    // License calls into the native library, so it must come after the load above.
                    string license = License;
                    // String.Contains is ordinal and case-sensitive: text such as "LGPL version
                    // 2.1 or later" passes, while "GPL version 2 or later" or a lowercase "lgpl"
                    // fails.
                    if (!license.Contains("LGPL"))
                    {
                        throw new Exception("Trying to use version that is not licensed under LGPL");
                    }
                }
                catch (Exception ex)
                {
                    Log.Video.ErrorFormat("swscale.Initialize: failed to initialize\n" + ex, new object[0]);
                    // The bare throw rethrows the same exception with its original stack trace
                    // after it has been logged.
                    throw;
                }
            }
            return _initialized;
        }
        #endregion

        #region AVFormatContext
        
        /// <summary>
        /// Mirrors the native format context field for field with 8-byte packing and is read
        /// through AVFormatContext* over native memory. Adding, removing or reordering a field
        /// shifts every later offset and misreads the fields after it.
        /// </summary>
        [StructLayout(LayoutKind.Sequential, Pack = 8)]
        public struct AVFormatContext
        {
 			public unsafe AVClass* av_class;  ///< set by avformat_alloc_context 
            public unsafe AVInputFormat* iformat;  ///< The input container format.
 			public unsafe AVOutputFormat* oformat;  ///< The output container format.
 			public unsafe void* priv_data;
            public unsafe AVIOContext* pb;
            /// <summary>
            /// Valid positions in streams run from 0 to nb_streams - 1.
            /// </summary>
            public uint nb_streams;  ///< number of streams in streams
 			public unsafe AVStream** streams;
			
            #region filename
			/// <summary>
			/// The nested struct reserves 1024 bytes inline for the filename. Only its first byte
			/// is named, so code takes &amp;filename.FixedElementField as an sbyte* and reads up to
			/// the terminating zero.
			/// </summary>
			[StructLayout(LayoutKind.Sequential, Size = 1024)]
			[UnsafeValueType]
			public unsafe struct p  
			{ 
				public sbyte FixedElementField; 
			} 
			public p filename;
            #endregion
			[Obsolete]
			public long timestamp;
            public int ctx_flags;  ///< Format-specific flags, see AVFMTCTX_xxx
			/// <summary>
			/// packet_buffer and packet_buffer_end are the head and tail of one AVPacketList chain,
			/// so a packet can be appended without walking the chain from its start.
			/// </summary>
			public unsafe AVPacketList* packet_buffer;
 			public long start_time;
 			public long duration;
			[Obsolete]
			public long file_size;
			public int bit_rate;
 			public unsafe AVStream* cur_st;
			public long data_offset;
			[Obsolete]
			public int mux_rate;
			public uint packet_size;
 			[Obsolete]
			public int preload;
			public int max_delay;
			[Obsolete]
			public int loop_output;
 			/// <summary>
 			/// Holds the AVFMT_FLAG_ bits declared at the end of this struct.
 			/// </summary>
 			public int flags;
			[Obsolete]
			public int loop_input;
			/// <summary>
			/// probesize bounds the bytes read while probing the input.
			/// </summary>
			public uint probesize;
			public int max_analyze_duration;
 			public unsafe byte* key;
			public int keylen;
			/// <summary>
			/// nb_programs counts the pointers in programs, the same way nb_streams counts streams.
			/// </summary>
			public uint nb_programs;
 			public unsafe AVProgram** programs;
 			
            ///<summary>Forced video codec_id</summary>
 			public CodecID video_codec_id;
 			
            ///<summary>ForcedAudio codec_id</summary>
 			public CodecID audio_codec_id;
 			
            ///<summary>Forced subtitle codec_id</summary>
 			public CodecID subtitle_codec_id;
            public uint max_index_size;
 			
            ///<summary>Maximum amount of memory used for buffering a single picture</summary>
 			public uint max_picture_buffer;
 			/// <summary>
 			/// nb_chapters counts the pointers in chapters.
 			/// </summary>
 			public uint nb_chapters;
 			public unsafe AVChapter** chapters;
 			
            ///<summary>Flags to enable debugging</summary>
 			public int debug;

			/// <summary>
			/// A second head and tail pair for the raw packet chain, next to the tail pointer of
			/// packet_buffer.
			/// </summary>
			public unsafe AVPacketList* raw_packet_buffer;
			public unsafe AVPacketList* raw_packet_buffer_end;
			public unsafe AVPacketList* packet_buffer_end;
 			public unsafe AVDictionary* metadata;
 			public int raw_packet_buffer_remaining_size;
 			public long start_time_realtime;
 			public int fps_probe_size;
 			public int error_recognition;
 			/// <summary>
 			/// The interrupt callback struct is embedded by value, so its full size sits here and
 			/// sets the offset of ts_id and the fields after it.
 			/// </summary>
 			public AVIOInterruptCB interrupt_callback;
 			public int ts_id;
            public int audio_preload;
            public int max_chunk_duration;
            public int max_chunk_size;
            /// <summary>
            /// Constants declared inside a struct take no space in it, so they do not change the
            /// layout; -1 and 0 are the two loop settings.
            /// </summary>
            public const int AVFMT_NOOUTPUTLOOP = -1;
            public const int AVFMT_INFINITEOUTPUTLOOP = 0;
            /// <summary>
            /// The AVFMT_FLAG_ values are bits for the flags field; GENPTS | IGNIDX gives 1 | 2 =
            /// 3.
            /// </summary>
            public const int AVFMT_FLAG_GENPTS = 0x0001;

 			public const int AVFMT_FLAG_IGNIDX = 0x0002;
 			public const int AVFMT_FLAG_NONBLOCK = 0x0004;
 			public const int AVFMT_FLAG_IGNDTS = 0x0008;

 			public const int AVFMT_FLAG_NOFILLIN = 0x0010;
 			public const int AVFMT_FLAG_NOPARSE = 0x0020;
 			public const int AVFMT_FLAG_RTP_HINT = 0x0040;
 			public const int AVFMT_FLAG_CUSTOM_IO = 0x0080;

 			public const int AVFMT_FLAG_DISCARD_CORRUPT = 0x0100;
 			/// <summary>
 			/// The bits jump here from 0x0100 to 0x8000, and the following ones double each time up
 			/// to 0x40000.
 			/// </summary>
 			public const int AVFMT_FLAG_MP4A_LATM = 0x8000;
 			public const int AVFMT_FLAG_SORT_DTS = 0x10000;
 			public const int AVFMT_FLAG_PRIV_OPT = 0x20000;
 			public const int AVFMT_FLAG_KEEP_SIDE_DATA = 0x40000;
            /// <summary>
            /// Bit for the debug field.
            /// </summary>
            public const int FF_FDEBUG_TS = 0x0001;
            /// <summary>
            /// The size 2500000 is counted in bytes.
            /// </summary>
            public const int RAW_PACKET_BUFFER_SIZE = 2500000;
        }

        #region AV Format Frac

        ///<summary>fractional numbers for exact pts handling 
        ///The exact value of the fractional number is: 'val + num / den'.  num
        ///is assumed to be 0 <= num < den.  </summary>
        public struct AVFrac
        {
            /// <summary>
            /// For example, val 10, num 1 and den 4 stands for 10.25; keeping num below den means
            /// the whole part always sits in val.
            /// </summary>
            public long val;
            public long num;
            public long den;
        }
        #endregion
        #endregion

        #region AV Index Entry
        /// <summary>
        /// The explicit offsets fix the layout: pos takes bytes 0 to 7 and timestamp 8 to 15. flags
        /// and size both start at 16, so they read the same four bytes. min_distance sits at 20,
        /// for 24 bytes in all. AVStream.index_entries is stepped through with that stride.
        /// </summary>
        [StructLayout(LayoutKind.Explicit, Pack = 8)]
        public struct AVIndexEntry
        {
        [FieldOffset(0)]
        public long pos;
        [FieldOffset(8)]
        public long timestamp;
        [FieldOffset(16)]
        public int flags;
        [FieldOffset(16)]
        public int size;
   
        [FieldOffset(20)]
        public int min_distance;
        }
        #endregion

        /// <summary>
        /// One node of a singly linked packet chain, where next is null on the last node; the
        /// AVPacket is held by value, so its size decides where next lies.
        /// </summary>
        [StructLayout(LayoutKind.Sequential, Pack = 8)]
        public struct AVPacketList
        {
        public AVPacket pkt;
        public unsafe AVPacketList* next;
        }

        /// <summary>
        /// The function entries are native pointers kept as IntPtr; to call one from C#,
        /// Marshal.GetDelegateForFunctionPointer needs a delegate type that matches the C
        /// signature. next links the registered formats that av_iformat_next walks.
        /// </summary>
        [StructLayout(LayoutKind.Sequential, Pack = 8)]
        public struct AVInputFormat
        {
            public unsafe sbyte* name;

            public unsafe sbyte* long_name;
            public int priv_data_size;
            public IntPtr read_probe;
            
            public IntPtr read_header;
            

            public IntPtr read_packet;
            
            
            public IntPtr read_close;
            
            public IntPtr read_seek;
            

            public IntPtr read_timestamp;
            public int flags;

            /// <summary>
            /// A comma-separated list of filename extensions, the same form av_match_ext takes.
            /// </summary>
            public unsafe sbyte* extensions;
            public int value;
            public IntPtr read_play;

            public int read_pause;
            

            /// <summary>
            /// Points to codec tag tables of the kind av_codec_get_id and av_codec_get_tag take.
            /// </summary>
            public IntPtr codec_tag;
            

            public IntPtr read_seek2;

            public unsafe AVMetadataConv* metadata_conv;

            public unsafe AVClass* priv_class;
            public unsafe AVInputFormat* next;
        }

        /// <summary>
        /// The writer-side counterpart of AVInputFormat: audio_codec, video_codec and
        /// subtitle_codec give the format's default codecs, and next links the list walked by
        /// av_oformat_next.
        /// </summary>
        [StructLayout(LayoutKind.Sequential, Pack = 8)]
        public struct AVOutputFormat
        {
            public unsafe sbyte* name;

            public unsafe sbyte* long_name;

            public unsafe sbyte* mime_type;

            public unsafe sbyte* extensions;
            public int priv_data_size;

            public CodecID audio_codec;

            public CodecID video_codec;
            public IntPtr write_header;
            

            public IntPtr write_packet;
            

            public IntPtr write_trailer;
            /// <summary>
            /// Holds AVFMT_ bits such as AVFMT_NOFILE and AVFMT_GLOBALHEADER.
            /// </summary>
            public int flags;

            public unsafe void* dummy;
            public IntPtr interleave_packet;
            

            public IntPtr codec_tag;

            public CodecID subtitle_codec;

            public unsafe AVMetadataConv* metadata_conv;

            public unsafe AVClass* priv_class;
            public IntPtr query_codec;

            public IntPtr get_output_timestamp;

            public unsafe AVOutputFormat* next;
        }

        #region AV IOContext
        /// <summary>
        /// State for buffered byte I/O: buffer holds buffer_size bytes, buf_ptr is the current
        /// cursor and buf_end marks the end of valid data. opaque is passed back to the
        /// read_packet, write_packet and seek callbacks.
        /// </summary>
        [StructLayout(LayoutKind.Sequential, Pack = 8)]
        public struct AVIOContext
        {
            public IntPtr buffer;
            public int buffer_size;

            public IntPtr buf_ptr;
            public IntPtr buf_end;

            public IntPtr opaque;

            public IntPtr read_packet;

            public IntPtr write_packet;

            public IntPtr seek;
            public long pos;
            public int must_flush;
            public int eof_reached;
            public int write_flag;
            public int is_streamed;
            public int max_packet_size;

            public int checksum;
            public IntPtr checksum_ptr;

            public IntPtr update_checksum;

            /// <summary>
            /// error holds the last error code, and zero means no error has been seen.
            /// </summary>
            public int error;

            public IntPtr read_pause;

            public IntPtr read_seek;

            /// <summary>
            /// Holds AVIO_SEEKABLE_ bits; 0 means the context cannot seek normally.
            /// </summary>
            public int seekable;

            public long maxsize;
        }
        #endregion

        #region AVIO Interrupt C.B.
        /// <summary>
        /// callback is a native function pointer that the library polls; a nonzero return from it
        /// asks a blocking operation to stop.
        /// </summary>
        [StructLayout(LayoutKind.Sequential, Pack = 8)]
        public struct AVIOInterruptCB
        {
            public IntPtr callback;
            private IntPtr opaque;
        }
        #endregion

        #region AV AVProbeData
        /// <summary>
        /// This record is what the probe functions receive: a filename and buf_size bytes at buf,
        /// with AVPROBE_PADDING_SIZE bytes of padding after them.
        /// </summary>
        [StructLayout(LayoutKind.Sequential, Pack = 8)]
        public struct AVProbeData
        {
          	/// <summary> sbytes </summary>
            public unsafe sbyte* filename;

            public unsafe byte* buf;
 			public int buf_size;
        }

        #endregion

        #region AVProgram Object
        /// <summary>
        /// stream_index points to nb_stream_indexes values, each a position in the owning context's
        /// streams array.
        /// </summary>
        [StructLayout(LayoutKind.Sequential, Pack = 8)]
        public struct AVProgram
        {
            public int id;
            public int flags;
 				#region discard
 			/// <summary>
 			/// discard decides which packets of this program are dropped while reading.
 			/// </summary>
 			public AVDiscard discard;
				#endregion
            public unsafe uint* stream_index;
            public uint nb_stream_indexes;
 			public unsafe AVDictionary* metadata;
 			public int program_num;
 			public int pmt_pid;
            public int pcr_pid;
        }

        #endregion

        #region AVStream
        /// <summary>
        /// Describes one stream of a context, found at position index in the context's streams
        /// array. start_time, duration and cur_dts count in time_base units, so with a time_base of
        /// 1/90000 a duration of 180000 means 2 seconds.
        /// </summary>
        [StructLayout(LayoutKind.Sequential, Pack = 8)]
        public struct AVStream
        {
            public int index;

            public int id;
            public unsafe AVCodecContext* codec;
            public AVRational r_frame_rate;
            public unsafe void* priv_data;
            public long first_dts;
			public AVFrac pts;
			public AVRational time_base;
 			public int pts_wrap_bits;
			[Obsolete]
			public int stream_copy;
 			
            /// <summary>selects which program to use when we are not the only program that contains the stream </summary>
 			public AVDiscard discard;
			[Obsolete]
			public float quality;
 			public long start_time;
 			public long duration;
			#region pts_buffer
			/// <summary>
			/// 136 bytes is 17 longs, which matches MAX_REORDER_DELAY + 1 = 16 + 1; code takes
			/// &amp;pts_buffer.FixedElementField as a long* and indexes it from 0 to 16.
			/// </summary>
			[StructLayout(LayoutKind.Sequential, Size = 136)]
			[UnsafeValueType]
			public unsafe struct l
			{
				public long FixedElementField;
			}
			#endregion

			public AVStreamParseType need_parsing;
			public unsafe AVCodecParserContext* parser;
			public long cur_dts;
			public int last_IP_duration;
			public long last_IP_pts;
			
            /// <summary> av_seek_frame() support </summary>
			public unsafe AVIndexEntry* index_entries;
			/// <summary>
			/// nb_index_entries counts the entries in use in index_entries, which
			/// av_index_search_timestamp searches and av_add_index_entry adds to.
			/// </summary>
			public int nb_index_entries;
            public uint index_entries_allocated_size;
 			
            /// <summary>Number of frames in this stream if known or 0</summary>
			public long nb_frames;             
			/// <summary>
			/// Holds the AV_DISPOSITION_ bits declared at the top of the class.
			/// </summary>
			public int disposition;
			/// <summary>
			/// Embedded by value like cur_pkt further down, so each one's size moves every field
			/// after it.
			/// </summary>
			public AVProbeData probe_data;
			public l pts_buffer;
			public AVRational sample_aspect_ratio;		
			public unsafe AVDictionary* metadata;
			public unsafe byte* cur_ptr;
			public int cur_len;
			public AVPacket cur_pkt;
 			public long reference_dts;
 			public int probe_packets;
			public unsafe AVPacketList* last_in_packet_buffer;
 			public AVRational avg_frame_rate;
 			public int codec_info_nb_frames;

 			public int stream_identifier;
			public long interleaver_chunk_size;
			public long interleaver_chunk_duration;
			/// <summary>
			/// Kept as a plain IntPtr, so nothing behind it is read through this struct.
			/// </summary>
			public IntPtr info;
			public int request_probe;
            public const int MAX_REORDER_DELAY = 16;
            public const int MAX_PROBE_PACKETS = 2500;
            /// <summary>
            /// 60 * 12 + 5 works out to 725.
            /// </summary>
            public const int MAX_STD_TIMEBASES = (60 * 12 + 5);
        }

        /// <summary>
        /// The values count up from 0 in declaration order, so NONE is 0 and FULL_ONCE is 4;
        /// need_parsing is read as this enum, so the order must follow the native one.
        /// </summary>
        public enum AVStreamParseType
        {
          AVSTREAM_PARSE_NONE,
          AVSTREAM_PARSE_FULL,
          AVSTREAM_PARSE_HEADERS,
          AVSTREAM_PARSE_TIMESTAMPS,
          AVSTREAM_PARSE_FULL_ONCE,
        }
        #endregion

        #region URLContext
        /// <summary>
        /// Connection state for one protocol instance: prot points to a URLProtocol, filename to a
        /// native string, and flags holds an access mode.
        /// </summary>
        [StructLayout(LayoutKind.Sequential, Pack = 8)]
        public struct URLContext
        {
            public IntPtr av_class;

            public IntPtr prot;
            public int flags;
            public int is_streamed;
            public int max_packet_size;
            public IntPtr priv_data;
            public IntPtr filename;

            public int is_connected;
            private IntPtr interrupt_callback;
        }
        #endregion

        /// <summary>
        /// start and end count in time_base units, so with 1/1000 a start of 5000 and an end of
        /// 65000 cover the span from 5 s to 65 s.
        /// </summary>
        [StructLayout(LayoutKind.Sequential, Pack = 8)]
        public struct AVChapter
        {
            public int id;

            public AVRational time_base;

            public long start;
			public long end;
			public unsafe AVDictionary* metadata;
        }

        #region URLProtocol
        /// <summary>
        /// A protocol's callback table held as native pointers; next chains the protocols together,
        /// and flags holds the URL_PROTOCOL_FLAG_ bits.
        /// </summary>
        [StructLayout(LayoutKind.Sequential, Pack = 8)]
        public struct URLProtocol
        {
            public IntPtr name;

            public IntPtr url_open;

            public IntPtr url_read;

            public IntPtr url_write;

            public IntPtr url_seek;

            public IntPtr url_close;

            public IntPtr next;

            public IntPtr url_read_pause;

            public IntPtr url_read_seek;

            public IntPtr url_get_file_handle;
            public int priv_data_size;

            public IntPtr priv_data_class;
            public int flags;

            public IntPtr url_check;
        }
        #endregion

        #region URLPollEntry
        [StructLayout(LayoutKind.Sequential, Pack = 8)]
        public struct URLPollEntry
        {
            private IntPtr handle;
            private int events;
            private int revents;
        }
        #endregion
    }
}
