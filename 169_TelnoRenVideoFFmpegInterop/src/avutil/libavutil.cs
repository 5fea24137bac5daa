/*
 * Exposes the native avutil library to C#: constants, enums and struct layouts that mirror native
 * types, Cdecl P/Invoke declarations bound to avutil-51.dll, and a few managed helpers. The static
 * constructor runs Initialize. Initialize loads the DLL once, logs the packed version through the
 * Version property, and rejects any build whose License text lacks "LGPL". The public _initialized
 * flag records a successful load so that later calls skip the work. The entry points take raw
 * pointers, so callers own the buffers they pass, and memory allocated by the library goes back
 * through its matching free call.
 */
namespace TelnoRen.Video.FFmpeg.Interop.avutil
{
    using System;
    using System.Diagnostics;
    using System.Diagnostics.Contracts;
    using System.Reflection;
    using System.Runtime.CompilerServices;
    using System.Runtime.InteropServices;
    using System.Security;
    using TelnoRen.Utilities;
    using static interophelpers;
    using TelnoRen.Services.Logging;

    public static unsafe class libavutil
    {
        #region Constants
        /// <summary>
        /// Log levels are ordered: a larger value means more verbose output. QUIET is negative, so
        /// it sits below PANIC and silences everything when passed to av_log_set_level.
        /// </summary>
        public const int AV_LOG_QUIET = -8;
        public const int AV_LOG_PANIC = 0;
        public const int AV_LOG_FATAL = 8;
        public const int AV_LOG_ERROR = 0x10;
        public const int AV_LOG_WARNING = 0x18;
        public const int AV_LOG_INFO = 0x20;
        public const int AV_LOG_VERBOSE = 40;
        public const int AV_LOG_DEBUG = 0x30;
        /// <summary>
        /// This is a flag for av_log_set_flags, not a level, so it must not be compared against the
        /// level constants above.
        /// </summary>
        public const int AV_LOG_SKIP_REPEATED = 1;

        /// <summary>
        /// This name is joined to a folder prefix in Initialize. The DllImport attributes below
        /// repeat the same literal, so a rename has to change both.
        /// </summary>
        public const string AVUTIL_DLL_NAME = "avutil-51.dll";

        /// <summary>
        /// These are bit flags that can be ORed into the opt_flags and req_flags masks of the
        /// option functions. For example, ENCODING_PARAM | VIDEO_PARAM = 1 | 0x10 = 0x11.
        /// </summary>
        public const int AV_OPT_FLAG_ENCODING_PARAM = 1;
        public const int AV_OPT_FLAG_DECODING_PARAM = 2;
        public const int AV_OPT_FLAG_METADATA = 4;
        public const int AV_OPT_FLAG_AUDIO_PARAM = 8;
        public const int AV_OPT_FLAG_VIDEO_PARAM = 0x10;
        public const int AV_OPT_FLAG_SUBTITLE_PARAM = 0x20;
        /// <summary>
        /// These are search_flags bits for av_opt_find, av_opt_set and the other functions taking
        /// search_flags. They can be combined with OR.
        /// </summary>
        public const int AV_OPT_SEARCH_CHILDREN = 1;
        public const int AV_OPT_SEARCH_FAKE_OBJ = 2;

        /// <summary>
        /// These are bits of the flags byte in AVPixFmtDescriptor. They are unrelated to the
        /// PixelFormat enum values that share the PIX_FMT_ prefix.
        /// </summary>
        public const int PIX_FMT_BE = 1;
        public const int PIX_FMT_PAL = 2;
        public const int PIX_FMT_BITSTREAM = 4;
        public const int PIX_FMT_HWACCEL = 8;
        public const int PIX_FMT_PLANAR = 0x10;
        public const int PIX_FMT_RGB = 0x20;

        /// <summary>
        /// The unchecked cast turns the top-bit pattern into long.MinValue, the sentinel for an
        /// unset timestamp. Compare timestamps with it before doing any arithmetic on them.
        /// </summary>
        public const long AV_NOPTS_VALUE = unchecked((long)0x8000000000000000);
        public const int AV_TIME_BASE = 1000000;
        /// <summary>
        /// This is one unit of AV_TIME_BASE as a rational, 1/1000000, ready for av_rescale_q. It is
        /// static readonly rather than const because a struct value cannot be a C# constant.
        /// </summary>
        public static readonly AVRational AV_TIME_BASE_Q = new AVRational { num = 1, den = AV_TIME_BASE };

        /// <summary>
        /// These are float approximations of the named math constants. They carry only single
        /// precision even when they are used in double arithmetic.
        /// </summary>
        public const float M_E = 2.7182817f;
        public const float M_LN2 = 0.6931472f;
        public const float M_LN10 = 2.3025851f;
        public const float M_LOG2_10 = 3.321928f;
        public const float M_PHI = 1.618034f;
        public const float M_PI = 3.1415927f;
        public const float M_SQRT1_2 = 0.70710677f;
        public const float M_SQRT2 = 1.4142135f;
        /// <summary>
        /// NaN never equals itself, so test for it with float.IsNaN rather than ==.
        /// </summary>
        public const float NAN = float.NaN;
        public const float INFINITY = float.PositiveInfinity;

        /// <summary>
        /// These are bit flags for the flags argument of av_dict_get, av_dict_set and av_dict_copy,
        /// and they can be combined with OR.
        /// </summary>
        public const int AV_DICT_MATCH_CASE = 1;
        public const int AV_DICT_IGNORE_SUFFIX = 2;
        public const int AV_DICT_DONT_STRDUP_KEY = 4;
        public const int AV_DICT_DONT_STRDUP_VAL = 8;
        public const int AV_DICT_DONT_OVERWRITE = 0x10;
        public const int AV_DICT_APPEND = 0x20;

        #endregion

        #region Delegates
        /// <summary>
        /// This delegate is handed to native code by av_log_set_callback. The caller must keep a
        /// managed reference to the delegate for as long as it is registered; otherwise the garbage
        /// collector may reclaim it while the library still holds the function pointer.
        /// </summary>
        [UnmanagedFunctionPointer(CallingConvention.Cdecl)] public delegate void av_log_callback_delegate([In] IntPtr parameter1, [In] int parameter2, [In] string fmt, [In] IntPtr va_list);
        /// <summary>
        /// This is the callback signature for av_fifo_generic_read; it receives raw pointers and a
        /// byte count.
        /// </summary>
        [UnmanagedFunctionPointer(CallingConvention.Cdecl)] public delegate void av_fif_generic_read_func(void* a, void* b, int c);
        /// <summary>
        /// This is the callback signature for av_fifo_generic_write. The returned int is the
        /// callback's result for the chunk it handled.
        /// </summary>
        [UnmanagedFunctionPointer(CallingConvention.Cdecl)] public delegate int av_fif_generic_write_func(void* a, void* b, int c);
        #endregion

        #region Enums
        /// <summary>
        /// VIDEO starts at 0 because UNKNOWN is set explicitly to -1. NB equals the count of real
        /// media types, 5, and serves as a bound rather than as a type.
        /// </summary>
        public enum AVMediaType
        {
            AVMEDIA_TYPE_UNKNOWN = -1,
            AVMEDIA_TYPE_VIDEO,
            AVMEDIA_TYPE_AUDIO,
            AVMEDIA_TYPE_DATA,
            AVMEDIA_TYPE_SUBTITLE,
            AVMEDIA_TYPE_ATTACHMENT,
            AVMEDIA_TYPE_NB,
        }

        /// <summary>
        /// The FF_ members repeat the AV_ values one for one, for example AV_OPT_TYPE_INT and
        /// FF_OPT_TYPE_INT are both 1. Because of this, Enum.ToString on such a value may return
        /// either name.
        /// </summary>
        public enum AVOptionType
        {
            AV_OPT_TYPE_FLAGS,
            AV_OPT_TYPE_INT,
            AV_OPT_TYPE_INT64,
            AV_OPT_TYPE_DOUBLE,
            AV_OPT_TYPE_FLOAT,
            AV_OPT_TYPE_STRING,
            AV_OPT_TYPE_RATIONAL,
            AV_OPT_TYPE_BINARY,
            AV_OPT_TYPE_CONST = 0x80,
            FF_OPT_TYPE_FLAGS = 0,
            FF_OPT_TYPE_INT,
            FF_OPT_TYPE_INT64,
            FF_OPT_TYPE_DOUBLE,
            FF_OPT_TYPE_FLOAT,
            FF_OPT_TYPE_STRING,
            FF_OPT_TYPE_RATIONAL,
            FF_OPT_TYPE_BINARY,
            FF_OPT_TYPE_CONST = 0x80,
        }

        /// <summary>
        /// NONE is 0, so the coded types run I = 1 through BI = 7, which are the values passed to
        /// av_get_picture_type_char.
        /// </summary>
        public enum AVPictureType
        {
            AV_PICTURE_TYPE_NONE = 0,
            AV_PICTURE_TYPE_I,
            AV_PICTURE_TYPE_P,
            AV_PICTURE_TYPE_B,
            AV_PICTURE_TYPE_S,
            AV_PICTURE_TYPE_SI,
            AV_PICTURE_TYPE_SP,
            AV_PICTURE_TYPE_BI,
        }

        /// <summary>
        /// The numbering skips 4: NEAR_INF is 5. Pass only these members to av_rescale_rnd.
        /// </summary>
        public enum AVRounding
        {
            AV_ROUND_ZERO = 0,
            AV_ROUND_INF = 1,
            AV_ROUND_DOWN = 2,
            AV_ROUND_UP = 3,
            AV_ROUND_NEAR_INF = 5
        }

        /// <summary>
        /// The planar variants (suffix P) follow the packed ones in the same order, five places
        /// later. For example, S16 is 1 and S16P is 6. NB is the count, 10.
        /// </summary>
        public enum AVSampleFormat
        {
            AV_SAMPLE_FMT_NONE = -1,
            AV_SAMPLE_FMT_U8,
            AV_SAMPLE_FMT_S16,
            AV_SAMPLE_FMT_S32,
            AV_SAMPLE_FMT_FLT,
            AV_SAMPLE_FMT_DBL,
            AV_SAMPLE_FMT_U8P,
            AV_SAMPLE_FMT_S16P,
            AV_SAMPLE_FMT_S32P,
            AV_SAMPLE_FMT_FLTP,
            AV_SAMPLE_FMT_DBLP,
            AV_SAMPLE_FMT_NB
        }

        /// <summary>
        /// Members are listed by name rather than by value. Because they cross the P/Invoke
        /// boundary as plain ints, each number has to match the loaded native library. NONE is -1
        /// and NB, 0x53 = 83, is an upper bound and not a real format.
        /// </summary>
        public enum PixelFormat
        {
            PIX_FMT_ABGR = 29,
            PIX_FMT_ARGB = 0x1b,
            PIX_FMT_BGR24 = 3,
            PIX_FMT_BGR4 = 20,
            PIX_FMT_BGR4_BYTE = 0x15,
            PIX_FMT_BGR444BE = 0x41,
            PIX_FMT_BGR444LE = 0x40,
            PIX_FMT_BGR48BE = 0x43,
            PIX_FMT_BGR48LE = 0x44,
            PIX_FMT_BGR555BE = 0x31,
            PIX_FMT_BGR555LE = 50,
            PIX_FMT_BGR565BE = 0x2f,
            PIX_FMT_BGR565LE = 0x30,
            PIX_FMT_BGR8 = 0x13,
            PIX_FMT_BGRA = 30,
            PIX_FMT_BGRA64BE = 0x51,
            PIX_FMT_BGRA64LE = 0x52,
            PIX_FMT_DXVA2_VLD = 0x3d,
            PIX_FMT_GRAY16BE = 0x1f,
            PIX_FMT_GRAY16LE = 0x20,
            PIX_FMT_GRAY8 = 8,
            PIX_FMT_GRAY8A = 0x42,
            PIX_FMT_MONOBLACK = 10,
            PIX_FMT_MONOWHITE = 9,
            PIX_FMT_NB = 0x53,
            PIX_FMT_NONE = -1,
            PIX_FMT_NV12 = 0x19,
            PIX_FMT_NV21 = 0x1a,
            PIX_FMT_PAL8 = 11,
            PIX_FMT_RGB24 = 2,
            PIX_FMT_RGB4 = 0x17,
            PIX_FMT_RGB4_BYTE = 0x18,
            PIX_FMT_RGB444BE = 0x3f,
            PIX_FMT_RGB444LE = 0x3e,
            PIX_FMT_RGB48BE = 0x29,
            PIX_FMT_RGB48LE = 0x2a,
            PIX_FMT_RGB555BE = 0x2d,
            PIX_FMT_RGB555LE = 0x2e,
            PIX_FMT_RGB565BE = 0x2b,
            PIX_FMT_RGB565LE = 0x2c,
            PIX_FMT_RGB8 = 0x16,
            PIX_FMT_RGBA = 0x1c,
            PIX_FMT_RGBA64BE = 0x4f,
            PIX_FMT_RGBA64LE = 80,
            PIX_FMT_UYVY422 = 0x11,
            PIX_FMT_UYYVYY411 = 0x12,
            PIX_FMT_VAAPI_IDCT = 0x34,
            PIX_FMT_VAAPI_MOCO = 0x33,
            PIX_FMT_VAAPI_VLD = 0x35,
            PIX_FMT_VDPAU_H264 = 0x24,
            PIX_FMT_VDPAU_MPEG1 = 0x25,
            PIX_FMT_VDPAU_MPEG2 = 0x26,
            PIX_FMT_VDPAU_MPEG4 = 60,
            PIX_FMT_VDPAU_VC1 = 40,
            PIX_FMT_VDPAU_WMV3 = 0x27,
            PIX_FMT_XVMC_MPEG2_IDCT = 0x10,
            PIX_FMT_XVMC_MPEG2_MC = 15,
            PIX_FMT_YUV410P = 6,
            PIX_FMT_YUV411P = 7,
            PIX_FMT_YUV420P = 0,
            PIX_FMT_YUV420P10BE = 0x47,
            PIX_FMT_YUV420P10LE = 0x48,
            PIX_FMT_YUV420P16BE = 0x37,
            PIX_FMT_YUV420P16LE = 0x36,
            PIX_FMT_YUV420P9BE = 0x45,
            PIX_FMT_YUV420P9LE = 70,
            PIX_FMT_YUV422P = 4,
            PIX_FMT_YUV422P10BE = 0x49,
            PIX_FMT_YUV422P10LE = 0x4a,
            PIX_FMT_YUV422P16BE = 0x39,
            PIX_FMT_YUV422P16LE = 0x38,
            PIX_FMT_YUV440P = 0x21,
            PIX_FMT_YUV444P = 5,
            PIX_FMT_YUV444P10BE = 0x4d,
            PIX_FMT_YUV444P10LE = 0x4e,
            PIX_FMT_YUV444P16BE = 0x3b,
            PIX_FMT_YUV444P16LE = 0x3a,
            PIX_FMT_YUV444P9BE = 0x4b,
            PIX_FMT_YUV444P9LE = 0x4c,
            PIX_FMT_YUVA420P = 0x23,
            PIX_FMT_YUVJ420P = 12,
            PIX_FMT_YUVJ422P = 13,
            PIX_FMT_YUVJ440P = 0x22,
            PIX_FMT_YUVJ444P = 14,
            PIX_FMT_YUYV422 = 1,
        }
        #endregion

        #region Structs
        /// <summary>
        /// This mirrors the native class header with 8-byte packing. The IntPtr fields hold native
        /// pointers to a string, functions and an option table, and must be dereferenced through
        /// Marshal or unsafe code.
        /// </summary>
        [StructLayout(LayoutKind.Sequential, Pack = 8)]
        public struct AVClass
        {
            public IntPtr class_name;
            public IntPtr item_name;
            public IntPtr option;
            public int version;
            public int log_level_offset_offset;
            public int parent_log_context_offset;
            public IntPtr opt_find;
        }

        /// <summary>
        /// This struct has no fields, so it is only ever used through pointers such as
        /// AVDictionary** in av_dict_set. Its contents stay on the native side.
        /// </summary>
        public struct AVDictionary
        {
        }

        /// <summary>
        /// Key and value are native ANSI string pointers owned by the dictionary.
        /// Marshal.PtrToStringAnsi copies them into managed strings.
        /// </summary>
        [StructLayout(LayoutKind.Sequential, Pack = 8)]
        public struct AVDictionaryEntry
        {
            public IntPtr key;
            public IntPtr value;
        }

        /// <summary>
        /// This holds an 80-bit extended float as raw bytes: a 2-byte exponent field followed by an
        /// 8-byte mantissa field, 10 bytes in all. It is passed by value to av_ext2dbl and returned
        /// by av_dbl2ext.
        /// </summary>
        public struct AVExtFloat
        {
            private AVExtFloat.e exponent;
            private AVExtFloat.g mantissa;

            /// <summary>
            /// The struct declares one byte field but reserves its full Size of 2 bytes, so it acts
            /// as a fixed byte buffer inside AVExtFloat.
            /// </summary>
            [StructLayout(LayoutKind.Sequential, Size = 2), UnsafeValueType]
            public struct e
            {
                public byte FixedElementField;
            }

            /// <summary>
            /// The same pattern reserves 8 bytes for the mantissa.
            /// </summary>
            [StructLayout(LayoutKind.Sequential, Size = 8), UnsafeValueType]
            public struct g
            {
                public byte FixedElementField;
            }
        }

        /// <summary>
        /// This mirrors the native FIFO state so the struct can be read through an AVFifoBuffer*
        /// from av_fifo_alloc. Here buffer is the start, end marks where the storage stops, and
        /// rptr and wptr are the read and write positions inside that range. The field order must
        /// stay as it is because the native side fills it.
        /// </summary>
        public struct AVFifoBuffer
        {
            public unsafe byte* buffer;
            public unsafe byte* rptr;
            private unsafe byte* wptr;
            public unsafe byte* end;
            private uint rndx;
            private uint wndx;
        }

        /// <summary>
        /// This mirrors one native option entry. It has sequential layout by default, so the field
        /// order and types must match the library. The name, help and unit fields are native C
        /// strings. Offset locates the option's field inside the object that owns it.
        /// </summary>
        public struct AVOption
        {
            public sbyte* name;
            public sbyte* help;
            public int offset;
            public AVOptionType type;
            public long default_val;
            public double min;
            public double max;
            public int flags;
            public sbyte* unit;
        }

        [StructLayout(LayoutKind.Explicit)]
        private struct AVComponentDescriptor
        {
            [FieldOffset(0)]
            private ushort plane;
            [FieldOffset(0)]
            private ushort step_minus1;
            [FieldOffset(0)]
            private ushort offset_plus1;
            [FieldOffset(1)]
            private ushort shift;
            [FieldOffset(1)]
            private ushort depth_minus1;
        }

        /// <summary>
        /// All fields are private, so managed code cannot read them. The struct is only passed by
        /// pointer, as in av_image_fill_max_pixsteps, where its size and order still have to match
        /// the native descriptor.
        /// </summary>
        public struct AVPixFmtDescriptor
        {
            private unsafe sbyte* name;
            private byte nb_components;
            private byte log2_chroma_w;
            private byte log2_chroma_h;
            private byte flags;

            private AVComponentDescriptor comp0;
            private AVComponentDescriptor comp1;
            private AVComponentDescriptor comp2;
            private AVComponentDescriptor comp3;
        }

        /// <summary>
        /// A fraction num/den used for time bases and frame rates. The struct is passed by value to
        /// the rational functions and converted to double by av_q2d.
        /// </summary>
        public struct AVRational
        {
            public int num;
            public int den;
            public AVRational(int num, int den)
            {
                this.num = num;
                this.den = den;
            }
        }
        #endregion

        #region Fields
        /// <summary>
        /// This is set only after the DLL loads and the version is logged. It is public and static,
        /// so any code can read or reset it, and resetting it makes the next Initialize call load
        /// the library again.
        /// </summary>
        public static bool _initialized;
        #endregion

        #region Methods

        #region P/Invokes
        /// <summary>
        /// av_malloc and the other allocators return memory from the native heap, and it must go
        /// back through av_free or av_freep, not Marshal.FreeHGlobal.
        /// </summary>
        [SuppressUnmanagedCodeSecurity, DllImport("avutil-51.dll", CallingConvention = CallingConvention.Cdecl, CharSet = CharSet.Ansi), Pure]
        public static extern void* av_malloc([In] UIntPtr size);

        [SuppressUnmanagedCodeSecurity, DllImport("avutil-51.dll", CallingConvention = CallingConvention.Cdecl, CharSet = CharSet.Ansi), Pure]
        public static extern void* av_realloc([In] UIntPtr ptr, uint size);

        [SuppressUnmanagedCodeSecurity, DllImport("avutil-51.dll", CallingConvention = CallingConvention.Cdecl, CharSet = CharSet.Ansi), Pure]
        public static extern void* av_realloc_f([In] void* ptr, UIntPtr nelem, UIntPtr elsize);

        [SuppressUnmanagedCodeSecurity, DllImport("avutil-51.dll", CallingConvention = CallingConvention.Cdecl, CharSet = CharSet.Ansi), Pure]
        public static extern void av_free(void* ptr);

        [SuppressUnmanagedCodeSecurity, DllImport("avutil-51.dll", CallingConvention = CallingConvention.Cdecl, CharSet = CharSet.Ansi), Pure]
        public static extern IntPtr av_mallocz(UIntPtr size);

        [SuppressUnmanagedCodeSecurity, DllImport("avutil-51.dll", CallingConvention = CallingConvention.Cdecl, CharSet = CharSet.Ansi), Pure]
        public static extern IntPtr av_calloc(UIntPtr nmemb, UIntPtr size);

        [SuppressUnmanagedCodeSecurity, DllImport("avutil-51.dll", CallingConvention = CallingConvention.Cdecl, CharSet = CharSet.Ansi), Pure]
        public static extern IntPtr av_strdup(sbyte* s);

        /// <summary>
        /// av_freep takes the address of a pointer variable, frees what it points to, and clears
        /// that variable. So pass &amp;p, not p.
        /// </summary>
        [SuppressUnmanagedCodeSecurity, DllImport("avutil-51.dll", CallingConvention = CallingConvention.Cdecl, CharSet = CharSet.Ansi), Pure]
        public static extern void av_freep(void* ptr);

        [SuppressUnmanagedCodeSecurity, DllImport("avutil-51.dll", CallingConvention = CallingConvention.Cdecl, CharSet = CharSet.Ansi), Pure]
        public static extern void av_dynarray_add([In] IntPtr tab_ptr, [In] IntPtr nb_ptr, [In] IntPtr elem);

        [SuppressUnmanagedCodeSecurity, DllImport("avutil-51.dll", CallingConvention = CallingConvention.Cdecl, CharSet = CharSet.Ansi), Pure]
        public static extern void av_max_alloc(UIntPtr max);

        /// <summary>
        /// fmt is marshaled as an ANSI string, and va_list is passed through as an opaque native
        /// pointer that the caller must build.
        /// </summary>
        [SuppressUnmanagedCodeSecurity, DllImport("avutil-51.dll", CallingConvention = CallingConvention.Cdecl, CharSet = CharSet.Ansi), Pure]
        public static extern void av_log(void* avcl, [In] int level, string fmt, [In] IntPtr va_list);

        [SuppressUnmanagedCodeSecurity, DllImport("avutil-51.dll", CallingConvention = CallingConvention.Cdecl, CharSet = CharSet.Ansi), Pure]
        public static extern void av_vlog(void* avcl, [In] int level, string fmt, [In] IntPtr va_list);

        [SuppressUnmanagedCodeSecurity, DllImport("avutil-51.dll", CallingConvention = CallingConvention.Cdecl, CharSet = CharSet.Ansi), Pure]
        public static extern int av_log_get_level();

        [SuppressUnmanagedCodeSecurity, DllImport("avutil-51.dll", CallingConvention = CallingConvention.Cdecl, CharSet = CharSet.Ansi), Pure]
        public static extern void av_log_set_level([In] int parameter1);

        /// <summary>
        /// The library stores the delegate's function pointer, so the delegate instance must
        /// outlive the registration, as noted on the delegate type.
        /// </summary>
        [SuppressUnmanagedCodeSecurity, DllImport("avutil-51.dll", CallingConvention = CallingConvention.Cdecl, CharSet = CharSet.Ansi), Pure]
        public static extern void av_log_set_callback([In] av_log_callback_delegate callback);

        [SuppressUnmanagedCodeSecurity, DllImport("avutil-51.dll", CallingConvention = CallingConvention.Cdecl, CharSet = CharSet.Ansi), Pure]
        public static extern void av_log_default_callback([In] IntPtr ptr, [In] int level, [In] IntPtr fmt, [In] IntPtr vl);

        [SuppressUnmanagedCodeSecurity, DllImport("avutil-51.dll", CallingConvention = CallingConvention.Cdecl, CharSet = CharSet.Ansi), Pure]
        public static extern IntPtr av_default_item_name([In] IntPtr ctx);

        [SuppressUnmanagedCodeSecurity, DllImport("avutil-51.dll", CallingConvention = CallingConvention.Cdecl, CharSet = CharSet.Ansi), Pure]
        public static extern void av_log_set_flags([In] int arg);

        /// <summary>
        /// The returned name points into library storage, so read it with Marshal.PtrToStringAnsi
        /// and do not free it.
        /// </summary>
        [SuppressUnmanagedCodeSecurity, DllImport("avutil-51.dll", CallingConvention = CallingConvention.Cdecl, CharSet = CharSet.Ansi), Pure]
        public static extern sbyte* av_get_sample_fmt_name(AVSampleFormat sample_fmt);

        [SuppressUnmanagedCodeSecurity, DllImport("avutil-51.dll", CallingConvention = CallingConvention.Cdecl, CharSet = CharSet.Ansi), Pure]
        public static extern AVSampleFormat av_get_sample_fmt(string name);

        [SuppressUnmanagedCodeSecurity, DllImport("avutil-51.dll", CallingConvention = CallingConvention.Cdecl, CharSet = CharSet.Ansi), Pure]
        public static extern AVSampleFormat av_get_alt_sample_fmt(AVSampleFormat sample_fmt, int planar);

        [SuppressUnmanagedCodeSecurity, DllImport("avutil-51.dll", CallingConvention = CallingConvention.Cdecl, CharSet = CharSet.Ansi), Pure]
        public static extern sbyte* av_get_sample_fmt_string(sbyte* buf, int buf_size, AVSampleFormat sample_fmt);

        [SuppressUnmanagedCodeSecurity, DllImport("avutil-51.dll", CallingConvention = CallingConvention.Cdecl, CharSet = CharSet.Ansi), Pure, Obsolete]
        public static extern int av_get_bits_per_sample_fmt(AVSampleFormat sample_fmt);

        [SuppressUnmanagedCodeSecurity, DllImport("avutil-51.dll", CallingConvention = CallingConvention.Cdecl, CharSet = CharSet.Ansi), Pure]
        public static extern int av_get_bytes_per_sample(AVSampleFormat sample_fmt);

        [SuppressUnmanagedCodeSecurity, DllImport("avutil-51.dll", CallingConvention = CallingConvention.Cdecl, CharSet = CharSet.Ansi), Pure]
        public static extern int av_sample_fmt_is_planar(AVSampleFormat sample_fmt);

        /// <summary>
        /// These sample functions lay out nb_channels by nb_samples of sample_fmt, with align
        /// controlling row padding. The int results are sizes or status codes, negative on error.
        /// </summary>
        [SuppressUnmanagedCodeSecurity, DllImport("avutil-51.dll", CallingConvention = CallingConvention.Cdecl, CharSet = CharSet.Ansi), Pure]
        public static extern int av_samples_get_buffer_size(int* linesize, int nb_channels, int nb_samples, AVSampleFormat sample_fmt, int align);

        [SuppressUnmanagedCodeSecurity, DllImport("avutil-51.dll", CallingConvention = CallingConvention.Cdecl, CharSet = CharSet.Ansi), Pure]
        public static extern int av_samples_fill_arrays(byte** audio_data, int* linesize, byte* buf, int nb_channels, int nb_samples, AVSampleFormat sample_fmt, int align);

        [SuppressUnmanagedCodeSecurity, DllImport("avutil-51.dll", CallingConvention = CallingConvention.Cdecl, CharSet = CharSet.Ansi), Pure]
        public static extern int av_samples_alloc(byte** audio_data, int* linesize, int nb_channels, int nb_samples, AVSampleFormat sample_fmt, int align);

        /// <summary>
        /// These entry points are marked Obsolete and sit beside newer av_opt_* equivalents further
        /// down. Calling them compiles with a warning.
        /// </summary>
        [SuppressUnmanagedCodeSecurity, DllImport("avutil-51.dll", CallingConvention = CallingConvention.Cdecl, CharSet = CharSet.Ansi), Pure, Obsolete]
        public static extern AVOption* av_find_opt(void* obj, sbyte* name, sbyte* unit, int mask, int flags);

        [SuppressUnmanagedCodeSecurity, DllImport("avutil-51.dll", CallingConvention = CallingConvention.Cdecl, CharSet = CharSet.Ansi), Pure, Obsolete]
        public static extern int av_set_string3(void* obj, sbyte* name, sbyte* val, int alloc, AVOption** o_out);

        [SuppressUnmanagedCodeSecurity, DllImport("avutil-51.dll", CallingConvention = CallingConvention.Cdecl, CharSet = CharSet.Ansi), Pure, Obsolete]
        public static extern AVOption* av_set_double(void* obj, sbyte* name, double n);

        [SuppressUnmanagedCodeSecurity, DllImport("avutil-51.dll", CallingConvention = CallingConvention.Cdecl, CharSet = CharSet.Ansi), Pure, Obsolete]
        public static extern AVOption* av_set_q(void* obj, sbyte* name, AVRational n);

        [SuppressUnmanagedCodeSecurity, DllImport("avutil-51.dll", CallingConvention = CallingConvention.Cdecl, CharSet = CharSet.Ansi), Pure, Obsolete]
        public static extern AVOption* av_set_int(void* obj, sbyte* name, long n);

        [SuppressUnmanagedCodeSecurity, DllImport("avutil-51.dll", CallingConvention = CallingConvention.Cdecl, CharSet = CharSet.Ansi), Pure]
        public static extern double av_get_double(void* obj, sbyte* name, AVOption** o_out);

        [SuppressUnmanagedCodeSecurity, DllImport("avutil-51.dll", CallingConvention = CallingConvention.Cdecl, CharSet = CharSet.Ansi), Pure]
        public static extern AVRational av_get_q(void* obj, sbyte* name, AVOption** o_out);

        [SuppressUnmanagedCodeSecurity, DllImport("avutil-51.dll", CallingConvention = CallingConvention.Cdecl, CharSet = CharSet.Ansi), Pure]
        public static extern long av_get_int(void* obj, sbyte* name, AVOption** o_out);

        [SuppressUnmanagedCodeSecurity, DllImport("avutil-51.dll", CallingConvention = CallingConvention.Cdecl, CharSet = CharSet.Ansi), Pure, Obsolete]
        public static extern sbyte* av_get_string(void* obj, sbyte* name, AVOption** o_out, sbyte* buf, int buf_len);

        [SuppressUnmanagedCodeSecurity, DllImport("avutil-51.dll", CallingConvention = CallingConvention.Cdecl, CharSet = CharSet.Ansi), Pure, Obsolete]
        public static extern AVOption* av_next_option(void* obj, AVOption* last);

        /// <summary>
        /// From here the av_opt_* functions work on any object whose first field points to an
        /// AVClass. The int results follow the library's convention of 0 or positive on success and
        /// negative on error.
        /// </summary>
        [SuppressUnmanagedCodeSecurity, DllImport("avutil-51.dll", CallingConvention = CallingConvention.Cdecl, CharSet = CharSet.Ansi), Pure]
        public static extern int av_opt_show2(void* obj, void* av_log_obj, int req_flags, int rej_flags);

        [SuppressUnmanagedCodeSecurity, DllImport("avutil-51.dll", CallingConvention = CallingConvention.Cdecl, CharSet = CharSet.Ansi), Pure]
        public static extern void av_opt_set_defaults(void* s);

        [SuppressUnmanagedCodeSecurity, DllImport("avutil-51.dll", CallingConvention = CallingConvention.Cdecl, CharSet = CharSet.Ansi), Pure, Obsolete]
        public static extern void av_opt_set_defaults2(void* s, int mask, int flags);

        [SuppressUnmanagedCodeSecurity, DllImport("avutil-51.dll", CallingConvention = CallingConvention.Cdecl, CharSet = CharSet.Ansi), Pure]
        public static extern int av_set_options_string(void* ctx, sbyte* opts, sbyte* key_val_sep, sbyte* pairs_sep);

        [SuppressUnmanagedCodeSecurity, DllImport("avutil-51.dll", CallingConvention = CallingConvention.Cdecl, CharSet = CharSet.Ansi), Pure]
        public static extern void av_opt_free(void* obj);

        [SuppressUnmanagedCodeSecurity, DllImport("avutil-51.dll", CallingConvention = CallingConvention.Cdecl, CharSet = CharSet.Ansi), Pure]
        public static extern int av_opt_flag_is_set(void* obj, sbyte* field_name, sbyte* flag_name);

        [SuppressUnmanagedCodeSecurity, DllImport("avutil-51.dll", CallingConvention = CallingConvention.Cdecl, CharSet = CharSet.Ansi), Pure]
        public static extern int av_opt_set_dict(void* obj, AVDictionary** options);

        [SuppressUnmanagedCodeSecurity, DllImport("avutil-51.dll", CallingConvention = CallingConvention.Cdecl, CharSet = CharSet.Ansi), Pure]
        public static extern int av_opt_eval_flags(void* obj, AVOption* o, sbyte* val, int* flags_out);

        [SuppressUnmanagedCodeSecurity, DllImport("avutil-51.dll", CallingConvention = CallingConvention.Cdecl, CharSet = CharSet.Ansi), Pure]
        public static extern int av_opt_eval_int(void* obj, AVOption* o, sbyte* val, int* int_out);

        [SuppressUnmanagedCodeSecurity, DllImport("avutil-51.dll", CallingConvention = CallingConvention.Cdecl, CharSet = CharSet.Ansi), Pure]
        public static extern int av_opt_eval_int64(void* obj, AVOption* o, sbyte* val, long* int64_out);

        [SuppressUnmanagedCodeSecurity, DllImport("avutil-51.dll", CallingConvention = CallingConvention.Cdecl, CharSet = CharSet.Ansi), Pure]
        public static extern int av_opt_eval_float(void* obj, AVOption* o, sbyte* val, float* float_out);

        [SuppressUnmanagedCodeSecurity, DllImport("avutil-51.dll", CallingConvention = CallingConvention.Cdecl, CharSet = CharSet.Ansi), Pure]
        public static extern int av_opt_eval_double(void* obj, AVOption* o, sbyte* val, double* double_out);

        [SuppressUnmanagedCodeSecurity, DllImport("avutil-51.dll", CallingConvention = CallingConvention.Cdecl, CharSet = CharSet.Ansi), Pure]
        public static extern int av_opt_eval_q(void* obj, AVOption* o, sbyte* val, AVRational* q_out);

        [SuppressUnmanagedCodeSecurity, DllImport("avutil-51.dll", CallingConvention = CallingConvention.Cdecl, CharSet = CharSet.Ansi), Pure]
        public static extern AVOption* av_opt_find(void* obj, sbyte* name, sbyte* unit, int opt_flags, int search_flags);

        [SuppressUnmanagedCodeSecurity, DllImport("avutil-51.dll", CallingConvention = CallingConvention.Cdecl, CharSet = CharSet.Ansi), Pure]
        public static extern AVOption* av_opt_find2(void* obj, sbyte* name, sbyte* unit, int opt_flags, int search_flags, void** target_obj);

        [SuppressUnmanagedCodeSecurity, DllImport("avutil-51.dll", CallingConvention = CallingConvention.Cdecl, CharSet = CharSet.Ansi), Pure]
        public static extern AVOption* av_opt_next(void* obj, AVOption* prev);

        [SuppressUnmanagedCodeSecurity, DllImport("avutil-51.dll", CallingConvention = CallingConvention.Cdecl, CharSet = CharSet.Ansi), Pure]
        public static extern void* av_opt_child_next(void* obj, void* prev);

        [SuppressUnmanagedCodeSecurity, DllImport("avutil-51.dll", CallingConvention = CallingConvention.Cdecl, CharSet = CharSet.Ansi), Pure]
        public static extern AVClass* av_opt_child_class_next(AVClass* parent, AVClass* prev);

        /// <summary>
        /// Unlike its neighbours, this overload takes managed strings, which are marshaled as ANSI
        /// through CharSet.Ansi, so callers need not pin sbyte buffers.
        /// </summary>
        [SuppressUnmanagedCodeSecurity, DllImport("avutil-51.dll", CallingConvention = CallingConvention.Cdecl, CharSet = CharSet.Ansi), Pure]
        public static extern int av_opt_set(void* obj, string name, string val, int search_flags);

        [SuppressUnmanagedCodeSecurity, DllImport("avutil-51.dll", CallingConvention = CallingConvention.Cdecl, CharSet = CharSet.Ansi), Pure]
        public static extern int av_opt_set_int(void* obj, sbyte* name, long val, int search_flags);

        [SuppressUnmanagedCodeSecurity, DllImport("avutil-51.dll", CallingConvention = CallingConvention.Cdecl, CharSet = CharSet.Ansi), Pure]
        public static extern int av_opt_set_double(void* obj, sbyte* name, double val, int search_flags);

        [SuppressUnmanagedCodeSecurity, DllImport("avutil-51.dll", CallingConvention = CallingConvention.Cdecl, CharSet = CharSet.Ansi), Pure]
        public static extern int av_opt_set_q(void* obj, sbyte* name, AVRational val, int search_flags);

        [SuppressUnmanagedCodeSecurity, DllImport("avutil-51.dll", CallingConvention = CallingConvention.Cdecl, CharSet = CharSet.Ansi), Pure]
        public static extern int av_opt_get(void* obj, sbyte* name, int search_flags, byte** out_val);

        [SuppressUnmanagedCodeSecurity, DllImport("avutil-51.dll", CallingConvention = CallingConvention.Cdecl, CharSet = CharSet.Ansi), Pure]
        public static extern int av_opt_get_int(void* obj, sbyte* name, int search_flags, long* out_val);

        [SuppressUnmanagedCodeSecurity, DllImport("avutil-51.dll", CallingConvention = CallingConvention.Cdecl, CharSet = CharSet.Ansi), Pure]
        public static extern int av_opt_get_double(void* obj, sbyte* name, int search_flags, double* out_val);

        [SuppressUnmanagedCodeSecurity, DllImport("avutil-51.dll", CallingConvention = CallingConvention.Cdecl, CharSet = CharSet.Ansi), Pure]
        public static extern int av_opt_get_q(void* obj, sbyte* name, int search_flags, AVRational* out_val);

        /// <summary>
        /// Two overloads share this entry point. This one takes a native C string for the name, and
        /// the one below takes a managed string that is marshaled to ANSI.
        /// </summary>
        [SuppressUnmanagedCodeSecurity, DllImport("avutil-51.dll", CallingConvention = CallingConvention.Cdecl, CharSet = CharSet.Ansi), Pure]
        public static extern void* av_opt_ptr(AVClass* avclass, void* obj, sbyte* name);

        [SuppressUnmanagedCodeSecurity, DllImport("avutil-51.dll", CallingConvention = CallingConvention.Cdecl, CharSet = CharSet.Ansi), Pure]
        public static extern void* av_opt_ptr(AVClass* avclass, void* obj, string name);

        [SuppressUnmanagedCodeSecurity, DllImport("avutil-51.dll", CallingConvention = CallingConvention.Cdecl, CharSet = CharSet.Ansi), Pure]
        public static extern PixelFormat av_get_pix_fmt(string name);

        [SuppressUnmanagedCodeSecurity, DllImport("avutil-51.dll", CallingConvention = CallingConvention.Cdecl, CharSet = CharSet.Ansi), Pure]
        public static extern sbyte* av_get_pix_fmt_name(PixelFormat pix_fmt);

        [SuppressUnmanagedCodeSecurity, DllImport("avutil-51.dll", CallingConvention = CallingConvention.Cdecl, CharSet = CharSet.Ansi), Pure]
        public static extern sbyte* av_get_pix_fmt_string(sbyte* buf, int buf_size, PixelFormat pix_fmt);

        /// <summary>
        /// Writes the reduced fraction of num/den, with each part limited by max, into dst_num and
        /// dst_den. For example, 30000/1001 with max 1000 is brought back within 1000. The return
        /// value reports whether the reduction was exact.
        /// </summary>
        [SuppressUnmanagedCodeSecurity, DllImport("avutil-51.dll", CallingConvention = CallingConvention.Cdecl, CharSet = CharSet.Ansi), Pure]
        public static extern int av_reduce(int* dst_num, int* dst_den, [In] long num, [In] long den, [In] long max);

        /// <summary>
        /// The rational arithmetic functions take and return AVRational by value, so the struct
        /// layout of two ints must match the native one.
        /// </summary>
        [SuppressUnmanagedCodeSecurity, DllImport("avutil-51.dll", CallingConvention = CallingConvention.Cdecl, CharSet = CharSet.Ansi), Pure]
        public static extern AVRational av_mul_q([In] AVRational b, [In] AVRational c);
        /// <summary>
        /// Divides b by c and returns the quotient as a rational.
        /// </summary>
        [SuppressUnmanagedCodeSecurity, DllImport("avutil-51.dll", CallingConvention = CallingConvention.Cdecl, CharSet = CharSet.Ansi), Pure]
        public static extern AVRational av_div_q([In] AVRational b, [In] AVRational c);
        /// <summary>
        /// Adds two rationals and returns the sum as a rational.
        /// </summary>
        [SuppressUnmanagedCodeSecurity, DllImport("avutil-51.dll", CallingConvention = CallingConvention.Cdecl, CharSet = CharSet.Ansi), Pure]
        public static extern AVRational av_add_q([In] AVRational b, [In] AVRational c);
        /// <summary>
        /// Subtracts c from b and returns the difference as a rational.
        /// </summary>
        [SuppressUnmanagedCodeSecurity, DllImport("avutil-51.dll", CallingConvention = CallingConvention.Cdecl, CharSet = CharSet.Ansi), Pure]
        public static extern AVRational av_sub_q([In] AVRational b, [In] AVRational c);

        /// <summary>
        /// Approximates d as a fraction whose parts do not exceed max. For example, 29.97 with a
        /// small max returns a nearby fraction rather than an exact one.
        /// </summary>
        [SuppressUnmanagedCodeSecurity, DllImport("avutil-51.dll", CallingConvention = CallingConvention.Cdecl, CharSet = CharSet.Ansi), Pure]
        public static extern AVRational av_d2q([In] double d, [In] int max);

        [SuppressUnmanagedCodeSecurity, DllImport("avutil-51.dll", CallingConvention = CallingConvention.Cdecl, CharSet = CharSet.Ansi), Pure]
        public static extern int av_nearer_q([In] AVRational q, [In] AVRational q1, [In] AVRational q2);

        /// <summary>
        /// q_list points to a native array of AVRational. The caller must supply that array,
        /// together with whatever terminating entry the library expects.
        /// </summary>
        [SuppressUnmanagedCodeSecurity, DllImport("avutil-51.dll", CallingConvention = CallingConvention.Cdecl, CharSet = CharSet.Ansi), Pure]
        public static extern int av_find_nearest_q_idx([In] AVRational q, [In] IntPtr q_list);

        /// <summary>
        /// The returned FIFO belongs to the caller and is released with av_fifo_free. The read and
        /// write pointers inside it are what av_fifo_peek2 relies on.
        /// </summary>
        [SuppressUnmanagedCodeSecurity, DllImport("avutil-51.dll", CallingConvention = CallingConvention.Cdecl, CharSet = CharSet.Ansi), Pure]
        public static extern AVFifoBuffer* av_fifo_alloc(uint size);

        [SuppressUnmanagedCodeSecurity, DllImport("avutil-51.dll", CallingConvention = CallingConvention.Cdecl, CharSet = CharSet.Ansi), Pure]
        public static extern void av_fifo_free(AVFifoBuffer* f);

        [SuppressUnmanagedCodeSecurity, DllImport("avutil-51.dll", CallingConvention = CallingConvention.Cdecl, CharSet = CharSet.Ansi), Pure]
        public static extern void av_fifo_reset(AVFifoBuffer* f);

        [SuppressUnmanagedCodeSecurity, DllImport("avutil-51.dll", CallingConvention = CallingConvention.Cdecl, CharSet = CharSet.Ansi), Pure]
        public static extern int av_fifo_size(AVFifoBuffer* f);

        [SuppressUnmanagedCodeSecurity, DllImport("avutil-51.dll", CallingConvention = CallingConvention.Cdecl, CharSet = CharSet.Ansi), Pure]
        public static extern int av_fifo_space(AVFifoBuffer* f);

        /// <summary>
        /// func is called with the destination and a byte count. A delegate created inline is only
        /// kept alive for the duration of the call.
        /// </summary>
        [SuppressUnmanagedCodeSecurity, DllImport("avutil-51.dll", CallingConvention = CallingConvention.Cdecl, CharSet = CharSet.Ansi), Pure]
        public static extern int av_fifo_generic_read(AVFifoBuffer* f, void* dest, int buf_size, av_fif_generic_read_func func);

        [SuppressUnmanagedCodeSecurity, DllImport("avutil-51.dll", CallingConvention = CallingConvention.Cdecl, CharSet = CharSet.Ansi), Pure]
        public static extern int av_fifo_generic_write(AVFifoBuffer* f, void* src, int size, av_fif_generic_write_func func);

        [SuppressUnmanagedCodeSecurity, DllImport("avutil-51.dll", CallingConvention = CallingConvention.Cdecl, CharSet = CharSet.Ansi), Pure]
        public static extern int av_fifo_realloc2(AVFifoBuffer* f, uint size);

        [SuppressUnmanagedCodeSecurity, DllImport("avutil-51.dll", CallingConvention = CallingConvention.Cdecl, CharSet = CharSet.Ansi), Pure]
        public static extern void av_fifo_drain(AVFifoBuffer* f, int size);

        /// <summary>
        /// Returns the version packed one byte per part, which the Version property unpacks.
        /// </summary>
        [SuppressUnmanagedCodeSecurity, DllImport("avutil-51.dll", CallingConvention = CallingConvention.Cdecl, CharSet = CharSet.Ansi), Pure]
        public static extern int avutil_version();

        [SuppressUnmanagedCodeSecurity, DllImport("avutil-51.dll", CallingConvention = CallingConvention.Cdecl, CharSet = CharSet.Ansi), Pure]
        public static extern IntPtr avutil_configuration();

        [SuppressUnmanagedCodeSecurity, DllImport("avutil-51.dll", CallingConvention = CallingConvention.Cdecl, CharSet = CharSet.Ansi), Pure]
        public static extern sbyte* avutil_license();

        [SuppressUnmanagedCodeSecurity, DllImport("avutil-51.dll", CallingConvention = CallingConvention.Cdecl, CharSet = CharSet.Ansi), Pure]
        public static extern sbyte* av_get_media_type_string([In] AVMediaType media_type);

        [SuppressUnmanagedCodeSecurity, DllImport("avutil-51.dll", CallingConvention = CallingConvention.Cdecl, CharSet = CharSet.Ansi), Pure]
        public static extern byte av_get_picture_type_char([In] AVPictureType pict_type);

        [SuppressUnmanagedCodeSecurity, DllImport("avutil-51.dll", CallingConvention = CallingConvention.Cdecl, CharSet = CharSet.Ansi), Pure]
        public static extern void av_image_fill_max_pixsteps(int* max_pixsteps, int* max_pixstep_comps, [In] AVPixFmtDescriptor* pixdesc);

        [SuppressUnmanagedCodeSecurity, DllImport("avutil-51.dll", CallingConvention = CallingConvention.Cdecl, CharSet = CharSet.Ansi), Pure]
        public static extern int av_image_get_linesize(PixelFormat pix_fmt, int width, int plane);

        [SuppressUnmanagedCodeSecurity, DllImport("avutil-51.dll", CallingConvention = CallingConvention.Cdecl, CharSet = CharSet.Ansi), Pure]
        public static extern int av_image_fill_linesizes(int* linesizes, PixelFormat pix_fmt, int width);

        /// <summary>
        /// BytePtrArray4 receives one pointer per image plane. These image functions return sizes
        /// or negative error codes.
        /// </summary>
        [SuppressUnmanagedCodeSecurity, DllImport("avutil-51.dll", CallingConvention = CallingConvention.Cdecl, CharSet = CharSet.Ansi), Pure]
        public static extern int av_image_fill_pointers(BytePtrArray4* data, PixelFormat pix_fmt, int height, byte* ptr, [In] int* linesizes);

        [SuppressUnmanagedCodeSecurity, DllImport("avutil-51.dll", CallingConvention = CallingConvention.Cdecl, CharSet = CharSet.Ansi), Pure]
        public static extern int av_image_alloc(BytePtrArray4* pointers, int* linesizes, int w, int h, PixelFormat pix_fmt, int align);

        [SuppressUnmanagedCodeSecurity, DllImport("avutil-51.dll", CallingConvention = CallingConvention.Cdecl, CharSet = CharSet.Ansi), Pure]
        public static extern void av_image_copy_plane(byte* dst, int dst_linesize, [In] byte* src, int src_linesize, int bytewidth, int height);

        [SuppressUnmanagedCodeSecurity, DllImport("avutil-51.dll", CallingConvention = CallingConvention.Cdecl, CharSet = CharSet.Ansi), Pure]
        public static extern void av_image_copy(BytePtrArray4* data, int* dst_linesizes, [In] BytePtrArray4* src_data, [In] int* src_linesizes, PixelFormat pix_fmt, int width, int height);

        /// <summary>
        /// The dimensions are unsigned, so negative widths passed in wrap to large values and are
        /// then rejected by the size check.
        /// </summary>
        [SuppressUnmanagedCodeSecurity, DllImport("avutil-51.dll", CallingConvention = CallingConvention.Cdecl, CharSet = CharSet.Ansi), Pure]
        public static extern int av_image_check_size(uint w, uint h, int log_offset, void* log_ctx);

        [SuppressUnmanagedCodeSecurity, DllImport("avutil-51.dll", CallingConvention = CallingConvention.Cdecl, CharSet = CharSet.Ansi), Pure]
        public static extern int ff_set_systematic_pal2(uint* pal, PixelFormat pix_fmt);

        [SuppressUnmanagedCodeSecurity, DllImport("avutil-51.dll", CallingConvention = CallingConvention.Cdecl, CharSet = CharSet.Ansi), Pure]
        public static extern long av_gcd([In] long a, [In] long b);

        /// <summary>
        /// Computes a*b/c in the library's wider arithmetic. For example, av_rescale_q(90000,
        /// 1/90000, AV_TIME_BASE_Q) rescales one second from a 90 kHz base to 1000000 microseconds.
        /// </summary>
        [SuppressUnmanagedCodeSecurity, DllImport("avutil-51.dll", CallingConvention = CallingConvention.Cdecl, CharSet = CharSet.Ansi), Pure]
        public static extern long av_rescale([In] long a, [In] long b, [In] long c);

        [SuppressUnmanagedCodeSecurity, DllImport("avutil-51.dll", CallingConvention = CallingConvention.Cdecl, CharSet = CharSet.Ansi), Pure]
        public static extern long av_rescale_rnd([In] long a, [In] long b, [In] long c, [In] AVRounding parameter4);

        [SuppressUnmanagedCodeSecurity, DllImport("avutil-51.dll", CallingConvention = CallingConvention.Cdecl, CharSet = CharSet.Ansi), Pure]
        public static extern long av_rescale_q([In] long a, [In] AVRational bq, [In] AVRational cq);

        /// <summary>
        /// Compares two timestamps that are in different time bases, returning -1, 0 or 1.
        /// </summary>
        [SuppressUnmanagedCodeSecurity, DllImport("avutil-51.dll", CallingConvention = CallingConvention.Cdecl, CharSet = CharSet.Ansi), Pure]
        public static extern int av_compare_ts([In] long ts_a, [In] AVRational tb_a, [In] long ts_b, [In] AVRational tb_b);

        [SuppressUnmanagedCodeSecurity, DllImport("avutil-51.dll", CallingConvention = CallingConvention.Cdecl, CharSet = CharSet.Ansi), Pure]
        public static extern long av_compare_mod([In] ulong a, [In] ulong b, [In] ulong mod);

        /// <summary>
        /// These conversions reinterpret IEEE bit patterns carried in integers, or convert to and
        /// from AVExtFloat. They do not perform a numeric cast.
        /// </summary>
        [SuppressUnmanagedCodeSecurity, DllImport("avutil-51.dll", CallingConvention = CallingConvention.Cdecl, CharSet = CharSet.Ansi), Pure]
        public static extern double av_int2dbl([In] long v);

        [SuppressUnmanagedCodeSecurity, DllImport("avutil-51.dll", CallingConvention = CallingConvention.Cdecl, CharSet = CharSet.Ansi), Pure]
        public static extern float av_int2flt([In] int v);

        [SuppressUnmanagedCodeSecurity, DllImport("avutil-51.dll", CallingConvention = CallingConvention.Cdecl, CharSet = CharSet.Ansi), Pure]
        public static extern double av_ext2dbl([In] AVExtFloat ext);

        [SuppressUnmanagedCodeSecurity, DllImport("avutil-51.dll", CallingConvention = CallingConvention.Cdecl, CharSet = CharSet.Ansi), Pure]
        public static extern long av_dbl2int([In] double d);

        [SuppressUnmanagedCodeSecurity, DllImport("avutil-51.dll", CallingConvention = CallingConvention.Cdecl, CharSet = CharSet.Ansi), Pure]
        public static extern int av_flt2int([In] float d);

        [SuppressUnmanagedCodeSecurity, DllImport("avutil-51.dll", CallingConvention = CallingConvention.Cdecl, CharSet = CharSet.Ansi), Pure]
        public static extern AVExtFloat av_dbl2ext([In] double d);

        /// <summary>
        /// prev is passed by reference so that a returned entry can be fed back in to continue
        /// iteration. The key is marshaled as an ANSI string.
        /// </summary>
        [SuppressUnmanagedCodeSecurity, DllImport("avutil-51.dll", CallingConvention = CallingConvention.Cdecl, CharSet = CharSet.Ansi), Pure]
        public static extern AVDictionaryEntry* av_dict_get(ref AVDictionary m, [MarshalAs(UnmanagedType.LPStr)] string key, ref AVDictionaryEntry prev, int flags);

        /// <summary>
        /// pm is the address of the dictionary pointer, so the library can allocate the dictionary
        /// when *pm is null and replace the pointer.
        /// </summary>
        [SuppressUnmanagedCodeSecurity, DllImport("avutil-51.dll", CallingConvention = CallingConvention.Cdecl, CharSet = CharSet.Ansi), Pure]
        public static extern int av_dict_set(AVDictionary** pm, [MarshalAs(UnmanagedType.LPStr)] string key, [MarshalAs(UnmanagedType.LPStr)] string value, int flags);

        [SuppressUnmanagedCodeSecurity, DllImport("avutil-51.dll", CallingConvention = CallingConvention.Cdecl, CharSet = CharSet.Ansi), Pure]
        public static extern void av_dict_copy(AVDictionary** dst, AVDictionary* src, int flags);

        [SuppressUnmanagedCodeSecurity, DllImport("avutil-51.dll", CallingConvention = CallingConvention.Cdecl, CharSet = CharSet.Ansi), Pure]
        public static extern void av_dict_free(AVDictionary** m);
        #endregion

        /// <summary>
        /// Packs four characters into a uint with a in the highest byte. For example,
        /// 'A','B','C','D' gives 0x41424344. Each sbyte is cast to byte first, so a negative value
        /// such as -1 contributes 0xFF instead of sign-extending to 0xFFFFFFFF.
        /// </summary>
        public static uint MKBETAG(sbyte a, sbyte b, sbyte c, sbyte d)
        {
            return ((((uint)(byte)d | ((uint)(byte)c << 8)) | ((uint)(byte)b << 0x10)) | ((uint)(byte)a << 0x18));
        }

        /// <summary>
        /// Set the initial state of this class
        /// </summary>
        static libavutil()
        {
            // Any exception escaping here is wrapped in a TypeInitializationException, and the
            // type then stays unusable for the rest of the process.
            Initialize();
        }

        public static string License
        {
            get
            {
                // The license text is a static string in the library, so it is copied with
                // PtrToStringAnsi and never freed. A null pointer yields null.
                sbyte* t = avutil_license();
                return Marshal.PtrToStringAnsi(new IntPtr(t));
            }
        }

        public static string Version
        {
            get
            {
                // Masks off one byte per part. For example, 0x330A64 gives 51.10.100. Bits above
                // the third byte are ignored.
                var ver = avutil_version();
                var major = (ver & 0xFF0000) >> 16;
                var minor = (ver & 0x00FF00) >> 8;
                var micro = (ver & 0x0000FF);
                return string.Format("{0}.{1}.{2}", major, minor, micro);
            }
        }

        public static bool Initialize()
        {
            // Load the FFMPEG shared libraries once
            if (!_initialized)
            {
                try
                {
                    // On any failures below, we fall through and throw an exception back
                    // to the caller.
                    // So just try to load the libs and log success.
                    try
                    {
                        // The library is loaded from an FFmpeg subfolder before any P/Invoke in
                        // this class runs, including avutil_version in the log line below.
                        NativeLibLoader.LoadFromStandardPath("FFmpeg\\" + AVUTIL_DLL_NAME);

                        // Reading Version here calls into the DLL, so this line must stay after
                        // the load.
                        Log.Video.Info($"libavutil.Initialize: Loaded native dlls, version: {Version}");
                        // The flag is set before the license check. If that check throws, the flag
                        // stays true and a later call returns true without checking again.
                        _initialized = true;
                    }
                    catch (Exception e)
                    {
                        // A failed load is wrapped in a new exception, with the cause kept as
                        // InnerException. The outer catch then logs it and rethrows it.
                        throw new Exception("Failed to load native dlls", e);
                    }

                    // Check the license to validate we're using an LGPL licensed dll.

                    var license = License;
                    // Contains is case-sensitive ordinal matching, so only the exact uppercase
                    // "LGPL" passes. If License returned null, this line throws
                    // NullReferenceException, which the outer catch also logs and rethrows.
                    if (!license.Contains("LGPL"))
                    {
                        throw new Exception("Trying to use version that is not licensed under LGPL");
                    }
                }
                catch (Exception ex)
                {
                    Log.Video.ErrorFormat("libavutil.Initialize: failed to initialize\n" + ex);
                    // The bare throw keeps the original stack trace while still letting the
                    // failure reach the static constructor or the caller.
                    throw;
                }
            }

            return _initialized;
        }

        private static double av_q2d(AVRational a)
        {
            // The numerator is divided as a double, so den of 0 gives an infinity, or NaN when num
            // is also 0, instead of throwing.
            return (a.num / (double)a.den);
        }

        /// <summary>
        /// Returns the address offs bytes from the read pointer, wrapping once around the ring. For
        /// example, with buffer at 0, end at 100 and rptr at 90, offs 20 gives 110, which becomes
        /// 10. With rptr at 5, offs -10 gives -5, which becomes 95. The offset must stay within one
        /// buffer length either way, since only one wrap is applied.
        /// </summary>
        private static unsafe byte* av_fifo_peek2(AVFifoBuffer* f, int offs)
        {
            byte* tptr = f->rptr + offs;
            if (tptr >= f->end)
            {
                tptr = f->buffer + (tptr - f->end);
            }
            else if (tptr < f->buffer)
            {
                tptr = f->end - (f->buffer - tptr);
            }

            return tptr;
        }

        [Obsolete]
        private static unsafe byte av_fifo_peek(AVFifoBuffer* f, int offs)
        {
            // Reads the single byte at the wrapped address from av_fifo_peek2, with the same
            // offset limits.
            return *(av_fifo_peek2(f, offs));
        }

        /// <summary>
        /// Throws when cond is false, after printing diagnostics to the console.
        /// </summary>
        public static void av_assert0(bool cond)
        {
            if (!cond)
            {
                // Display the current stack trace
                StackTrace st = new StackTrace(new StackFrame(true));

                // Display stack trace information
                System.Console.WriteLine(" Stack trace for current level: {0}", st.ToString());

                // Get information about this stack level
                StackFrame sf = st.GetFrame(0);
                // The trace holds only the frame built in this method, so the file, method and
                // position printed are those of av_assert0 itself. File and line data need debug
                // symbols; without them the file name is null and the numbers are 0.
                System.Console.WriteLine(" File: {0}", sf.GetFileName());
                System.Console.WriteLine(" Method: {0}", sf.GetMethod().Name);
                System.Console.WriteLine(" Line Number: {0}", sf.GetFileLineNumber());
                System.Console.WriteLine(" Column Number: {0}", sf.GetFileColumnNumber());

                // A plain Exception is thrown, so callers cannot catch assertion failures
                // separately from other errors by type.
                throw new Exception("av_assert0 failed");
            }
        }

        #endregion
    }
}
