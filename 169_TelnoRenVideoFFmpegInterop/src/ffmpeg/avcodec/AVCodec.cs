using System;
using System.Runtime.InteropServices;
using TelnoRen.Services.Logging;
using TelnoRen.Utilities;


using libavutil = TelnoRen.Video.FFmpeg.Interop.ffmpeg.avutil.libavutil;

namespace TelnoRen.Video.FFmpeg.Interop.ffmpeg.avcodec
{


    /// <summary>
    /// Interface to the ffmpeg avcodec library using the LGPL license.
    /// Interface created using h2cs application from monoDevelop IDE
    /// </summary>
    public class AVCodec_
    {
        /// <summary>
        /// Every DllImport in this class resolves this file name. Initialize loads the file from
        /// the FFmpeg subfolder under the same name, so Windows binds later imports to the module
        /// already in memory. Both places must name the same file.
        /// </summary>
        private const string AVCodec_DLL_NAME = "avcodec-53.dll";

        /// <summary>
        /// Determine if avcodec has been initialized
        /// </summary>
        public static bool _initialized;


        /// <summary>
        /// A rational number held as num/den, with the same layout as the native pair of ints. For
        /// example, a time base of 1/25 means each tick lasts 0.04 seconds. Check den for zero
        /// before dividing.
        /// </summary>
        [StructLayout(LayoutKind.Sequential, Pack = 8)]
        public struct AVRational
        {
            /// int
            public int num;

            /// int
            public int den;
        }
        /// <summary>
        /// This mirrors the native codec context field by field. The sequential layout with Pack =
        /// 8 makes each field's offset depend on every field before it, so adding, removing or
        /// retyping one field moves all later fields. Reading a native context with
        /// Marshal.PtrToStructure then returns shifted values. Unsigned native types are declared
        /// here as signed ints of the same size, so values above int.MaxValue read as negative.
        /// </summary>
        [StructLayout(LayoutKind.Sequential, Pack = 8)]
        public struct AVCodecContext
        {

            /// void*
            public System.IntPtr av_class;

            /// int
            public int bit_rate;

            /// int
            public int bit_rate_tolerance;

            /// int
            public int flags;

            /// int
            public int sub_id;

            /// int
            public int me_method;

            /// uint8_t*
            public System.IntPtr extradata;

            /// int
            public int extradata_size;

            /// AVRational
            public AVCodec_.AVRational time_base;

            /// int
            public int width;

            /// int
            public int height;

            /// int
            public static int FF_ASPECT_EXTENDED;

            /// int
            public int gop_size;

            /// PixelFormat->AVPixelFormat
            /// enum AVPixelFormat->AVPixelFormat
            public int pix_fmt;

            /// void (*)(AVCodecContext*, const AVFrame*, int*, int, int, int)
            public System.IntPtr draw_horiz_band;

            /// int
            public int sample_rate;

            /// int
            public int channels;

            /// AVSampleFormat->AVSampleFormat
            /// enum AVSampleFormat->AVSampleFormat
            public int sample_fmt;

            /// int
            public int frame_size;

            /// int
            public int frame_number;

            /// int
            public int delay;

            /// float
            public float qcompress;

            /// float
            public float qblur;

            /// int
            public int qmin;

            /// int
            public int qmax;

            /// int
            public int max_qdiff;

            /// int
            public int max_b_frames;

            /// float
            public float b_quant_factor;

            /// int
            public int rc_strategy;

            /// int
            public static int FF_RC_STRATEGY_XVID;

            /// int
            public int b_frame_strategy;

            /// struct AVCodec*
            public System.IntPtr codec;

            /// void*
            public System.IntPtr priv_data;

            /// int
            public int rtp_payload_size;

            /// void (*)(struct AVCodecContext*, void*, int, int)
            public System.IntPtr rtp_callback;

            /// int
            public int mv_bits;

            /// int
            public int header_bits;

            /// int
            public int i_tex_bits;

            /// int
            public int p_tex_bits;

            /// int
            public int i_count;

            /// int
            public int p_count;

            /// int
            public int skip_count;

            /// int
            public int misc_bits;

            /// int
            public int frame_bits;

            /// void*
            public System.IntPtr opaque;

            /// char[32]
            [MarshalAs(UnmanagedType.ByValArray, SizeConst = 32)]
            public byte[] codec_name;

            /// AVMediaType->AVMediaType
            /// enum AVMediaType->AVMediaType
            public int codec_type;

            /// CodecID->AVCodecID
            /// enum AVCodecID->AVCodecID
            public int codec_id;

            /// unsigned int
            public int codec_tag;

            /// int
            public int workaround_bugs;

            /// int
            public static int FF_BUG_AUTODETECT;

            /// int
            public static int FF_BUG_OLD_MSMPEG4;

            /// int
            public static int FF_BUG_XVID_ILACE;

            /// int
            public static int FF_BUG_UMP4;

            /// int
            public static int FF_BUG_NO_PADDING;

            /// int
            public static int FF_BUG_AMV;

            /// int
            public static int FF_BUG_AC_VLC;

            /// int
            public static int FF_BUG_QPEL_CHROMA;

            /// int
            public static int FF_BUG_STD_QPEL;

            /// int
            public static int FF_BUG_QPEL_CHROMA2;

            /// int
            public static int FF_BUG_DIRECT_BLOCKSIZE;

            /// int
            public static int FF_BUG_EDGE;

            /// int
            public static int FF_BUG_HPEL_CHROMA;

            /// int
            public static int FF_BUG_DC_CLIP;

            /// int
            public static int FF_BUG_MS;

            /// int
            public static int FF_BUG_TRUNCATED;

            /// int
            public int luma_elim_threshold;

            /// int
            public int chroma_elim_threshold;

            /// int
            public int strict_std_compliance;

            /// int
            public static int FF_COMPLIANCE_VERY_STRICT;

            /// int
            public static int FF_COMPLIANCE_STRICT;

            /// int
            public static int FF_COMPLIANCE_NORMAL;

            /// int
            public static int FF_COMPLIANCE_UNOFFICIAL;

            /// int
            public static int FF_COMPLIANCE_EXPERIMENTAL;

            /// float
            public float b_quant_offset;

            /// int
            public int error_recognition;

            /// int
            public static int FF_ER_CAREFUL;

            /// int
            public static int FF_ER_COMPLIANT;

            /// int
            public static int FF_ER_AGGRESSIVE;

            /// int
            public static int FF_ER_VERY_AGGRESSIVE;

            /// int
            public static int FF_ER_EXPLODE;

            /// int (*)(struct AVCodecContext*, AVFrame*)
            public System.IntPtr get_buffer;

            /// void (*)(struct AVCodecContext*, AVFrame*)
            public System.IntPtr release_buffer;

            /// int
            public int has_b_frames;

            /// int
            public int block_align;

            /// int
            public int parse_only;

            /// int
            public int mpeg_quant;

            /// char*
            public System.IntPtr stats_out;

            /// char*
            public System.IntPtr stats_in;

            /// float
            public float rc_qsquish;

            /// float
            public float rc_qmod_amp;

            /// int
            public int rc_qmod_freq;

            /// RcOverride*
            public System.IntPtr rc_override;

            /// int
            public int rc_override_count;

            /// char*
            public System.IntPtr rc_eq;

            /// int
            public int rc_max_rate;

            /// int
            public int rc_min_rate;

            /// int
            public int rc_buffer_size;

            /// float
            public float rc_buffer_aggressivity;

            /// float
            public float i_quant_factor;

            /// float
            public float i_quant_offset;

            /// float
            public float rc_initial_cplx;

            /// int
            public int dct_algo;

            /// int
            public static int FF_DCT_AUTO;

            /// int
            public static int FF_DCT_FASTINT;

            /// int
            public static int FF_DCT_INT;

            /// int
            public static int FF_DCT_MMX;

            /// int
            public static int FF_DCT_MLIB;

            /// int
            public static int FF_DCT_ALTIVEC;

            /// int
            public static int FF_DCT_FAAN;

            /// float
            public float lumi_masking;

            /// float
            public float temporal_cplx_masking;

            /// float
            public float spatial_cplx_masking;

            /// float
            public float p_masking;

            /// float
            public float dark_masking;

            /// int
            public int idct_algo;

            /// int
            public static int FF_IDCT_AUTO;

            /// int
            public static int FF_IDCT_INT;

            /// int
            public static int FF_IDCT_SIMPLE;

            /// int
            public static int FF_IDCT_SIMPLEMMX;

            /// int
            public static int FF_IDCT_LIBMPEG2MMX;

            /// int
            public static int FF_IDCT_PS2;

            /// int
            public static int FF_IDCT_MLIB;

            /// int
            public static int FF_IDCT_ARM;

            /// int
            public static int FF_IDCT_ALTIVEC;

            /// int
            public static int FF_IDCT_SH4;

            /// int
            public static int FF_IDCT_SIMPLEARM;

            /// int
            public static int FF_IDCT_H264;

            /// int
            public static int FF_IDCT_VP3;

            /// int
            public static int FF_IDCT_IPP;

            /// int
            public static int FF_IDCT_XVIDMMX;

            /// int
            public static int FF_IDCT_CAVS;

            /// int
            public static int FF_IDCT_SIMPLEARMV5TE;

            /// int
            public static int FF_IDCT_SIMPLEARMV6;

            /// int
            public static int FF_IDCT_SIMPLEVIS;

            /// int
            public static int FF_IDCT_WMV2;

            /// int
            public static int FF_IDCT_FAAN;

            /// int
            public static int FF_IDCT_EA;

            /// int
            public static int FF_IDCT_SIMPLENEON;

            /// int
            public static int FF_IDCT_SIMPLEALPHA;

            /// int
            public static int FF_IDCT_BINK;

            /// int
            public int slice_count;

            /// int*
            public System.IntPtr slice_offset;

            /// int
            public int error_concealment;

            /// int
            public static int FF_EC_GUESS_MVS;

            /// int
            public static int FF_EC_DEBLOCK;

            /// unsigned int
            public int dsp_mask;

            /// int
            public int bits_per_coded_sample;

            /// int
            public int prediction_method;

            /// int
            public static int FF_PRED_LEFT;

            /// int
            public static int FF_PRED_PLANE;

            /// int
            public static int FF_PRED_MEDIAN;

            /// AVRational
            public AVCodec_.AVRational sample_aspect_ratio;

            /// struct AVFrame*
            public System.IntPtr coded_frame;

            /// int
            public int debug;

            /// int
            public static int FF_DEBUG_PICT_INFO;

            /// int
            public static int FF_DEBUG_RC;

            /// int
            public static int FF_DEBUG_BITSTREAM;

            /// int
            public static int FF_DEBUG_MB_TYPE;

            /// int
            public static int FF_DEBUG_QP;

            /// int
            public static int FF_DEBUG_MV;

            /// int
            public static int FF_DEBUG_DCT_COEFF;

            /// int
            public static int FF_DEBUG_SKIP;

            /// int
            public static int FF_DEBUG_STARTCODE;

            /// int
            public static int FF_DEBUG_PTS;

            /// int
            public static int FF_DEBUG_ER;

            /// int
            public static int FF_DEBUG_MMCO;

            /// int
            public static int FF_DEBUG_BUGS;

            /// int
            public static int FF_DEBUG_VIS_QP;

            /// int
            public static int FF_DEBUG_VIS_MB_TYPE;

            /// int
            public static int FF_DEBUG_BUFFERS;

            /// int
            public static int FF_DEBUG_THREADS;

            /// int
            public int debug_mv;

            /// int
            public static int FF_DEBUG_VIS_MV_P_FOR;

            /// int
            public static int FF_DEBUG_VIS_MV_B_FOR;

            /// int
            public static int FF_DEBUG_VIS_MV_B_BACK;

            /// int64_t[4]
            [MarshalAs(UnmanagedType.ByValArray, SizeConst = 4)]
            public long[] error;

            /// int
            public int me_cmp;

            /// int
            public int me_sub_cmp;

            /// int
            public int mb_cmp;

            /// int
            public int ildct_cmp;

            /// int
            public static int FF_CMP_SAD;

            /// int
            public static int FF_CMP_SSE;

            /// int
            public static int FF_CMP_SATD;

            /// int
            public static int FF_CMP_DCT;

            /// int
            public static int FF_CMP_PSNR;

            /// int
            public static int FF_CMP_BIT;

            /// int
            public static int FF_CMP_RD;

            /// int
            public static int FF_CMP_ZERO;

            /// int
            public static int FF_CMP_VSAD;

            /// int
            public static int FF_CMP_VSSE;

            /// int
            public static int FF_CMP_NSSE;

            /// int
            public static int FF_CMP_W53;

            /// int
            public static int FF_CMP_W97;

            /// int
            public static int FF_CMP_DCTMAX;

            /// int
            public static int FF_CMP_DCT264;

            /// int
            public static int FF_CMP_CHROMA;

            /// int
            public int dia_size;

            /// int
            public int last_predictor_count;

            /// int
            public int pre_me;

            /// int
            public int me_pre_cmp;

            /// int
            public int pre_dia_size;

            /// int
            public int me_subpel_quality;

            /// AVPixelFormat (*)(struct AVCodecContext*, const AVPixelFormat*)
            public System.IntPtr get_format;

            /// int
            public int dtg_active_format;

            /// int
            public static int FF_DTG_AFD_SAME;

            /// int
            public static int FF_DTG_AFD_4_3;

            /// int
            public static int FF_DTG_AFD_16_9;

            /// int
            public static int FF_DTG_AFD_14_9;

            /// int
            public static int FF_DTG_AFD_4_3_SP_14_9;

            /// int
            public static int FF_DTG_AFD_16_9_SP_14_9;

            /// int
            public static int FF_DTG_AFD_SP_4_3;

            /// int
            public int me_range;

            /// int
            public int intra_quant_bias;

            /// int
            public static int FF_DEFAULT_QUANT_BIAS;

            /// int
            public int inter_quant_bias;

            /// int
            public int color_table_id;

            /// int
            public int internal_buffer_count;

            /// void*
            public System.IntPtr internal_buffer;

            /// int
            public int global_quality;

            /// int
            public static int FF_CODER_TYPE_VLC;

            /// int
            public static int FF_CODER_TYPE_AC;

            /// int
            public static int FF_CODER_TYPE_RAW;

            /// int
            public static int FF_CODER_TYPE_RLE;

            /// int
            public static int FF_CODER_TYPE_DEFLATE;

            /// int
            public int coder_type;

            /// int
            public int context_model;

            /// int
            public int slice_flags;

            /// int
            public static int SLICE_FLAG_CODED_ORDER;

            /// int
            public static int SLICE_FLAG_ALLOW_FIELD;

            /// int
            public static int SLICE_FLAG_ALLOW_PLANE;

            /// int
            public int xvmc_acceleration;

            /// int
            public int mb_decision;

            /// int
            public static int FF_MB_DECISION_SIMPLE;

            /// int
            public static int FF_MB_DECISION_BITS;

            /// int
            public static int FF_MB_DECISION_RD;

            /// uint16_t*
            public System.IntPtr intra_matrix;

            /// uint16_t*
            public System.IntPtr inter_matrix;

            /// unsigned int
            public int stream_codec_tag;

            /// int
            public int scenechange_threshold;

            /// int
            public int lmin;

            /// int
            public int lmax;

            /// AVPaletteControl*
            public System.IntPtr palctrl;

            /// int
            public int noise_reduction;

            /// int (*)(struct AVCodecContext*, AVFrame*)
            public System.IntPtr reget_buffer;

            /// int
            public int rc_initial_buffer_occupancy;

            /// int
            public int inter_threshold;

            /// int
            public int flags2;

            /// int
            public int error_rate;

            /// int
            public int antialias_algo;

            /// int
            public static int FF_AA_AUTO;

            /// int
            public static int FF_AA_FASTINT;

            /// int
            public static int FF_AA_INT;

            /// int
            public static int FF_AA_FLOAT;

            /// int
            public int quantizer_noise_shaping;

            /// int
            public int thread_count;

            /// int (*)(struct AVCodecContext*, int (*)(struct AVCodecContext*, void*), void**, int*, int)
            public System.IntPtr execute;

            /// void*
            public System.IntPtr thread_opaque;

            /// int
            public int me_threshold;

            /// int
            public int mb_threshold;

            /// int
            public int intra_dc_precision;

            /// int
            public int nsse_weight;

            /// int
            public int skip_top;

            /// int
            public int skip_bottom;

            /// int
            public int profile;

            /// int
            public static int FF_PROFILE_UNKNOWN;

            /// int
            public static int FF_PROFILE_RESERVED;

            /// int
            public static int FF_PROFILE_AAC_MAIN;

            /// int
            public static int FF_PROFILE_AAC_LOW;

            /// int
            public static int FF_PROFILE_AAC_SSR;

            /// int
            public static int FF_PROFILE_AAC_LTP;

            /// int
            public static int FF_PROFILE_DTS;

            /// int
            public static int FF_PROFILE_DTS_ES;

            /// int
            public static int FF_PROFILE_DTS_96_24;

            /// int
            public static int FF_PROFILE_DTS_HD_HRA;

            /// int
            public static int FF_PROFILE_DTS_HD_MA;

            /// int
            public static int FF_PROFILE_MPEG2_422;

            /// int
            public static int FF_PROFILE_MPEG2_HIGH;

            /// int
            public static int FF_PROFILE_MPEG2_SS;

            /// int
            public static int FF_PROFILE_MPEG2_SNR_SCALABLE;

            /// int
            public static int FF_PROFILE_MPEG2_MAIN;

            /// int
            public static int FF_PROFILE_MPEG2_SIMPLE;

            /// int
            public static int FF_PROFILE_H264_CONSTRAINED;

            /// int
            public static int FF_PROFILE_H264_INTRA;

            /// int
            public static int FF_PROFILE_H264_BASELINE;

            /// int
            public static int FF_PROFILE_H264_CONSTRAINED_BASELINE;

            /// int
            public static int FF_PROFILE_H264_MAIN;

            /// int
            public static int FF_PROFILE_H264_EXTENDED;

            /// int
            public static int FF_PROFILE_H264_HIGH;

            /// int
            public static int FF_PROFILE_H264_HIGH_10;

            /// int
            public static int FF_PROFILE_H264_HIGH_10_INTRA;

            /// int
            public static int FF_PROFILE_H264_HIGH_422;

            /// int
            public static int FF_PROFILE_H264_HIGH_422_INTRA;

            /// int
            public static int FF_PROFILE_H264_HIGH_444;

            /// int
            public static int FF_PROFILE_H264_HIGH_444_PREDICTIVE;

            /// int
            public static int FF_PROFILE_H264_HIGH_444_INTRA;

            /// int
            public static int FF_PROFILE_H264_CAVLC_444;

            /// int
            public static int FF_PROFILE_VC1_SIMPLE;

            /// int
            public static int FF_PROFILE_VC1_MAIN;

            /// int
            public static int FF_PROFILE_VC1_COMPLEX;

            /// int
            public static int FF_PROFILE_VC1_ADVANCED;

            /// int
            public static int FF_PROFILE_MPEG4_SIMPLE;

            /// int
            public static int FF_PROFILE_MPEG4_SIMPLE_SCALABLE;

            /// int
            public static int FF_PROFILE_MPEG4_CORE;

            /// int
            public static int FF_PROFILE_MPEG4_MAIN;

            /// int
            public static int FF_PROFILE_MPEG4_N_BIT;

            /// int
            public static int FF_PROFILE_MPEG4_SCALABLE_TEXTURE;

            /// int
            public static int FF_PROFILE_MPEG4_SIMPLE_FACE_ANIMATION;

            /// int
            public static int FF_PROFILE_MPEG4_BASIC_ANIMATED_TEXTURE;

            /// int
            public static int FF_PROFILE_MPEG4_HYBRID;

            /// int
            public static int FF_PROFILE_MPEG4_ADVANCED_REAL_TIME;

            /// int
            public static int FF_PROFILE_MPEG4_CORE_SCALABLE;

            /// int
            public static int FF_PROFILE_MPEG4_ADVANCED_CODING;

            /// int
            public static int FF_PROFILE_MPEG4_ADVANCED_CORE;

            /// int
            public static int FF_PROFILE_MPEG4_ADVANCED_SCALABLE_TEXTURE;

            /// int
            public static int FF_PROFILE_MPEG4_SIMPLE_STUDIO;

            /// int
            public static int FF_PROFILE_MPEG4_ADVANCED_SIMPLE;

            /// int
            public int level;

            /// int
            public static int FF_LEVEL_UNKNOWN;

            /// int
            public int lowres;

            /// int
            public int coded_width;

            /// int
            public int coded_height;

            /// int
            public int frame_skip_threshold;

            /// int
            public int frame_skip_factor;

            /// int
            public int frame_skip_exp;

            /// int
            public int frame_skip_cmp;

            /// float
            public float border_masking;

            /// int
            public int mb_lmin;

            /// int
            public int mb_lmax;

            /// int
            public int me_penalty_compensation;

            /// int
            public int skip_loop_filter;

            /// int
            public int skip_idct;

            /// int
            public int skip_frame;

            /// int
            public int bidir_refine;

            /// int
            public int brd_scale;

            /// float
            public float crf;

            /// int
            public int cqp;

            /// int
            public int keyint_min;

            /// int
            public int refs;

            /// int
            public int chromaoffset;

            /// int
            public int bframebias;

            /// int
            public int trellis;

            /// float
            public float complexityblur;

            /// int
            public int deblockalpha;

            /// int
            public int deblockbeta;

            /// int
            public int partitions;

            /// int
            public static int X264_PART_I4X4;

            /// int
            public static int X264_PART_I8X8;

            /// int
            public static int X264_PART_P8X8;

            /// int
            public static int X264_PART_P4X4;

            /// int
            public static int X264_PART_B8X8;

            /// int
            public int directpred;

            /// int
            public int cutoff;

            /// int
            public int scenechange_factor;

            /// int
            public int mv0_threshold;

            /// int
            public int b_sensitivity;

            /// int
            public int compression_level;

            /// int
            public static int FF_COMPRESSION_DEFAULT;

            /// int
            public int min_prediction_order;

            /// int
            public int max_prediction_order;

            /// int
            public int lpc_coeff_precision;

            /// int
            public int prediction_order_method;

            /// int
            public int min_partition_order;

            /// int
            public int max_partition_order;

            /// int64_t
            public long timecode_frame_start;

            /// int
            public int request_channels;

            /// float
            public float drc_scale;

            /// int64_t
            public long reordered_opaque;

            /// int
            public int bits_per_raw_sample;

            /// uint64_t
            public long channel_layout;

            /// uint64_t
            public long request_channel_layout;

            /// float
            public float rc_max_available_vbv_use;

            /// float
            public float rc_min_vbv_overflow_use;

            /// struct AVHWAccel*
            public System.IntPtr hwaccel;

            /// int
            public int ticks_per_frame;

            /// void*
            public System.IntPtr hwaccel_context;

            /// int
            public int color_primaries;

            /// int
            public int color_trc;

            /// AVColorSpace->AVColorSpace
            /// enum AVColorSpace->AVColorSpace
            public int colorspace;

            /// int
            public int color_range;

            /// int
            public int chroma_sample_location;

            /// int (*)(struct AVCodecContext*, int (*)(struct AVCodecContext*, void*, int, int), void**, int*, int, int)
            public System.IntPtr execute2;

            /// int
            public int weighted_p_pred;

            /// int
            public int aq_mode;

            /// float
            public float aq_strength;

            /// float
            public float psy_rd;

            /// float
            public float psy_trellis;

            /// int
            public int rc_lookahead;

            /// float
            public float crf_max;

            /// int
            public int log_level_offset;

            /// int
            public int lpc_type;

            /// int
            public int lpc_passes;

            /// int
            public int slices;

            /// uint8_t*
            public System.IntPtr subtitle_header;

            /// int
            public int subtitle_header_size;

            /// AVPacket*
            public System.IntPtr pkt;

            /// int
            public int is_copy;

            /// int
            public int thread_type;

            /// int
            public static int FF_THREAD_FRAME;

            /// int
            public static int FF_THREAD_SLICE;

            /// int
            public int active_thread_type;

            /// int
            public int thread_safe_callbacks;

            /// int64_t
            public long vbv_delay;

            /// AVAudioServiceType->AVAudioServiceType
            /// enum AVAudioServiceType->AVAudioServiceType
            public int audio_service_type;

            /// AVSampleFormat->AVSampleFormat
            /// enum AVSampleFormat->AVSampleFormat
            public int request_sample_fmt;

            /// int64_t
            public long pts_correction_num_faulty_pts;

            /// int64_t
            public long pts_correction_num_faulty_dts;

            /// int64_t
            public long pts_correction_last_pts;

            /// int64_t
            public long pts_correction_last_dts;
        }
        /// <summary>
        /// One decoded or source picture. data and linesize hold up to four planes. A plane's
        /// linesize is its stride in bytes and can be larger than the visible width, so row y of a
        /// plane starts at data[i] + y * linesize[i]. The ByValArray fields are null in a
        /// default-constructed struct and are filled only when the struct is marshalled from native
        /// memory.
        /// </summary>
        [StructLayout(LayoutKind.Sequential, Pack = 8)]
        public struct AVFrame
        {

            /// uint8_t*[4]
            [MarshalAs(UnmanagedType.ByValArray, SizeConst = 4)]
            public System.IntPtr[] data;

            /// int[4]
            [MarshalAs(UnmanagedType.ByValArray, SizeConst = 4)]
            public int[] linesize;

            /// uint8_t*[4]
            [MarshalAs(UnmanagedType.ByValArray, SizeConst = 4)]
            public System.IntPtr[] @base;

            /// int
            public int key_frame;

            /// int
            public int pict_type;

            /// int64_t
            public long pts;

            /// int
            public int coded_picture_number;

            /// int
            public int display_picture_number;

            /// int
            public int quality;

            /// int
            public int age;

            /// int
            public int reference;

            /// int8_t*
            public System.IntPtr qscale_table;

            /// int
            public int qstride;

            /// uint8_t*
            public System.IntPtr mbskip_table;

            /// int16_t*[2]
            [MarshalAs(UnmanagedType.ByValArray, SizeConst = 2)]
            public System.IntPtr[] motion_val;

            /// uint32_t*
            public System.IntPtr mb_type;

            /// int8_t
            public sbyte motion_subsample_log2;

            /// void*
            public System.IntPtr opaque;

            /// uint64_t[4]
            [MarshalAs(UnmanagedType.ByValArray, SizeConst = 4)]
            public long[] error;

            /// int
            public int type;

            /// int
            public int repeat_pict;

            /// int
            public int qscale_type;

            /// int
            public int interlaced_frame;

            /// int
            public int top_field_first;

            /// AVPanScan*
            public System.IntPtr pan_scan;

            /// int
            public int palette_has_changed;

            /// int
            public int buffer_hints;

            /// short*
            public System.IntPtr dct_coeff;

            /// int8_t*[2]
            [MarshalAs(UnmanagedType.ByValArray, SizeConst = 2)]
            public System.IntPtr[] ref_index;

            /// int64_t
            public long reordered_opaque;

            /// void*
            public System.IntPtr hwaccel_picture_private;

            /// int64_t
            public long pkt_pts;

            /// int64_t
            public long pkt_dts;

            /// void*
            public System.IntPtr owner;

            /// void*
            public System.IntPtr thread_opaque;

            /// int64_t
            public long best_effort_timestamp;

            /// int64_t
            public long pkt_pos;

            /// AVRational
            public AVCodec_.AVRational sample_aspect_ratio;

            /// int
            public int width;

            /// int
            public int height;

            /// int
            public int format;
        }
        /// <summary>
        /// The class descriptor the library uses for logging and options. All pointers point into
        /// native memory and stay owned by the library.
        /// </summary>
        [StructLayout(LayoutKind.Sequential, Pack = 8)]
        public struct AVClass
        {

            /// char*
            public System.IntPtr class_name;

            /// char* (*)(void*)
            public System.IntPtr item_name;

            /// struct AVOption*
            public System.IntPtr option;

            /// int
            public int version;

            /// int
            public int log_level_offset_offset;

            /// int
            public int parent_log_context_offset;

            /// void* (*)(void*, const char*, int, const struct AVOption*, const char*)
            public System.IntPtr opt_find;
        }
        /// <summary>
        /// position holds three coordinate pairs in six shorts. The array length must stay 6 to
        /// keep the layout the same size.
        /// </summary>
        [StructLayout(LayoutKind.Sequential, Pack = 8)]
        public struct AVPanScan
        {

            /// int
            public int id;

            /// int
            public int width;

            /// int
            public int height;

            /// int16_t[6]
            [MarshalAs(UnmanagedType.ByValArray, SizeConst = 6)]
            public short[] position;
        }
        /// <summary>
        /// The descriptor of one codec, as returned by the find-decoder and find-encoder calls. The
        /// function-pointer fields are native entry points and are kept only as addresses. next
        /// links to the following registered codec, so the list can be walked with av_codec_next
        /// until it returns zero.
        /// </summary>
        [StructLayout(LayoutKind.Sequential, Pack = 8)]
        public struct AVCodec
        {

            /// char*
            public System.IntPtr name;

            /// AVMediaType->AVMediaType
            /// enum AVMediaType->AVMediaType
            public int type;

            /// CodecID->AVCodecID
            /// enum AVCodecID->AVCodecID
            public int id;

            /// int
            public int priv_data_size;

            /// int (*)(struct AVCodecContext*)
            public System.IntPtr init;

            /// int (*)(struct AVCodecContext*, uint8_t*, int, void*)
            public System.IntPtr encode;

            /// int (*)(struct AVCodecContext*)
            public System.IntPtr close;

            /// int (*)(struct AVCodecContext*, void*, int*, struct AVPacket*)
            public System.IntPtr decode;

            /// int
            public int capabilities;

            /// struct AVCodec*
            public System.IntPtr next;

            /// void (*)(struct AVCodecContext*)
            public System.IntPtr flush;

            /// AVRational*
            public System.IntPtr supported_framerates;

            /// PixelFormat*
            /// enum AVPixelFormat*
            public System.IntPtr pix_fmts;

            /// char*
            public System.IntPtr long_name;

            /// int*
            public System.IntPtr supported_samplerates;

            /// AVSampleFormat*
            public System.IntPtr sample_fmts;

            /// uint64_t*
            public System.IntPtr channel_layouts;

            /// uint8_t
            public sbyte max_lowres;

            /// AVClass*
            public System.IntPtr priv_class;

            /// AVProfile*
            public System.IntPtr profiles;

            /// int (*)(struct AVCodecContext*)
            public System.IntPtr init_thread_copy;

            /// int (*)(struct AVCodecContext*, struct AVCodecContext*)
            public System.IntPtr update_thread_context;

            /// void (*)(struct AVCodecContext*)
            public System.IntPtr defaults;
        }
        /// <summary>
        /// An entry in a codec's profile list. name points to native text owned by the library.
        /// </summary>
        [StructLayout(LayoutKind.Sequential, Pack = 8)]
        public struct AVProfile
        {

            /// int
            public int profile;

            /// char*
            public System.IntPtr name;
        }
        /// <summary>
        /// The only value declared here is the palette kind, 0. Other side-data kinds arrive as
        /// plain ints and do not match a named member.
        /// </summary>
        public enum AVPacketSideDataType : int
        {
            AV_PKT_DATA_PALETTE = 0
        }
        /// <summary>
        /// A single side-data item attached to a packet. data and size describe a native buffer
        /// owned by the packet.
        /// </summary>
        [StructLayout(LayoutKind.Sequential, Pack = 8)]
        public struct AVPacket_side_dataType
        {

            /// void*
            public System.IntPtr data;

            /// int
            public int size;

            /// AVPacketSideDataType->AVPacketSideDataType
            /// enum AVPacketSideDataType->AVPacketSideDataType
            public int type;
        }
        /// <summary>
        /// A compressed packet. pts and dts are counted in the stream's time base. For example,
        /// with a time base of 1/90000, a pts of 90000 is one second. data points to native memory
        /// whose lifetime is tied to the packet's free and destruct functions, not to this managed
        /// copy.
        /// </summary>
        [StructLayout(LayoutKind.Sequential, Pack = 8)]
        public struct AVPacket
        {

            /// int64_t
            public long pts;

            /// int64_t
            public long dts;

            /// uint8_t*
            public System.IntPtr data;

            /// int
            public int size;

            /// int
            public int stream_index;

            /// int
            public int flags;

            /// AVPacket_side_dataType*
            public System.IntPtr side_data;

            /// int
            public int side_data_elems;

            /// int
            public int duration;

            /// void (*)(struct AVPacket*)
            public System.IntPtr destruct;

            /// void*
            public System.IntPtr priv;

            /// int64_t
            public long pos;

            /// int64_t
            public long convergence_duration;
        }
        /// <summary>
        /// The palette holds 256 four-byte entries, which is 1024 bytes inline. SizeConst must stay
        /// 256 for the layout to match.
        /// </summary>
        [StructLayout(LayoutKind.Sequential, Pack = 8)]
        public struct AVPaletteControl
        {

            /// int
            public int palette_changed;

            /// unsigned int[256]
            [MarshalAs(UnmanagedType.ByValArray, SizeConst = 256)]
            public int[] palette;
        }
        /// <summary>
        /// The same four-plane layout as the first two fields of AVFrame, so the same stride rule
        /// applies.
        /// </summary>
        [StructLayout(LayoutKind.Sequential, Pack = 8)]
        public struct AVPicture
        {

            /// uint8_t*[4]
            [MarshalAs(UnmanagedType.ByValArray, SizeConst = 4)]
            public System.IntPtr[] data;

            /// int[4]
            [MarshalAs(UnmanagedType.ByValArray, SizeConst = 4)]
            public int[] linesize;
        }
        /// <summary>
        /// pict is embedded by value, not held through a pointer, so its size adds directly to
        /// every later field's offset.
        /// </summary>
        [StructLayout(LayoutKind.Sequential, Pack = 8)]
        public struct AVSubtitleRect
        {

            /// int
            public int x;

            /// int
            public int y;

            /// int
            public int w;

            /// int
            public int h;

            /// int
            public int nb_colors;

            /// AVPicture->AVPicture
            public AVCodec_.AVPicture pict;

            /// AVSubtitleType->AVSubtitleType
            /// enum AVSubtitleType->AVSubtitleType
            public int type;

            /// char*
            public System.IntPtr text;

            /// char*
            public System.IntPtr ass;
        }
        /// <summary>
        /// rects points to an array of num_rects pointers, one per AVSubtitleRect, and each entry
        /// must be dereferenced separately. Only the native subtitle free function releases them.
        /// </summary>
        [StructLayout(LayoutKind.Sequential, Pack = 8)]
        public struct AVSubtitle
        {

            /// uint16_t
            public short format;

            /// uint32_t
            public int start_display_time;

            /// uint32_t
            public int end_display_time;

            /// unsigned int
            public int num_rects;

            /// AVSubtitleRect**
            public System.IntPtr rects;

            /// int64_t
            public long pts;
        }
        /// <summary>
        /// The four-element int64 arrays are inline ring slots. Their SizeConst values set the
        /// offsets of every field after them.
        /// </summary>
        [StructLayout(LayoutKind.Sequential, Pack = 8)]
        public struct AVCodecParserContext
        {

            /// void*
            public System.IntPtr priv_data;

            /// struct AVCodecParser*
            public System.IntPtr parser;

            /// int64_t
            public long frame_offset;

            /// int64_t
            public long cur_offset;

            /// int64_t
            public long next_frame_offset;

            /// int
            public int pict_type;

            /// int
            public int repeat_pict;

            /// int64_t
            public long pts;

            /// int64_t
            public long dts;

            /// int64_t
            public long last_pts;

            /// int64_t
            public long last_dts;

            /// int
            public int fetch_timestamp;

            /// int
            public int AV_PARSER_PTS_NB;

            /// int
            public int cur_frame_start_index;

            /// int64_t[4]
            [MarshalAs(UnmanagedType.ByValArray, SizeConst = 4)]
            public long[] cur_frame_offset;

            /// int64_t[4]
            [MarshalAs(UnmanagedType.ByValArray, SizeConst = 4)]
            public long[] cur_frame_pts;

            /// int64_t[4]
            [MarshalAs(UnmanagedType.ByValArray, SizeConst = 4)]
            public long[] cur_frame_dts;

            /// int
            public int flags;

            /// int
            public int PARSER_FLAG_COMPLETE_FRAMES;

            /// int
            public int PARSER_FLAG_ONCE;

            /// int
            public int PARSER_FLAG_FETCHED_OFFSET;

            /// int64_t
            public long offset;

            /// int64_t[4]
            [MarshalAs(UnmanagedType.ByValArray, SizeConst = 4)]
            public long[] cur_frame_end;

            /// int
            public int key_frame;

            /// int64_t
            public long convergence_duration;

            /// int
            public int dts_sync_point;

            /// int
            public int dts_ref_dts_delta;

            /// int
            public int pts_dts_delta;

            /// int64_t[4]
            [MarshalAs(UnmanagedType.ByValArray, SizeConst = 4)]
            public long[] cur_frame_pos;

            /// int64_t
            public long pos;

            /// int64_t
            public long last_pos;
        }
        /// <summary>
        /// codec_ids holds up to five codec IDs inline. The array length must stay 5 to keep the
        /// later pointer offsets right.
        /// </summary>
        [StructLayout(LayoutKind.Sequential, Pack = 8)]
        public struct AVCodecParser
        {

            /// int[5]
            [MarshalAs(UnmanagedType.ByValArray, SizeConst = 5)]
            public int[] codec_ids;

            /// int
            public int priv_data_size;

            /// int (*)(struct AVCodecParserContext*)
            public System.IntPtr parser_init;

            /// int (*)(struct AVCodecParserContext*, struct AVCodecContext*, const uint8_t**, int*, const uint8_t*, int)
            public System.IntPtr parser_parse;

            /// void (*)(struct AVCodecParserContext*)
            public System.IntPtr parser_close;

            /// int (*)(struct AVCodecContext*, const uint8_t*, int)
            public System.IntPtr split;

            /// struct AVCodecParser*
            public System.IntPtr next;
        }
        /// <summary>
        /// A registered bitstream filter. next chains the registered filters and is walked with
        /// av_bitstream_filter_next.
        /// </summary>
        [StructLayout(LayoutKind.Sequential, Pack = 8)]
        public struct AVBitStreamFilter
        {

            /// char*
            public System.IntPtr name;

            /// int
            public int priv_data_size;

            /// int (*)(struct AVBitStreamFilterContext*, struct AVCodecContext*, const char*, uint8_t**, int*, const uint8_t*, int, int)
            public System.IntPtr filter;

            /// void (*)(struct AVBitStreamFilterContext*)
            public System.IntPtr close;

            /// struct AVBitStreamFilter*
            public System.IntPtr next;
        }
        /// <summary>
        /// The per-use state created by av_bitstream_filter_init and released by
        /// av_bitstream_filter_close.
        /// </summary>
        [StructLayout(LayoutKind.Sequential, Pack = 8)]
        public struct AVBitStreamFilterContext
        {

            /// void*
            public System.IntPtr priv_data;

            /// struct AVBitStreamFilter*
            public System.IntPtr filter;

            /// struct AVCodecParserContext*
            public System.IntPtr parser;

            /// struct AVBitStreamFilterContext*
            public System.IntPtr next;
        }
        /// <summary>
        /// next chains the registered hardware accelerators and is walked with av_hwaccel_next
        /// until it returns zero.
        /// </summary>
        [StructLayout(LayoutKind.Sequential, Pack = 8)]
        public struct AVHWAccel
        {

            /// char*
            public System.IntPtr name;

            /// AVMediaType->AVMediaType
            /// enum AVMediaType->AVMediaType
            public int type;

            /// CodecID->AVCodecID
            /// enum AVCodecID->AVCodecID
            public int id;

            /// PixelFormat->AVPixelFormat
            /// enum AVPixelFormat->AVPixelFormat
            public int pix_fmt;

            /// int
            public int capabilities;

            /// struct AVHWAccel*
            public System.IntPtr next;

            /// int (*)(AVCodecContext*, const uint8_t*, uint32_t)
            public System.IntPtr start_frame;

            /// int (*)(AVCodecContext*, const uint8_t*, uint32_t)
            public System.IntPtr decode_slice;

            /// int (*)(AVCodecContext*)
            public System.IntPtr end_frame;

            /// int
            public int priv_data_size;
        }
        /// <summary>
        /// A rate-control override that applies to the frame range from start_frame to end_frame.
        /// </summary>
        [StructLayout(LayoutKind.Sequential, Pack = 8)]
        public struct RcOverride
        {

            /// int
            public int start_frame;

            /// int
            public int end_frame;

            /// int
            public int qscale;

            /// float
            public float quality_factor;
        }


        /// <summary>
        /// The static constructor runs before any static member of this class is used, including
        /// every extern call, so the library is loaded and checked first. If Initialize throws, the
        /// runtime wraps the error in a TypeInitializationException, and the class stays unusable
        /// for the rest of the application domain.
        /// </summary>
        static AVCodec_()
        {
            Initialize();
        }


        /// <summary>
        /// Gets the License information
        /// </summary>
        public static string License
        {
            // Each read calls into the native library again. Nothing is cached.
            get
            {
                // The returned pointer refers to a string owned by the native library. It is
                // copied into a managed string and must not be freed.
                IntPtr p = avcodec_license();
                // The string is read as ANSI text, one byte per character, up to the first zero
                // byte.
                return Marshal.PtrToStringAnsi(p);
            }
        }

        /// <summary>
        /// Load the DLL
        /// </summary>
        public static bool Initialize()
        {
            // Repeat calls return at once and do not load the library again.
            if (_initialized)
                return _initialized;

            try
            {
                try
                {
                    // The library must be loaded here, before the License getter below calls
                    // avcodec_license through DllImport.
                    NativeLibLoader.LoadFromStandardPath(@"FFmpeg\" + AVCodec_DLL_NAME);
                    Log.Video.Info("AVCodec.Initialize: Loaded native dlls");
                    _initialized = true;
                }
                catch (Exception ex)
                {
                    // A load failure is wrapped so the log and the caller see one message, with
                    // the loader's exception kept as the inner exception.
                    throw new Exception("Failed to load native dlls", ex);
                }

                // make sure all uses of the DLL are to the LGPL version and not the GPL version
                var license = License;
                // The check is an ordinal, case-sensitive substring match on the string the
                // library reports. If the native call returns a null pointer, License is null and
                // this line throws, which the outer catch logs and rethrows like any other
                // failure.
                if (license.Contains("LGPL") == false)
                {
                    throw new Exception("Trying to use version that is not licensed under LGPL");
                }
            }
            catch (Exception ex)
            {
                // The error is logged here and then rethrown with "throw;" so the original stack
                // trace is kept. Callers still receive the exception.
                Log.Video.ErrorFormat("liblibavutil.Initialize: failed to initialize\n" + ex);
                throw;
            }

            // When this line is reached, both the load and the license check have succeeded.
            return _initialized;
        }




        /// Return Type: int
        ///s: ReSampleContext*
        ///output: short*
        ///input: short*
        ///nb_samples: int
        [DllImport(AVCodec_DLL_NAME, EntryPoint = "audio_resample", CallingConvention = CallingConvention.Cdecl, ExactSpelling = true, CharSet = CharSet.Unicode)]
        public static extern int audio_resample([In()] IntPtr s, [In()] IntPtr output, [In()] IntPtr input, [In()] int nb_samples);

        /// Return Type: void
        ///s: ReSampleContext*
        [DllImport(AVCodec_DLL_NAME, EntryPoint = "audio_resample_close", CallingConvention = CallingConvention.Cdecl, ExactSpelling = true, CharSet = CharSet.Unicode)]
        public static extern void audio_resample_close([In()] IntPtr s);

        /// Return Type: ReSampleContext*
        ///output_channels: int
        ///input_channels: int
        ///output_rate: int
        ///input_rate: int
        ///sample_fmt_out: AVSampleFormat->AVSampleFormat
        ///sample_fmt_in: AVSampleFormat->AVSampleFormat
        ///filter_length: int
        ///log2_phase_count: int
        ///linear: int
        ///cutoff: double
        [DllImport(AVCodec_DLL_NAME, EntryPoint = "av_audio_resample_init", CallingConvention = CallingConvention.Cdecl, ExactSpelling = true, CharSet = CharSet.Unicode)]
        public static extern System.IntPtr av_audio_resample_init([In()] int output_channels, [In()] int input_channels, [In()] int output_rate, [In()] int input_rate, [In()] libavutil.AVSampleFormat sample_fmt_out, [In()] libavutil.AVSampleFormat sample_fmt_in, [In()] int filter_length, [In()] int log2_phase_count, [In()] int linear, [In()] double cutoff);

        /// Return Type: void
        ///bsf: AVBitStreamFilterContext*
        [DllImport(AVCodec_DLL_NAME, EntryPoint = "av_bitstream_filter_close", CallingConvention = CallingConvention.Cdecl, ExactSpelling = true, CharSet = CharSet.Unicode)]
        public static extern void av_bitstream_filter_close([In()] IntPtr bsf);

        /// Return Type: int
        ///bsfc: AVBitStreamFilterContext*
        ///avctx: AVCodecContext*
        ///args: char*
        ///poutbuf: uint8_t**
        ///poutbuf_size: int*
        ///buf: uint8_t*
        ///buf_size: int
        ///keyframe: int
        [DllImport(AVCodec_DLL_NAME, EntryPoint = "av_bitstream_filter_filter", CallingConvention = CallingConvention.Cdecl, ExactSpelling = true, CharSet = CharSet.Unicode)]
        public static extern int av_bitstream_filter_filter([In()] IntPtr bsfc, [In()] IntPtr avctx, [In()] IntPtr args, [In()] IntPtr poutbuf, [In()] IntPtr poutbuf_size, [In()] IntPtr buf, [In()] int buf_size, [In()] int keyframe);

        /// Return Type: AVBitStreamFilter*
        ///name: char*
        [DllImport(AVCodec_DLL_NAME, EntryPoint = "av_bitstream_filter_init", CallingConvention = CallingConvention.Cdecl, ExactSpelling = true, CharSet = CharSet.Unicode)]
        public static extern System.IntPtr av_bitstream_filter_init([In()] IntPtr name);

        /// Return Type: AVBitStreamFilter*
        ///f: AVBitStreamFilter*
        [DllImport(AVCodec_DLL_NAME, EntryPoint = "av_bitstream_filter_next", CallingConvention = CallingConvention.Cdecl, ExactSpelling = true, CharSet = CharSet.Unicode)]
        public static extern System.IntPtr av_bitstream_filter_next([In()] IntPtr f);

        /// Return Type: AVCodec*
        ///c: AVCodec*
        [DllImport(AVCodec_DLL_NAME, EntryPoint = "av_codec_next", CallingConvention = CallingConvention.Cdecl, ExactSpelling = true, CharSet = CharSet.Unicode)]
        public static extern System.IntPtr av_codec_next([In()] IntPtr c);

        /// Return Type: void
        ///pkt: AVPacket*
        [DllImport(AVCodec_DLL_NAME, EntryPoint = "av_destruct_packet", CallingConvention = CallingConvention.Cdecl, ExactSpelling = true, CharSet = CharSet.Unicode)]
        public static extern void av_destruct_packet([In()] IntPtr pkt);

        /// Return Type: void
        ///pkt: AVPacket*
        [DllImport(AVCodec_DLL_NAME, EntryPoint = "av_destruct_packet_nofree", CallingConvention = CallingConvention.Cdecl, ExactSpelling = true, CharSet = CharSet.Unicode)]
        public static extern void av_destruct_packet_nofree([In()] IntPtr pkt);

        /// Return Type: int
        ///pkt: AVPacket*
        [DllImport(AVCodec_DLL_NAME, EntryPoint = "av_dup_packet", CallingConvention = CallingConvention.Cdecl, ExactSpelling = true, CharSet = CharSet.Unicode)]
        public static extern int av_dup_packet([In()] IntPtr pkt);

        /// Return Type: void
        ///ptr: void*
        ///size: uint*
        ///min_size: unsigned int
        [DllImport(AVCodec_DLL_NAME, EntryPoint = "av_fast_malloc", CallingConvention = CallingConvention.Cdecl, ExactSpelling = true, CharSet = CharSet.Unicode)]
        public static extern void av_fast_malloc([In()] IntPtr ptr, [In()] IntPtr size, [In()] System.UIntPtr min_size);

        /// Return Type: void*
        ///ptr: void*
        ///size: uint*
        ///min_size: unsigned int
        [DllImport(AVCodec_DLL_NAME, EntryPoint = "av_fast_realloc", CallingConvention = CallingConvention.Cdecl, ExactSpelling = true, CharSet = CharSet.Unicode)]
        public static extern System.IntPtr av_fast_realloc([In()] IntPtr ptr, [In()] IntPtr size, [In()] System.UIntPtr min_size);

        /// <summary>
        /// Releases the packet's data buffer. Pass the address of a native AVPacket, not a
        /// marshalled copy, or the native side never sees the change.
        /// </summary>
        [DllImport(AVCodec_DLL_NAME, EntryPoint = "av_free_packet", CallingConvention = CallingConvention.Cdecl, ExactSpelling = true, CharSet = CharSet.Unicode)]
        public static extern void av_free_packet([In()] IntPtr pkt);

        /// <summary>
        /// Takes a codec ID and returns bits per sample for that codec.
        /// </summary>
        [DllImport(AVCodec_DLL_NAME, EntryPoint = "av_get_bits_per_sample", CallingConvention = CallingConvention.Cdecl, ExactSpelling = true, CharSet = CharSet.Unicode)]
        public static extern int av_get_bits_per_sample([In()] CodecID codec_id);

        /// Return Type: int
        ///sample_fmt: AVSampleFormat->AVSampleFormat
        [DllImport(AVCodec_DLL_NAME, EntryPoint = "av_get_bits_per_sample_format", CallingConvention = CallingConvention.Cdecl, ExactSpelling = true, CharSet = CharSet.Unicode)]
        public static extern int av_get_bits_per_sample_format([In()] libavutil.AVSampleFormat sample_fmt);

        /// Return Type: size_t->unsigned int
        ///buf: char*
        ///buf_size: size_t->unsigned int
        ///codec_tag: unsigned int
        [DllImport(AVCodec_DLL_NAME, EntryPoint = "av_get_codec_tag_string", CallingConvention = CallingConvention.Cdecl, ExactSpelling = true, CharSet = CharSet.Unicode)]
        public static extern System.UIntPtr av_get_codec_tag_string([In()] IntPtr buf, [In()] System.UIntPtr buf_size, [In()] int codec_tag);

        /// Return Type: char
        ///pict_type: int
        [DllImport(AVCodec_DLL_NAME, EntryPoint = "av_get_pict_type_char", CallingConvention = CallingConvention.Cdecl, ExactSpelling = true, CharSet = CharSet.Unicode)]
        public static extern byte av_get_pict_type_char([In()] int pict_type);

        /// Return Type: char*
        ///codec: AVCodec*
        ///profile: int
        [DllImport(AVCodec_DLL_NAME, EntryPoint = "av_get_profile_name", CallingConvention = CallingConvention.Cdecl, ExactSpelling = true, CharSet = CharSet.Unicode)]
        public static extern System.IntPtr av_get_profile_name([In()] IntPtr codec, [In()] int profile);

        /// Return Type: int
        ///pkt: AVPacket*
        ///grow_by: int
        [DllImport(AVCodec_DLL_NAME, EntryPoint = "av_grow_packet", CallingConvention = CallingConvention.Cdecl, ExactSpelling = true, CharSet = CharSet.Unicode)]
        public static extern int av_grow_packet([In()] IntPtr pkt, [In()] int grow_by);

        /// Return Type: AVHWAccel*
        ///hwaccel: AVHWAccel*
        [DllImport(AVCodec_DLL_NAME, EntryPoint = "av_hwaccel_next", CallingConvention = CallingConvention.Cdecl, ExactSpelling = true, CharSet = CharSet.Unicode)]
        public static extern System.IntPtr av_hwaccel_next([In()] IntPtr hwaccel);

        /// Return Type: void
        ///pkt: AVPacket*
        [DllImport(AVCodec_DLL_NAME, EntryPoint = "av_init_packet", CallingConvention = CallingConvention.Cdecl, ExactSpelling = true, CharSet = CharSet.Unicode)]
        public static extern void av_init_packet([In()] IntPtr pkt);

        /// Return Type: int
        ///cb: int (*)(void)
        [DllImport(AVCodec_DLL_NAME, EntryPoint = "av_lockmgr_register", CallingConvention = CallingConvention.Cdecl, ExactSpelling = true, CharSet = CharSet.Unicode)]
        public static extern int av_lockmgr_register([In()] IntPtr cb);

        /// Return Type: void
        ///avc: void*
        ///msg: char*
        ///parameter3: int
        [DllImport(AVCodec_DLL_NAME, EntryPoint = "av_log_ask_for_sample", CallingConvention = CallingConvention.Cdecl, ExactSpelling = true, CharSet = CharSet.Unicode)]
        public static extern void av_log_ask_for_sample([In()] IntPtr avc, [In()] IntPtr msg, [In()] int parameter3);

        /// Return Type: void
        ///avc: void*
        ///feature: char*
        ///want_sample: int
        [DllImport(AVCodec_DLL_NAME, EntryPoint = "av_log_missing_feature", CallingConvention = CallingConvention.Cdecl, ExactSpelling = true, CharSet = CharSet.Unicode)]
        public static extern void av_log_missing_feature([In()] IntPtr avc, [In()] IntPtr feature, [In()] int want_sample);

        /// Return Type: int
        ///pkt: AVPacket*
        ///size: int
        [DllImport(AVCodec_DLL_NAME, EntryPoint = "av_new_packet", CallingConvention = CallingConvention.Cdecl, ExactSpelling = true, CharSet = CharSet.Unicode)]
        public static extern int av_new_packet([In()] IntPtr pkt, [In()] int size);

        /// Return Type: uint8_t*
        ///pkt: AVPacket*
        ///type: AVPacketSideDataType->AVPacketSideDataType
        ///size: int*
        [DllImport(AVCodec_DLL_NAME, EntryPoint = "av_packet_get_side_data", CallingConvention = CallingConvention.Cdecl, ExactSpelling = true, CharSet = CharSet.Unicode)]
        public static extern System.IntPtr av_packet_get_side_data([In()] IntPtr pkt, [In()] AVPacketSideDataType type, [In()] IntPtr size);

        /// Return Type: int
        ///pkt: AVPacket*
        [DllImport(AVCodec_DLL_NAME, EntryPoint = "av_packet_merge_side_data", CallingConvention = CallingConvention.Cdecl, ExactSpelling = true, CharSet = CharSet.Unicode)]
        public static extern int av_packet_merge_side_data([In()] IntPtr pkt);

        /// Return Type: uint8_t*
        ///pkt: AVPacket*
        ///type: AVPacketSideDataType->AVPacketSideDataType
        ///size: int
        [DllImport(AVCodec_DLL_NAME, EntryPoint = "av_packet_new_side_data", CallingConvention = CallingConvention.Cdecl, ExactSpelling = true, CharSet = CharSet.Unicode)]
        public static extern System.IntPtr av_packet_new_side_data([In()] IntPtr pkt, [In()] AVPacketSideDataType type, [In()] int size);

        /// Return Type: int
        ///pkt: AVPacket*
        [DllImport(AVCodec_DLL_NAME, EntryPoint = "av_packet_split_side_data", CallingConvention = CallingConvention.Cdecl, ExactSpelling = true, CharSet = CharSet.Unicode)]
        public static extern int av_packet_split_side_data([In()] IntPtr pkt);

        /// Return Type: int
        ///s: AVCodecParserContext*
        ///avctx: AVCodecContext*
        ///poutbuf: uint8_t**
        ///poutbuf_size: int*
        ///buf: uint8_t*
        ///buf_size: int
        ///keyframe: int
        [DllImport(AVCodec_DLL_NAME, EntryPoint = "av_parser_change", CallingConvention = CallingConvention.Cdecl, ExactSpelling = true, CharSet = CharSet.Unicode)]
        public static extern int av_parser_change([In()] IntPtr s, [In()] IntPtr avctx, [In()] IntPtr poutbuf, [In()] IntPtr poutbuf_size, [In()] IntPtr buf, [In()] int buf_size, [In()] int keyframe);

        /// Return Type: void
        ///s: AVCodecParserContext*
        [DllImport(AVCodec_DLL_NAME, EntryPoint = "av_parser_close", CallingConvention = CallingConvention.Cdecl, ExactSpelling = true, CharSet = CharSet.Unicode)]
        public static extern void av_parser_close([In()] IntPtr s);

        /// Return Type: AVCodecParserContext*
        ///codec_id: int
        [DllImport(AVCodec_DLL_NAME, EntryPoint = "av_parser_init", CallingConvention = CallingConvention.Cdecl, ExactSpelling = true, CharSet = CharSet.Unicode)]
        public static extern System.IntPtr av_parser_init([In()] int codec_id);

        /// Return Type: AVCodecParser*
        ///c: AVCodecParser*
        [DllImport(AVCodec_DLL_NAME, EntryPoint = "av_parser_next", CallingConvention = CallingConvention.Cdecl, ExactSpelling = true, CharSet = CharSet.Unicode)]
        public static extern System.IntPtr av_parser_next([In()] IntPtr c);

        /// Return Type: int
        ///s: AVCodecParserContext*
        ///avctx: AVCodecContext*
        ///poutbuf: uint8_t**
        ///poutbuf_size: int*
        ///buf: uint8_t*
        ///buf_size: int
        ///pts: int64_t->int64_t
        ///dts: int64_t->int64_t
        ///pos: int64_t->int64_t
        [DllImport(AVCodec_DLL_NAME, EntryPoint = "av_parser_parse2", CallingConvention = CallingConvention.Cdecl, ExactSpelling = true, CharSet = CharSet.Unicode)]
        public static extern int av_parser_parse2([In()] IntPtr s, [In()] IntPtr avctx, [In()] IntPtr poutbuf, [In()] IntPtr poutbuf_size, [In()] IntPtr buf, [In()] int buf_size, [In()] long pts, [In()] long dts, [In()] long pos);

        /// Return Type: void
        ///dst: AVPicture*
        ///src: AVPicture*
        ///pix_fmt: PixelFormat->AVPixelFormat
        ///width: int
        ///height: int
        [DllImport(AVCodec_DLL_NAME, EntryPoint = "av_picture_copy", CallingConvention = CallingConvention.Cdecl, ExactSpelling = true, CharSet = CharSet.Unicode)]
        public static extern void av_picture_copy([In()] IntPtr dst, [In()] IntPtr src, [In()] libavutil.PixelFormat pix_fmt, [In()] int width, [In()] int height);

        /// Return Type: int
        ///dst: AVPicture*
        ///src: AVPicture*
        ///pix_fmt: PixelFormat->AVPixelFormat
        ///top_band: int
        ///left_band: int
        [DllImport(AVCodec_DLL_NAME, EntryPoint = "av_picture_crop", CallingConvention = CallingConvention.Cdecl, ExactSpelling = true, CharSet = CharSet.Unicode)]
        public static extern int av_picture_crop([In()] IntPtr dst, [In()] IntPtr src, [In()] libavutil.PixelFormat pix_fmt, [In()] int top_band, [In()] int left_band);

        /// Return Type: int
        ///dst: AVPicture*
        ///src: AVPicture*
        ///height: int
        ///width: int
        ///pix_fmt: PixelFormat->AVPixelFormat
        ///padtop: int
        ///padbottom: int
        ///padleft: int
        ///padright: int
        ///color: int*
        [DllImport(AVCodec_DLL_NAME, EntryPoint = "av_picture_pad", CallingConvention = CallingConvention.Cdecl, ExactSpelling = true, CharSet = CharSet.Unicode)]
        public static extern int av_picture_pad([In()] IntPtr dst, [In()] IntPtr src, [In()] int height, [In()] int width, [In()] libavutil.PixelFormat pix_fmt, [In()] int padtop, [In()] int padbottom, [In()] int padleft, [In()] int padright, [In()] IntPtr color);

        /// Return Type: void
        ///bsf: AVBitStreamFilter*
        [DllImport(AVCodec_DLL_NAME, EntryPoint = "av_register_bitstream_filter", CallingConvention = CallingConvention.Cdecl, ExactSpelling = true, CharSet = CharSet.Unicode)]
        public static extern void av_register_bitstream_filter([In()] IntPtr bsf);

        /// Return Type: void
        ///parser: AVCodecParser*
        [DllImport(AVCodec_DLL_NAME, EntryPoint = "av_register_codec_parser", CallingConvention = CallingConvention.Cdecl, ExactSpelling = true, CharSet = CharSet.Unicode)]
        public static extern void av_register_codec_parser([In()] IntPtr parser);

        /// Return Type: void
        ///hwaccel: AVHWAccel*
        [DllImport(AVCodec_DLL_NAME, EntryPoint = "av_register_hwaccel", CallingConvention = CallingConvention.Cdecl, ExactSpelling = true, CharSet = CharSet.Unicode)]
        public static extern void av_register_hwaccel([In()] IntPtr hwaccel);

        /// Return Type: int
        ///c: ReSampleContext*
        ///dst: void*
        ///src: void*
        ///consumed: int*
        ///src_size: int
        ///dst_size: int
        ///update_ctx: int
        [DllImport(AVCodec_DLL_NAME, EntryPoint = "av_resample", CallingConvention = CallingConvention.Cdecl, ExactSpelling = true, CharSet = CharSet.Unicode)]
        public static extern int av_resample([In()] IntPtr c, [In()] IntPtr dst, [In()] IntPtr src, [In()] IntPtr consumed, [In()] int src_size, [In()] int dst_size, [In()] int update_ctx);

        /// Return Type: void
        ///c: ReSampleContext*
        [DllImport(AVCodec_DLL_NAME, EntryPoint = "av_resample_close", CallingConvention = CallingConvention.Cdecl, ExactSpelling = true, CharSet = CharSet.Unicode)]
        public static extern void av_resample_close([In()] IntPtr c);

        /// Return Type: void
        ///c: ReSampleContext*
        ///sample_delta: int
        ///compensation_distance: int
        [DllImport(AVCodec_DLL_NAME, EntryPoint = "av_resample_compensate", CallingConvention = CallingConvention.Cdecl, ExactSpelling = true, CharSet = CharSet.Unicode)]
        public static extern void av_resample_compensate([In()] IntPtr c, [In()] int sample_delta, [In()] int compensation_distance);

        /// Return Type: ReSampleContext*
        ///out_rate: int
        ///in_rate: int
        ///filter_length: int
        ///log2_phase_count: int
        ///linear: int
        ///cutoff: double
        [DllImport(AVCodec_DLL_NAME, EntryPoint = "av_resample_init", CallingConvention = CallingConvention.Cdecl, ExactSpelling = true, CharSet = CharSet.Unicode)]
        public static extern System.IntPtr av_resample_init([In()] int out_rate, [In()] int in_rate, [In()] int filter_length, [In()] int log2_phase_count, [In()] int linear, [In()] double cutoff);

        /// Return Type: void
        ///pkt: AVPacket*
        ///size: int
        [DllImport(AVCodec_DLL_NAME, EntryPoint = "av_shrink_packet", CallingConvention = CallingConvention.Cdecl, ExactSpelling = true, CharSet = CharSet.Unicode)]
        public static extern void av_shrink_packet([In()] IntPtr pkt, [In()] int size);

        /// Return Type: int
        ///s: PutBitContext*
        ///v: int
        [DllImport(AVCodec_DLL_NAME, EntryPoint = "av_xiphlacing", CallingConvention = CallingConvention.Cdecl, ExactSpelling = true, CharSet = CharSet.Unicode)]
        public static extern int av_xiphlacing([In()] IntPtr s, [In()] int v);

        /// Return Type: void
        ///s: AVCodecContext*
        ///width: int*
        ///height: int*
        [DllImport(AVCodec_DLL_NAME, EntryPoint = "avcodec_align_dimensions", CallingConvention = CallingConvention.Cdecl, ExactSpelling = true, CharSet = CharSet.Unicode)]
        public static extern void avcodec_align_dimensions([In()] IntPtr s, [In()] IntPtr width, [In()] IntPtr height);

        /// Return Type: void
        ///s: AVCodecContext*
        ///width: int*
        ///height: int*
        ///linesize_align: int*
        [DllImport(AVCodec_DLL_NAME, EntryPoint = "avcodec_align_dimensions2", CallingConvention = CallingConvention.Cdecl, ExactSpelling = true, CharSet = CharSet.Unicode)]
        public static extern void avcodec_align_dimensions2([In()] IntPtr s, [In()] IntPtr width, [In()] IntPtr height, [In()] IntPtr linesize_align);

        /// Return Type: AVCodecContext*
        [DllImport(AVCodec_DLL_NAME, EntryPoint = "avcodec_alloc_context", CallingConvention = CallingConvention.Cdecl, ExactSpelling = true, CharSet = CharSet.Unicode)]
        public static extern System.IntPtr avcodec_alloc_context();

        /// Return Type: AVCodecContext*
        ///parameter1: AVMediaType->AVMediaType
        [DllImport(AVCodec_DLL_NAME, EntryPoint = "avcodec_alloc_context2", CallingConvention = CallingConvention.Cdecl, ExactSpelling = true, CharSet = CharSet.Unicode)]
        public static extern System.IntPtr avcodec_alloc_context2([In()] libavutil.AVMediaType parameter1);

        /// Return Type: AVCodecContext*
        ///codec: AVCodec*
        [DllImport(AVCodec_DLL_NAME, EntryPoint = "avcodec_alloc_context3", CallingConvention = CallingConvention.Cdecl, ExactSpelling = true, CharSet = CharSet.Unicode)]
        public static extern System.IntPtr avcodec_alloc_context3([In()] IntPtr codec);

        /// Return Type: AVFrame*
        [DllImport(AVCodec_DLL_NAME, EntryPoint = "avcodec_alloc_frame", CallingConvention = CallingConvention.Cdecl, ExactSpelling = true, CharSet = CharSet.Unicode)]
        public static extern System.IntPtr avcodec_alloc_frame();

        /// Return Type: int
        ///avctx: AVCodecContext*
        [DllImport(AVCodec_DLL_NAME, EntryPoint = "avcodec_close", CallingConvention = CallingConvention.Cdecl, ExactSpelling = true, CharSet = CharSet.Unicode)]
        public static extern int avcodec_close([In()] IntPtr avctx);

        /// Return Type: char*
        [DllImport(AVCodec_DLL_NAME, EntryPoint = "avcodec_configuration", CallingConvention = CallingConvention.Cdecl, ExactSpelling = true, CharSet = CharSet.Unicode)]
        public static extern System.IntPtr avcodec_configuration();

        /// Return Type: int
        ///dest: AVCodecContext*
        ///src: AVCodecContext*
        [DllImport(AVCodec_DLL_NAME, EntryPoint = "avcodec_copy_context", CallingConvention = CallingConvention.Cdecl, ExactSpelling = true, CharSet = CharSet.Unicode)]
        public static extern int avcodec_copy_context([In()] IntPtr dest, [In()] IntPtr src);

        /// Return Type: int
        ///avctx: AVCodecContext*
        ///samples: int16_t*
        ///frame_size_ptr: int*
        ///avpkt: AVPacket*
        [DllImport(AVCodec_DLL_NAME, EntryPoint = "avcodec_decode_audio3", CallingConvention = CallingConvention.Cdecl, ExactSpelling = true, CharSet = CharSet.Unicode)]
        public static extern int avcodec_decode_audio3([In()] IntPtr avctx, [In()] IntPtr samples, [In()] IntPtr frame_size_ptr, [In()] IntPtr avpkt);

        /// Return Type: int
        ///avctx: AVCodecContext*
        ///sub: AVSubtitle*
        ///got_sub_ptr: int*
        ///avpkt: AVPacket*
        [DllImport(AVCodec_DLL_NAME, EntryPoint = "avcodec_decode_subtitle2", CallingConvention = CallingConvention.Cdecl, ExactSpelling = true, CharSet = CharSet.Unicode)]
        public static extern int avcodec_decode_subtitle2([In()] IntPtr avctx, [In()] IntPtr sub, [In()] IntPtr got_sub_ptr, [In()] IntPtr avpkt);

        /// Return Type: int
        ///avctx: AVCodecContext*
        ///picture: AVFrame*
        ///got_picture_ptr: int*
        ///avpkt: AVPacket*
        [DllImport(AVCodec_DLL_NAME, EntryPoint = "avcodec_decode_video2", CallingConvention = CallingConvention.Cdecl, ExactSpelling = true, CharSet = CharSet.Unicode)]
        public static extern int avcodec_decode_video2([In()] IntPtr avctx, [In()] IntPtr picture, [In()] IntPtr got_picture_ptr, [In()] IntPtr avpkt);

        /// Return Type: int
        ///c: AVCodecContext*
        ///func: int (*)(AVCodecContext*, void*, int, int)
        ///arg: void**
        ///ret: int*
        ///count: int
        ///size: int
        [DllImport(AVCodec_DLL_NAME, EntryPoint = "avcodec_default_execute", CallingConvention = CallingConvention.Cdecl, ExactSpelling = true, CharSet = CharSet.Unicode)]
        public static extern int avcodec_default_execute([In()] IntPtr c, [In()] IntPtr func, [In()] IntPtr arg, [In()] IntPtr ret, [In()] int count, [In()] int size);

        /// Return Type: int
        ///c: AVCodecContext*
        ///func: int (*)(AVCodecContext*, void*)
        ///arg: void**
        ///ret: int*
        ///count: int
        [DllImport(AVCodec_DLL_NAME, EntryPoint = "avcodec_default_execute2", CallingConvention = CallingConvention.Cdecl, ExactSpelling = true, CharSet = CharSet.Unicode)]
        public static extern int avcodec_default_execute2([In()] IntPtr c, [In()] IntPtr func, [In()] IntPtr arg, [In()] IntPtr ret, [In()] int count);

        /// Return Type: void
        ///s: AVCodecContext*
        [DllImport(AVCodec_DLL_NAME, EntryPoint = "avcodec_default_free_buffers", CallingConvention = CallingConvention.Cdecl, ExactSpelling = true, CharSet = CharSet.Unicode)]
        public static extern void avcodec_default_free_buffers([In()] IntPtr s);

        /// Return Type: int
        ///s: AVCodecContext*
        ///pic: AVFrame*
        [DllImport(AVCodec_DLL_NAME, EntryPoint = "avcodec_default_get_buffer", CallingConvention = CallingConvention.Cdecl, ExactSpelling = true, CharSet = CharSet.Unicode)]
        public static extern int avcodec_default_get_buffer([In()] IntPtr s, [In()] IntPtr pic);

        /// Return Type: PixelFormat->AVPixelFormat
        ///s: AVCodecContext*
        ///fmt: PixelFormat*
        [DllImport(AVCodec_DLL_NAME, EntryPoint = "avcodec_default_get_format", CallingConvention = CallingConvention.Cdecl, ExactSpelling = true, CharSet = CharSet.Unicode)]
        public static extern libavutil.PixelFormat avcodec_default_get_format([In()] IntPtr s, [In()] IntPtr fmt);

        /// Return Type: int
        ///s: AVCodecContext*
        ///pic: AVFrame*
        [DllImport(AVCodec_DLL_NAME, EntryPoint = "avcodec_default_reget_buffer", CallingConvention = CallingConvention.Cdecl, ExactSpelling = true, CharSet = CharSet.Unicode)]
        public static extern int avcodec_default_reget_buffer([In()] IntPtr s, [In()] IntPtr pic);

        /// Return Type: void
        ///s: AVCodecContext*
        ///pic: AVFrame*
        [DllImport(AVCodec_DLL_NAME, EntryPoint = "avcodec_default_release_buffer", CallingConvention = CallingConvention.Cdecl, ExactSpelling = true, CharSet = CharSet.Unicode)]
        public static extern void avcodec_default_release_buffer([In()] IntPtr s, [In()] IntPtr pic);

        /// Return Type: int
        ///avctx: AVCodecContext*
        ///buf: uint8_t*
        ///buf_size: int
        ///samples: short*
        [DllImport(AVCodec_DLL_NAME, EntryPoint = "avcodec_encode_audio", CallingConvention = CallingConvention.Cdecl, ExactSpelling = true, CharSet = CharSet.Unicode)]
        public static extern int avcodec_encode_audio([In()] IntPtr avctx, [In()] IntPtr buf, [In()] int buf_size, [In()] IntPtr samples);

        /// Return Type: int
        ///avctx: AVCodecContext*
        ///buf: uint8_t*
        ///buf_size: int
        ///sub: AVSubtitle*
        [DllImport(AVCodec_DLL_NAME, EntryPoint = "avcodec_encode_subtitle", CallingConvention = CallingConvention.Cdecl, ExactSpelling = true, CharSet = CharSet.Unicode)]
        public static extern int avcodec_encode_subtitle([In()] IntPtr avctx, [In()] IntPtr buf, [In()] int buf_size, [In()] IntPtr sub);

        /// Return Type: int
        ///avctx: AVCodecContext*
        ///buf: uint8_t*
        ///buf_size: int
        ///pict: AVFrame*
        [DllImport(AVCodec_DLL_NAME, EntryPoint = "avcodec_encode_video", CallingConvention = CallingConvention.Cdecl, ExactSpelling = true, CharSet = CharSet.Unicode)]
        public static extern int avcodec_encode_video([In()] IntPtr avctx, [In()] IntPtr buf, [In()] int buf_size, [In()] IntPtr pict);

        /// Return Type: PixelFormat->AVPixelFormat
        ///pix_fmt_mask: int64_t
        ///src_pix_fmt: PixelFormat->AVPixelFormat
        ///has_alpha: int
        ///loss_ptr: int*
        [DllImport(AVCodec_DLL_NAME, EntryPoint = "avcodec_find_best_pix_fmt", CallingConvention = CallingConvention.Cdecl, ExactSpelling = true, CharSet = CharSet.Unicode)]
        public static extern libavutil.PixelFormat avcodec_find_best_pix_fmt([In()] long pix_fmt_mask, [In()] libavutil.PixelFormat src_pix_fmt, [In()] int has_alpha, [In()] IntPtr loss_ptr);

        /// Return Type: PixelFormat->AVPixelFormat
        ///dst_pix_fmt1: PixelFormat->AVPixelFormat
        ///dst_pix_fmt2: PixelFormat->AVPixelFormat
        ///src_pix_fmt: PixelFormat->AVPixelFormat
        ///has_alpha: int
        ///loss_ptr: int*
        [DllImport(AVCodec_DLL_NAME, EntryPoint = "avcodec_find_best_pix_fmt2", CallingConvention = CallingConvention.Cdecl, ExactSpelling = true, CharSet = CharSet.Unicode)]
        public static extern libavutil.PixelFormat avcodec_find_best_pix_fmt2([In()] libavutil.PixelFormat dst_pix_fmt1, [In()] libavutil.PixelFormat dst_pix_fmt2, [In()] libavutil.PixelFormat src_pix_fmt, [In()] int has_alpha, [In()] IntPtr loss_ptr);

        /// Return Type: AVCodec*
        ///id: CodecID
        [DllImport(AVCodec_DLL_NAME, EntryPoint = "avcodec_find_decoder", CallingConvention = CallingConvention.Cdecl, ExactSpelling = true, CharSet = CharSet.Unicode)]
        public static extern System.IntPtr avcodec_find_decoder([In()] CodecID id);

        /// Return Type: AVCodec*
        ///name: char*
        [DllImport(AVCodec_DLL_NAME, EntryPoint = "avcodec_find_decoder_by_name", CallingConvention = CallingConvention.Cdecl, ExactSpelling = true, CharSet = CharSet.Unicode)]
        public static extern System.IntPtr avcodec_find_decoder_by_name([In()] IntPtr name);

        /// Return Type: AVCodec*
        ///id: CodecID
        [DllImport(AVCodec_DLL_NAME, EntryPoint = "avcodec_find_encoder", CallingConvention = CallingConvention.Cdecl, ExactSpelling = true, CharSet = CharSet.Unicode)]
        public static extern System.IntPtr avcodec_find_encoder([In()] CodecID id);

        /// Return Type: AVCodec*
        ///name: char*
        [DllImport(AVCodec_DLL_NAME, EntryPoint = "avcodec_find_encoder_by_name", CallingConvention = CallingConvention.Cdecl, ExactSpelling = true, CharSet = CharSet.Unicode)]
        public static extern System.IntPtr avcodec_find_encoder_by_name([In()] IntPtr name);

        /// Return Type: void
        ///avctx: AVCodecContext*
        [DllImport(AVCodec_DLL_NAME, EntryPoint = "avcodec_flush_buffers", CallingConvention = CallingConvention.Cdecl, ExactSpelling = true, CharSet = CharSet.Unicode)]
        public static extern void avcodec_flush_buffers([In()] IntPtr avctx);

        /// Return Type: void
        ///pix_fmt: PixelFormat->AVPixelFormat
        ///h_shift: int*
        ///v_shift: int*
        [DllImport(AVCodec_DLL_NAME, EntryPoint = "avcodec_get_chroma_sub_sample", CallingConvention = CallingConvention.Cdecl, ExactSpelling = true, CharSet = CharSet.Unicode)]
        public static extern void avcodec_get_chroma_sub_sample([In()] libavutil.PixelFormat pix_fmt, [In()] IntPtr h_shift, [In()] IntPtr v_shift);

        /// Return Type: AVClass*
        [DllImport(AVCodec_DLL_NAME, EntryPoint = "avcodec_get_class", CallingConvention = CallingConvention.Cdecl, ExactSpelling = true, CharSet = CharSet.Unicode)]
        public static extern System.IntPtr avcodec_get_class();

        /// Return Type: void
        ///s: AVCodecContext*
        [DllImport(AVCodec_DLL_NAME, EntryPoint = "avcodec_get_context_defaults", CallingConvention = CallingConvention.Cdecl, ExactSpelling = true, CharSet = CharSet.Unicode)]
        public static extern void avcodec_get_context_defaults([In()] IntPtr s);

        /// Return Type: void
        ///s: AVCodecContext*
        ///parameter2: AVMediaType->AVMediaType
        [DllImport(AVCodec_DLL_NAME, EntryPoint = "avcodec_get_context_defaults2", CallingConvention = CallingConvention.Cdecl, ExactSpelling = true, CharSet = CharSet.Unicode)]
        public static extern void avcodec_get_context_defaults2([In()] IntPtr s, [In()] libavutil.AVMediaType parameter2);

        /// Return Type: int
        ///s: AVCodecContext*
        ///codec: AVCodec*
        [DllImport(AVCodec_DLL_NAME, EntryPoint = "avcodec_get_context_defaults3", CallingConvention = CallingConvention.Cdecl, ExactSpelling = true, CharSet = CharSet.Unicode)]
        public static extern int avcodec_get_context_defaults3([In()] IntPtr s, [In()] IntPtr codec);

        /// Return Type: int
        [DllImport(AVCodec_DLL_NAME, EntryPoint = "avcodec_get_edge_width", CallingConvention = CallingConvention.Cdecl, ExactSpelling = true, CharSet = CharSet.Unicode)]
        public static extern int avcodec_get_edge_width();

        /// Return Type: void
        ///pic: AVFrame*
        [DllImport(AVCodec_DLL_NAME, EntryPoint = "avcodec_get_frame_defaults", CallingConvention = CallingConvention.Cdecl, ExactSpelling = true, CharSet = CharSet.Unicode)]
        public static extern void avcodec_get_frame_defaults([In()] IntPtr pic);

        /// Return Type: char*
        ///id: CodecID
        [DllImport(AVCodec_DLL_NAME, EntryPoint = "avcodec_get_name", CallingConvention = CallingConvention.Cdecl, ExactSpelling = true, CharSet = CharSet.Unicode)]
        public static extern System.IntPtr avcodec_get_name([In()] CodecID id);

        /// Return Type: int
        ///dst_pix_fmt: PixelFormat->AVPixelFormat
        ///src_pix_fmt: PixelFormat->AVPixelFormat
        ///has_alpha: int
        [DllImport(AVCodec_DLL_NAME, EntryPoint = "avcodec_get_pix_fmt_loss", CallingConvention = CallingConvention.Cdecl, ExactSpelling = true, CharSet = CharSet.Unicode)]
        public static extern int avcodec_get_pix_fmt_loss([In()] libavutil.PixelFormat dst_pix_fmt, [In()] libavutil.PixelFormat src_pix_fmt, [In()] int has_alpha);

        /// Return Type: char*
        ///pix_fmt: PixelFormat->AVPixelFormat
        [DllImport(AVCodec_DLL_NAME, EntryPoint = "avcodec_get_pix_fmt_name", CallingConvention = CallingConvention.Cdecl, ExactSpelling = true, CharSet = CharSet.Unicode)]
        public static extern System.IntPtr avcodec_get_pix_fmt_name([In()] libavutil.PixelFormat pix_fmt);

        /// Return Type: AVMediaType->AVMediaType
        ///codec_id: CodecID
        [DllImport(AVCodec_DLL_NAME, EntryPoint = "avcodec_get_type", CallingConvention = CallingConvention.Cdecl, ExactSpelling = true, CharSet = CharSet.Unicode)]
        public static extern libavutil.AVMediaType avcodec_get_type([In()] CodecID codec_id);

        /// Return Type: void
        [DllImport(AVCodec_DLL_NAME, EntryPoint = "avcodec_init", CallingConvention = CallingConvention.Cdecl, ExactSpelling = true, CharSet = CharSet.Unicode)]
        public static extern void avcodec_init();

        /// Return Type: char*
        [DllImport(AVCodec_DLL_NAME, EntryPoint = "avcodec_license", CallingConvention = CallingConvention.Cdecl, ExactSpelling = true, CharSet = CharSet.Unicode)]
        public static extern System.IntPtr avcodec_license();

        /// Return Type: int
        ///avctx: AVCodecContext*
        ///codec: AVCodec*
        [DllImport(AVCodec_DLL_NAME, EntryPoint = "avcodec_open", CallingConvention = CallingConvention.Cdecl, ExactSpelling = true, CharSet = CharSet.Unicode)]
        public static extern int avcodec_open([In()] IntPtr avctx, [In()] IntPtr codec);

        /// Return Type: int
        ///avctx: AVCodecContext*
        ///codec: AVCodec*
        ///options: void*
        [DllImport(AVCodec_DLL_NAME, EntryPoint = "avcodec_open2", CallingConvention = CallingConvention.Cdecl, ExactSpelling = true, CharSet = CharSet.Unicode)]
        public static extern int avcodec_open2([In()] IntPtr avctx, [In()] IntPtr codec, [In()] IntPtr options);

        /// Return Type: int
        ///pix_fmt: PixelFormat->AVPixelFormat
        [DllImport(AVCodec_DLL_NAME, EntryPoint = "avcodec_pix_fmt_to_codec_tag", CallingConvention = CallingConvention.Cdecl, ExactSpelling = true, CharSet = CharSet.Unicode)]
        public static extern int avcodec_pix_fmt_to_codec_tag([In()] libavutil.PixelFormat pix_fmt);

        /// Return Type: void
        ///codec: AVCodec*
        [DllImport(AVCodec_DLL_NAME, EntryPoint = "avcodec_register", CallingConvention = CallingConvention.Cdecl, ExactSpelling = true, CharSet = CharSet.Unicode)]
        public static extern void avcodec_register([In()] IntPtr codec);

        /// Return Type: void
        [DllImport(AVCodec_DLL_NAME, EntryPoint = "avcodec_register_all", CallingConvention = CallingConvention.Cdecl, ExactSpelling = true, CharSet = CharSet.Unicode)]
        public static extern void avcodec_register_all();

        /// Return Type: void
        ///s: AVCodecContext*
        ///width: int
        ///height: int
        [DllImport(AVCodec_DLL_NAME, EntryPoint = "avcodec_set_dimensions", CallingConvention = CallingConvention.Cdecl, ExactSpelling = true, CharSet = CharSet.Unicode)]
        public static extern void avcodec_set_dimensions([In()] IntPtr s, [In()] int width, [In()] int height);

        /// Return Type: void
        ///buf: char*
        ///buf_size: int
        ///enc: AVCodecContext*
        ///encode: int
        [DllImport(AVCodec_DLL_NAME, EntryPoint = "avcodec_string", CallingConvention = CallingConvention.Cdecl, ExactSpelling = true, CharSet = CharSet.Unicode)]
        public static extern void avcodec_string([In()] IntPtr buf, [In()] int buf_size, [In()] IntPtr enc, [In()] int encode);

        /// Return Type: int
        ///s: AVCodecContext*
        ///thread_count: int
        [DllImport(AVCodec_DLL_NAME, EntryPoint = "avcodec_thread_init", CallingConvention = CallingConvention.Cdecl, ExactSpelling = true, CharSet = CharSet.Unicode)]
        public static extern int avcodec_thread_init([In()] IntPtr s, [In()] int thread_count);

        /// Return Type: int
        [DllImport(AVCodec_DLL_NAME, EntryPoint = "avcodec_version", CallingConvention = CallingConvention.Cdecl, ExactSpelling = true, CharSet = CharSet.Unicode)]
        public static extern int avcodec_version();

        /// Return Type: int
        ///picture: AVPicture*
        ///pix_fmt: PixelFormat->AVPixelFormat
        ///width: int
        ///height: int
        [DllImport(AVCodec_DLL_NAME, EntryPoint = "avpicture_alloc", CallingConvention = CallingConvention.Cdecl, ExactSpelling = true, CharSet = CharSet.Unicode)]
        public static extern int avpicture_alloc([In()] IntPtr picture, [In()] libavutil.PixelFormat pix_fmt, [In()] int width, [In()] int height);

        /// Return Type: int
        ///dst: AVPicture*
        ///src: AVPicture*
        ///pix_fmt: PixelFormat->AVPixelFormat
        ///width: int
        ///height: int
        [DllImport(AVCodec_DLL_NAME, EntryPoint = "avpicture_deinterlace", CallingConvention = CallingConvention.Cdecl, ExactSpelling = true, CharSet = CharSet.Unicode)]
        public static extern int avpicture_deinterlace([In()] IntPtr dst, [In()] IntPtr src, [In()] libavutil.PixelFormat pix_fmt, [In()] int width, [In()] int height);

        /// Return Type: int
        ///picture: AVPicture*
        ///ptr: uint8_t*
        ///pix_fmt: PixelFormat->AVPixelFormat
        ///width: int
        ///height: int
        [DllImport(AVCodec_DLL_NAME, EntryPoint = "avpicture_fill", CallingConvention = CallingConvention.Cdecl, ExactSpelling = true, CharSet = CharSet.Unicode)]
        public static extern int avpicture_fill([In()] IntPtr picture, [In()] IntPtr ptr, [In()] libavutil.PixelFormat pix_fmt, [In()] int width, [In()] int height);

        /// Return Type: void
        ///picture: AVPicture*
        [DllImport(AVCodec_DLL_NAME, EntryPoint = "avpicture_free", CallingConvention = CallingConvention.Cdecl, ExactSpelling = true, CharSet = CharSet.Unicode)]
        public static extern void avpicture_free([In()] IntPtr picture);

        /// Return Type: int
        ///pix_fmt: PixelFormat->AVPixelFormat
        ///width: int
        ///height: int
        [DllImport(AVCodec_DLL_NAME, EntryPoint = "avpicture_get_size", CallingConvention = CallingConvention.Cdecl, ExactSpelling = true, CharSet = CharSet.Unicode)]
        public static extern int avpicture_get_size([In()] libavutil.PixelFormat pix_fmt, [In()] int width, [In()] int height);

        /// Return Type: int
        ///src: AVPicture*
        ///pix_fmt: PixelFormat->AVPixelFormat
        ///width: int
        ///height: int
        ///dest: uchar*
        ///dest_size: int
        [DllImport(AVCodec_DLL_NAME, EntryPoint = "avpicture_layout", CallingConvention = CallingConvention.Cdecl, ExactSpelling = true, CharSet = CharSet.Unicode)]
        public static extern int avpicture_layout([In()] IntPtr src, [In()] libavutil.PixelFormat pix_fmt, [In()] int width, [In()] int height, [In()] IntPtr dest, [In()] int dest_size);

        /// Return Type: void
        ///sub: AVSubtitle*
        [DllImport(AVCodec_DLL_NAME, EntryPoint = "avsubtitle_free", CallingConvention = CallingConvention.Cdecl, ExactSpelling = true, CharSet = CharSet.Unicode)]
        public static extern void avsubtitle_free([In()] IntPtr sub);

        /// Return Type: int
        ///src: AVPicture*
        ///pix_fmt: PixelFormat->AVPixelFormat
        ///width: int
        ///height: int
        [DllImport(AVCodec_DLL_NAME, EntryPoint = "img_get_alpha_info", CallingConvention = CallingConvention.Cdecl, ExactSpelling = true, CharSet = CharSet.Unicode)]
        public static extern int img_get_alpha_info([In()] IntPtr src, [In()] libavutil.PixelFormat pix_fmt, [In()] int width, [In()] int height);
    }
}
