/*
 * Exposes the native swscale-2.dll image scaling and pixel-format conversion library to managed
 * code through P/Invoke declarations, a flags enum, two native-layout structs and a large set of
 * integer constants. The static constructor assigns every constant and then runs the avutil
 * wrapper's Initialize and this class's own, so the loader step and license check happen before
 * any extern method here is first called. A typical path creates a context with sws_getContext or
 * sws_getCachedContext, calls sws_scale per frame or slice, and releases it with sws_freeContext.
 * Filter vectors and filters follow the same allocate, use, free pattern.
 */
using TelnoRen.Services.Logging;
using TelnoRen.Utilities;
using System;
using System.Runtime.InteropServices;
using System.Security;
using TelnoRen.Video.FFmpeg.Interop.ffmpeg.avutil;


namespace TelnoRen.Video.FFmpeg.Interop.ffmpeg.swscale
{
    public static partial class libswscale
    {
        /// <summary>
        /// Bit values for the flags parameter of sws_getContext and sws_getCachedContext. The enum
        /// has no Flags attribute, but members still combine with |, e.g. SWS_BICUBIC |
        /// SWS_ACCURATE_RND gives 4 + 262144 = 262148. SWS_SRC_V_CHR_DROP_SHIFT shares the value 16
        /// with SWS_POINT; it is a shift count to use with &gt;&gt;, not a bit to OR in.
        /// </summary>
        public enum Flags
        {
            SWS_FAST_BILINEAR = 1,
            SWS_BILINEAR = 2,
            SWS_BICUBIC = 4,
            SWS_X = 8,
            SWS_POINT = 16,
            SWS_AREA = 32,
            SWS_BICUBLIN = 64,
            SWS_GAUSS = 128,
            SWS_SINC = 256,
            SWS_LANCZOS = 512,
            SWS_SPLINE = 1024,
            /// <summary>
            /// 196608 is 3 &lt;&lt; 16, two bits starting at bit 16; (flags &amp; mask) &gt;&gt;
            /// SWS_SRC_V_CHR_DROP_SHIFT yields 0 to 3, e.g. flags holding 131072 give 2.
            /// </summary>
            SWS_SRC_V_CHR_DROP_MASK = 196608,
            SWS_SRC_V_CHR_DROP_SHIFT = 16,
            SWS_PARAM_DEFAULT = 123456,
            SWS_PRINT_INFO = 4096,
            SWS_FULL_CHR_H_INT = 8192,
            SWS_FULL_CHR_H_INP = 16384,
            SWS_DIRECT_BGR = 32768,
            SWS_ACCURATE_RND = 262144,
            SWS_BITEXACT = 524288,
        }

        /// <summary>
        /// Native-layout struct returned by sws_getDefaultFilter and read through a pointer into
        /// native memory, so its four pointer fields must keep this order and no fields may be
        /// added. To pass one to sws_getContext, cast the SwsFilter* to IntPtr for srcFilter or
        /// dstFilter.
        /// </summary>
        public struct SwsFilter
        {
            public unsafe SwsVector* lumH;

            public unsafe SwsVector* lumV;

            public unsafe SwsVector* chrH;

            public unsafe SwsVector* chrV;
        }

        /// <summary>
        /// Native vector layout: a coefficient pointer followed by its count. The fields are
        /// private, so outside this struct a SwsVector* serves only as a handle passed between the
        /// sws_*Vec functions.
        /// </summary>
        public struct SwsVector
        {
            private unsafe double* coeff;

            private int length;
        }

        /// <summary>
        /// The DllImport attributes below repeat this literal instead of using the constant, so
        /// renaming the library means changing every attribute and the path given in Initialize as
        /// well.
        /// </summary>
        private const string SWSCALE_DLL_NAME = "swscale-2.dll";

        /// <summary>
        /// Like every public readonly int below, this has no initializer here; the static
        /// constructor assigns it, and readonly prevents any change outside that constructor.
        /// </summary>
        public static readonly int __GOT_SECURE_LIB__;

        public static readonly int __STDC_SECURE_LIB__;

        public static readonly int __STDC_WANT_SECURE_LIB__;

        public static readonly int _ALPHA;

        public static readonly int _ARGMAX;

        public static readonly int _BLANK;

        public static readonly int _CALL_REPORTFAULT;

        public static readonly int _CONTROL;

        public static readonly int _CRT_PACKING;

        public static readonly int _CRT_SECURE_CPP_OVERLOAD_SECURE_NAMES;

        public static readonly int _CRT_SECURE_CPP_OVERLOAD_SECURE_NAMES_MEMORY;

        public static readonly int _CRT_SECURE_CPP_OVERLOAD_STANDARD_NAMES;

        public static readonly int _CRT_SECURE_CPP_OVERLOAD_STANDARD_NAMES_COUNT;

        public static readonly int _CRT_SECURE_CPP_OVERLOAD_STANDARD_NAMES_MEMORY;

        public static readonly int _CVTBUFSIZE;

        public static readonly int _DIGIT;

        public static readonly int _DOMAIN;

        public static readonly int _HEX;

        public static readonly int _INTEGRAL_MAX_BITS;

        public static readonly int _IOB_ENTRIES;

        public static readonly int _IOEOF;

        public static readonly int _IOERR;

        public static readonly int _IOFBF;

        public static readonly int _IOLBF;

        public static readonly int _IOMYBUF;

        public static readonly int _IONBF;

        public static readonly int _IOREAD;

        public static readonly int _IORW;

        public static readonly int _IOSTRG;

        public static readonly int _IOWRT;

        public static readonly int _LEADBYTE;

        public static readonly int _LOWER;

        public static readonly int _MAX_DIR;

        public static readonly int _MAX_DRIVE;

        public static readonly int _MAX_ENV;

        public static readonly int _MAX_EXT;

        public static readonly int _MAX_FNAME;

        public static readonly int _MAX_PATH;

        public static readonly int _MSC_FULL_VER;

        public static readonly int _MSC_VER;

        public static readonly int _NLSCMPERROR;

        public static readonly int _NSTREAM_;

        public static readonly int _OUT_TO_DEFAULT;

        public static readonly int _OUT_TO_MSGBOX;

        public static readonly int _OUT_TO_STDERR;

        public static readonly int _OVERFLOW;

        public static readonly int _PLOSS;

        public static readonly int _PUNCT;

        public static readonly int _REPORT_ERRMODE;

        public static readonly int _SECURECRT_FILL_BUFFER_PATTERN;

        public static readonly int _SING;

        public static readonly int _SPACE;

        public static readonly int _SYS_OPEN;

        public static readonly int _TLOSS;

        public static readonly int _TMP_MAX_S;

        public static readonly int _TRUNCATE;

        public static readonly int _TWO_DIGIT_EXPONENT;

        public static readonly int _UNDERFLOW;

        public static readonly int _UPPER;

        public static readonly int _USE_ATTRIBUTES_FOR_SAL;

        public static readonly int _USE_DECLSPECS_FOR_SAL;

        public static readonly int _WIN32_WINNT;

        public static readonly int _WRITE_ABORT_MSG;

        public static readonly int AV_HAVE_BIGENDIAN;

        public static readonly int AV_HAVE_FAST_UNALIGNED;

        /// <summary>
        /// The AV_LOG_* levels run in steps of 8 from QUIET (-8) through PANIC 0, FATAL 8, ERROR
        /// 16, WARNING 24, INFO 32 and VERBOSE 40 to DEBUG 48, and are the values for
        /// sws_printVec2's log_level.
        /// </summary>
        public static readonly int AV_LOG_DEBUG;

        public static readonly int AV_LOG_ERROR;

        public static readonly int AV_LOG_FATAL;

        public static readonly int AV_LOG_INFO;

        public static readonly int AV_LOG_PANIC;

        public static readonly int AV_LOG_QUIET;

        public static readonly int AV_LOG_SKIP_REPEATED;

        public static readonly int AV_LOG_VERBOSE;

        public static readonly int AV_LOG_WARNING;

        /// <summary>
        /// Timestamps in AV_TIME_BASE units count 1000000 per second, so 2.5 seconds is 2500000.
        /// </summary>
        public static readonly int AV_TIME_BASE;

        public static readonly int BUFSIZ;

        /// <summary>
        /// CHAR_MIN and CHAR_MAX match sbyte.MinValue and sbyte.MaxValue, not the range of C#'s
        /// 16-bit char.
        /// </summary>
        public static readonly int CHAR_BIT;

        public static readonly int CHAR_MAX;

        public static readonly int CHAR_MIN;

        public static readonly int DOMAIN;

        /// <summary>
        /// The E* error numbers are readonly fields rather than const, so they cannot be switch
        /// case labels; compare them with ==. Several share a value, e.g. EAGAIN and EWOULDBLOCK
        /// are both 11.
        /// </summary>
        public static readonly int E2BIG;

        public static readonly int EACCES;

        public static readonly int EADDRINUSE;

        public static readonly int EADDRNOTAVAIL;

        public static readonly int EADV;

        public static readonly int EAFNOSUPPORT;

        public static readonly int EAGAIN;

        public static readonly int EALREADY;

        public static readonly int EBADE;

        public static readonly int EBADF;

        public static readonly int EBADFD;

        public static readonly int EBADMSG;

        public static readonly int EBADR;

        public static readonly int EBADRQC;

        public static readonly int EBADSLT;

        public static readonly int EBFONT;

        public static readonly int EBUSY;

        public static readonly int ECANCELED;

        public static readonly int ECHILD;

        public static readonly int ECHRNG;

        public static readonly int ECOMM;

        public static readonly int ECONNABORTED;

        public static readonly int ECONNREFUSED;

        public static readonly int ECONNRESET;

        public static readonly int EDEADLK;

        public static readonly int EDEADLOCK;

        public static readonly int EDESTADDRREQ;

        public static readonly int EDOM;

        public static readonly int EDQUOT;

        public static readonly int EEXIST;

        public static readonly int EFAULT;

        public static readonly int EFBIG;

        public static readonly int EHOSTDOWN;

        public static readonly int EHOSTUNREACH;

        public static readonly int EIDRM;

        public static readonly int EILSEQ;

        public static readonly int EINPROGRESS;

        public static readonly int EINTR;

        public static readonly int EINVAL;

        public static readonly int EIO;

        public static readonly int EISCONN;

        public static readonly int EISDIR;

        public static readonly int EL2HLT;

        public static readonly int EL2NSYNC;

        public static readonly int EL3HLT;

        public static readonly int EL3RST;

        public static readonly int ELIBACC;

        public static readonly int ELIBBAD;

        public static readonly int ELIBEXEC;

        public static readonly int ELIBMAX;

        public static readonly int ELIBSCN;

        public static readonly int ELNRNG;

        public static readonly int ELOCKUNMAPPED;

        public static readonly int ELOOP;

        public static readonly int EMFILE;

        public static readonly int EMLINK;

        public static readonly int EMSGSIZE;

        public static readonly int EMULTIHOP;

        public static readonly int ENAMETOOLONG;

        public static readonly int ENETDOWN;

        public static readonly int ENETRESET;

        public static readonly int ENETUNREACH;

        public static readonly int ENFILE;

        public static readonly int ENOANO;

        public static readonly int ENOBUFS;

        public static readonly int ENOCSI;

        public static readonly int ENODATA;

        public static readonly int ENODEV;

        public static readonly int ENOENT;

        public static readonly int ENOEXEC;

        public static readonly int ENOLCK;

        public static readonly int ENOLINK;

        public static readonly int ENOMEM;

        public static readonly int ENOMSG;

        public static readonly int ENONET;

        public static readonly int ENOPKG;

        public static readonly int ENOPROTOOPT;

        public static readonly int ENOSPC;

        public static readonly int ENOSR;

        public static readonly int ENOSTR;

        public static readonly int ENOSYS;

        public static readonly int ENOTACTIVE;

        public static readonly int ENOTBLK;

        public static readonly int ENOTCONN;

        public static readonly int ENOTDIR;

        public static readonly int ENOTEMPTY;

        public static readonly int ENOTRECOVERABLE;

        public static readonly int ENOTSOCK;

        public static readonly int ENOTSUP;

        public static readonly int ENOTTY;

        public static readonly int ENOTUNIQ;

        public static readonly int ENXIO;

        public static readonly int EOF;

        public static readonly int EOPNOTSUPP;

        public static readonly int EOVERFLOW;

        public static readonly int EOWNERDEAD;

        public static readonly int EPERM;

        public static readonly int EPFNOSUPPORT;

        public static readonly int EPIPE;

        public static readonly int EPROTO;

        public static readonly int EPROTONOSUPPORT;

        public static readonly int EPROTOTYPE;

        public static readonly int ERANGE;

        public static readonly int EREMCHG;

        public static readonly int EREMOTE;

        public static readonly int ERESTART;

        public static readonly int EROFS;

        public static readonly int ESHUTDOWN;

        public static readonly int ESOCKTNOSUPPORT;

        public static readonly int ESPIPE;

        public static readonly int ESRCH;

        public static readonly int ESRMNT;

        public static readonly int ESTALE;

        public static readonly int ESTRPIPE;

        public static readonly int ETIME;

        public static readonly int ETIMEDOUT;

        public static readonly int ETOOMANYREFS;

        public static readonly int ETXTBSY;

        public static readonly int EUNATCH;

        public static readonly int EUSERS;

        public static readonly int EWOULDBLOCK;

        public static readonly int EXDEV;

        public static readonly int EXFULL;

        public static readonly int EXIT_FAILURE;

        public static readonly int EXIT_SUCCESS;

        public static readonly int FF_API_AV_FIFO_PEEK;

        public static readonly int FF_API_FIND_OPT;

        public static readonly int FF_API_GET_BITS_PER_SAMPLE_FMT;

        public static readonly int FF_API_OLD_AVOPTIONS;

        public static readonly int FF_API_OLD_EVAL_NAMES;

        public static readonly int FF_API_SWS_CPU_CAPS;

        public static readonly int FF_API_SWS_FORMAT_NAME;

        public static readonly int FF_API_SWS_GETCONTEXT;

        /// <summary>
        /// FF_LAMBDA_SCALE equals 1 &lt;&lt; FF_LAMBDA_SHIFT, i.e. 1 &lt;&lt; 7 = 128, the same
        /// number as FF_QUALITY_SCALE.
        /// </summary>
        public static readonly int FF_LAMBDA_MAX;

        public static readonly int FF_LAMBDA_SCALE;

        public static readonly int FF_LAMBDA_SHIFT;

        public static readonly int FF_QP2LAMBDA;

        public static readonly int FF_QUALITY_SCALE;

        public static readonly int FILENAME_MAX;

        public static readonly int FOPEN_MAX;

        public static readonly int INT_MAX;

        public static readonly int INT_MIN;

        public static readonly int LIBAVUTIL_VERSION_MAJOR;

        public static readonly int LIBAVUTIL_VERSION_MICRO;

        public static readonly int LIBAVUTIL_VERSION_MINOR;

        /// <summary>
        /// Together with MINOR and MICRO this gives 2.1.0; packed as major &lt;&lt; 16 | minor
        /// &lt;&lt; 8 | micro it is 131328, the form swscale_version returns.
        /// </summary>
        public static readonly int LIBSWSCALE_VERSION_MAJOR;

        public static readonly int LIBSWSCALE_VERSION_MICRO;

        public static readonly int LIBSWSCALE_VERSION_MINOR;

        /// <summary>
        /// LONG_MAX and LONG_MIN hold the same values as INT_MAX and INT_MIN.
        /// </summary>
        public static readonly int LONG_MAX;

        public static readonly int LONG_MIN;

        public static readonly int MB_LEN_MAX;

        public static readonly int NULL;

        public static readonly int OVERFLOW;

        public static readonly int PLOSS;

        public static readonly int RAND_MAX;

        public static readonly int RSIZE_MAX;

        public static readonly int SCHAR_MAX;

        public static readonly int SCHAR_MIN;

        /// <summary>
        /// SEEK_SET 0, SEEK_CUR 1 and SEEK_END 2 are the same numbers as System.IO.SeekOrigin's
        /// Begin, Current and End.
        /// </summary>
        public static readonly int SEEK_CUR;

        public static readonly int SEEK_END;

        public static readonly int SEEK_SET;

        public static readonly int SHRT_MAX;

        public static readonly int SHRT_MIN;

        public static readonly int SING;

        /// <summary>
        /// SIZE_MAX, RSIZE_MAX, UINT_MAX and _TRUNCATE are -1 because an all-ones pattern in a
        /// signed int reads as -1; unchecked((uint)UINT_MAX) gives 4294967295.
        /// </summary>
        public static readonly int SIZE_MAX;

        /// <summary>
        /// These SWS_* fields repeat the Flags enum values as plain ints, so a combination must be
        /// cast before being passed to sws_getContext, e.g. (Flags)(SWS_BILINEAR |
        /// SWS_ACCURATE_RND).
        /// </summary>
        public static readonly int SWS_ACCURATE_RND;

        public static readonly int SWS_AREA;

        public static readonly int SWS_BICUBIC;

        public static readonly int SWS_BICUBLIN;

        public static readonly int SWS_BILINEAR;

        public static readonly int SWS_BITEXACT;

        /// <summary>
        /// The CPU capability values sit at bits 24 to 31, clear of every Flags member;
        /// SWS_CPU_CAPS_MMX is int.MinValue, bit 31, so it is negative as a signed int.
        /// </summary>
        public static readonly int SWS_CPU_CAPS_3DNOW;

        public static readonly int SWS_CPU_CAPS_ALTIVEC;

        public static readonly int SWS_CPU_CAPS_BFIN;

        public static readonly int SWS_CPU_CAPS_MMX;

        public static readonly int SWS_CPU_CAPS_MMX2;

        public static readonly int SWS_CPU_CAPS_SSE2;

        /// <summary>
        /// Colorspace numbers for sws_getCoefficients; DEFAULT, ITU601, ITU624 and SMPTE170M are
        /// all 5, so those four select the same coefficient table.
        /// </summary>
        public static readonly int SWS_CS_DEFAULT;

        public static readonly int SWS_CS_FCC;

        public static readonly int SWS_CS_ITU601;

        public static readonly int SWS_CS_ITU624;

        public static readonly int SWS_CS_ITU709;

        public static readonly int SWS_CS_SMPTE170M;

        public static readonly int SWS_CS_SMPTE240M;

        public static readonly int SWS_DIRECT_BGR;

        public static readonly int SWS_FAST_BILINEAR;

        public static readonly int SWS_FULL_CHR_H_INP;

        public static readonly int SWS_FULL_CHR_H_INT;

        public static readonly int SWS_GAUSS;

        public static readonly int SWS_LANCZOS;

        public static readonly int SWS_PARAM_DEFAULT;

        public static readonly int SWS_POINT;

        public static readonly int SWS_PRINT_INFO;

        public static readonly int SWS_SINC;

        public static readonly int SWS_SPLINE;

        public static readonly int SWS_SRC_V_CHR_DROP_MASK;

        public static readonly int SWS_SRC_V_CHR_DROP_SHIFT;

        public static readonly int SWS_X;

        public static readonly int SYS_OPEN;

        public static readonly int TLOSS;

        public static readonly int TMP_MAX;

        public static readonly int UCHAR_MAX;

        public static readonly int UINT_MAX;

        public static readonly int UNDERFLOW;

        public static readonly int USHRT_MAX;

        /// <summary>
        /// WCHAR_MAX and WEOF are both 65535, equal to char.MaxValue.
        /// </summary>
        public static readonly int WCHAR_MAX;

        public static readonly int WCHAR_MIN;

        public static readonly int WEOF;

        public static readonly int WINVER;

        /// <summary>
        /// Becomes true once the loader call in Initialize returns without throwing, after which
        /// Initialize returns at once.
        /// </summary>
        private static bool _initialized;

        /// <summary>
        /// Reads the license text from the native library on each get. Marshal.PtrToStringAnsi
        /// copies the bytes up to the first zero into a new managed string, so nothing is freed
        /// here. Initialize reads this to check the license.
        /// </summary>
        public static string License
        {
            get
            {
                IntPtr intPtr = libswscale.swscale_license();
                return Marshal.PtrToStringAnsi(intPtr);
            }
        }

        /// <summary>
        /// Private because License is the managed entry point; the returned pointer addresses
        /// native memory that License only reads and never frees.
        /// </summary>
        [DllImport("swscale-2.dll", CallingConvention = CallingConvention.Cdecl, CharSet = CharSet.Ansi, EntryPoint = "swscale_license", ExactSpelling = true)]
        [SuppressUnmanagedCodeSecurity]
        private static extern IntPtr swscale_license();

        /// <summary>
        /// Returns the version packed into one int; for 2.1.0 that is 131328, and v &gt;&gt; 16
        /// recovers the major number 2.
        /// </summary>
        [DllImport("swscale-2.dll", CallingConvention = CallingConvention.Cdecl, CharSet = CharSet.Ansi, EntryPoint = "swscale_version", ExactSpelling = true)]
        [SuppressUnmanagedCodeSecurity]
        public static extern int swscale_version();

        /// <summary>
        /// Returns a pointer to zero-terminated ANSI text; read it with Marshal.PtrToStringAnsi, as
        /// License does.
        /// </summary>
        [DllImport("swscale-2.dll", CallingConvention = CallingConvention.Cdecl, CharSet = CharSet.Ansi, EntryPoint = "swscale_configuration", ExactSpelling = true)]
        [SuppressUnmanagedCodeSecurity]
        public static extern IntPtr swscale_configuration();

        /// <summary>
        /// colorspace takes one of the SWS_CS_* numbers; cast the returned int* to IntPtr to pass
        /// it as inv_table or table to sws_setColorspaceDetails.
        /// </summary>
        [DllImport("swscale-2.dll", CallingConvention = CallingConvention.Cdecl, CharSet = CharSet.Ansi, EntryPoint = "sws_getCoefficients", ExactSpelling = true)]
        [SuppressUnmanagedCodeSecurity]
        public unsafe static extern int* sws_getCoefficients([In] int colorspace);

        /// <summary>
        /// Returns nonzero when the format can be a source for a context and 0 when it cannot; the
        /// result is an int, so test it with != 0.
        /// </summary>
        [DllImport("swscale-2.dll", CallingConvention = CallingConvention.Cdecl, CharSet = CharSet.Ansi, EntryPoint = "sws_isSupportedInput", ExactSpelling = true)]
        [SuppressUnmanagedCodeSecurity]
        public static extern int sws_isSupportedInput([In] libavutil.PixelFormat pix_fmt);

        /// <summary>
        /// Same check for destination formats. Calling both before sws_getContext separates an
        /// unsupported format from other creation failures.
        /// </summary>
        [DllImport("swscale-2.dll", CallingConvention = CallingConvention.Cdecl, CharSet = CharSet.Ansi, EntryPoint = "sws_isSupportedOutput", ExactSpelling = true)]
        [SuppressUnmanagedCodeSecurity]
        public static extern int sws_isSupportedOutput([In] libavutil.PixelFormat pix_fmt);

        /// <summary>
        /// Allocates an unconfigured context. Options are set on it, as described by sws_get_class,
        /// before sws_init_context; release it with sws_freeContext.
        /// </summary>
        [DllImport("swscale-2.dll", CallingConvention = CallingConvention.Cdecl, CharSet = CharSet.Ansi, EntryPoint = "sws_alloc_context", ExactSpelling = true)]
        [SuppressUnmanagedCodeSecurity]
        public unsafe static extern SwsContext* sws_alloc_context();

        /// <summary>
        /// Second step after sws_alloc_context: builds the scaler from the options already set, and
        /// a negative return is an error. The filters take SwsFilter pointers cast to IntPtr, or
        /// IntPtr.Zero for none.
        /// </summary>
        [DllImport("swscale-2.dll", CallingConvention = CallingConvention.Cdecl, CharSet = CharSet.Ansi, EntryPoint = "sws_init_context", ExactSpelling = true)]
        [SuppressUnmanagedCodeSecurity]
        public unsafe static extern int sws_init_context([In] SwsContext* sws_context, [In] IntPtr srcFilter, [In] IntPtr dstFilter);

        /// <summary>
        /// Releases a context from sws_getContext, sws_alloc_context or sws_getCachedContext; each
        /// context is freed once and the pointer is not used afterwards.
        /// </summary>
        [DllImport("swscale-2.dll", CallingConvention = CallingConvention.Cdecl, CharSet = CharSet.Ansi, EntryPoint = "sws_freeContext", ExactSpelling = true)]
        [SuppressUnmanagedCodeSecurity]
        public unsafe static extern void sws_freeContext([In] SwsContext* swsContext);

        /// <summary>
        /// One-call alternative to alloc plus init: returns a ready context or null on failure, so
        /// test the result before sws_scale. IntPtr.Zero for both filters and for param selects
        /// defaults, and flags normally carries one scaler choice such as Flags.SWS_BICUBIC.
        /// </summary>
        [DllImport("swscale-2.dll", CallingConvention = CallingConvention.Cdecl, CharSet = CharSet.Ansi, EntryPoint = "sws_getContext", ExactSpelling = true)]
        [SuppressUnmanagedCodeSecurity]
        public unsafe static extern SwsContext* sws_getContext([In] int srcW, [In] int srcH, [In] libavutil.PixelFormat srcFormat, [In] int dstW, [In] int dstH, [In] libavutil.PixelFormat dstFormat, [In] libswscale.Flags flags, [In] IntPtr srcFilter, [In] IntPtr dstFilter, [In] IntPtr param);

        /// <summary>
        /// Converts source rows srcSliceY to srcSliceY + srcSliceH - 1. srcSlice and srcStride hold
        /// one plane pointer and one byte stride per plane, and dst and dstStride do the same for
        /// the output. Slices go in order from the top or the bottom. Returns the height written,
        /// e.g. 1080 source rows scaled to 720 in one call with srcSliceY 0 and srcSliceH 1080
        /// return 720. The arrays are blittable, so they are pinned and passed as pointers during
        /// the call.
        /// </summary>
        [DllImport("swscale-2.dll", CallingConvention = CallingConvention.Cdecl, CharSet = CharSet.Ansi, EntryPoint = "sws_scale", ExactSpelling = true)]
        [SuppressUnmanagedCodeSecurity]
        public unsafe static extern int sws_scale([In] SwsContext* context, [In] IntPtr[] srcSlice, [In] int[] srcStride, [In] int srcSliceY, [In] int srcSliceH, [In] IntPtr[] dst, [In] int[] dstStride);

        /// <summary>
        /// Each parameter after the context is an out location passed as IntPtr: the caller
        /// supplies addresses, for example of pinned or stackalloc'd storage, which the native code
        /// fills. inv_table and table receive int* values; the rest receive ints.
        /// </summary>
        [DllImport("swscale-2.dll", CallingConvention = CallingConvention.Cdecl, CharSet = CharSet.Ansi, EntryPoint = "sws_getColorspaceDetails", ExactSpelling = true)]
        [SuppressUnmanagedCodeSecurity]
        public unsafe static extern int sws_getColorspaceDetails([In] SwsContext* c, [In] IntPtr inv_table, [In] IntPtr srcRange, [In] IntPtr table, [In] IntPtr dstRange, [In] IntPtr brightness, [In] IntPtr contrast, [In] IntPtr saturation);

        /// <summary>
        /// Counterpart of sws_getColorspaceDetails that takes the values directly. inv_table and
        /// table usually come from sws_getCoefficients, and brightness, contrast and saturation are
        /// 16.16 fixed-point, so 1 &lt;&lt; 16 = 65536 stands for 1.0.
        /// </summary>
        [DllImport("swscale-2.dll", CallingConvention = CallingConvention.Cdecl, CharSet = CharSet.Ansi, EntryPoint = "sws_setColorspaceDetails", ExactSpelling = true)]
        [SuppressUnmanagedCodeSecurity]
        public unsafe static extern int sws_setColorspaceDetails([In] SwsContext* c, [In] IntPtr inv_table, [In] int srcRange, [In] IntPtr table, [In] int dstRange, [In] int brightness, [In] int contrast, [In] int saturation);

        /// <summary>
        /// Returns a new vector with room for length coefficients; free it with sws_freeVec.
        /// </summary>
        [DllImport("swscale-2.dll", CallingConvention = CallingConvention.Cdecl, CharSet = CharSet.Ansi, EntryPoint = "sws_allocVec", ExactSpelling = true)]
        [SuppressUnmanagedCodeSecurity]
        public unsafe static extern SwsVector* sws_allocVec([In] int length);

        /// <summary>
        /// The new vector is typed IntPtr rather than SwsVector*, so cast it with (SwsVector*)p
        /// before passing it to typed functions such as sws_normalizeVec or sws_freeVec.
        /// </summary>
        [DllImport("swscale-2.dll", CallingConvention = CallingConvention.Cdecl, CharSet = CharSet.Ansi, EntryPoint = "sws_getGaussianVec", ExactSpelling = true)]
        [SuppressUnmanagedCodeSecurity]
        public static extern IntPtr sws_getGaussianVec([In] double variance, [In] double quality);

        /// <summary>
        /// Returns a new vector of length coefficients, all equal to c, also typed as IntPtr.
        /// </summary>
        [DllImport("swscale-2.dll", CallingConvention = CallingConvention.Cdecl, CharSet = CharSet.Ansi, EntryPoint = "sws_getConstVec", ExactSpelling = true)]
        [SuppressUnmanagedCodeSecurity]
        public static extern IntPtr sws_getConstVec([In] double c, [In] int length);

        /// <summary>
        /// Returns a new vector that leaves data unchanged when it is convolved with it; free it
        /// with sws_freeVec.
        /// </summary>
        [DllImport("swscale-2.dll", CallingConvention = CallingConvention.Cdecl, CharSet = CharSet.Ansi, EntryPoint = "sws_getIdentityVec", ExactSpelling = true)]
        [SuppressUnmanagedCodeSecurity]
        public unsafe static extern SwsVector* sws_getIdentityVec();

        /// <summary>
        /// Multiplies every coefficient of a by scalar in place; a is IntPtr, so cast a SwsVector*
        /// with (IntPtr) first.
        /// </summary>
        [DllImport("swscale-2.dll", CallingConvention = CallingConvention.Cdecl, CharSet = CharSet.Ansi, EntryPoint = "sws_scaleVec", ExactSpelling = true)]
        [SuppressUnmanagedCodeSecurity]
        public static extern void sws_scaleVec([In] IntPtr a, [In] double scalar);

        /// <summary>
        /// Scales a in place so its coefficients sum to height, e.g. 1, 2, 1 with height 1.0 become
        /// 0.25, 0.5, 0.25.
        /// </summary>
        [DllImport("swscale-2.dll", CallingConvention = CallingConvention.Cdecl, CharSet = CharSet.Ansi, EntryPoint = "sws_normalizeVec", ExactSpelling = true)]
        [SuppressUnmanagedCodeSecurity]
        public unsafe static extern void sws_normalizeVec([In] SwsVector* a, [In] double height);

        /// <summary>
        /// Replaces a with its convolution with b, so a grows to a.length + b.length - 1
        /// coefficients, e.g. 3 and 5 give 7; b keeps its values.
        /// </summary>
        [DllImport("swscale-2.dll", CallingConvention = CallingConvention.Cdecl, CharSet = CharSet.Ansi, EntryPoint = "sws_convVec", ExactSpelling = true)]
        [SuppressUnmanagedCodeSecurity]
        public unsafe static extern void sws_convVec([In] SwsVector* a, [In] SwsVector* b);

        /// <summary>
        /// Adds b into a in place; unlike sws_subVec, both arguments are typed pointers.
        /// </summary>
        [DllImport("swscale-2.dll", CallingConvention = CallingConvention.Cdecl, CharSet = CharSet.Ansi, EntryPoint = "sws_addVec", ExactSpelling = true)]
        [SuppressUnmanagedCodeSecurity]
        public unsafe static extern void sws_addVec([In] SwsVector* a, [In] SwsVector* b);

        /// <summary>
        /// Subtracts b from a in place; both arguments arrive as IntPtr.
        /// </summary>
        [DllImport("swscale-2.dll", CallingConvention = CallingConvention.Cdecl, CharSet = CharSet.Ansi, EntryPoint = "sws_subVec", ExactSpelling = true)]
        [SuppressUnmanagedCodeSecurity]
        public static extern void sws_subVec([In] IntPtr a, [In] IntPtr b);

        /// <summary>
        /// Shifts the coefficients of a by shift positions, in place.
        /// </summary>
        [DllImport("swscale-2.dll", CallingConvention = CallingConvention.Cdecl, CharSet = CharSet.Ansi, EntryPoint = "sws_shiftVec", ExactSpelling = true)]
        [SuppressUnmanagedCodeSecurity]
        public static extern void sws_shiftVec([In] IntPtr a, [In] int shift);

        /// <summary>
        /// Returns a separate copy that must be freed with sws_freeVec independently of a.
        /// </summary>
        [DllImport("swscale-2.dll", CallingConvention = CallingConvention.Cdecl, CharSet = CharSet.Ansi, EntryPoint = "sws_cloneVec", ExactSpelling = true)]
        [SuppressUnmanagedCodeSecurity]
        public unsafe static extern SwsVector* sws_cloneVec([In] SwsVector* a);

        /// <summary>
        /// Prints the coefficients of a through the FFmpeg logger at one of the AV_LOG_* levels,
        /// with log_ctx as the logging context.
        /// </summary>
        [DllImport("swscale-2.dll", CallingConvention = CallingConvention.Cdecl, CharSet = CharSet.Ansi, EntryPoint = "sws_printVec2", ExactSpelling = true)]
        [SuppressUnmanagedCodeSecurity]
        public static extern void sws_printVec2([In] IntPtr a, [In] IntPtr log_ctx, [In] int log_level);

        /// <summary>
        /// Frees a vector from any of the functions above; free each vector once and don't use it
        /// afterwards.
        /// </summary>
        [DllImport("swscale-2.dll", CallingConvention = CallingConvention.Cdecl, CharSet = CharSet.Ansi, EntryPoint = "sws_freeVec", ExactSpelling = true)]
        [SuppressUnmanagedCodeSecurity]
        public unsafe static extern void sws_freeVec([In] SwsVector* a);

        /// <summary>
        /// Builds a filter from blur, sharpen and chroma shift amounts; a nonzero verbose prints
        /// what was built. Free it with sws_freeFilter, which takes IntPtr, so cast the SwsFilter*
        /// back first.
        /// </summary>
        [DllImport("swscale-2.dll", CallingConvention = CallingConvention.Cdecl, CharSet = CharSet.Ansi, EntryPoint = "sws_getDefaultFilter", ExactSpelling = true)]
        [SuppressUnmanagedCodeSecurity]
        public unsafe static extern SwsFilter* sws_getDefaultFilter([In] float lumaGBlur, [In] float chromaGBlur, [In] float lumaSharpen, [In] float chromaSharpen, [In] float chromaHShift, [In] float chromaVShift, [In] int verbose);

        /// <summary>
        /// Also frees the vectors held in the filter's four fields, so don't free those separately.
        /// </summary>
        [DllImport("swscale-2.dll", CallingConvention = CallingConvention.Cdecl, CharSet = CharSet.Ansi, EntryPoint = "sws_freeFilter", ExactSpelling = true)]
        [SuppressUnmanagedCodeSecurity]
        public static extern void sws_freeFilter([In] IntPtr filter);

        /// <summary>
        /// Returns context unchanged when it already matches every parameter; otherwise it frees it
        /// and returns a new one, or null on failure. Callers always replace their stored pointer
        /// with the result and never free the old one themselves. A null context simply creates
        /// one. Unlike sws_getContext, param is a double*, where null selects defaults.
        /// </summary>
        [DllImport("swscale-2.dll", CallingConvention = CallingConvention.Cdecl, CharSet = CharSet.Ansi, EntryPoint = "sws_getCachedContext", ExactSpelling = true)]
        [SuppressUnmanagedCodeSecurity]
        public unsafe static extern SwsContext* sws_getCachedContext([In] SwsContext* context, [In] int srcW, [In] int srcH, [In] libavutil.PixelFormat srcFormat, [In] int dstW, [In] int dstH, [In] libavutil.PixelFormat dstFormat, [In] Flags flags, [In] IntPtr srcFilter, [In] IntPtr dstFilter, [In] double* param);

        /// <summary>
        /// Turns num_pixels 8-bit indices from src into 3 bytes each in dst by looking each one up
        /// in palette; dst needs num_pixels * 3 bytes, e.g. 640 pixels need 1920.
        /// </summary>
        [DllImport("swscale-2.dll", CallingConvention = CallingConvention.Cdecl, CharSet = CharSet.Ansi, EntryPoint = "sws_convertPalette8ToPacked24", ExactSpelling = true)]
        [SuppressUnmanagedCodeSecurity]
        public static extern void sws_convertPalette8ToPacked24([In] IntPtr src, [In] IntPtr dst, [In] int num_pixels, [In] IntPtr palette);

        /// <summary>
        /// Same lookup with 4 bytes per output pixel, so 640 pixels need 2560 bytes in dst.
        /// </summary>
        [DllImport("swscale-2.dll", CallingConvention = CallingConvention.Cdecl, CharSet = CharSet.Ansi, EntryPoint = "sws_convertPalette8ToPacked32", ExactSpelling = true)]
        [SuppressUnmanagedCodeSecurity]
        public static extern void sws_convertPalette8ToPacked32([In] IntPtr src, [In] IntPtr dst, [In] int num_pixels, [In] IntPtr palette);

        /// <summary>
        /// Returns a pointer to the option class that describes SwsContext options, for use with
        /// libavutil's option functions on a context from sws_alloc_context.
        /// </summary>
        [DllImport("swscale-2.dll", CallingConvention = CallingConvention.Cdecl, CharSet = CharSet.Ansi, EntryPoint = "sws_get_class", ExactSpelling = true)]
        [SuppressUnmanagedCodeSecurity]
        public static extern IntPtr sws_get_class();

        /// <summary>
        /// Runs once, before the first access to any static member or the first call to any static
        /// method of this class, extern ones included. If either Initialize throws, the runtime
        /// wraps the exception in TypeInitializationException and every later use of the type
        /// throws again.
        /// </summary>
        static libswscale()
        {
            __GOT_SECURE_LIB__ = 200411;
            __STDC_SECURE_LIB__ = 200411;
            __STDC_WANT_SECURE_LIB__ = 1;
            _ALPHA = 259;
            _ARGMAX = 100;
            _BLANK = 64;
            _CALL_REPORTFAULT = 2;
            _CONTROL = 32;
            _CRT_PACKING = 8;
            _CRT_SECURE_CPP_OVERLOAD_SECURE_NAMES = 1;
            _CRT_SECURE_CPP_OVERLOAD_SECURE_NAMES_MEMORY = 0;
            _CRT_SECURE_CPP_OVERLOAD_STANDARD_NAMES = 0;
            _CRT_SECURE_CPP_OVERLOAD_STANDARD_NAMES_COUNT = 0;
            _CRT_SECURE_CPP_OVERLOAD_STANDARD_NAMES_MEMORY = 0;
            _CVTBUFSIZE = 349;
            _DIGIT = 4;
            _DOMAIN = 1;
            _HEX = 128;
            _INTEGRAL_MAX_BITS = 64;
            _IOB_ENTRIES = 20;
            _IOEOF = 16;
            _IOERR = 32;
            _IOFBF = 0;
            _IOLBF = 64;
            _IOMYBUF = 8;
            _IONBF = 4;
            _IOREAD = 1;
            _IORW = 128;
            _IOSTRG = 64;
            _IOWRT = 2;
            _LEADBYTE = 32768;
            _LOWER = 2;
            _MAX_DIR = 256;
            _MAX_DRIVE = 3;
            _MAX_ENV = 32767;
            _MAX_EXT = 256;
            _MAX_FNAME = 256;
            _MAX_PATH = 260;
            _MSC_FULL_VER = 13102050;
            _MSC_VER = 2305;
            _NLSCMPERROR = int.MaxValue;
            _NSTREAM_ = 512;
            _OUT_TO_DEFAULT = 0;
            _OUT_TO_MSGBOX = 2;
            _OUT_TO_STDERR = 1;
            _OVERFLOW = 3;
            _PLOSS = 6;
            _PUNCT = 16;
            _REPORT_ERRMODE = 3;
            _SECURECRT_FILL_BUFFER_PATTERN = 254;
            _SING = 2;
            _SPACE = 8;
            _SYS_OPEN = 20;
            _TLOSS = 5;
            _TMP_MAX_S = int.MaxValue;
            _TRUNCATE = -1;
            _TWO_DIGIT_EXPONENT = 1;
            _UNDERFLOW = 4;
            _UPPER = 1;
            _USE_ATTRIBUTES_FOR_SAL = 0;
            _USE_DECLSPECS_FOR_SAL = 0;
            _WIN32_WINNT = 2305;
            _WRITE_ABORT_MSG = 1;
            AV_HAVE_BIGENDIAN = 0;
            AV_HAVE_FAST_UNALIGNED = 1;
            AV_LOG_DEBUG = 48;
            AV_LOG_ERROR = 16;
            AV_LOG_FATAL = 8;
            AV_LOG_INFO = 32;
            AV_LOG_PANIC = 0;
            AV_LOG_QUIET = -8;
            AV_LOG_SKIP_REPEATED = 1;
            AV_LOG_VERBOSE = 40;
            AV_LOG_WARNING = 24;
            AV_TIME_BASE = 1000000;
            BUFSIZ = 512;
            CHAR_BIT = 8;
            CHAR_MAX = 127;
            CHAR_MIN = -128;
            DOMAIN = 1;
            E2BIG = 7;
            EACCES = 13;
            EADDRINUSE = 125;
            EADDRNOTAVAIL = 126;
            EADV = 68;
            EAFNOSUPPORT = 124;
            EAGAIN = 11;
            EALREADY = 149;
            EBADE = 50;
            EBADF = 9;
            EBADFD = 81;
            EBADMSG = 77;
            EBADR = 51;
            EBADRQC = 54;
            EBADSLT = 55;
            EBFONT = 57;
            EBUSY = 16;
            ECANCELED = 47;
            ECHILD = 10;
            ECHRNG = 37;
            ECOMM = 70;
            ECONNABORTED = 130;
            ECONNREFUSED = 146;
            ECONNRESET = 131;
            EDEADLK = 45;
            EDEADLOCK = 56;
            EDESTADDRREQ = 96;
            EDOM = 33;
            EDQUOT = 49;
            EEXIST = 17;
            EFAULT = 14;
            EFBIG = 27;
            EHOSTDOWN = 147;
            EHOSTUNREACH = 148;
            EIDRM = 36;
            EILSEQ = 88;
            EINPROGRESS = 150;
            EINTR = 4;
            EINVAL = 22;
            EIO = 5;
            EISCONN = 133;
            EISDIR = 21;
            EL2HLT = 44;
            EL2NSYNC = 38;
            EL3HLT = 39;
            EL3RST = 40;
            ELIBACC = 83;
            ELIBBAD = 84;
            ELIBEXEC = 87;
            ELIBMAX = 86;
            ELIBSCN = 85;
            ELNRNG = 41;
            ELOCKUNMAPPED = 72;
            ELOOP = 90;
            EMFILE = 24;
            EMLINK = 31;
            EMSGSIZE = 97;
            EMULTIHOP = 74;
            ENAMETOOLONG = 78;
            ENETDOWN = 127;
            ENETRESET = 129;
            ENETUNREACH = 128;
            ENFILE = 23;
            ENOANO = 53;
            ENOBUFS = 132;
            ENOCSI = 43;
            ENODATA = 61;
            ENODEV = 19;
            ENOENT = 2;
            ENOEXEC = 8;
            ENOLCK = 46;
            ENOLINK = 67;
            ENOMEM = 12;
            ENOMSG = 35;
            ENONET = 64;
            ENOPKG = 65;
            ENOPROTOOPT = 99;
            ENOSPC = 28;
            ENOSR = 63;
            ENOSTR = 60;
            ENOSYS = 89;
            ENOTACTIVE = 73;
            ENOTBLK = 15;
            ENOTCONN = 134;
            ENOTDIR = 20;
            ENOTEMPTY = 93;
            ENOTRECOVERABLE = 59;
            ENOTSOCK = 95;
            ENOTSUP = 48;
            ENOTTY = 25;
            ENOTUNIQ = 80;
            ENXIO = 6;
            EOF = -1;
            EOPNOTSUPP = 122;
            EOVERFLOW = 79;
            EOWNERDEAD = 58;
            EPERM = 1;
            EPFNOSUPPORT = 123;
            EPIPE = 32;
            EPROTO = 71;
            EPROTONOSUPPORT = 120;
            EPROTOTYPE = 98;
            ERANGE = 34;
            EREMCHG = 82;
            EREMOTE = 66;
            ERESTART = 91;
            EROFS = 30;
            ESHUTDOWN = 143;
            ESOCKTNOSUPPORT = 121;
            ESPIPE = 29;
            ESRCH = 3;
            ESRMNT = 69;
            ESTALE = 151;
            ESTRPIPE = 92;
            ETIME = 62;
            ETIMEDOUT = 145;
            ETOOMANYREFS = 144;
            ETXTBSY = 26;
            EUNATCH = 42;
            EUSERS = 94;
            EWOULDBLOCK = 11;
            EXDEV = 18;
            EXFULL = 52;
            EXIT_FAILURE = 1;
            EXIT_SUCCESS = 0;
            FF_API_AV_FIFO_PEEK = 1;
            FF_API_FIND_OPT = 1;
            FF_API_GET_BITS_PER_SAMPLE_FMT = 1;
            FF_API_OLD_AVOPTIONS = 1;
            FF_API_OLD_EVAL_NAMES = 1;
            FF_API_SWS_CPU_CAPS = 1;
            FF_API_SWS_FORMAT_NAME = 1;
            FF_API_SWS_GETCONTEXT = 1;
            FF_LAMBDA_MAX = 32767;
            FF_LAMBDA_SCALE = 128;
            FF_LAMBDA_SHIFT = 7;
            FF_QP2LAMBDA = 118;
            FF_QUALITY_SCALE = 128;
            FILENAME_MAX = 260;
            FOPEN_MAX = 20;
            INT_MAX = int.MaxValue;
            INT_MIN = int.MinValue;
            LIBAVUTIL_VERSION_MAJOR = 51;
            LIBAVUTIL_VERSION_MICRO = 0;
            LIBAVUTIL_VERSION_MINOR = 17;
            LIBSWSCALE_VERSION_MAJOR = 2;
            LIBSWSCALE_VERSION_MICRO = 0;
            LIBSWSCALE_VERSION_MINOR = 1;
            LONG_MAX = int.MaxValue;
            LONG_MIN = int.MinValue;
            MB_LEN_MAX = 5;
            NULL = 0;
            OVERFLOW = 3;
            PLOSS = 6;
            RAND_MAX = 32767;
            RSIZE_MAX = -1;
            SCHAR_MAX = 127;
            SCHAR_MIN = -128;
            SEEK_CUR = 1;
            SEEK_END = 2;
            SEEK_SET = 0;
            SHRT_MAX = 32767;
            SHRT_MIN = -32768;
            SING = 2;
            SIZE_MAX = -1;
            SWS_ACCURATE_RND = 262144;
            SWS_AREA = 32;
            SWS_BICUBIC = 4;
            SWS_BICUBLIN = 64;
            SWS_BILINEAR = 2;
            SWS_BITEXACT = 524288;
            SWS_CPU_CAPS_3DNOW = 1073741824;
            SWS_CPU_CAPS_ALTIVEC = 268435456;
            SWS_CPU_CAPS_BFIN = 16777216;
            SWS_CPU_CAPS_MMX = int.MinValue;
            SWS_CPU_CAPS_MMX2 = 536870912;
            SWS_CPU_CAPS_SSE2 = 33554432;
            SWS_CS_DEFAULT = 5;
            SWS_CS_FCC = 4;
            SWS_CS_ITU601 = 5;
            SWS_CS_ITU624 = 5;
            SWS_CS_ITU709 = 1;
            SWS_CS_SMPTE170M = 5;
            SWS_CS_SMPTE240M = 7;
            SWS_DIRECT_BGR = 32768;
            SWS_FAST_BILINEAR = 1;
            SWS_FULL_CHR_H_INP = 16384;
            SWS_FULL_CHR_H_INT = 8192;
            SWS_GAUSS = 128;
            SWS_LANCZOS = 512;
            SWS_PARAM_DEFAULT = 123456;
            SWS_POINT = 16;
            SWS_PRINT_INFO = 4096;
            SWS_SINC = 256;
            SWS_SPLINE = 1024;
            SWS_SRC_V_CHR_DROP_MASK = 196608;
            SWS_SRC_V_CHR_DROP_SHIFT = 16;
            SWS_X = 8;
            SYS_OPEN = 20;
            TLOSS = 5;
            TMP_MAX = 32767;
            UCHAR_MAX = 255;
            UINT_MAX = -1;
            UNDERFLOW = 4;
            USHRT_MAX = 65535;
            WCHAR_MAX = 65535;
            WCHAR_MIN = 0;
            WEOF = 65535;
            WINVER = 2305;
            // The avutil wrapper goes first so its library is set up before this one, which links
            // against it.
            libavutil.Initialize();
            // Calling this here ties the loader step and license check to type initialization, so
            // both happen before any extern method of this class is first called.
            libswscale.Initialize();
        }

        /// <summary>
        /// Either returns true or throws: a successful loader call sets the flag, and any failure
        /// is logged and rethrown. Repeat calls return true without touching the loader, so callers
        /// may call it even though the static constructor already has.
        /// </summary>
        public static bool Initialize()
        {
            if (!libswscale._initialized)
            {
                try
                {
                    try
                    {
                        // The file name in this relative path must stay the same as the name in
                        // the DllImport attributes.
                        NativeLibLoader.LoadFromStandardPath("FFmpeg\\swscale-2.dll");
                        Log.Video.Info("libswscale.Initialize: Loaded native dlls");
                        libswscale._initialized = true;
                    }
                    catch (Exception innerException)
                    {
                        // Wraps any loader failure so the outer handler logs one message, with the
                        // original cause kept as the inner exception.
                        throw new Exception("Failed to load native dlls", innerException);
                    }
                    // Reached only after a successful load, since the extern swscale_license needs
                    // the library.
                    string license = libswscale.License;
                    // Case-sensitive ordinal substring test: "LGPL version 2.1 or later" passes,
                    // while "GPL version 2 or later" fails because it never contains the letters
                    // LGPL.
                    if (!license.Contains("LGPL"))
                    {
                        throw new Exception("Trying to use version that is not licensed under LGPL");
                    }
                }
                catch (Exception ex)
                {
                    // The concatenation uses the exception's ToString, which includes any inner
                    // exception; the bare throw that follows rethrows the same exception with its
                    // stack trace intact.
                    Log.Video.ErrorFormat("libswscale.Initialize: failed to initialize\n" + ex, new object[0]);
                    throw;
                }
            }
            return libswscale._initialized;
        }
    }
}
