/*
 * Binds the native avformat-53.dll through P/Invoke. A single static class mirrors the library's C
 * structures as sequential structs packed at eight bytes, and declares the module's exports as
 * cdecl externs that pass every pointer and string as IntPtr. The static constructor calls
 * Initialize before any static member is first used, including every extern. Initialize loads the
 * module from an FFmpeg subfolder, logs the result, and checks that the library's license text
 * names LGPL. No extern takes or returns one of the structs by value, so reading a field means
 * copying the struct from a returned pointer, for example with Marshal.PtrToStructure. Each
 * struct's field order and field sizes must therefore match the loaded library exactly.
 */
using System;
using System.Runtime.InteropServices;
using TelnoRen.Services.Logging;
using TelnoRen.Utilities;

namespace TelnoRen.Video.FFmpeg.Interop.ffmpeg.avformat
{
    /// <summary>
    /// Has no instance state. Everything it shares is the static flag and the one load that the
    /// static constructor triggers. The nested structs only describe memory layouts, because every
    /// extern signature below uses IntPtr, integer or enum types.
    /// </summary>
    public static class libavformat
    {
        /// <summary>
        /// Every DllImport below names the module by this file name alone. Initialize loads a file
        /// with the same name from an FFmpeg subfolder, so keep the two names in step. If they
        /// differ, the externs resolve the bare name through the normal native search instead.
        /// </summary>
        private const string AVFormat_DLL_NAME = "avformat-53.dll";
        /// <summary>
        /// Set to true only inside Initialize, right after the module loads, and never reset. Its
        /// false initializer runs before the static constructor body, so the first Initialize call
        /// sees false. The field is public and writable, and a true value makes Initialize skip all
        /// loading.
        /// </summary>
        public static bool _initialized = false;
        /// <summary>
        /// The runtime runs this once, before the first access to any static member of the class,
        /// and every extern below counts as such a member. No native call can therefore run before
        /// the load and the license check. If Initialize throws here, the runtime wraps the
        /// exception in TypeInitializationException, and every later use of the class throws that
        /// same exception.
        /// </summary>
        static libavformat()
        {
            // The bool result is discarded, so failure is reported only by Initialize throwing.
            Initialize();
        }
        /// <summary>
        /// Mirrors a chapter record. Pack = 8 caps field alignment at eight bytes, so a long placed
        /// after an int starts at the next multiple of eight. IntPtr fields are four bytes in a
        /// 32-bit process and eight in a 64-bit one, so sizes differ by bitness and Marshal.SizeOf
        /// should be used instead of a fixed number.
        /// </summary>
        [StructLayout(LayoutKind.Sequential, Pack = 8)]
        public struct AVChapter
        {
            public int id;
            /// <summary>
            /// Unit for start and end. With time_base 1/1000, start 90000 and end 120000 describe a
            /// chapter that runs from 90 s to 120 s.
            /// </summary>
            public AVRational time_base;
            public long start;
            public long end;
            /// <summary>
            /// Points at the native metadata dictionary as a whole, not at its entries. Entries are
            /// read through av_metadata_get.
            /// </summary>
            public IntPtr metadata;
        }

        /// <summary>
        /// Mirrors a native class descriptor used for logging and options. Every pointer field is a
        /// native address, so copying this struct out copies only those addresses.
        /// </summary>
        [StructLayout(LayoutKind.Sequential, Pack = 8)]
        public struct AVClass
        {
            public IntPtr class_name;
            /// <summary>
            /// Holds a function pointer, not a string. To call it, wrap it with
            /// Marshal.GetDelegateForFunctionPointer using a cdecl delegate type.
            /// </summary>
            public IntPtr item_name;
            public IntPtr option;
            public int version;
            /// <summary>
            /// This field and parent_log_context_offset are byte offsets into the owning context,
            /// where the library keeps the related value. They are not the values themselves.
            /// </summary>
            public int log_level_offset_offset;
            public int parent_log_context_offset;
            public IntPtr opt_find;
        }

        /// <summary>
        /// Mirrors a codec descriptor. Codecs form a singly linked list through next: copy each
        /// node with Marshal.PtrToStructure and follow next until it is IntPtr.Zero.
        /// </summary>
        [StructLayout(LayoutKind.Sequential, Pack = 8)]
        public struct AVCodec
        {
            public IntPtr name;
            public int type;
            public int id;
            public int priv_data_size;
            /// <summary>
            /// init, encode, close and decode are native function pointers. They are held as
            /// IntPtr, so each takes one pointer-sized slot without needing a delegate type.
            /// </summary>
            public IntPtr init;
            public IntPtr encode;
            public IntPtr close;
            public IntPtr decode;
            public int capabilities;
            public IntPtr next;
            public IntPtr flush;
            public IntPtr supported_framerates;
            /// <summary>
            /// pix_fmts, supported_samplerates, sample_fmts and channel_layouts each point to a
            /// native array that ends with a terminator element; none of them carries a count. Read
            /// elements until the terminator, and treat IntPtr.Zero as no list at all.
            /// </summary>
            public IntPtr pix_fmts;
            public IntPtr long_name;
            public IntPtr supported_samplerates;
            public IntPtr sample_fmts;
            public IntPtr channel_layouts;
            /// <summary>
            /// A one-byte field followed by a pointer. In a 64-bit process, priv_class moves to the
            /// next multiple of eight, which leaves seven padding bytes after max_lowres. Widening
            /// this field to int would change the padding but not where priv_class starts.
            /// </summary>
            public sbyte max_lowres;
            public IntPtr priv_class;
            public IntPtr profiles;
            public IntPtr init_thread_copy;
            public IntPtr update_thread_context;
            public IntPtr defaults;
        }

        /// <summary>
        /// Mirrors the codec context of a stream. The order and width of every instance field set
        /// all later offsets, so inserting, removing or retyping one field changes how everything
        /// after it is read, including width, height and time_base. Static fields here are ignored
        /// by the marshaller and take no space.
        /// </summary>
        [StructLayout(LayoutKind.Sequential, Pack = 8)]
        public struct AVCodecContext
        {
            public IntPtr av_class;
            public int bit_rate;
            public int bit_rate_tolerance;
            public int flags;
            public int sub_id;
            public int me_method;
            /// <summary>
            /// Points to extradata_size bytes of codec setup data. Copy them with Marshal.Copy
            /// using that size, and expect IntPtr.Zero with a size of 0 when a codec has none.
            /// </summary>
            public IntPtr extradata;
            
            public int extradata_size;
            /// <summary>
            /// Codec-level time unit. For example, num 1 and den 25 make each tick 1/25 s, which is
            /// 40 ms.
            /// </summary>
            public AVRational time_base;
            public int width;
            public int height;
            /// <summary>
            /// Static, so it lies outside the marshalled layout. It holds 0 unless managed code
            /// assigns it, and it never reflects a native value.
            /// </summary>
            public static int FF_ASPECT_EXTENDED;
            public int gop_size;
            /// <summary>
            /// pix_fmt, sample_fmt, codec_type and codec_id are kept as int, so each holds the
            /// native enum number exactly as read.
            /// </summary>
            public int pix_fmt;
            
            public IntPtr draw_horiz_band;
            public int sample_rate;
            public int channels;
            public int sample_fmt;
            public int frame_size;
            public int frame_number;
            public int delay;
            public float qcompress;
            public float qblur;
            public int qmin;
            public int qmax;
            public int max_qdiff;
            public int max_b_frames;
            public float b_quant_factor;
            public int rc_strategy;
            /// <summary>
            /// Upper-case names that are declared as instance fields, like this one, take a
            /// four-byte slot in the layout just as lower-case fields do. Only static fields are
            /// skipped.
            /// </summary>
            public int FF_RC_STRATEGY_XVID;
            public int b_frame_strategy;
            
            public IntPtr codec;
            public IntPtr priv_data;
            public int rtp_payload_size;
            public IntPtr rtp_callback;
            public int mv_bits;
            public int header_bits;

            public int i_tex_bits;
            public int p_tex_bits;
            public int i_count;
            public int p_count;
            public int skip_count;
            public int misc_bits;
            public int frame_bits;

            public IntPtr opaque;
            /// <summary>
            /// An inline buffer of 32 bytes, not a pointer. PtrToStructure copies it into a new
            /// byte array of length 32, and the text ends at the first zero byte.
            /// </summary>
            [MarshalAs(UnmanagedType.ByValArray, SizeConst = 32)]
            public byte[] codec_name;
            public int codec_type;
            public int codec_id;
            public int codec_tag;
            
            public int workaround_bugs;
            public int FF_BUG_AUTODETECT;
            public int FF_BUG_OLD_MSMPEG4;
            public int FF_BUG_XVID_ILACE;
            public int FF_BUG_UMP4;
            public int FF_BUG_NO_PADDING;
            public int FF_BUG_AMV;
            public int FF_BUG_AC_VLC;
            public int FF_BUG_QPEL_CHROMA;
            public int FF_BUG_STD_QPEL;
            public int FF_BUG_QPEL_CHROMA2;
            public int FF_BUG_DIRECT_BLOCKSIZE;
            public int FF_BUG_EDGE;
            public int FF_BUG_HPEL_CHROMA;
            public int FF_BUG_DC_CLIP;
            public int FF_BUG_MS;
            public int FF_BUG_TRUNCATED;

            public int luma_elim_threshold;
            public int chroma_elim_threshold;
            public int strict_std_compliance;
            public int FF_COMPLIANCE_VERY_STRICT;
            public int FF_COMPLIANCE_STRICT;
            public int FF_COMPLIANCE_NORMAL;
            public int FF_COMPLIANCE_UNOFFICIAL;
            public int FF_COMPLIANCE_EXPERIMENTAL;
            
            public float b_quant_offset;
            public int error_recognition;
            public int FF_ER_CAREFUL;
            public int FF_ER_COMPLIANT;
            public int FF_ER_AGGRESSIVE;
            public int FF_ER_VERY_AGGRESSIVE;
            public int FF_ER_EXPLODE;
            
            public IntPtr get_buffer;
            public IntPtr release_buffer;
            public int has_b_frames;
            public int block_align;
            public int parse_only;
            public int mpeg_quant;
            public IntPtr stats_out;
            public IntPtr stats_in;
            public float rc_qsquish;
            public float rc_qmod_amp;
            public int rc_qmod_freq;
            public IntPtr rc_override;
            public int rc_override_count;
            public IntPtr rc_eq;
            
            public int rc_max_rate;
            public int rc_min_rate;
            public int rc_buffer_size;
            public float rc_buffer_aggressivity;
            public float i_quant_factor;
            public float i_quant_offset;
            public float rc_initial_cplx;
            public int dct_algo;
            public int FF_DCT_AUTO;
            public int FF_DCT_FASTINT;
            public int FF_DCT_INT;
            public int FF_DCT_MMX;
            public int FF_DCT_MLIB;
            public int FF_DCT_ALTIVEC;
            public int FF_DCT_FAAN;
            
            public float lumi_masking;
            public float temporal_cplx_masking;
            public float spatial_cplx_masking;
            public float p_masking;
            public float dark_masking;
            public int idct_algo;
            public int FF_IDCT_AUTO;
            public int FF_IDCT_INT;
            public int FF_IDCT_SIMPLE;
            public int FF_IDCT_SIMPLEMMX;
            public int FF_IDCT_LIBMPEG2MMX;
            public int FF_IDCT_PS2;
            public int FF_IDCT_MLIB;
            public int FF_IDCT_ARM;
            public int FF_IDCT_ALTIVEC;
            public int FF_IDCT_SH4;
            public int FF_IDCT_SIMPLEARM;
            public int FF_IDCT_H264;
            public int FF_IDCT_VP3;
            public int FF_IDCT_IPP;
            public int FF_IDCT_XVIDMMX;
            public int FF_IDCT_CAVS;
            public int FF_IDCT_SIMPLEARMV5TE;
            public int FF_IDCT_SIMPLEARMV6;
            public int FF_IDCT_SIMPLEVIS;
            public int FF_IDCT_WMV2;
            public int FF_IDCT_FAAN;
            public int FF_IDCT_EA;
            public int FF_IDCT_SIMPLENEON;
            public int FF_IDCT_SIMPLEALPHA;
            public int FF_IDCT_BINK;
            
            public int slice_count;
            public IntPtr slice_offset;
            public int error_concealment;
            public int FF_EC_GUESS_MVS;
            public int FF_EC_DEBLOCK;
            
            public int dsp_mask;
            public int bits_per_coded_sample;
            public int prediction_method;
            public int FF_PRED_LEFT;
            public int FF_PRED_PLANE;
            public int FF_PRED_MEDIAN;
            
            public AVRational sample_aspect_ratio;
            public IntPtr coded_frame;
            public int debug;
            public int FF_DEBUG_PICT_INFO;
            public int FF_DEBUG_RC;
            public int FF_DEBUG_BITSTREAM;
            public int FF_DEBUG_MB_TYPE;
            public int FF_DEBUG_QP;
            public int FF_DEBUG_MV;
            public int FF_DEBUG_DCT_COEFF;
            public int FF_DEBUG_SKIP;
            public int FF_DEBUG_STARTCODE;
            public int FF_DEBUG_PTS;
            public int FF_DEBUG_ER;
            public int FF_DEBUG_MMCO;
            public int FF_DEBUG_BUGS;
            public int FF_DEBUG_VIS_QP;
            public int FF_DEBUG_VIS_MB_TYPE;
            public int FF_DEBUG_BUFFERS;
            public int FF_DEBUG_THREADS;
            
            public int debug_mv;
            public int FF_DEBUG_VIS_MV_P_FOR;
            public int FF_DEBUG_VIS_MV_B_FOR;
            public int FF_DEBUG_VIS_MV_B_BACK;
            /// <summary>
            /// Four longs stored inline, 32 bytes in all, which are copied into a new array of
            /// length four when the struct is read.
            /// </summary>
            [MarshalAs(UnmanagedType.ByValArray, SizeConst = 4)]
            public long[] error;
            public int me_cmp;
            public int me_sub_cmp;
            public int mb_cmp;
            public int ildct_cmp;
            public int FF_CMP_SAD;
            public int FF_CMP_SSE;
            public int FF_CMP_SATD;
            public int FF_CMP_DCT;
            public int FF_CMP_PSNR;
            public int FF_CMP_BIT;
            public int FF_CMP_RD;
            public int FF_CMP_ZERO;
            public int FF_CMP_VSAD;
            public int FF_CMP_VSSE;
            public int FF_CMP_NSSE;
            public int FF_CMP_W53;
            public int FF_CMP_W97;
            public int FF_CMP_DCTMAX;
            public int FF_CMP_DCT264;
            public int FF_CMP_CHROMA;

            public int dia_size;
            public int last_predictor_count;
            public int pre_me;
            public int me_pre_cmp;
            public int pre_dia_size;
            public int me_subpel_quality;
            public IntPtr get_format;
            public int dtg_active_format;
            public int FF_DTG_AFD_SAME;
            public int FF_DTG_AFD_4_3;
            public int FF_DTG_AFD_16_9;
            public int FF_DTG_AFD_14_9;
            public int FF_DTG_AFD_4_3_SP_14_9;
            public int FF_DTG_AFD_16_9_SP_14_9;
            public int FF_DTG_AFD_SP_4_3;
            public int me_range;
            public int intra_quant_bias;
            public int FF_DEFAULT_QUANT_BIAS;
            public int inter_quant_bias;
            public int color_table_id;
            public int internal_buffer_count;
            public IntPtr internal_buffer;

            public int global_quality;
            public int FF_CODER_TYPE_VLC;
            public int FF_CODER_TYPE_AC;
            public int FF_CODER_TYPE_RAW;
            public int FF_CODER_TYPE_RLE;
            public int FF_CODER_TYPE_DEFLATE;
            public int coder_type;
            public int context_model;
            public int slice_flags;
            public int SLICE_FLAG_CODED_ORDER;
            public int SLICE_FLAG_ALLOW_FIELD;
            public int SLICE_FLAG_ALLOW_PLANE;
            public int xvmc_acceleration;
            public int mb_decision;
            public int FF_MB_DECISION_SIMPLE;
            public int FF_MB_DECISION_BITS;
            public int FF_MB_DECISION_RD;
            public IntPtr intra_matrix;
            public IntPtr inter_matrix;

            public int stream_codec_tag;
            public int scenechange_threshold;
            public int lmin;
            public int lmax;
            public IntPtr palctrl;
            public int noise_reduction;

            public IntPtr reget_buffer;
            public int rc_initial_buffer_occupancy;
            public int inter_threshold;
            public int flags2;
            public int error_rate;
            public int antialias_algo;
            public int FF_AA_AUTO;
            public int FF_AA_FASTINT;
            public int FF_AA_INT;
            public int FF_AA_FLOAT;
            public int quantizer_noise_shaping;
            public int thread_count;
            public IntPtr execute;
            public IntPtr thread_opaque;
            public int me_threshold;
            public int mb_threshold;
            public int intra_dc_precision;
            public int nsse_weight;
            public int skip_top;
            public int skip_bottom;

            public int profile;
            public int FF_PROFILE_UNKNOWN;
            public int FF_PROFILE_RESERVED;
            public int FF_PROFILE_AAC_MAIN;
            public int FF_PROFILE_AAC_LOW;
            public int FF_PROFILE_AAC_SSR;
            public int FF_PROFILE_AAC_LTP;
            public int FF_PROFILE_DTS;
            public int FF_PROFILE_DTS_ES;
            public int FF_PROFILE_DTS_96_24;
            public int FF_PROFILE_DTS_HD_HRA;
            public int FF_PROFILE_DTS_HD_MA;
            public int FF_PROFILE_MPEG2_422;
            public int FF_PROFILE_MPEG2_HIGH;
            public int FF_PROFILE_MPEG2_SS;
            public int FF_PROFILE_MPEG2_SNR_SCALABLE;
            public int FF_PROFILE_MPEG2_MAIN;
            public int FF_PROFILE_MPEG2_SIMPLE;
            public int FF_PROFILE_H264_CONSTRAINED;
            public int FF_PROFILE_H264_INTRA;
            public int FF_PROFILE_H264_BASELINE;
            public int FF_PROFILE_H264_CONSTRAINED_BASELINE;
            public int FF_PROFILE_H264_MAIN;
            public int FF_PROFILE_H264_EXTENDED;
            public int FF_PROFILE_H264_HIGH;
            public int FF_PROFILE_H264_HIGH_10;
            public int FF_PROFILE_H264_HIGH_10_INTRA;
            public int FF_PROFILE_H264_HIGH_422;
            public int FF_PROFILE_H264_HIGH_422_INTRA;
            public int FF_PROFILE_H264_HIGH_444;
            public int FF_PROFILE_H264_HIGH_444_PREDICTIVE;
            public int FF_PROFILE_H264_HIGH_444_INTRA;
            public int FF_PROFILE_H264_CAVLC_444;
            public int FF_PROFILE_VC1_SIMPLE;
            public int FF_PROFILE_VC1_MAIN;
            public int FF_PROFILE_VC1_COMPLEX;
            public int FF_PROFILE_VC1_ADVANCED;
            public int FF_PROFILE_MPEG4_SIMPLE;
            public int FF_PROFILE_MPEG4_SIMPLE_SCALABLE;
            public int FF_PROFILE_MPEG4_CORE;
            public int FF_PROFILE_MPEG4_MAIN;
            public int FF_PROFILE_MPEG4_N_BIT;
            public int FF_PROFILE_MPEG4_SCALABLE_TEXTURE;
            public int FF_PROFILE_MPEG4_SIMPLE_FACE_ANIMATION;
            public int FF_PROFILE_MPEG4_BASIC_ANIMATED_TEXTURE;
            public int FF_PROFILE_MPEG4_HYBRID;
            public int FF_PROFILE_MPEG4_ADVANCED_REAL_TIME;
            public int FF_PROFILE_MPEG4_CORE_SCALABLE;
            public int FF_PROFILE_MPEG4_ADVANCED_CODING;
            public int FF_PROFILE_MPEG4_ADVANCED_CORE;
            public int FF_PROFILE_MPEG4_ADVANCED_SCALABLE_TEXTURE;
            public int FF_PROFILE_MPEG4_SIMPLE_STUDIO;
            public int FF_PROFILE_MPEG4_ADVANCED_SIMPLE;

            public int level;
            public int FF_LEVEL_UNKNOWN;
            public int lowres;
            public int coded_width;
            public int coded_height;
            public int frame_skip_threshold;
            public int frame_skip_factor;
            public int frame_skip_exp;
            public int frame_skip_cmp;
            public float border_masking;
            public int mb_lmin;
            public int mb_lmax;
            public int me_penalty_compensation;
            public int skip_loop_filter;
            public int skip_idct;
            public int skip_frame;
            public int bidir_refine;
            public int brd_scale;
            public float crf;
            public int cqp;
            public int keyint_min;
            public int refs;
            public int chromaoffset;
            public int bframebias;
            public int trellis;
            public float complexityblur;
            public int deblockalpha;
            public int deblockbeta;
            public int partitions;
            public int X264_PART_I4X4;
            public int X264_PART_I8X8;
            public int X264_PART_P8X8;
            public int X264_PART_P4X4;
            public int X264_PART_B8X8;
            public int directpred;
            public int cutoff;
            public int scenechange_factor;
            public int mv0_threshold;
            public int b_sensitivity;
            public int compression_level;
            public int FF_COMPRESSION_DEFAULT;
            public int min_prediction_order;
            public int max_prediction_order;
            public int lpc_coeff_precision;
            public int prediction_order_method;
            public int min_partition_order;
            public int max_partition_order;

            /// <summary>
            /// A 64-bit field after a run of four-byte fields. Under Pack = 8 it starts at the next
            /// multiple of eight, so an odd count of four-byte fields before it inserts four
            /// padding bytes.
            /// </summary>
            public long timecode_frame_start;
            public int request_channels;
            public float drc_scale;
            public long reordered_opaque;
            public int bits_per_raw_sample;
            public long channel_layout;
            public long request_channel_layout;
            public float rc_max_available_vbv_use;
            public float rc_min_vbv_overflow_use;
            public IntPtr hwaccel;
            public int ticks_per_frame;
            public IntPtr hwaccel_context;
            public int color_primaries;
            public int color_trc;
            public int colorspace;
            public int color_range;
            public int chroma_sample_location;
            public IntPtr execute2;
            public int weighted_p_pred;
            public int aq_mode;
            public float aq_strength;
            public float psy_rd;
            public float psy_trellis;
            public int rc_lookahead;
            public float crf_max;
            public int log_level_offset;
            public int lpc_type;
            public int lpc_passes;
            public int slices;
            public IntPtr subtitle_header;
            public int subtitle_header_size;
            public IntPtr pkt;
            public int is_copy;
            public int thread_type;
            public int FF_THREAD_FRAME;
            public int FF_THREAD_SLICE;
            public int active_thread_type;
            public int thread_safe_callbacks;
            public long vbv_delay;
            public int audio_service_type;
            public int request_sample_fmt;
            public long pts_correction_num_faulty_pts;
            public long pts_correction_num_faulty_dts;
            public long pts_correction_last_pts;
            public long pts_correction_last_dts;
        }

        /// <summary>
        /// Mirrors a parser descriptor. Parsers chain through next the same way codecs do.
        /// </summary>
        [StructLayout(LayoutKind.Sequential, Pack = 8)]
        public struct AVCodecParser
        {
            /// <summary>
            /// Five inline codec ids, 20 bytes, which are copied into an int array of length five.
            /// The layout has room for no more than five.
            /// </summary>
            [MarshalAs(UnmanagedType.ByValArray, SizeConst = 5)]
            public int[] codec_ids;
            public int priv_data_size;
            public IntPtr parser_init;
            public IntPtr parser_parse;
            public IntPtr parser_close;
            public IntPtr split;
            public IntPtr next;
        }

        /// <summary>
        /// Mirrors the state of one parser instance. Most offsets and timestamps are 64-bit, so
        /// many fields here start on eight-byte boundaries.
        /// </summary>
        [StructLayout(LayoutKind.Sequential, Pack = 8)]
        public struct AVCodecParserContext
        {
            public IntPtr priv_data;
            public IntPtr parser;
            public long frame_offset;
            public long cur_offset;
            public long next_frame_offset;
            public int pict_type;
            public int repeat_pict;
            public long pts;
            public long dts;
            public long last_pts;
            public long last_dts;
            public int fetch_timestamp;
            public int AV_PARSER_PTS_NB;
            public int cur_frame_start_index;
            /// <summary>
            /// cur_frame_offset, cur_frame_pts, cur_frame_dts, cur_frame_end and cur_frame_pos are
            /// each four inline longs, 32 bytes, so all five arrays have four slots.
            /// </summary>
            [MarshalAs(UnmanagedType.ByValArray, SizeConst = 4)]
            public long[] cur_frame_offset;
            [MarshalAs(UnmanagedType.ByValArray, SizeConst = 4)]
            public long[] cur_frame_pts;
            [MarshalAs(UnmanagedType.ByValArray, SizeConst = 4)]
            public long[] cur_frame_dts;
            public int flags;
            public int PARSER_FLAG_COMPLETE_FRAMES;
            public int PARSER_FLAG_ONCE;
            public int PARSER_FLAG_FETCHED_OFFSET;
            public long offset;
            [MarshalAs(UnmanagedType.ByValArray, SizeConst = 4)]
            public long[] cur_frame_end;
            public int key_frame;
            public long convergence_duration;
            public int dts_sync_point;
            public int dts_ref_dts_delta;
            public int pts_dts_delta;
            [MarshalAs(UnmanagedType.ByValArray, SizeConst = 4)]
            public long[] cur_frame_pos;
            public long pos;
            public long last_pos;
        }

        /// <summary>
        /// One key/value pair of a metadata dictionary. Both fields are native C strings, read with
        /// Marshal.PtrToStringAnsi, which returns null for IntPtr.Zero.
        /// </summary>
        [StructLayout(LayoutKind.Sequential, Pack = 8)]
        public struct AVDictionaryEntry
        {
            public IntPtr key;
            public IntPtr value;
        }

        /// <summary>
        /// Mirrors the container context that av_open_input_file, avformat_open_input and the
        /// output allocators create. Managed code holds only the pointer, so a copied struct is a
        /// snapshot. Copy it again after calls that change the context, such as av_find_stream_info
        /// or av_new_stream.
        /// </summary>
        [StructLayout(LayoutKind.Sequential, Pack = 8)]
        public struct AVFormatContext
        {
            public IntPtr av_class;
            public IntPtr iformat;
            public IntPtr oformat;
            public IntPtr priv_data;
            /// <summary>
            /// The I/O context that the container reads from or writes to. For custom I/O, this is
            /// the pointer returned by avio_alloc_context.
            /// </summary>
            public IntPtr pb;
            public int nb_streams;
            /// <summary>
            /// Points to an array of nb_streams AVStream pointers, not to AVStream values. Read
            /// entry i with Marshal.ReadIntPtr(streams, i * IntPtr.Size), then copy the result as
            /// an AVStream. For example, i = 2 in a 64-bit process reads at offset 16.
            /// </summary>
            public IntPtr streams;
            /// <summary>
            /// The file name is stored inline as 1024 bytes rather than as a pointer, so it adds a
            /// full kilobyte before timestamp. Decode it up to the first zero byte.
            /// </summary>
            [MarshalAs(UnmanagedType.ByValArray, SizeConst = 1024)]
            public byte[] filename;
            public long timestamp;
            public int ctx_flags;
            public IntPtr packet_buffer;
            public long start_time;
            /// <summary>
            /// start_time and duration are in microseconds (AV_TIME_BASE units), not in a stream
            /// time base. A duration of 90500000 means 90.5 s.
            /// </summary>
            public long duration;
            public long file_size;
            public int bit_rate;
            public IntPtr cur_st;
            public long data_offset;
            public int mux_rate;
            public int packet_size;
            public int preload;
            public int max_delay;
            /// <summary>
            /// These AVFMT_ statics sit between instance fields in the source but are not part of
            /// the layout, so loop_output directly follows max_delay in memory. They hold 0 unless
            /// managed code assigns them.
            /// </summary>
            public static int AVFMT_NOOUTPUTLOOP;
            public static int AVFMT_INFINITEOUTPUTLOOP;
            public int loop_output;
            public int flags;
            public static int AVFMT_FLAG_GENPTS;
            public static int AVFMT_FLAG_IGNIDX;
            public static int AVFMT_FLAG_NONBLOCK;
            public static int AVFMT_FLAG_IGNDTS;
            public static int AVFMT_FLAG_NOFILLIN;
            public static int AVFMT_FLAG_NOPARSE;
            public static int AVFMT_FLAG_RTP_HINT;
            public static int AVFMT_FLAG_CUSTOM_IO;
            public static int AVFMT_FLAG_DISCARD_CORRUPT;
            public static int AVFMT_FLAG_MP4A_LATM;
            public static int AVFMT_FLAG_SORT_DTS;
            public static int AVFMT_FLAG_PRIV_OPT;
            public static int AVFMT_FLAG_KEEP_SIDE_DATA;
            public int loop_input;
            public int probesize;
            public int max_analyze_duration;
            /// <summary>
            /// key points to a native byte buffer of keylen bytes.
            /// </summary>
            public IntPtr key;
            public int keylen;
            public int nb_programs;
            /// <summary>
            /// Points to an array of nb_programs AVProgram pointers, which is read the same way as
            /// streams.
            /// </summary>
            public IntPtr programs;
            public int video_codec_id;
            public int audio_codec_id;
            public int subtitle_codec_id;
            public int max_index_size;
            public int max_picture_buffer;
            public int nb_chapters;
            /// <summary>
            /// Points to an array of nb_chapters AVChapter pointers, which is indexed the same way
            /// as streams.
            /// </summary>
            public IntPtr chapters;
            public int debug;
            public int FF_FDEBUG_TS;
            public IntPtr raw_packet_buffer;
            public IntPtr raw_packet_buffer_end;
            public IntPtr packet_buffer_end;
            /// <summary>
            /// Container-level metadata dictionary, read with av_metadata_get.
            /// </summary>
            public IntPtr metadata;
            public int RAW_PACKET_BUFFER_SIZE;
            public int raw_packet_buffer_remaining_size;
            public long start_time_realtime;
            public int fps_probe_size;
            public int error_recognition;
            public int ts_id;
        }

        /// <summary>
        /// Open parameters, passed by pointer as ap to av_open_input_file, av_open_input_stream,
        /// av_set_parameters and av_demuxer_open. Allocate Marshal.SizeOf bytes of native memory
        /// and fill them with Marshal.StructureToPtr, or pass IntPtr.Zero.
        /// </summary>
        [StructLayout(LayoutKind.Sequential, Pack = 8)]
        public struct AVFormatParameters
        {
            public AVRational time_base;
            public int sample_rate;
            public int channels;
            public int width;
            public int height;
            public int pix_fmt;
            public int channel;
            public IntPtr standard;
            public int mpeg2ts_raw;
        }

        /// <summary>
        /// An exact fraction val + num / den that the library uses to accumulate timestamps. For
        /// example, val 10, num 1 and den 4 stand for 10.25.
        /// </summary>
        [StructLayout(LayoutKind.Sequential, Pack = 8)]
        public struct AVFrac
        {
            public long val;
            public long num;
            public long den;
        }

        /// <summary>
        /// Mirrors a decoded frame. The buffers its pointers reach are native memory, so copy
        /// pixels or samples out before the library reuses the frame.
        /// </summary>
        [StructLayout(LayoutKind.Sequential, Pack = 8)]
        public struct AVFrame
        {
            /// <summary>
            /// Up to four planes. data[i] is where plane i starts, and linesize[i] is its stride in
            /// bytes, which can exceed the visible width because of padding. With linesize 704, the
            /// byte at x = 5, y = 10 of plane 0 lies at data[0] + 10 * 704 + 5, which is offset
            /// 7045.
            /// </summary>
            [MarshalAs(UnmanagedType.ByValArray, SizeConst = 4)]
            public IntPtr[] data;
            [MarshalAs(UnmanagedType.ByValArray, SizeConst = 4)]
            public int[] linesize;
            /// <summary>
            /// The @ prefix lets the C# keyword base serve as the field name. The field itself is
            /// an ordinary inline array of four pointers.
            /// </summary>
            [MarshalAs(UnmanagedType.ByValArray, SizeConst = 4)]
            public IntPtr[] @base;
            public int key_frame;
            public int pict_type;
            public long pts;
            public int coded_picture_number;
            public int display_picture_number;
            public int quality;
            public int age;
            public int reference;
            public IntPtr qscale_table;
            public int qstride;
            public IntPtr mbskip_table;
            /// <summary>
            /// Two inline pointers, each to a native motion vector table.
            /// </summary>
            [MarshalAs(UnmanagedType.ByValArray, SizeConst = 2)]
            public IntPtr[] motion_val;
            public IntPtr mb_type;
            /// <summary>
            /// A single byte before a pointer. In a 64-bit process, opaque starts seven bytes
            /// later, at the next multiple of eight.
            /// </summary>
            public sbyte motion_subsample_log2;
            public IntPtr opaque;
            [MarshalAs(UnmanagedType.ByValArray, SizeConst = 4)]
            public long[] error;
            public int type;
            public int repeat_pict;
            public int qscale_type;
            public int interlaced_frame;
            public int top_field_first;
            public IntPtr pan_scan;
            public int palette_has_changed;
            public int buffer_hints;
            public IntPtr dct_coeff;
            [MarshalAs(UnmanagedType.ByValArray, SizeConst = 2)]
            public IntPtr[] ref_index;
            public long reordered_opaque;
            public IntPtr hwaccel_picture_private;
            /// <summary>
            /// pkt_pts and pkt_dts carry the timestamps of the packet that produced this frame, in
            /// the stream time base.
            /// </summary>
            public long pkt_pts;
            public long pkt_dts;
            public IntPtr owner;
            public IntPtr thread_opaque;
            /// <summary>
            /// The library's best estimate of the frame's presentation time, also in the stream
            /// time base.
            /// </summary>
            public long best_effort_timestamp;
            public long pkt_pos;
            /// <summary>
            /// Stored inline as an AVRational. A numerator of 0 means the ratio is unknown.
            /// </summary>
            public AVRational sample_aspect_ratio;
            public int width;
            public int height;
            public int format;
        }

        /// <summary>
        /// Mirrors a hardware acceleration descriptor, chained through next. The start_frame,
        /// decode_slice and end_frame fields are native function pointers.
        /// </summary>
        [StructLayout(LayoutKind.Sequential, Pack = 8)]
        public struct AVHWAccel
        {
            public IntPtr name;
            public int type;
            public int id;
            public int pix_fmt;
            public int capabilities;
            public IntPtr next;
            public IntPtr start_frame;
            public IntPtr decode_slice;
            public IntPtr end_frame;
            public int priv_data_size;
        }

        /// <summary>
        /// Mirrors the byte I/O context. buffer and buffer_size describe the internal buffer,
        /// buf_ptr is the current position, and buf_end marks the end of valid data. For example,
        /// with 4096 bytes buffered and buf_ptr 1000 bytes in, 3096 bytes remain.
        /// </summary>
        [StructLayout(LayoutKind.Sequential, Pack = 8)]
        public struct AVIOContext
        {
            public IntPtr buffer;
            public int buffer_size;
            public IntPtr buf_ptr;
            public IntPtr buf_end;
            public IntPtr opaque;
            /// <summary>
            /// read_packet, write_packet and seek are the callbacks given to avio_alloc_context. If
            /// they come from Marshal.GetFunctionPointerForDelegate, the managed delegates must
            /// stay referenced for as long as this context lives; otherwise the garbage collector
            /// can collect them while native code still calls them.
            /// </summary>
            public IntPtr read_packet;
            public IntPtr write_packet;
            public IntPtr seek;
            public long pos;
            public int must_flush;
            /// <summary>
            /// eof_reached and error are set natively. An earlier managed copy does not change, so
            /// copy the struct again to see current values.
            /// </summary>
            public int eof_reached;
            public int write_flag;
            public int is_streamed;
            public int max_packet_size;
            public int checksum;
            public IntPtr checksum_ptr;
            public IntPtr update_checksum;
            public int error;
            public IntPtr read_pause;
            public IntPtr read_seek;
            public int seekable;
        }

        /// <summary>
        /// One seek index entry, holding a byte position and a timestamp. The static
        /// AVINDEX_KEYFRAME is not part of the layout.
        /// </summary>
        [StructLayout(LayoutKind.Sequential, Pack = 8)]
        public struct AVIndexEntry
        {
            public long pos;
            public long timestamp;
            public static int AVINDEX_KEYFRAME;
            public int flags;
            public int min_distance;
        }

        /// <summary>
        /// Mirrors a demuxer descriptor; av_iformat_next walks these descriptors through next. The
        /// read_* fields are native callbacks, and extensions is a C string of comma-separated
        /// extensions.
        /// </summary>
        [StructLayout(LayoutKind.Sequential, Pack = 8)]
        public struct AVInputFormat
        {
            public IntPtr name;
            public IntPtr long_name;
            public int priv_data_size;
            public IntPtr read_probe;
            public IntPtr read_header;
            public IntPtr read_packet;
            public IntPtr read_close;
            public IntPtr read_seek;
            public IntPtr read_timestamp;
            public int flags;
            public IntPtr extensions;
            public int value;
            public IntPtr read_play;
            public IntPtr read_pause;
            public IntPtr codec_tag;
            public IntPtr read_seek2;
            public IntPtr metadata_conv;
            public IntPtr priv_class;
            public IntPtr next;
        }

        /// <summary>
        /// Mirrors a muxer descriptor, which av_oformat_next walks. audio_codec, video_codec and
        /// subtitle_codec hold the muxer's default codec ids as ints.
        /// </summary>
        [StructLayout(LayoutKind.Sequential, Pack = 8)]
        public struct AVOutputFormat
        {
            public IntPtr name;
            public IntPtr long_name;
            public IntPtr mime_type;
            public IntPtr extensions;
            public int priv_data_size;
            public int audio_codec;
            public int video_codec;
            public IntPtr write_header;
            public IntPtr write_packet;
            public IntPtr write_trailer;
            public int flags;
            public IntPtr dummy;
            public IntPtr interleave_packet;
            public IntPtr codec_tag;
            public int subtitle_codec;
            public IntPtr metadata_conv;
            public IntPtr priv_class;
            public IntPtr query_codec;
            public IntPtr get_output_timestamp;
            public IntPtr next;
        }

        /// <summary>
        /// Mirrors one compressed packet. pts and dts are in the time base of the stream named by
        /// stream_index. data and size describe the payload, which is native memory and has to be
        /// copied out with Marshal.Copy before the packet is reused or freed.
        /// </summary>
        [StructLayout(LayoutKind.Sequential, Pack = 8)]
        public struct AVPacket
        {
            public long pts;
            public long dts;
            public IntPtr data;
            public int size;
            public int stream_index;
            public int flags;
            public IntPtr side_data;
            public int side_data_elems;
            /// <summary>
            /// Uses the same stream time base: with a base of 1/90000, a duration of 3003 is about
            /// 33.37 ms.
            /// </summary>
            public int duration;
            public IntPtr destruct;
            public IntPtr priv;
            public long pos;
            public long convergence_duration;
        }

        /// <summary>
        /// A list node that holds a whole AVPacket by value, followed by next. The offset of next
        /// therefore depends on Marshal.SizeOf(AVPacket).
        /// </summary>
        [StructLayout(LayoutKind.Sequential, Pack = 8)]
        public struct AVPacketList
        {
            public AVPacket pkt;
            public IntPtr next;
        }

        /// <summary>
        /// One side-data block: data points to size native bytes, and type gives its kind as an
        /// int.
        /// </summary>
        [StructLayout(LayoutKind.Sequential, Pack = 8)]
        public struct AVPacket_side_dataType
        {
            public IntPtr data;
            public int size;
            public int type;
        }

        /// <summary>
        /// Holds 256 inline ints (1024 bytes) after palette_changed, for a total of 1028 bytes.
        /// </summary>
        [StructLayout(LayoutKind.Sequential, Pack = 8)]
        public struct AVPaletteControl
        {
            public int palette_changed;
            [MarshalAs(UnmanagedType.ByValArray, SizeConst = 256)]
            public int[] palette;
        }

        /// <summary>
        /// The native three-by-two array of shorts, flattened to six values, so row i, column j
        /// sits at index 2 * i + j.
        /// </summary>
        [StructLayout(LayoutKind.Sequential, Pack = 8)]
        public struct AVPanScan
        {
            public int id;
            public int width;
            public int height;
            [MarshalAs(UnmanagedType.ByValArray, SizeConst = 6)]
            public short[] position;
        }

        /// <summary>
        /// Input to format probing. filename is a C string, and buf points to buf_size bytes from
        /// the start of the file for the probe to inspect.
        /// </summary>
        [StructLayout(LayoutKind.Sequential, Pack = 8)]
        public struct AVProbeData
        {
            public IntPtr filename;
            public IntPtr buf;
            public int buf_size;
        }

        [StructLayout(LayoutKind.Sequential, Pack = 8)]
        public struct AVProfile
        {
            public int profile;
            public IntPtr name;
        }

        /// <summary>
        /// stream_index points to nb_stream_indexes native ints, which list the container streams
        /// belonging to this program. Copy them with Marshal.Copy into an int array of that length.
        /// </summary>
        [StructLayout(LayoutKind.Sequential, Pack = 8)]
        public struct AVProgram
        {
            public int id;
            public int flags;
            public int discard;
            public IntPtr stream_index;
            public int nb_stream_indexes;
            public IntPtr metadata;
            public int program_num;
            public int pmt_pid;
            public int pcr_pid;
        }

        /// <summary>
        /// A fraction num/den used as a time unit or a ratio. A timestamp t in base 1/90000 equals
        /// t / 90000 seconds, so 180000 is 2 s. Check den for zero before dividing.
        /// </summary>
        [StructLayout(LayoutKind.Sequential, Pack = 8)]
        public struct AVRational
        {
            public int num;
            public int den;
        }

        /// <summary>
        /// Mirrors one container stream, reached through AVFormatContext.streams. codec points to
        /// this stream's AVCodecContext, and time_base is the unit of its packets' pts and dts.
        /// </summary>
        [StructLayout(LayoutKind.Sequential, Pack = 8)]
        public struct AVStream
        {
            public int index;
            public int id;
            public IntPtr codec;
            public AVRational r_frame_rate;
            public IntPtr priv_data;
            /// <summary>
            /// first_dts, start_time, duration and cur_dts are all in this stream's time_base.
            /// </summary>
            public long first_dts;
            /// <summary>
            /// An AVFrac stored inline as three longs, not a pointer.
            /// </summary>
            public AVFrac pts;
            public AVRational time_base;
            public int pts_wrap_bits;
            public int stream_copy;
            public int discard;
            public float quality;
            public long start_time;
            public long duration;
            public int need_parsing;
            public IntPtr parser;
            public long cur_dts;
            public int last_IP_duration;
            public long last_IP_pts;
            public IntPtr index_entries;
            public int nb_index_entries;
            public int index_entries_allocated_size;
            public long nb_frames;
            public int disposition;
            /// <summary>
            /// An AVProbeData embedded by value, which adds two pointers and an int to the layout
            /// at this point.
            /// </summary>
            public AVProbeData probe_data;
            /// <summary>
            /// Static and outside the layout. The size of pts_buffer comes from its own SizeConst,
            /// not from this field.
            /// </summary>
            public static int MAX_REORDER_DELAY;
            /// <summary>
            /// Holds 17 inline longs (136 bytes), copied into an array of that length.
            /// </summary>
            [MarshalAs(UnmanagedType.ByValArray, SizeConst = 17)]
            public long[] pts_buffer;
            public AVRational sample_aspect_ratio;
            public IntPtr metadata;
            public IntPtr cur_ptr;
            public int cur_len;
            /// <summary>
            /// A full AVPacket embedded by value, so its whole size lies between cur_len and
            /// reference_dts.
            /// </summary>
            public AVPacket cur_pkt;
            public long reference_dts;
            public static int MAX_PROBE_PACKETS;
            public int probe_packets;
            public IntPtr last_in_packet_buffer;
            public AVRational avg_frame_rate;
            public int codec_info_nb_frames;
            public int stream_identifier;
            public static int MAX_STD_TIMEBASES;
            /// <summary>
            /// Points to native per-stream analysis data laid out like AVStream_infoType.
            /// </summary>
            public IntPtr info;
            public int request_probe;
        }

        /// <summary>
        /// Layout of the per-stream analysis block. duration_error alone is 2900 inline doubles, or
        /// 23200 bytes, so copying the whole struct is costly. To read a single field, use
        /// Marshal.OffsetOf with Marshal.ReadInt64 or Marshal.ReadInt32.
        /// </summary>
        [StructLayout(LayoutKind.Sequential, Pack = 8)]
        public struct AVStream_infoType
        {
            public long last_dts;
            public long duration_gcd;
            public int duration_count;
            [MarshalAs(UnmanagedType.ByValArray, SizeConst = 2900)]
            public double[] duration_error;
            public long codec_info_duration;
        }

        /// <summary>
        /// One rate-control override covering frames start_frame through end_frame. The codec
        /// context's rc_override points to rc_override_count of these stored back to back.
        /// </summary>
        [StructLayout(LayoutKind.Sequential, Pack = 8)]
        public struct RcOverride
        {
            public int start_frame;
            public int end_frame;
            public int qscale;
            public float quality_factor;
        }

        /// <summary>
        /// Mirrors a low-level protocol handle as produced by url_open or url_alloc. prot points to
        /// its URLProtocol, and filename points to a C string.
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
        }

        /// <summary>
        /// A table of native callbacks for one protocol, chained through next and walked by
        /// av_protocol_next. One registered from managed code needs native memory at a fixed
        /// address for as long as the library may use it, because av_register_protocol2 receives
        /// only its pointer.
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

        /// <summary>
        /// Mirrors the C runtime FILE record. The f parameters of av_hex_dump, av_pkt_dump and
        /// av_pkt_dump2 take a pointer of this kind, and it has to come from the same C runtime the
        /// native module uses.
        /// </summary>
        [StructLayout(LayoutKind.Sequential, Pack = 8)]
        public struct _iobuf
        {
            public IntPtr _ptr;
            public int _cnt;
            public IntPtr _base;
            public int _flag;
            public int _file;
            public int _charbuf;
            public int _bufsiz;
            public IntPtr _tmpfname;
        }


        /// <summary>
        /// Every import uses cdecl to match the library's C exports. Strings travel as IntPtr, so
        /// text has to be marshalled by hand, for example with Marshal.StringToHGlobalAnsi, then
        /// released with Marshal.FreeHGlobal after the call. av_add_index_entry adds a seek point
        /// to stream st and returns a negative code on failure.
        /// </summary>
        [DllImport(AVFormat_DLL_NAME, CallingConvention = CallingConvention.Cdecl, CharSet = CharSet.Ansi, EntryPoint = "av_add_index_entry", ExactSpelling = true)]
        public static extern int av_add_index_entry([In] IntPtr st, [In] long pos, [In] long timestamp, [In] int size, [In] int distance, [In] int flags);

        /// <summary>
        /// Takes the same parameters as avio_alloc_context and likewise returns an AVIOContext
        /// pointer, or IntPtr.Zero when allocation fails.
        /// </summary>
        [DllImport(AVFormat_DLL_NAME, CallingConvention = CallingConvention.Cdecl, CharSet = CharSet.Ansi, EntryPoint = "av_alloc_put_byte", ExactSpelling = true)]
        public static extern IntPtr av_alloc_put_byte([In] IntPtr buffer, [In] int buffer_size, [In] int write_flag, [In] IntPtr opaque, [In] IntPtr read_packet, [In] IntPtr write_packet, [In] IntPtr seek);

        /// <summary>
        /// Reads size more bytes from s and appends them to the end of pkt's payload.
        /// </summary>
        [DllImport(AVFormat_DLL_NAME, CallingConvention = CallingConvention.Cdecl, CharSet = CharSet.Ansi, EntryPoint = "av_append_packet", ExactSpelling = true)]
        public static extern int av_append_packet([In] IntPtr s, [In] IntPtr pkt, [In] int size);

        /// <summary>
        /// Closes an input opened by av_open_input_file and frees s together with its streams.
        /// Pointers taken from earlier copies of that context must not be followed afterwards.
        /// </summary>
        [DllImport(AVFormat_DLL_NAME, CallingConvention = CallingConvention.Cdecl, CharSet = CharSet.Ansi, EntryPoint = "av_close_input_file", ExactSpelling = true)]
        public static extern void av_close_input_file([In] IntPtr s);

        /// <summary>
        /// Counterpart of av_open_input_stream. It leaves the caller's pb open.
        /// </summary>
        [DllImport(AVFormat_DLL_NAME, CallingConvention = CallingConvention.Cdecl, CharSet = CharSet.Ansi, EntryPoint = "av_close_input_stream", ExactSpelling = true)]
        public static extern void av_close_input_stream([In] IntPtr s);

        /// <summary>
        /// av_codec_get_id and av_codec_get_tag map between container tags and codec ids using a
        /// tag table. tags is a pointer to an array of table pointers, as found in the codec_tag
        /// fields of AVInputFormat and AVOutputFormat.
        /// </summary>
        [DllImport(AVFormat_DLL_NAME, CallingConvention = CallingConvention.Cdecl, CharSet = CharSet.Ansi, EntryPoint = "av_codec_get_id", ExactSpelling = true)]
        public static extern TelnoRen.Video.FFmpeg.Interop.ffmpeg.avcodec.CodecID av_codec_get_id([In] IntPtr tags, [In] int tag);

        [DllImport(AVFormat_DLL_NAME, CallingConvention = CallingConvention.Cdecl, CharSet = CharSet.Ansi, EntryPoint = "av_codec_get_tag", ExactSpelling = true)]
        public static extern int av_codec_get_tag([In] IntPtr tags, [In] TelnoRen.Video.FFmpeg.Interop.ffmpeg.avcodec.CodecID id);

        [DllImport(AVFormat_DLL_NAME, CallingConvention = CallingConvention.Cdecl, CharSet = CharSet.Ansi, EntryPoint = "av_demuxer_open", ExactSpelling = true)]
        public static extern int av_demuxer_open([In] IntPtr ic, [In] IntPtr ap);

        /// <summary>
        /// Logs a summary of ic through the library's logger. index labels the entry, and is_output
        /// is 1 for an output context or 0 for an input context.
        /// </summary>
        [DllImport(AVFormat_DLL_NAME, CallingConvention = CallingConvention.Cdecl, CharSet = CharSet.Ansi, EntryPoint = "av_dump_format", ExactSpelling = true)]
        public static extern void av_dump_format([In] IntPtr ic, [In] int index, [In] IntPtr url, [In] int is_output);

        /// <summary>
        /// Returns nonzero when filename contains a frame-number pattern that av_get_frame_filename
        /// can fill.
        /// </summary>
        [DllImport(AVFormat_DLL_NAME, CallingConvention = CallingConvention.Cdecl, CharSet = CharSet.Ansi, EntryPoint = "av_filename_number_test", ExactSpelling = true)]
        public static extern int av_filename_number_test([In] IntPtr filename);

        /// <summary>
        /// Returns the index of the best stream of the given type, or a negative code.
        /// wanted_stream_nb and related_stream take -1 for no preference. decoder_ret is
        /// IntPtr.Zero or the address of pointer storage that receives the chosen decoder.
        /// </summary>
        [DllImport(AVFormat_DLL_NAME, CallingConvention = CallingConvention.Cdecl, CharSet = CharSet.Ansi, EntryPoint = "av_find_best_stream", ExactSpelling = true)]
        public static extern int av_find_best_stream([In] IntPtr ic, [In] TelnoRen.Video.FFmpeg.Interop.ffmpeg.avutil.libavutil.AVMediaType type, [In] int wanted_stream_nb, [In] int related_stream, [In] IntPtr decoder_ret, [In] int flags);

        /// <summary>
        /// Returns the stream index that the library uses by default, choosing a video stream when
        /// there is one.
        /// </summary>
        [DllImport(AVFormat_DLL_NAME, CallingConvention = CallingConvention.Cdecl, CharSet = CharSet.Ansi, EntryPoint = "av_find_default_stream_index", ExactSpelling = true)]
        public static extern int av_find_default_stream_index([In] IntPtr s);

        /// <summary>
        /// Finds a demuxer by its short name and returns its AVInputFormat pointer, or IntPtr.Zero
        /// if none matches.
        /// </summary>
        [DllImport(AVFormat_DLL_NAME, CallingConvention = CallingConvention.Cdecl, CharSet = CharSet.Ansi, EntryPoint = "av_find_input_format", ExactSpelling = true)]
        public static extern IntPtr av_find_input_format([In] IntPtr short_name);

        [DllImport(AVFormat_DLL_NAME, CallingConvention = CallingConvention.Cdecl, CharSet = CharSet.Ansi, EntryPoint = "av_find_program_from_stream", ExactSpelling = true)]
        public static extern IntPtr av_find_program_from_stream([In] IntPtr ic, [In] IntPtr last, [In] int s);

        /// <summary>
        /// Reads and decodes part of the input to fill in stream and codec parameters. Call it
        /// after opening the input and before relying on AVStream or AVCodecContext fields. Returns
        /// a negative code on failure.
        /// </summary>
        [DllImport(AVFormat_DLL_NAME, CallingConvention = CallingConvention.Cdecl, CharSet = CharSet.Ansi, EntryPoint = "av_find_stream_info", ExactSpelling = true)]
        public static extern int av_find_stream_info([In] IntPtr ic);

        /// <summary>
        /// A generic binary search by timestamp. ts_ret is the address of a long that receives the
        /// timestamp found, and read_timestamp is a native function pointer.
        /// </summary>
        [DllImport(AVFormat_DLL_NAME, CallingConvention = CallingConvention.Cdecl, CharSet = CharSet.Ansi, EntryPoint = "av_gen_search", ExactSpelling = true)]
        public static extern long av_gen_search([In] IntPtr s, [In] int stream_index, [In] long target_ts, [In] long pos_min, [In] long pos_max, [In] long pos_limit, [In] long ts_min, [In] long ts_max, [In] int flags, [In] IntPtr ts_ret, [In] IntPtr read_timestamp);

        /// <summary>
        /// Writes path into buf with its frame-number pattern replaced by number. For example,
        /// img%03d.png with 7 gives img007.png. Returns a negative value when path has no such
        /// pattern.
        /// </summary>
        [DllImport(AVFormat_DLL_NAME, CallingConvention = CallingConvention.Cdecl, CharSet = CharSet.Ansi, EntryPoint = "av_get_frame_filename", ExactSpelling = true)]
        public static extern int av_get_frame_filename([In] IntPtr buf, [In] int buf_size, [In] IntPtr path, [In] int number);

        /// <summary>
        /// dts and wall are addresses of longs that the call fills in.
        /// </summary>
        [DllImport(AVFormat_DLL_NAME, CallingConvention = CallingConvention.Cdecl, CharSet = CharSet.Ansi, EntryPoint = "av_get_output_timestamp", ExactSpelling = true)]
        public static extern int av_get_output_timestamp([In] IntPtr s, [In] int stream, [In] IntPtr dts, [In] IntPtr wall);

        /// <summary>
        /// Allocates pkt's payload and reads up to size bytes into it from I/O context s. Returns
        /// the count read, which is smaller on a short read, or a negative code.
        /// </summary>
        [DllImport(AVFormat_DLL_NAME, CallingConvention = CallingConvention.Cdecl, CharSet = CharSet.Ansi, EntryPoint = "av_get_packet", ExactSpelling = true)]
        public static extern int av_get_packet([In] IntPtr s, [In] IntPtr pkt, [In] int size);

        /// <summary>
        /// Returns the wall-clock time in microseconds. The difference between two calls gives
        /// elapsed time, so two readings 1500000 apart are 1.5 s apart.
        /// </summary>
        [DllImport(AVFormat_DLL_NAME, CallingConvention = CallingConvention.Cdecl, CharSet = CharSet.Ansi, EntryPoint = "av_gettime", ExactSpelling = true)]
        public static extern long av_gettime();

        [DllImport(AVFormat_DLL_NAME, CallingConvention = CallingConvention.Cdecl, CharSet = CharSet.Ansi, EntryPoint = "av_guess_codec", ExactSpelling = true)]
        public static extern TelnoRen.Video.FFmpeg.Interop.ffmpeg.avcodec.CodecID av_guess_codec([In] IntPtr fmt, [In] IntPtr short_name, [In] IntPtr filename, [In] IntPtr mime_type, [In] TelnoRen.Video.FFmpeg.Interop.ffmpeg.avutil.libavutil.AVMediaType type);

        /// <summary>
        /// Chooses a muxer from a short name, a file name extension or a MIME type, any of which
        /// may be IntPtr.Zero. Returns IntPtr.Zero when nothing matches.
        /// </summary>
        [DllImport(AVFormat_DLL_NAME, CallingConvention = CallingConvention.Cdecl, CharSet = CharSet.Ansi, EntryPoint = "av_guess_format", ExactSpelling = true)]
        public static extern IntPtr av_guess_format([In] IntPtr short_name, [In] IntPtr filename, [In] IntPtr mime_type);

        [DllImport(AVFormat_DLL_NAME, CallingConvention = CallingConvention.Cdecl, CharSet = CharSet.Ansi, EntryPoint = "av_guess_image2_codec", ExactSpelling = true)]
        public static extern TelnoRen.Video.FFmpeg.Interop.ffmpeg.avcodec.CodecID av_guess_image2_codec([In] IntPtr filename);

        /// <summary>
        /// f is a C runtime FILE pointer, as described by _iobuf; av_hex_dump_log sends the same
        /// hex dump to the library logger at the given level.
        /// </summary>
        [DllImport(AVFormat_DLL_NAME, CallingConvention = CallingConvention.Cdecl, CharSet = CharSet.Ansi, EntryPoint = "av_hex_dump", ExactSpelling = true)]
        public static extern void av_hex_dump([In] IntPtr f, [In] IntPtr buf, [In] int size);

        [DllImport(AVFormat_DLL_NAME, CallingConvention = CallingConvention.Cdecl, CharSet = CharSet.Ansi, EntryPoint = "av_hex_dump_log", ExactSpelling = true)]
        public static extern void av_hex_dump_log([In] IntPtr avcl, [In] int level, [In] IntPtr buf, [In] int size);

        /// <summary>
        /// Iterates the registered demuxers: pass IntPtr.Zero to get the first, then the previous
        /// result to get each next one, and stop at IntPtr.Zero. av_oformat_next and
        /// av_protocol_next iterate the same way.
        /// </summary>
        [DllImport(AVFormat_DLL_NAME, CallingConvention = CallingConvention.Cdecl, CharSet = CharSet.Ansi, EntryPoint = "av_iformat_next", ExactSpelling = true)]
        public static extern IntPtr av_iformat_next([In] IntPtr f);

        /// <summary>
        /// Searches st's seek index for the entry nearest to timestamp, in the direction that flags
        /// select. Returns that entry's index, or a negative value when none fits.
        /// </summary>
        [DllImport(AVFormat_DLL_NAME, CallingConvention = CallingConvention.Cdecl, CharSet = CharSet.Ansi, EntryPoint = "av_index_search_timestamp", ExactSpelling = true)]
        public static extern int av_index_search_timestamp([In] IntPtr st, [In] long timestamp, [In] int flags);

        [DllImport(AVFormat_DLL_NAME, CallingConvention = CallingConvention.Cdecl, CharSet = CharSet.Ansi, EntryPoint = "av_interleave_packet_per_dts", ExactSpelling = true)]
        public static extern int av_interleave_packet_per_dts([In] IntPtr s, [In] IntPtr @out, [In] IntPtr pkt, [In] int flush);

        /// <summary>
        /// Writes pkt to the muxer, buffering as needed so that packets from all streams leave in
        /// dts order. av_write_frame writes immediately, without that reordering. In both calls,
        /// pkt's timestamps are in the stream time base.
        /// </summary>
        [DllImport(AVFormat_DLL_NAME, CallingConvention = CallingConvention.Cdecl, CharSet = CharSet.Ansi, EntryPoint = "av_interleaved_write_frame", ExactSpelling = true)]
        public static extern int av_interleaved_write_frame([In] IntPtr s, [In] IntPtr pkt);

        /// <summary>
        /// Returns nonzero when filename ends in one of the comma-separated extensions.
        /// </summary>
        [DllImport(AVFormat_DLL_NAME, CallingConvention = CallingConvention.Cdecl, CharSet = CharSet.Ansi, EntryPoint = "av_match_ext", ExactSpelling = true)]
        public static extern int av_match_ext([In] IntPtr filename, [In] IntPtr extensions);

        [DllImport(AVFormat_DLL_NAME, CallingConvention = CallingConvention.Cdecl, CharSet = CharSet.Ansi, EntryPoint = "av_metadata_conv", ExactSpelling = true)]
        public static extern void av_metadata_conv([In] IntPtr ctx, [In] IntPtr d_conv, [In] IntPtr s_conv);

        [DllImport(AVFormat_DLL_NAME, CallingConvention = CallingConvention.Cdecl, CharSet = CharSet.Ansi, EntryPoint = "av_metadata_copy", ExactSpelling = true)]
        public static extern void av_metadata_copy([In] IntPtr dst, [In] IntPtr src, [In] int flags);

        /// <summary>
        /// m is the address of the dictionary pointer, not the dictionary itself, so pass a pointer
        /// to the storage that holds it.
        /// </summary>
        [DllImport(AVFormat_DLL_NAME, CallingConvention = CallingConvention.Cdecl, CharSet = CharSet.Ansi, EntryPoint = "av_metadata_free", ExactSpelling = true)]
        public static extern void av_metadata_free([In] IntPtr m);

        /// <summary>
        /// Finds an entry by key. Pass IntPtr.Zero as prev for the first match, and the previous
        /// result to continue. The result points into the dictionary as an AVDictionaryEntry, so it
        /// stops being valid when the dictionary changes.
        /// </summary>
        [DllImport(AVFormat_DLL_NAME, CallingConvention = CallingConvention.Cdecl, CharSet = CharSet.Ansi, EntryPoint = "av_metadata_get", ExactSpelling = true)]
        public static extern IntPtr av_metadata_get([In] IntPtr m, [In] IntPtr key, [In] IntPtr prev, [In] int flags);

        /// <summary>
        /// pm is the address of the dictionary pointer, because the call can create or reallocate
        /// the dictionary. Passing IntPtr.Zero as value removes the key.
        /// </summary>
        [DllImport(AVFormat_DLL_NAME, CallingConvention = CallingConvention.Cdecl, CharSet = CharSet.Ansi, EntryPoint = "av_metadata_set2", ExactSpelling = true)]
        public static extern int av_metadata_set2([In] IntPtr pm, [In] IntPtr key, [In] IntPtr value, [In] int flags);

        [DllImport(AVFormat_DLL_NAME, CallingConvention = CallingConvention.Cdecl, CharSet = CharSet.Ansi, EntryPoint = "av_new_program", ExactSpelling = true)]
        public static extern IntPtr av_new_program([In] IntPtr s, [In] int id);

        /// <summary>
        /// Adds a stream with the given id to s and returns its AVStream pointer, or IntPtr.Zero.
        /// nb_streams grows by one, so copy the context again afterwards.
        /// </summary>
        [DllImport(AVFormat_DLL_NAME, CallingConvention = CallingConvention.Cdecl, CharSet = CharSet.Ansi, EntryPoint = "av_new_stream", ExactSpelling = true)]
        public static extern IntPtr av_new_stream([In] IntPtr s, [In] int id);

        [DllImport(AVFormat_DLL_NAME, CallingConvention = CallingConvention.Cdecl, CharSet = CharSet.Ansi, EntryPoint = "av_oformat_next", ExactSpelling = true)]
        public static extern IntPtr av_oformat_next([In] IntPtr f);

        /// <summary>
        /// ic_ptr is the address of pointer-sized storage that receives the new AVFormatContext.
        /// With fmt set to IntPtr.Zero, the library probes the format; buf_size 0 keeps its default
        /// buffer size; ap may be IntPtr.Zero. Returns 0 on success or a negative code.
        /// </summary>
        [DllImport(AVFormat_DLL_NAME, CallingConvention = CallingConvention.Cdecl, CharSet = CharSet.Ansi, EntryPoint = "av_open_input_file", ExactSpelling = true)]
        public static extern int av_open_input_file([In] IntPtr ic_ptr, [In] IntPtr filename, [In] IntPtr fmt, [In] int buf_size, [In] IntPtr ap);

        /// <summary>
        /// Opens over an existing I/O context pb instead of a file name. ic_ptr works the same way
        /// as in av_open_input_file.
        /// </summary>
        [DllImport(AVFormat_DLL_NAME, CallingConvention = CallingConvention.Cdecl, CharSet = CharSet.Ansi, EntryPoint = "av_open_input_stream", ExactSpelling = true)]
        public static extern int av_open_input_stream([In] IntPtr ic_ptr, [In] IntPtr pb, [In] IntPtr filename, [In] IntPtr fmt, [In] IntPtr ap);

        /// <summary>
        /// When dump_payload is nonzero, these packet dumps also hex-dump the payload. The *_log
        /// variants write to the library logger at the given level instead of to a FILE pointer.
        /// </summary>
        [DllImport(AVFormat_DLL_NAME, CallingConvention = CallingConvention.Cdecl, CharSet = CharSet.Ansi, EntryPoint = "av_pkt_dump", ExactSpelling = true)]
        public static extern void av_pkt_dump([In] IntPtr f, [In] IntPtr pkt, [In] int dump_payload);

        [DllImport(AVFormat_DLL_NAME, CallingConvention = CallingConvention.Cdecl, CharSet = CharSet.Ansi, EntryPoint = "av_pkt_dump_log", ExactSpelling = true)]
        public static extern void av_pkt_dump_log([In] IntPtr avcl, [In] int level, [In] IntPtr pkt, [In] int dump_payload);

        [DllImport(AVFormat_DLL_NAME, CallingConvention = CallingConvention.Cdecl, CharSet = CharSet.Ansi, EntryPoint = "av_pkt_dump_log2", ExactSpelling = true)]
        public static extern void av_pkt_dump_log2([In] IntPtr avcl, [In] int level, [In] IntPtr pkt, [In] int dump_payload, [In] IntPtr st);

        [DllImport(AVFormat_DLL_NAME, CallingConvention = CallingConvention.Cdecl, CharSet = CharSet.Ansi, EntryPoint = "av_pkt_dump2", ExactSpelling = true)]
        public static extern void av_pkt_dump2([In] IntPtr f, [In] IntPtr pkt, [In] int dump_payload, [In] IntPtr st);

        [DllImport(AVFormat_DLL_NAME, CallingConvention = CallingConvention.Cdecl, CharSet = CharSet.Ansi, EntryPoint = "av_probe_input_buffer", ExactSpelling = true)]
        public static extern int av_probe_input_buffer([In] IntPtr pb, [In] IntPtr fmt, [In] IntPtr filename, [In] IntPtr logctx, [In] int offset, [In] int max_probe_size);

        /// <summary>
        /// Guesses a demuxer from the bytes in an AVProbeData. is_opened tells the probe whether
        /// the file is already open.
        /// </summary>
        [DllImport(AVFormat_DLL_NAME, CallingConvention = CallingConvention.Cdecl, CharSet = CharSet.Ansi, EntryPoint = "av_probe_input_format", ExactSpelling = true)]
        public static extern IntPtr av_probe_input_format([In] IntPtr pd, [In] int is_opened);

        /// <summary>
        /// score_max is the address of an int that holds the minimum acceptable score on input and
        /// is raised to the match's score when a format matches.
        /// </summary>
        [DllImport(AVFormat_DLL_NAME, CallingConvention = CallingConvention.Cdecl, CharSet = CharSet.Ansi, EntryPoint = "av_probe_input_format2", ExactSpelling = true)]
        public static extern IntPtr av_probe_input_format2([In] IntPtr pd, [In] int is_opened, [In] IntPtr score_max);

        /// <summary>
        /// score_ret is the address of an int that receives the best score found.
        /// </summary>
        [DllImport(AVFormat_DLL_NAME, CallingConvention = CallingConvention.Cdecl, CharSet = CharSet.Ansi, EntryPoint = "av_probe_input_format3", ExactSpelling = true)]
        public static extern IntPtr av_probe_input_format3([In] IntPtr pd, [In] int is_opened, [In] IntPtr score_ret);

        [DllImport(AVFormat_DLL_NAME, CallingConvention = CallingConvention.Cdecl, CharSet = CharSet.Ansi, EntryPoint = "av_protocol_next", ExactSpelling = true)]
        public static extern IntPtr av_protocol_next([In] IntPtr p);

        /// <summary>
        /// Fills pkt, the address of caller-owned AVPacket memory of Marshal.SizeOf bytes, with the
        /// next packet from any stream. Returns 0 on success, or a negative code at end of input or
        /// on error. Check stream_index in the filled packet to route it.
        /// </summary>
        [DllImport(AVFormat_DLL_NAME, CallingConvention = CallingConvention.Cdecl, CharSet = CharSet.Ansi, EntryPoint = "av_read_frame", ExactSpelling = true)]
        public static extern int av_read_frame([In] IntPtr s, [In] IntPtr pkt);

        /// <summary>
        /// Returns raw packets from the demuxer, without the parsing and timestamp filling that
        /// av_read_frame does.
        /// </summary>
        [DllImport(AVFormat_DLL_NAME, CallingConvention = CallingConvention.Cdecl, CharSet = CharSet.Ansi, EntryPoint = "av_read_packet", ExactSpelling = true)]
        public static extern int av_read_packet([In] IntPtr s, [In] IntPtr pkt);

        /// <summary>
        /// av_read_pause and av_read_play pause and resume network-based inputs, returning a
        /// negative code when the input cannot do this.
        /// </summary>
        [DllImport(AVFormat_DLL_NAME, CallingConvention = CallingConvention.Cdecl, CharSet = CharSet.Ansi, EntryPoint = "av_read_pause", ExactSpelling = true)]
        public static extern int av_read_pause([In] IntPtr s);

        [DllImport(AVFormat_DLL_NAME, CallingConvention = CallingConvention.Cdecl, CharSet = CharSet.Ansi, EntryPoint = "av_read_play", ExactSpelling = true)]
        public static extern int av_read_play([In] IntPtr s);

        /// <summary>
        /// Registers all built-in formats, codecs and protocols. The open and probe calls find
        /// nothing until it has run, and Initialize does not call it.
        /// </summary>
        [DllImport(AVFormat_DLL_NAME, CallingConvention = CallingConvention.Cdecl, CharSet = CharSet.Ansi, EntryPoint = "av_register_all", ExactSpelling = true)]
        public static extern void av_register_all();

        [DllImport(AVFormat_DLL_NAME, CallingConvention = CallingConvention.Cdecl, CharSet = CharSet.Ansi, EntryPoint = "av_register_input_format", ExactSpelling = true)]
        public static extern void av_register_input_format([In] IntPtr format);

        [DllImport(AVFormat_DLL_NAME, CallingConvention = CallingConvention.Cdecl, CharSet = CharSet.Ansi, EntryPoint = "av_register_output_format", ExactSpelling = true)]
        public static extern void av_register_output_format([In] IntPtr format);

        /// <summary>
        /// size is the byte size of the URLProtocol that protocol points to, i.e.
        /// Marshal.SizeOf(typeof(URLProtocol)).
        /// </summary>
        [DllImport(AVFormat_DLL_NAME, CallingConvention = CallingConvention.Cdecl, CharSet = CharSet.Ansi, EntryPoint = "av_register_protocol2", ExactSpelling = true)]
        public static extern int av_register_protocol2([In] IntPtr protocol, [In] int size);

        [DllImport(AVFormat_DLL_NAME, CallingConvention = CallingConvention.Cdecl, CharSet = CharSet.Ansi, EntryPoint = "av_sdp_create", ExactSpelling = true)]
        public static extern int av_sdp_create([In] IntPtr ac, [In] int n_files, [In] IntPtr buf, [In] int size);

        /// <summary>
        /// timestamp is in the time base of stream_index, or in microseconds when stream_index is
        /// -1. To reach 10 s with base 1/90000, pass 900000; with -1, pass 10000000. flags select
        /// backward, byte-based or any-frame seeking.
        /// </summary>
        [DllImport(AVFormat_DLL_NAME, CallingConvention = CallingConvention.Cdecl, CharSet = CharSet.Ansi, EntryPoint = "av_seek_frame", ExactSpelling = true)]
        public static extern int av_seek_frame([In] IntPtr s, [In] int stream_index, [In] long timestamp, [In] int flags);

        [DllImport(AVFormat_DLL_NAME, CallingConvention = CallingConvention.Cdecl, CharSet = CharSet.Ansi, EntryPoint = "av_seek_frame_binary", ExactSpelling = true)]
        public static extern int av_seek_frame_binary([In] IntPtr s, [In] int stream_index, [In] long target_ts, [In] int flags);

        [DllImport(AVFormat_DLL_NAME, CallingConvention = CallingConvention.Cdecl, CharSet = CharSet.Ansi, EntryPoint = "av_set_parameters", ExactSpelling = true)]
        public static extern int av_set_parameters([In] IntPtr s, [In] IntPtr ap);

        /// <summary>
        /// s is an AVStream pointer. The call sets the stream's time base to pts_num/pts_den and
        /// the bit width at which its timestamps wrap around.
        /// </summary>
        [DllImport(AVFormat_DLL_NAME, CallingConvention = CallingConvention.Cdecl, CharSet = CharSet.Ansi, EntryPoint = "av_set_pts_info", ExactSpelling = true)]
        public static extern void av_set_pts_info([In] IntPtr s, [In] int pts_wrap_bits, [In] int pts_num, [In] int pts_den);

        [DllImport(AVFormat_DLL_NAME, CallingConvention = CallingConvention.Cdecl, CharSet = CharSet.Ansi, EntryPoint = "av_update_cur_dts", ExactSpelling = true)]
        public static extern void av_update_cur_dts([In] IntPtr s, [In] IntPtr ref_st, [In] long timestamp);

        [DllImport(AVFormat_DLL_NAME, CallingConvention = CallingConvention.Cdecl, CharSet = CharSet.Ansi, EntryPoint = "av_url_read_fpause", ExactSpelling = true)]
        public static extern int av_url_read_fpause([In] IntPtr h, [In] int pause);

        /// <summary>
        /// av_url_read_fseek and av_url_read_seek forward a timestamp seek to the protocol of h, in
        /// the same units as av_seek_frame.
        /// </summary>
        [DllImport(AVFormat_DLL_NAME, CallingConvention = CallingConvention.Cdecl, CharSet = CharSet.Ansi, EntryPoint = "av_url_read_fseek", ExactSpelling = true)]
        public static extern long av_url_read_fseek([In] IntPtr h, [In] int stream_index, [In] long timestamp, [In] int flags);

        [DllImport(AVFormat_DLL_NAME, CallingConvention = CallingConvention.Cdecl, CharSet = CharSet.Ansi, EntryPoint = "av_url_read_pause", ExactSpelling = true)]
        public static extern int av_url_read_pause([In] IntPtr h, [In] int pause);

        [DllImport(AVFormat_DLL_NAME, CallingConvention = CallingConvention.Cdecl, CharSet = CharSet.Ansi, EntryPoint = "av_url_read_seek", ExactSpelling = true)]
        public static extern long av_url_read_seek([In] IntPtr h, [In] int stream_index, [In] long timestamp, [In] int flags);

        [DllImport(AVFormat_DLL_NAME, CallingConvention = CallingConvention.Cdecl, CharSet = CharSet.Ansi, EntryPoint = "av_url_split", ExactSpelling = true)]
        public static extern void av_url_split([In] IntPtr proto, [In] int proto_size, [In] IntPtr authorization, [In] int authorization_size, [In] IntPtr hostname, [In] int hostname_size, [In] IntPtr port_ptr, [In] IntPtr path, [In] int path_size, [In] IntPtr url);

        /// <summary>
        /// Writes pkt straight to the muxer, with no interleaving between streams.
        /// </summary>
        [DllImport(AVFormat_DLL_NAME, CallingConvention = CallingConvention.Cdecl, CharSet = CharSet.Ansi, EntryPoint = "av_write_frame", ExactSpelling = true)]
        public static extern int av_write_frame([In] IntPtr s, [In] IntPtr pkt);

        /// <summary>
        /// Writes the container header. It has to come before any frame is written, and
        /// av_write_trailer has to follow the last frame to finish the file. avformat_write_header
        /// does the same job with an options dictionary.
        /// </summary>
        [DllImport(AVFormat_DLL_NAME, CallingConvention = CallingConvention.Cdecl, CharSet = CharSet.Ansi, EntryPoint = "av_write_header", ExactSpelling = true)]
        public static extern int av_write_header([In] IntPtr s);

        [DllImport(AVFormat_DLL_NAME, CallingConvention = CallingConvention.Cdecl, CharSet = CharSet.Ansi, EntryPoint = "av_write_trailer", ExactSpelling = true)]
        public static extern int av_write_trailer([In] IntPtr s);

        /// <summary>
        /// Takes the same parameters and does the same job as av_sdp_create.
        /// </summary>
        [DllImport(AVFormat_DLL_NAME, CallingConvention = CallingConvention.Cdecl, CharSet = CharSet.Ansi, EntryPoint = "avf_sdp_create", ExactSpelling = true)]
        public static extern int avf_sdp_create([In] IntPtr ac, [In] int n_files, [In] IntPtr buff, [In] int size);

        /// <summary>
        /// Returns a new context filled with default values. The caller owns it until it is freed
        /// with avformat_free_context or handed to avformat_open_input.
        /// </summary>
        [DllImport(AVFormat_DLL_NAME, CallingConvention = CallingConvention.Cdecl, CharSet = CharSet.Ansi, EntryPoint = "avformat_alloc_context", ExactSpelling = true)]
        public static extern IntPtr avformat_alloc_context();

        [DllImport(AVFormat_DLL_NAME, CallingConvention = CallingConvention.Cdecl, CharSet = CharSet.Ansi, EntryPoint = "avformat_alloc_output_context", ExactSpelling = true)]
        public static extern IntPtr avformat_alloc_output_context([In] IntPtr format, [In] IntPtr oformat, [In] IntPtr filename);

        /// <summary>
        /// ctx is the address that receives the new context pointer, and the result is 0 or a
        /// negative code. The muxer is chosen from oformat, format_name or filename.
        /// </summary>
        [DllImport(AVFormat_DLL_NAME, CallingConvention = CallingConvention.Cdecl, CharSet = CharSet.Ansi, EntryPoint = "avformat_alloc_output_context2", ExactSpelling = true)]
        public static extern int avformat_alloc_output_context2([In] IntPtr ctx, [In] IntPtr oformat, [In] IntPtr format_name, [In] IntPtr filename);

        /// <summary>
        /// Returns a pointer to the module's build configuration string. Read it with
        /// PtrToStringAnsi and do not free it.
        /// </summary>
        [DllImport(AVFormat_DLL_NAME, CallingConvention = CallingConvention.Cdecl, CharSet = CharSet.Ansi, EntryPoint = "avformat_configuration", ExactSpelling = true)]
        public static extern IntPtr avformat_configuration();

        /// <summary>
        /// Does the same job as av_find_stream_info. options is IntPtr.Zero or an array of
        /// dictionary pointers, one for each stream.
        /// </summary>
        [DllImport(AVFormat_DLL_NAME, CallingConvention = CallingConvention.Cdecl, CharSet = CharSet.Ansi, EntryPoint = "avformat_find_stream_info", ExactSpelling = true)]
        public static extern int avformat_find_stream_info([In] IntPtr ic, [In] IntPtr options);

        /// <summary>
        /// Frees s and its streams but leaves pb open. Pointers taken from copies of s must not be
        /// followed afterwards.
        /// </summary>
        [DllImport(AVFormat_DLL_NAME, CallingConvention = CallingConvention.Cdecl, CharSet = CharSet.Ansi, EntryPoint = "avformat_free_context", ExactSpelling = true)]
        public static extern void avformat_free_context([In] IntPtr s);

        [DllImport(AVFormat_DLL_NAME, CallingConvention = CallingConvention.Cdecl, CharSet = CharSet.Ansi, EntryPoint = "avformat_get_class", ExactSpelling = true)]
        public static extern IntPtr avformat_get_class();

        /// <summary>
        /// Returns a pointer to a C string describing the license the module was built under.
        /// Initialize reads it through License.
        /// </summary>
        [DllImport(AVFormat_DLL_NAME, CallingConvention = CallingConvention.Cdecl, CharSet = CharSet.Ansi, EntryPoint = "avformat_license", ExactSpelling = true)]
        public static extern IntPtr avformat_license();

        /// <summary>
        /// Computed again on every get, so each read is a native call. Because the property is a
        /// static member, the first read also triggers the static constructor.
        /// </summary>
        public static string License
        {
            get
            {
                IntPtr ptr = avformat_license();
                // PtrToStringAnsi copies the text into a managed string and returns null for
                // IntPtr.Zero, so a zero pointer yields null rather than an exception.
                return Marshal.PtrToStringAnsi(ptr);
            }
        }

        /// <summary>
        /// ps is the address of a context pointer that holds IntPtr.Zero or a context from
        /// avformat_alloc_context. On failure the library frees that context and writes IntPtr.Zero
        /// back. options is IntPtr.Zero or the address of a dictionary pointer.
        /// </summary>
        [DllImport(AVFormat_DLL_NAME, CallingConvention = CallingConvention.Cdecl, CharSet = CharSet.Ansi, EntryPoint = "avformat_open_input", ExactSpelling = true)]
        public static extern int avformat_open_input([In] IntPtr ps, [In] IntPtr filename, [In] IntPtr fmt, [In] IntPtr options);

        [DllImport(AVFormat_DLL_NAME, CallingConvention = CallingConvention.Cdecl, CharSet = CharSet.Ansi, EntryPoint = "avformat_query_codec", ExactSpelling = true)]
        public static extern int avformat_query_codec([In] IntPtr ofmt, [In] TelnoRen.Video.FFmpeg.Interop.ffmpeg.avcodec.CodecID codec_id, [In] int std_compliance);

        /// <summary>
        /// Seeks so the result falls within min_ts..max_ts, as close to ts as possible. All three
        /// timestamps use the same units as av_seek_frame.
        /// </summary>
        [DllImport(AVFormat_DLL_NAME, CallingConvention = CallingConvention.Cdecl, CharSet = CharSet.Ansi, EntryPoint = "avformat_seek_file", ExactSpelling = true)]
        public static extern int avformat_seek_file([In] IntPtr s, [In] int stream_index, [In] long min_ts, [In] long ts, [In] long max_ts, [In] int flags);

        /// <summary>
        /// Packs major &lt;&lt; 16 | minor &lt;&lt; 8 | micro into one int, so version 1.2.3 reads
        /// as 66051.
        /// </summary>
        [DllImport(AVFormat_DLL_NAME, CallingConvention = CallingConvention.Cdecl, CharSet = CharSet.Ansi, EntryPoint = "avformat_version", ExactSpelling = true)]
        public static extern int avformat_version();

        [DllImport(AVFormat_DLL_NAME, CallingConvention = CallingConvention.Cdecl, CharSet = CharSet.Ansi, EntryPoint = "avformat_write_header", ExactSpelling = true)]
        public static extern int avformat_write_header([In] IntPtr s, [In] IntPtr options);

        /// <summary>
        /// buffer has to come from the library's own allocator, not a pinned managed array, because
        /// the context can free or replace it. read_packet, write_packet and seek are native
        /// function pointers or IntPtr.Zero, and opaque is handed back to them unchanged.
        /// write_flag 1 makes the context writable.
        /// </summary>
        [DllImport(AVFormat_DLL_NAME, CallingConvention = CallingConvention.Cdecl, CharSet = CharSet.Ansi, EntryPoint = "avio_alloc_context", ExactSpelling = true)]
        public static extern IntPtr avio_alloc_context([In] IntPtr buffer, [In] int buffer_size, [In] int write_flag, [In] IntPtr opaque, [In] IntPtr read_packet, [In] IntPtr write_packet, [In] IntPtr seek);

        [DllImport(AVFormat_DLL_NAME, CallingConvention = CallingConvention.Cdecl, CharSet = CharSet.Ansi, EntryPoint = "avio_check", ExactSpelling = true)]
        public static extern int avio_check([In] IntPtr url, [In] int flags);

        /// <summary>
        /// Closes a context opened with avio_open and frees it.
        /// </summary>
        [DllImport(AVFormat_DLL_NAME, CallingConvention = CallingConvention.Cdecl, CharSet = CharSet.Ansi, EntryPoint = "avio_close", ExactSpelling = true)]
        public static extern int avio_close([In] IntPtr s);

        /// <summary>
        /// Ends a dynamic buffer started with avio_open_dyn_buf. It writes the buffer's address
        /// into pbuffer and returns the length, and the buffer then belongs to the caller.
        /// </summary>
        [DllImport(AVFormat_DLL_NAME, CallingConvention = CallingConvention.Cdecl, CharSet = CharSet.Ansi, EntryPoint = "avio_close_dyn_buf", ExactSpelling = true)]
        public static extern int avio_close_dyn_buf([In] IntPtr s, [In] IntPtr pbuffer);

        /// <summary>
        /// opaque is the address of a pointer that starts as IntPtr.Zero and holds the iteration
        /// state between calls. Each call returns the next protocol name as a C string until it
        /// returns IntPtr.Zero. Pass output 1 to list output protocols or 0 to list input
        /// protocols.
        /// </summary>
        [DllImport(AVFormat_DLL_NAME, CallingConvention = CallingConvention.Cdecl, CharSet = CharSet.Ansi, EntryPoint = "avio_enum_protocols", ExactSpelling = true)]
        public static extern IntPtr avio_enum_protocols([In] IntPtr opaque, [In] int output);

        [DllImport(AVFormat_DLL_NAME, CallingConvention = CallingConvention.Cdecl, CharSet = CharSet.Ansi, EntryPoint = "avio_flush", ExactSpelling = true)]
        public static extern void avio_flush([In] IntPtr s);

        /// <summary>
        /// Reads up to maxlen bytes from pb, stopping after a zero byte, into buf of buflen bytes,
        /// and terminates what was stored. The return value counts bytes consumed from pb, which
        /// can be more than fit in buf.
        /// </summary>
        [DllImport(AVFormat_DLL_NAME, CallingConvention = CallingConvention.Cdecl, CharSet = CharSet.Ansi, EntryPoint = "avio_get_str", ExactSpelling = true)]
        public static extern int avio_get_str([In] IntPtr pb, [In] int maxlen, [In] IntPtr buf, [In] int buflen);

        /// <summary>
        /// avio_get_str16be and avio_get_str16le read UTF-16 text, big-endian or little-endian, and
        /// store it in buf as UTF-8.
        /// </summary>
        [DllImport(AVFormat_DLL_NAME, CallingConvention = CallingConvention.Cdecl, CharSet = CharSet.Ansi, EntryPoint = "avio_get_str16be", ExactSpelling = true)]
        public static extern int avio_get_str16be([In] IntPtr pb, [In] int maxlen, [In] IntPtr buf, [In] int buflen);

        [DllImport(AVFormat_DLL_NAME, CallingConvention = CallingConvention.Cdecl, CharSet = CharSet.Ansi, EntryPoint = "avio_get_str16le", ExactSpelling = true)]
        public static extern int avio_get_str16le([In] IntPtr pb, [In] int maxlen, [In] IntPtr buf, [In] int buflen);

        /// <summary>
        /// s is the address of an AVIOContext pointer that receives the opened context; flags
        /// choose reading or writing.
        /// </summary>
        [DllImport(AVFormat_DLL_NAME, CallingConvention = CallingConvention.Cdecl, CharSet = CharSet.Ansi, EntryPoint = "avio_open", ExactSpelling = true)]
        public static extern int avio_open([In] IntPtr s, [In] IntPtr url, [In] int flags);

        [DllImport(AVFormat_DLL_NAME, CallingConvention = CallingConvention.Cdecl, CharSet = CharSet.Ansi, EntryPoint = "avio_open_dyn_buf", ExactSpelling = true)]
        public static extern int avio_open_dyn_buf([In] IntPtr s);

        [DllImport(AVFormat_DLL_NAME, CallingConvention = CallingConvention.Cdecl, CharSet = CharSet.Ansi, EntryPoint = "avio_pause", ExactSpelling = true)]
        public static extern int avio_pause([In] IntPtr h, [In] int pause);

        /// <summary>
        /// The C function takes a format and a variable argument list. This import passes exactly
        /// one int after fmt, so only formats that consume a single integer, such as one %d, line
        /// up with it. url_fprintf is declared the same way.
        /// </summary>
        [DllImport(AVFormat_DLL_NAME, CallingConvention = CallingConvention.Cdecl, CharSet = CharSet.Ansi, EntryPoint = "avio_printf", ExactSpelling = true)]
        public static extern int avio_printf([In] IntPtr s, [In] IntPtr fmt, [In] int parameter3);

        /// <summary>
        /// avio_put_str writes the string including its terminating zero byte, and avio_put_str16le
        /// writes it as UTF-16 little-endian. Both return the number of bytes written.
        /// </summary>
        [DllImport(AVFormat_DLL_NAME, CallingConvention = CallingConvention.Cdecl, CharSet = CharSet.Ansi, EntryPoint = "avio_put_str", ExactSpelling = true)]
        public static extern int avio_put_str([In] IntPtr s, [In] IntPtr str);

        [DllImport(AVFormat_DLL_NAME, CallingConvention = CallingConvention.Cdecl, CharSet = CharSet.Ansi, EntryPoint = "avio_put_str16le", ExactSpelling = true)]
        public static extern int avio_put_str16le([In] IntPtr s, [In] IntPtr str);

        /// <summary>
        /// Reads bytes most significant first: 12 34 gives 0x1234 (4660). avio_rl16 reads least
        /// significant first, so the same bytes give 0x3412 (13330).
        /// </summary>
        [DllImport(AVFormat_DLL_NAME, CallingConvention = CallingConvention.Cdecl, CharSet = CharSet.Ansi, EntryPoint = "avio_rb16", ExactSpelling = true)]
        public static extern int avio_rb16([In] IntPtr s);

        /// <summary>
        /// Three bytes read big-endian: 01 02 03 give 0x010203, which is 66051.
        /// </summary>
        [DllImport(AVFormat_DLL_NAME, CallingConvention = CallingConvention.Cdecl, CharSet = CharSet.Ansi, EntryPoint = "avio_rb24", ExactSpelling = true)]
        public static extern int avio_rb24([In] IntPtr s);

        [DllImport(AVFormat_DLL_NAME, CallingConvention = CallingConvention.Cdecl, CharSet = CharSet.Ansi, EntryPoint = "avio_rb32", ExactSpelling = true)]
        public static extern int avio_rb32([In] IntPtr s);

        /// <summary>
        /// Returned as ulong to keep all 64 bits. Casting to long turns a value with the top bit
        /// set negative.
        /// </summary>
        [DllImport(AVFormat_DLL_NAME, CallingConvention = CallingConvention.Cdecl, CharSet = CharSet.Ansi, EntryPoint = "avio_rb64", ExactSpelling = true)]
        public static extern ulong avio_rb64([In] IntPtr s);

        /// <summary>
        /// Reads up to size bytes into buf and returns the count, which is smaller near the end of
        /// the data, or a negative code.
        /// </summary>
        [DllImport(AVFormat_DLL_NAME, CallingConvention = CallingConvention.Cdecl, CharSet = CharSet.Ansi, EntryPoint = "avio_read", ExactSpelling = true)]
        public static extern int avio_read([In] IntPtr s, [In] IntPtr buf, [In] int size);

        [DllImport(AVFormat_DLL_NAME, CallingConvention = CallingConvention.Cdecl, CharSet = CharSet.Ansi, EntryPoint = "avio_rl16", ExactSpelling = true)]
        public static extern int avio_rl16([In] IntPtr s);

        [DllImport(AVFormat_DLL_NAME, CallingConvention = CallingConvention.Cdecl, CharSet = CharSet.Ansi, EntryPoint = "avio_rl24", ExactSpelling = true)]
        public static extern int avio_rl24([In] IntPtr s);

        [DllImport(AVFormat_DLL_NAME, CallingConvention = CallingConvention.Cdecl, CharSet = CharSet.Ansi, EntryPoint = "avio_rl32", ExactSpelling = true)]
        public static extern int avio_rl32([In] IntPtr s);

        [DllImport(AVFormat_DLL_NAME, CallingConvention = CallingConvention.Cdecl, CharSet = CharSet.Ansi, EntryPoint = "avio_rl64", ExactSpelling = true)]
        public static extern ulong avio_rl64([In] IntPtr s);

        /// <summary>
        /// Returns one byte as 0 through 255. At end of data it returns 0, so check eof_reached to
        /// tell a real zero byte from the end.
        /// </summary>
        [DllImport(AVFormat_DLL_NAME, CallingConvention = CallingConvention.Cdecl, CharSet = CharSet.Ansi, EntryPoint = "avio_r8", ExactSpelling = true)]
        public static extern int avio_r8([In] IntPtr s);

        /// <summary>
        /// whence takes the C SEEK_SET, SEEK_CUR or SEEK_END codes. Returns the new position or a
        /// negative code.
        /// </summary>
        [DllImport(AVFormat_DLL_NAME, CallingConvention = CallingConvention.Cdecl, CharSet = CharSet.Ansi, EntryPoint = "avio_seek", ExactSpelling = true)]
        public static extern long avio_seek([In] IntPtr s, [In] long offset, [In] int whence);

        [DllImport(AVFormat_DLL_NAME, CallingConvention = CallingConvention.Cdecl, CharSet = CharSet.Ansi, EntryPoint = "avio_seek_time", ExactSpelling = true)]
        public static extern long avio_seek_time([In] IntPtr h, [In] int stream_index, [In] long timestamp, [In] int flags);

        /// <summary>
        /// Installs a single process-wide interrupt callback. A managed delegate passed through
        /// GetFunctionPointerForDelegate must stay referenced for as long as it is installed.
        /// </summary>
        [DllImport(AVFormat_DLL_NAME, CallingConvention = CallingConvention.Cdecl, CharSet = CharSet.Ansi, EntryPoint = "avio_set_interrupt_cb", ExactSpelling = true)]
        public static extern void avio_set_interrupt_cb([In] IntPtr interrupt_cb);

        /// <summary>
        /// Returns the total size of the underlying resource in bytes, or a negative value when it
        /// is unknown.
        /// </summary>
        [DllImport(AVFormat_DLL_NAME, CallingConvention = CallingConvention.Cdecl, CharSet = CharSet.Ansi, EntryPoint = "avio_size", ExactSpelling = true)]
        public static extern long avio_size([In] IntPtr s);

        [DllImport(AVFormat_DLL_NAME, CallingConvention = CallingConvention.Cdecl, CharSet = CharSet.Ansi, EntryPoint = "avio_skip", ExactSpelling = true)]
        public static extern long avio_skip([In] IntPtr s, [In] long offset);

        /// <summary>
        /// Writes the low 16 bits of val most significant first, so 0x1234 becomes bytes 12 34;
        /// avio_wl16 writes 34 12. The 24-bit and 32-bit variants follow the same byte order.
        /// </summary>
        [DllImport(AVFormat_DLL_NAME, CallingConvention = CallingConvention.Cdecl, CharSet = CharSet.Ansi, EntryPoint = "avio_wb16", ExactSpelling = true)]
        public static extern void avio_wb16([In] IntPtr s, [In] int val);

        [DllImport(AVFormat_DLL_NAME, CallingConvention = CallingConvention.Cdecl, CharSet = CharSet.Ansi, EntryPoint = "avio_wb24", ExactSpelling = true)]
        public static extern void avio_wb24([In] IntPtr s, [In] int val);

        [DllImport(AVFormat_DLL_NAME, CallingConvention = CallingConvention.Cdecl, CharSet = CharSet.Ansi, EntryPoint = "avio_wb32", ExactSpelling = true)]
        public static extern void avio_wb32([In] IntPtr s, [In] int val);

        /// <summary>
        /// The 64-bit writers take ulong, so a negative long has to be cast explicitly and keeps
        /// its bit pattern.
        /// </summary>
        [DllImport(AVFormat_DLL_NAME, CallingConvention = CallingConvention.Cdecl, CharSet = CharSet.Ansi, EntryPoint = "avio_wb64", ExactSpelling = true)]
        public static extern void avio_wb64([In] IntPtr s, [In] ulong val);

        [DllImport(AVFormat_DLL_NAME, CallingConvention = CallingConvention.Cdecl, CharSet = CharSet.Ansi, EntryPoint = "avio_wl16", ExactSpelling = true)]
        public static extern void avio_wl16([In] IntPtr s, [In] int val);

        [DllImport(AVFormat_DLL_NAME, CallingConvention = CallingConvention.Cdecl, CharSet = CharSet.Ansi, EntryPoint = "avio_wl24", ExactSpelling = true)]
        public static extern void avio_wl24([In] IntPtr s, [In] int val);

        [DllImport(AVFormat_DLL_NAME, CallingConvention = CallingConvention.Cdecl, CharSet = CharSet.Ansi, EntryPoint = "avio_wl32", ExactSpelling = true)]
        public static extern void avio_wl32([In] IntPtr s, [In] int val);

        [DllImport(AVFormat_DLL_NAME, CallingConvention = CallingConvention.Cdecl, CharSet = CharSet.Ansi, EntryPoint = "avio_wl64", ExactSpelling = true)]
        public static extern void avio_wl64([In] IntPtr s, [In] ulong val);

        /// <summary>
        /// Writes size bytes from the native address buf.
        /// </summary>
        [DllImport(AVFormat_DLL_NAME, CallingConvention = CallingConvention.Cdecl, CharSet = CharSet.Ansi, EntryPoint = "avio_write", ExactSpelling = true)]
        public static extern void avio_write([In] IntPtr s, [In] IntPtr buf, [In] int size);

        /// <summary>
        /// Only the low eight bits of b are written, so 0x1FF writes 0xFF.
        /// </summary>
        [DllImport(AVFormat_DLL_NAME, CallingConvention = CallingConvention.Cdecl, CharSet = CharSet.Ansi, EntryPoint = "avio_w8", ExactSpelling = true)]
        public static extern void avio_w8([In] IntPtr s, [In] int b);

        /// <summary>
        /// Takes the same parameters as av_dump_format.
        /// </summary>
        [DllImport(AVFormat_DLL_NAME, CallingConvention = CallingConvention.Cdecl, CharSet = CharSet.Ansi, EntryPoint = "dump_format", ExactSpelling = true)]
        public static extern void dump_format([In] IntPtr ic, [In] int index, [In] IntPtr url, [In] int is_output);

        [DllImport(AVFormat_DLL_NAME, CallingConvention = CallingConvention.Cdecl, CharSet = CharSet.Ansi, EntryPoint = "find_info_tag", ExactSpelling = true)]
        public static extern int find_info_tag([In] IntPtr arg, [In] int arg_size, [In] IntPtr tag1, [In] IntPtr info);

        /// <summary>
        /// The get_be*, get_le*, get_byte and get_buffer readers take the same AVIOContext pointer
        /// as the avio_rb*, avio_rl*, avio_r8 and avio_read readers and read the same way.
        /// </summary>
        [DllImport(AVFormat_DLL_NAME, CallingConvention = CallingConvention.Cdecl, CharSet = CharSet.Ansi, EntryPoint = "get_be16", ExactSpelling = true)]
        public static extern int get_be16([In] IntPtr s);

        [DllImport(AVFormat_DLL_NAME, CallingConvention = CallingConvention.Cdecl, CharSet = CharSet.Ansi, EntryPoint = "get_be24", ExactSpelling = true)]
        public static extern int get_be24([In] IntPtr s);

        [DllImport(AVFormat_DLL_NAME, CallingConvention = CallingConvention.Cdecl, CharSet = CharSet.Ansi, EntryPoint = "get_be32", ExactSpelling = true)]
        public static extern int get_be32([In] IntPtr s);

        [DllImport(AVFormat_DLL_NAME, CallingConvention = CallingConvention.Cdecl, CharSet = CharSet.Ansi, EntryPoint = "get_be64", ExactSpelling = true)]
        public static extern ulong get_be64([In] IntPtr s);

        [DllImport(AVFormat_DLL_NAME, CallingConvention = CallingConvention.Cdecl, CharSet = CharSet.Ansi, EntryPoint = "get_buffer", ExactSpelling = true)]
        public static extern int get_buffer([In] IntPtr s, [In] IntPtr buf, [In] int size);

        [DllImport(AVFormat_DLL_NAME, CallingConvention = CallingConvention.Cdecl, CharSet = CharSet.Ansi, EntryPoint = "get_byte", ExactSpelling = true)]
        public static extern int get_byte([In] IntPtr s);

        [DllImport(AVFormat_DLL_NAME, CallingConvention = CallingConvention.Cdecl, CharSet = CharSet.Ansi, EntryPoint = "get_checksum", ExactSpelling = true)]
        public static extern int get_checksum([In] IntPtr s);

        [DllImport(AVFormat_DLL_NAME, CallingConvention = CallingConvention.Cdecl, CharSet = CharSet.Ansi, EntryPoint = "get_le16", ExactSpelling = true)]
        public static extern int get_le16([In] IntPtr s);

        [DllImport(AVFormat_DLL_NAME, CallingConvention = CallingConvention.Cdecl, CharSet = CharSet.Ansi, EntryPoint = "get_le24", ExactSpelling = true)]
        public static extern int get_le24([In] IntPtr s);

        [DllImport(AVFormat_DLL_NAME, CallingConvention = CallingConvention.Cdecl, CharSet = CharSet.Ansi, EntryPoint = "get_le32", ExactSpelling = true)]
        public static extern int get_le32([In] IntPtr s);

        [DllImport(AVFormat_DLL_NAME, CallingConvention = CallingConvention.Cdecl, CharSet = CharSet.Ansi, EntryPoint = "get_le64", ExactSpelling = true)]
        public static extern ulong get_le64([In] IntPtr s);

        /// <summary>
        /// Returns whatever is already available, up to size bytes, rather than waiting to fill the
        /// whole request.
        /// </summary>
        [DllImport(AVFormat_DLL_NAME, CallingConvention = CallingConvention.Cdecl, CharSet = CharSet.Ansi, EntryPoint = "get_partial_buffer", ExactSpelling = true)]
        public static extern int get_partial_buffer([In] IntPtr s, [In] IntPtr buf, [In] int size);

        /// <summary>
        /// Reads a zero-terminated string of at most maxlen bytes into buf and returns buf.
        /// </summary>
        [DllImport(AVFormat_DLL_NAME, CallingConvention = CallingConvention.Cdecl, CharSet = CharSet.Ansi, EntryPoint = "get_strz", ExactSpelling = true)]
        public static extern IntPtr get_strz([In] IntPtr s, [In] IntPtr buf, [In] int maxlen);

        [DllImport(AVFormat_DLL_NAME, CallingConvention = CallingConvention.Cdecl, CharSet = CharSet.Ansi, EntryPoint = "init_checksum", ExactSpelling = true)]
        public static extern void init_checksum([In] IntPtr s, [In] IntPtr update_checksum, [In] int checksum);

        /// <summary>
        /// Sets up a caller-provided AVIOContext in place at s instead of allocating one. The
        /// remaining parameters mean the same as in avio_alloc_context.
        /// </summary>
        [DllImport(AVFormat_DLL_NAME, CallingConvention = CallingConvention.Cdecl, CharSet = CharSet.Ansi, EntryPoint = "init_put_byte", ExactSpelling = true)]
        public static extern int init_put_byte([In] IntPtr s, [In] IntPtr buffer, [In] int buffer_size, [In] int write_flag, [In] IntPtr opaque, [In] IntPtr read_packet, [In] IntPtr write_packet, [In] IntPtr seek);

        /// <summary>
        /// Parses datestr and returns microseconds. When duration is nonzero the text is read as a
        /// span, so 00:01:30 gives 90000000.
        /// </summary>
        [DllImport(AVFormat_DLL_NAME, CallingConvention = CallingConvention.Cdecl, CharSet = CharSet.Ansi, EntryPoint = "parse_date", ExactSpelling = true)]
        public static extern long parse_date([In] IntPtr datestr, [In] int duration);

        /// <summary>
        /// The put_* writers match the avio_w* writers in byte order and parameters, and take the
        /// same AVIOContext pointer.
        /// </summary>
        [DllImport(AVFormat_DLL_NAME, CallingConvention = CallingConvention.Cdecl, CharSet = CharSet.Ansi, EntryPoint = "put_be16", ExactSpelling = true)]
        public static extern void put_be16([In] IntPtr s, [In] int val);

        [DllImport(AVFormat_DLL_NAME, CallingConvention = CallingConvention.Cdecl, CharSet = CharSet.Ansi, EntryPoint = "put_be24", ExactSpelling = true)]
        public static extern void put_be24([In] IntPtr s, [In] int val);

        [DllImport(AVFormat_DLL_NAME, CallingConvention = CallingConvention.Cdecl, CharSet = CharSet.Ansi, EntryPoint = "put_be32", ExactSpelling = true)]
        public static extern void put_be32([In] IntPtr s, [In] int val);

        [DllImport(AVFormat_DLL_NAME, CallingConvention = CallingConvention.Cdecl, CharSet = CharSet.Ansi, EntryPoint = "put_be64", ExactSpelling = true)]
        public static extern void put_be64([In] IntPtr s, [In] ulong val);

        [DllImport(AVFormat_DLL_NAME, CallingConvention = CallingConvention.Cdecl, CharSet = CharSet.Ansi, EntryPoint = "put_buffer", ExactSpelling = true)]
        public static extern void put_buffer([In] IntPtr s, [In] IntPtr buf, [In] int size);

        [DllImport(AVFormat_DLL_NAME, CallingConvention = CallingConvention.Cdecl, CharSet = CharSet.Ansi, EntryPoint = "put_byte", ExactSpelling = true)]
        public static extern void put_byte([In] IntPtr s, [In] int b);

        /// <summary>
        /// Flushes buffered output to the underlying protocol, as avio_flush does.
        /// </summary>
        [DllImport(AVFormat_DLL_NAME, CallingConvention = CallingConvention.Cdecl, CharSet = CharSet.Ansi, EntryPoint = "put_flush_packet", ExactSpelling = true)]
        public static extern void put_flush_packet([In] IntPtr s);

        [DllImport(AVFormat_DLL_NAME, CallingConvention = CallingConvention.Cdecl, CharSet = CharSet.Ansi, EntryPoint = "put_le16", ExactSpelling = true)]
        public static extern void put_le16([In] IntPtr s, [In] int val);

        [DllImport(AVFormat_DLL_NAME, CallingConvention = CallingConvention.Cdecl, CharSet = CharSet.Ansi, EntryPoint = "put_le24", ExactSpelling = true)]
        public static extern void put_le24([In] IntPtr s, [In] int val);

        [DllImport(AVFormat_DLL_NAME, CallingConvention = CallingConvention.Cdecl, CharSet = CharSet.Ansi, EntryPoint = "put_le32", ExactSpelling = true)]
        public static extern void put_le32([In] IntPtr s, [In] int val);

        [DllImport(AVFormat_DLL_NAME, CallingConvention = CallingConvention.Cdecl, CharSet = CharSet.Ansi, EntryPoint = "put_le64", ExactSpelling = true)]
        public static extern void put_le64([In] IntPtr s, [In] ulong val);

        /// <summary>
        /// Writes the low byte of b count times, so b 0 with count 4 writes four zero bytes.
        /// </summary>
        [DllImport(AVFormat_DLL_NAME, CallingConvention = CallingConvention.Cdecl, CharSet = CharSet.Ansi, EntryPoint = "put_nbyte", ExactSpelling = true)]
        public static extern void put_nbyte([In] IntPtr s, [In] int b, [In] int count);

        /// <summary>
        /// put_strz writes the string with its terminating zero, while put_tag writes only its
        /// characters.
        /// </summary>
        [DllImport(AVFormat_DLL_NAME, CallingConvention = CallingConvention.Cdecl, CharSet = CharSet.Ansi, EntryPoint = "put_strz", ExactSpelling = true)]
        public static extern void put_strz([In] IntPtr s, [In] IntPtr buf);

        [DllImport(AVFormat_DLL_NAME, CallingConvention = CallingConvention.Cdecl, CharSet = CharSet.Ansi, EntryPoint = "put_tag", ExactSpelling = true)]
        public static extern void put_tag([In] IntPtr s, [In] IntPtr tag);

        /// <summary>
        /// h is the address of a URLContext pointer that receives the new handle. url_connect then
        /// opens the connection, whereas url_open allocates and connects in one call.
        /// </summary>
        [DllImport(AVFormat_DLL_NAME, CallingConvention = CallingConvention.Cdecl, CharSet = CharSet.Ansi, EntryPoint = "url_alloc", ExactSpelling = true)]
        public static extern int url_alloc([In] IntPtr h, [In] IntPtr url, [In] int flags);

        [DllImport(AVFormat_DLL_NAME, CallingConvention = CallingConvention.Cdecl, CharSet = CharSet.Ansi, EntryPoint = "url_close", ExactSpelling = true)]
        public static extern int url_close([In] IntPtr h);

        [DllImport(AVFormat_DLL_NAME, CallingConvention = CallingConvention.Cdecl, CharSet = CharSet.Ansi, EntryPoint = "url_close_buf", ExactSpelling = true)]
        public static extern int url_close_buf([In] IntPtr s);

        [DllImport(AVFormat_DLL_NAME, CallingConvention = CallingConvention.Cdecl, CharSet = CharSet.Ansi, EntryPoint = "url_close_dyn_buf", ExactSpelling = true)]
        public static extern int url_close_dyn_buf([In] IntPtr s, [In] IntPtr pbuffer);

        [DllImport(AVFormat_DLL_NAME, CallingConvention = CallingConvention.Cdecl, CharSet = CharSet.Ansi, EntryPoint = "url_connect", ExactSpelling = true)]
        public static extern int url_connect([In] IntPtr h);

        /// <summary>
        /// Returns nonzero when url can be opened.
        /// </summary>
        [DllImport(AVFormat_DLL_NAME, CallingConvention = CallingConvention.Cdecl, CharSet = CharSet.Ansi, EntryPoint = "url_exist", ExactSpelling = true)]
        public static extern int url_exist([In] IntPtr url);

        [DllImport(AVFormat_DLL_NAME, CallingConvention = CallingConvention.Cdecl, CharSet = CharSet.Ansi, EntryPoint = "url_fclose", ExactSpelling = true)]
        public static extern int url_fclose([In] IntPtr s);

        [DllImport(AVFormat_DLL_NAME, CallingConvention = CallingConvention.Cdecl, CharSet = CharSet.Ansi, EntryPoint = "url_fdopen", ExactSpelling = true)]
        public static extern int url_fdopen([In] IntPtr s, [In] IntPtr h);

        [DllImport(AVFormat_DLL_NAME, CallingConvention = CallingConvention.Cdecl, CharSet = CharSet.Ansi, EntryPoint = "url_feof", ExactSpelling = true)]
        public static extern int url_feof([In] IntPtr s);

        [DllImport(AVFormat_DLL_NAME, CallingConvention = CallingConvention.Cdecl, CharSet = CharSet.Ansi, EntryPoint = "url_ferror", ExactSpelling = true)]
        public static extern int url_ferror([In] IntPtr s);

        [DllImport(AVFormat_DLL_NAME, CallingConvention = CallingConvention.Cdecl, CharSet = CharSet.Ansi, EntryPoint = "url_fget_max_packet_size", ExactSpelling = true)]
        public static extern int url_fget_max_packet_size([In] IntPtr s);

        [DllImport(AVFormat_DLL_NAME, CallingConvention = CallingConvention.Cdecl, CharSet = CharSet.Ansi, EntryPoint = "url_fgetc", ExactSpelling = true)]
        public static extern int url_fgetc([In] IntPtr s);

        /// <summary>
        /// Reads one line of at most buf_size - 1 bytes into buf, terminates it, and returns buf,
        /// or IntPtr.Zero when nothing could be read.
        /// </summary>
        [DllImport(AVFormat_DLL_NAME, CallingConvention = CallingConvention.Cdecl, CharSet = CharSet.Ansi, EntryPoint = "url_fgets", ExactSpelling = true)]
        public static extern IntPtr url_fgets([In] IntPtr s, [In] IntPtr buf, [In] int buf_size);

        /// <summary>
        /// Returns the URLContext pointer that underlies the I/O context s.
        /// </summary>
        [DllImport(AVFormat_DLL_NAME, CallingConvention = CallingConvention.Cdecl, CharSet = CharSet.Ansi, EntryPoint = "url_fileno", ExactSpelling = true)]
        public static extern IntPtr url_fileno([In] IntPtr s);

        [DllImport(AVFormat_DLL_NAME, CallingConvention = CallingConvention.Cdecl, CharSet = CharSet.Ansi, EntryPoint = "url_filesize", ExactSpelling = true)]
        public static extern long url_filesize([In] IntPtr h);

        [DllImport(AVFormat_DLL_NAME, CallingConvention = CallingConvention.Cdecl, CharSet = CharSet.Ansi, EntryPoint = "url_fopen", ExactSpelling = true)]
        public static extern int url_fopen([In] IntPtr s, [In] IntPtr url, [In] int flags);

        [DllImport(AVFormat_DLL_NAME, CallingConvention = CallingConvention.Cdecl, CharSet = CharSet.Ansi, EntryPoint = "url_fprintf", ExactSpelling = true)]
        public static extern int url_fprintf([In] IntPtr s, [In] IntPtr fmt, [In] int parameter3);

        /// <summary>
        /// Takes the same whence codes as avio_seek.
        /// </summary>
        [DllImport(AVFormat_DLL_NAME, CallingConvention = CallingConvention.Cdecl, CharSet = CharSet.Ansi, EntryPoint = "url_fseek", ExactSpelling = true)]
        public static extern long url_fseek([In] IntPtr s, [In] long offset, [In] int whence);

        [DllImport(AVFormat_DLL_NAME, CallingConvention = CallingConvention.Cdecl, CharSet = CharSet.Ansi, EntryPoint = "url_fsize", ExactSpelling = true)]
        public static extern long url_fsize([In] IntPtr s);

        [DllImport(AVFormat_DLL_NAME, CallingConvention = CallingConvention.Cdecl, CharSet = CharSet.Ansi, EntryPoint = "url_fskip", ExactSpelling = true)]
        public static extern int url_fskip([In] IntPtr s, [In] long offset);

        [DllImport(AVFormat_DLL_NAME, CallingConvention = CallingConvention.Cdecl, CharSet = CharSet.Ansi, EntryPoint = "url_ftell", ExactSpelling = true)]
        public static extern long url_ftell([In] IntPtr s);

        [DllImport(AVFormat_DLL_NAME, CallingConvention = CallingConvention.Cdecl, CharSet = CharSet.Ansi, EntryPoint = "url_get_file_handle", ExactSpelling = true)]
        public static extern int url_get_file_handle([In] IntPtr h);

        [DllImport(AVFormat_DLL_NAME, CallingConvention = CallingConvention.Cdecl, CharSet = CharSet.Ansi, EntryPoint = "url_get_filename", ExactSpelling = true)]
        public static extern void url_get_filename([In] IntPtr h, [In] IntPtr buf, [In] int buf_size);

        [DllImport(AVFormat_DLL_NAME, CallingConvention = CallingConvention.Cdecl, CharSet = CharSet.Ansi, EntryPoint = "url_get_max_packet_size", ExactSpelling = true)]
        public static extern int url_get_max_packet_size([In] IntPtr h);

        /// <summary>
        /// h is the address of a URLContext pointer that receives the opened handle; flags choose
        /// reading or writing.
        /// </summary>
        [DllImport(AVFormat_DLL_NAME, CallingConvention = CallingConvention.Cdecl, CharSet = CharSet.Ansi, EntryPoint = "url_open", ExactSpelling = true)]
        public static extern int url_open([In] IntPtr h, [In] IntPtr url, [In] int flags);

        /// <summary>
        /// url_open_buf opens s over an existing memory block of buf_size bytes. url_open_dyn_buf
        /// and url_open_dyn_packet_buf open s over a growing buffer, which url_close_dyn_buf later
        /// returns.
        /// </summary>
        [DllImport(AVFormat_DLL_NAME, CallingConvention = CallingConvention.Cdecl, CharSet = CharSet.Ansi, EntryPoint = "url_open_buf", ExactSpelling = true)]
        public static extern int url_open_buf([In] IntPtr s, [In] IntPtr buf, [In] int buf_size, [In] int flags);

        [DllImport(AVFormat_DLL_NAME, CallingConvention = CallingConvention.Cdecl, CharSet = CharSet.Ansi, EntryPoint = "url_open_dyn_buf", ExactSpelling = true)]
        public static extern int url_open_dyn_buf([In] IntPtr s);

        [DllImport(AVFormat_DLL_NAME, CallingConvention = CallingConvention.Cdecl, CharSet = CharSet.Ansi, EntryPoint = "url_open_dyn_packet_buf", ExactSpelling = true)]
        public static extern int url_open_dyn_packet_buf([In] IntPtr s, [In] int max_packet_size);

        [DllImport(AVFormat_DLL_NAME, CallingConvention = CallingConvention.Cdecl, CharSet = CharSet.Ansi, EntryPoint = "url_open_protocol", ExactSpelling = true)]
        public static extern int url_open_protocol([In] IntPtr puc, [In] IntPtr up, [In] IntPtr url, [In] int flags);

        /// <summary>
        /// url_read can return fewer bytes than requested. url_read_complete keeps reading until
        /// size bytes have arrived or an error occurs.
        /// </summary>
        [DllImport(AVFormat_DLL_NAME, CallingConvention = CallingConvention.Cdecl, CharSet = CharSet.Ansi, EntryPoint = "url_read", ExactSpelling = true)]
        public static extern int url_read([In] IntPtr h, [In] IntPtr buf, [In] int size);

        [DllImport(AVFormat_DLL_NAME, CallingConvention = CallingConvention.Cdecl, CharSet = CharSet.Ansi, EntryPoint = "url_read_complete", ExactSpelling = true)]
        public static extern int url_read_complete([In] IntPtr h, [In] IntPtr buf, [In] int size);

        [DllImport(AVFormat_DLL_NAME, CallingConvention = CallingConvention.Cdecl, CharSet = CharSet.Ansi, EntryPoint = "url_seek", ExactSpelling = true)]
        public static extern long url_seek([In] IntPtr h, [In] long pos, [In] int whence);

        [DllImport(AVFormat_DLL_NAME, CallingConvention = CallingConvention.Cdecl, CharSet = CharSet.Ansi, EntryPoint = "url_set_interrupt_cb", ExactSpelling = true)]
        public static extern void url_set_interrupt_cb([In] IntPtr interrupt_cb);

        /// <summary>
        /// Replaces the internal buffer of s with one of buf_size bytes and returns a negative code
        /// on failure.
        /// </summary>
        [DllImport(AVFormat_DLL_NAME, CallingConvention = CallingConvention.Cdecl, CharSet = CharSet.Ansi, EntryPoint = "url_setbufsize", ExactSpelling = true)]
        public static extern int url_setbufsize([In] IntPtr s, [In] int buf_size);

        [DllImport(AVFormat_DLL_NAME, CallingConvention = CallingConvention.Cdecl, CharSet = CharSet.Ansi, EntryPoint = "url_write", ExactSpelling = true)]
        public static extern int url_write([In] IntPtr h, [In] IntPtr buf, [In] int size);

        /// <summary>
        /// Performs the one-time load and license check. Returns true once the module is loaded; on
        /// any failure it logs the problem and throws.
        /// </summary>
        public static bool Initialize()
        {
            // Does its work only while the flag is false. Later calls skip loading and just return
            // the flag.
            if (_initialized == false)
            {
                try
                {
                    // The inner handler wraps any loader failure in a new Exception that keeps the
                    // original as InnerException, so the outer handler logs one message that
                    // contains both.
                    try
                    {
                        // The path is relative and names the same file as AVFormat_DLL_NAME, which
                        // lets the externs resolve to this module.
                        NativeLibLoader.LoadFromStandardPath(@"FFmpeg\avformat-53.dll");
                        
                        Log.Video.Info("libavformat.Initialize: Loaded native dlls");
                        // Set only after the load has succeeded, and before the license check
                        // runs.
                        _initialized = true;
                    }
                    catch (Exception ex)
                    {
                        throw new Exception("Failed to load native dlls", ex);
                    }

                    // The first call into the module. Reading License runs avformat_license
                    // through DllImport and copies its text into a managed string.
                    String license = License;

                    // Contains is an ordinal, case-sensitive test: text containing LGPL passes,
                    // while text that says only GPL fails because it lacks the L in front. A null
                    // text from a zero pointer makes Contains throw NullReferenceException, which
                    // the outer handler also catches.
                    if (license.Contains("LGPL") == false)
                    {
                        throw new Exception("Trying to use version that is not licensed under LGPL");
                    }
                }
                catch (Exception ex)
                {
                    // Joining ex to the message calls its ToString, so the log carries the
                    // exception type, message, inner exception and stack trace.
                    Log.Video.ErrorFormat("libavutil.Initialize: failed to initialize\n"+ex);
                    // A bare throw keeps the original stack trace. When the static constructor is
                    // the caller, the exception surfaces as TypeInitializationException.
                    throw;
                }
            }
            // On a first call this is reached only after both the load and the license check
            // succeed, because every failure path above throws.
            return _initialized;
        }
    }
}
