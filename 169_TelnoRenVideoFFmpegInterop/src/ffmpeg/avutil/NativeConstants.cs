/*
 * Mirrors integer macros from the C runtime headers and FFmpeg's libavutil headers as static
 * fields, so managed interop code can pass or compare the same numbers the native side uses. The
 * class has no methods and no mutable state, so no call order applies. Every value is fixed in
 * source rather than read from the native build at run time. Several names repeat a value under
 * another spelling, and unsigned maxima show up as negative numbers because every field is a
 * signed 32-bit integer.
 */
namespace TelnoRen.Video.FFmpeg.Interop.ffmpeg.avutil
{
    using System;

    /// <summary>
    /// The fields are static readonly rather than const, so callers read them at run time instead
    /// of having them inlined. One result is that they cannot be used as switch case labels,
    /// attribute arguments or default parameter values.
    /// </summary>
    public static class NativeConstants
    {
        public static readonly System.Int32 __GOT_SECURE_LIB__ = 200411;

        public static readonly System.Int32 __STDC_SECURE_LIB__ = 200411;

        public static readonly System.Int32 __STDC_WANT_SECURE_LIB__ = 1;

        /// <summary>
        /// Character-class bits used by the C ctype tables. _ALPHA is 259, which is 256 + 2 + 1:
        /// _UPPER (1) and _LOWER (2) plus a bit worth 256. So (flags &amp; _ALPHA) != 0 is true for
        /// either letter case.
        /// </summary>
        public static readonly System.Int32 _ALPHA = 259;

        public static readonly System.Int32 _ARGMAX = 100;

        public static readonly System.Int32 _BLANK = 64;

        public static readonly System.Int32 _CALL_REPORTFAULT = 2;

        public static readonly System.Int32 _CONTROL = 32;

        /// <summary>
        /// Default structure packing of the C runtime, in bytes.
        /// </summary>
        public static readonly System.Int32 _CRT_PACKING = 8;

        public static readonly System.Int32 _CRT_SECURE_CPP_OVERLOAD_SECURE_NAMES = 1;

        public static readonly System.Int32 _CRT_SECURE_CPP_OVERLOAD_SECURE_NAMES_MEMORY = 0;

        public static readonly System.Int32 _CRT_SECURE_CPP_OVERLOAD_STANDARD_NAMES = 0;

        public static readonly System.Int32 _CRT_SECURE_CPP_OVERLOAD_STANDARD_NAMES_COUNT = 0;

        public static readonly System.Int32 _CRT_SECURE_CPP_OVERLOAD_STANDARD_NAMES_MEMORY = 0;

        public static readonly System.Int32 _CVTBUFSIZE = 349;

        public static readonly System.Int32 _DIGIT = 4;

        public static readonly System.Int32 _DOMAIN = 1;

        public static readonly System.Int32 _HEX = 128;

        public static readonly System.Int32 _INTEGRAL_MAX_BITS = 64;

        public static readonly System.Int32 _IOB_ENTRIES = 20;

        public static readonly System.Int32 _IOEOF = 16;

        public static readonly System.Int32 _IOERR = 32;

        /// <summary>
        /// The setvbuf buffering modes are _IOFBF, _IOLBF and _IONBF. _IOLBF shares the value 64
        /// with the stream flag _IOSTRG. The two belong to different arguments and must not be
        /// mixed in one bit mask.
        /// </summary>
        public static readonly System.Int32 _IOFBF = 0;

        public static readonly System.Int32 _IOLBF = 64;

        public static readonly System.Int32 _IOMYBUF = 8;

        public static readonly System.Int32 _IONBF = 4;

        /// <summary>
        /// These _IO values from _IOREAD through _IORW are single-bit stream state flags (1, 2, 4 …
        /// 128), so they can be combined with | and tested with &amp;. The exceptions are _IOFBF
        /// and _IOLBF, which are buffering modes.
        /// </summary>
        public static readonly System.Int32 _IOREAD = 1;

        public static readonly System.Int32 _IORW = 128;

        public static readonly System.Int32 _IOSTRG = 64;

        public static readonly System.Int32 _IOWRT = 2;

        /// <summary>
        /// A single bit above the low byte of the ctype flags, so it never overlaps the
        /// character-class bits, which all fit in 0–255 apart from the 256 bit inside _ALPHA.
        /// </summary>
        public static readonly System.Int32 _LEADBYTE = 32768;

        public static readonly System.Int32 _LOWER = 2;

        public static readonly System.Int32 _MAX_DIR = 256;

        public static readonly System.Int32 _MAX_DRIVE = 3;

        public static readonly System.Int32 _MAX_ENV = 32767;

        public static readonly System.Int32 _MAX_EXT = 256;

        public static readonly System.Int32 _MAX_FNAME = 256;

        public static readonly System.Int32 _MAX_PATH = 260;

        public static readonly System.Int32 _MSC_FULL_VER = 13102050;

        public static readonly System.Int32 _MSC_VER = 2305;

        /// <summary>
        /// Equal to INT_MAX, the largest Int32, so it cannot collide with an ordinary negative,
        /// zero or positive comparison result.
        /// </summary>
        public static readonly System.Int32 _NLSCMPERROR = 2147483647;

        public static readonly System.Int32 _NSTREAM_ = 512;

        public static readonly System.Int32 _OUT_TO_DEFAULT = 0;

        public static readonly System.Int32 _OUT_TO_MSGBOX = 2;

        public static readonly System.Int32 _OUT_TO_STDERR = 1;

        /// <summary>
        /// Math error kinds, from DOMAIN = 1 through PLOSS = 6. Each appears twice, with and
        /// without a leading underscore, and each pair has the same value, so either spelling
        /// compares equal.
        /// </summary>
        public static readonly System.Int32 _OVERFLOW = 3;

        public static readonly System.Int32 _PLOSS = 6;

        public static readonly System.Int32 _PUNCT = 16;

        public static readonly System.Int32 _REPORT_ERRMODE = 3;

        public static readonly System.Int32 _SECURECRT_FILL_BUFFER_PATTERN = 254;

        public static readonly System.Int32 _SING = 2;

        public static readonly System.Int32 _SPACE = 8;

        public static readonly System.Int32 _SYS_OPEN = 20;

        public static readonly System.Int32 _TLOSS = 5;

        public static readonly System.Int32 _TMP_MAX_S = 2147483647;

        /// <summary>
        /// A count of -1, chosen so it can never be a real buffer length.
        /// </summary>
        public static readonly System.Int32 _TRUNCATE = -1;

        public static readonly System.Int32 _TWO_DIGIT_EXPONENT = 1;

        public static readonly System.Int32 _UNDERFLOW = 4;

        public static readonly System.Int32 _UPPER = 1;

        public static readonly System.Int32 _USE_ATTRIBUTES_FOR_SAL = 0;

        public static readonly System.Int32 _USE_DECLSPECS_FOR_SAL = 0;

        public static readonly System.Int32 _WIN32_WINNT = 2305;

        public static readonly System.Int32 _WRITE_ABORT_MSG = 1;

        /// <summary>
        /// Build-configuration switches stored as 0 or 1. Treat any nonzero value as true rather
        /// than comparing with 1.
        /// </summary>
        public static readonly System.Int32 AV_HAVE_BIGENDIAN = 0;

        public static readonly System.Int32 AV_HAVE_FAST_UNALIGNED = 1;

        /// <summary>
        /// FFmpeg log levels rise in steps of 8, from QUIET (-8) through PANIC (0), FATAL, ERROR,
        /// WARNING, INFO and VERBOSE up to DEBUG (48). A message is shown when its level is at or
        /// below the current threshold. With the threshold at AV_LOG_WARNING (24), ERROR (16) is
        /// printed and INFO (32) is not.
        /// </summary>
        public static readonly System.Int32 AV_LOG_DEBUG = 48;

        public static readonly System.Int32 AV_LOG_ERROR = 16;

        public static readonly System.Int32 AV_LOG_FATAL = 8;

        public static readonly System.Int32 AV_LOG_INFO = 32;

        public static readonly System.Int32 AV_LOG_PANIC = 0;

        /// <summary>
        /// The lowest level, below PANIC. Used as a threshold, it lets no message through.
        /// </summary>
        public static readonly System.Int32 AV_LOG_QUIET = -8;

        /// <summary>
        /// A flag rather than a level. It is passed to FFmpeg's log-flag setting, not compared with
        /// the levels above.
        /// </summary>
        public static readonly System.Int32 AV_LOG_SKIP_REPEATED = 1;

        public static readonly System.Int32 AV_LOG_VERBOSE = 40;

        public static readonly System.Int32 AV_LOG_WARNING = 24;

        /// <summary>
        /// FFmpeg's internal time unit per second, so timestamps in this base are microseconds. For
        /// example, 2.5 s is 2.5 × 1000000 = 2500000 ticks.
        /// </summary>
        public static readonly System.Int32 AV_TIME_BASE = 1000000;

        public static readonly System.Int32 BUFSIZ = 512;

        public static readonly System.Int32 CHAR_BIT = 8;

        public static readonly System.Int32 CHAR_MAX = 127;

        /// <summary>
        /// CHAR_MIN is negative, so plain char is signed in these headers. Its range is -128 to
        /// 127, the same as SCHAR_MIN and SCHAR_MAX.
        /// </summary>
        public static readonly System.Int32 CHAR_MIN = -128;

        public static readonly System.Int32 DOMAIN = 1;

        /// <summary>
        /// The E-prefixed fields are errno codes. FFmpeg's AVERROR macro negates them. With these
        /// values, a native result of -11 means AVERROR(EAGAIN) and -22 means AVERROR(EINVAL).
        /// </summary>
        public static readonly System.Int32 E2BIG = 7;

        public static readonly System.Int32 EACCES = 13;

        public static readonly System.Int32 EADDRINUSE = 125;

        public static readonly System.Int32 EADDRNOTAVAIL = 126;

        public static readonly System.Int32 EADV = 68;

        public static readonly System.Int32 EAFNOSUPPORT = 124;

        /// <summary>
        /// EAGAIN and EWOULDBLOCK are both 11, so a check against either name matches the same
        /// code.
        /// </summary>
        public static readonly System.Int32 EAGAIN = 11;

        public static readonly System.Int32 EALREADY = 149;

        public static readonly System.Int32 EBADE = 50;

        public static readonly System.Int32 EBADF = 9;

        public static readonly System.Int32 EBADFD = 81;

        public static readonly System.Int32 EBADMSG = 77;

        public static readonly System.Int32 EBADR = 51;

        public static readonly System.Int32 EBADRQC = 54;

        public static readonly System.Int32 EBADSLT = 55;

        public static readonly System.Int32 EBFONT = 57;

        public static readonly System.Int32 EBUSY = 16;

        public static readonly System.Int32 ECANCELED = 47;

        public static readonly System.Int32 ECHILD = 10;

        public static readonly System.Int32 ECHRNG = 37;

        public static readonly System.Int32 ECOMM = 70;

        public static readonly System.Int32 ECONNABORTED = 130;

        public static readonly System.Int32 ECONNREFUSED = 146;

        public static readonly System.Int32 ECONNRESET = 131;

        public static readonly System.Int32 EDEADLK = 45;

        public static readonly System.Int32 EDEADLOCK = 56;

        public static readonly System.Int32 EDESTADDRREQ = 96;

        public static readonly System.Int32 EDOM = 33;

        public static readonly System.Int32 EDQUOT = 49;

        public static readonly System.Int32 EEXIST = 17;

        public static readonly System.Int32 EFAULT = 14;

        public static readonly System.Int32 EFBIG = 27;

        public static readonly System.Int32 EHOSTDOWN = 147;

        public static readonly System.Int32 EHOSTUNREACH = 148;

        public static readonly System.Int32 EIDRM = 36;

        public static readonly System.Int32 EILSEQ = 88;

        public static readonly System.Int32 EINPROGRESS = 150;

        public static readonly System.Int32 EINTR = 4;

        public static readonly System.Int32 EINVAL = 22;

        public static readonly System.Int32 EIO = 5;

        public static readonly System.Int32 EISCONN = 133;

        public static readonly System.Int32 EISDIR = 21;

        public static readonly System.Int32 EL2HLT = 44;

        public static readonly System.Int32 EL2NSYNC = 38;

        public static readonly System.Int32 EL3HLT = 39;

        public static readonly System.Int32 EL3RST = 40;

        public static readonly System.Int32 ELIBACC = 83;

        public static readonly System.Int32 ELIBBAD = 84;

        public static readonly System.Int32 ELIBEXEC = 87;

        public static readonly System.Int32 ELIBMAX = 86;

        public static readonly System.Int32 ELIBSCN = 85;

        public static readonly System.Int32 ELNRNG = 41;

        public static readonly System.Int32 ELOCKUNMAPPED = 72;

        public static readonly System.Int32 ELOOP = 90;

        public static readonly System.Int32 EMFILE = 24;

        public static readonly System.Int32 EMLINK = 31;

        public static readonly System.Int32 EMSGSIZE = 97;

        public static readonly System.Int32 EMULTIHOP = 74;

        public static readonly System.Int32 ENAMETOOLONG = 78;

        public static readonly System.Int32 ENETDOWN = 127;

        public static readonly System.Int32 ENETRESET = 129;

        public static readonly System.Int32 ENETUNREACH = 128;

        public static readonly System.Int32 ENFILE = 23;

        public static readonly System.Int32 ENOANO = 53;

        public static readonly System.Int32 ENOBUFS = 132;

        public static readonly System.Int32 ENOCSI = 43;

        public static readonly System.Int32 ENODATA = 61;

        public static readonly System.Int32 ENODEV = 19;

        public static readonly System.Int32 ENOENT = 2;

        public static readonly System.Int32 ENOEXEC = 8;

        public static readonly System.Int32 ENOLCK = 46;

        public static readonly System.Int32 ENOLINK = 67;

        public static readonly System.Int32 ENOMEM = 12;

        public static readonly System.Int32 ENOMSG = 35;

        public static readonly System.Int32 ENONET = 64;

        public static readonly System.Int32 ENOPKG = 65;

        public static readonly System.Int32 ENOPROTOOPT = 99;

        public static readonly System.Int32 ENOSPC = 28;

        public static readonly System.Int32 ENOSR = 63;

        public static readonly System.Int32 ENOSTR = 60;

        public static readonly System.Int32 ENOSYS = 89;

        public static readonly System.Int32 ENOTACTIVE = 73;

        public static readonly System.Int32 ENOTBLK = 15;

        public static readonly System.Int32 ENOTCONN = 134;

        public static readonly System.Int32 ENOTDIR = 20;

        public static readonly System.Int32 ENOTEMPTY = 93;

        public static readonly System.Int32 ENOTRECOVERABLE = 59;

        public static readonly System.Int32 ENOTSOCK = 95;

        public static readonly System.Int32 ENOTSUP = 48;

        public static readonly System.Int32 ENOTTY = 25;

        public static readonly System.Int32 ENOTUNIQ = 80;

        public static readonly System.Int32 ENXIO = 6;

        /// <summary>
        /// End-of-file from the narrow stdio calls. It is negative so it cannot equal any byte
        /// value returned as an int, which lies in 0–255.
        /// </summary>
        public static readonly System.Int32 EOF = -1;

        public static readonly System.Int32 EOPNOTSUPP = 122;

        public static readonly System.Int32 EOVERFLOW = 79;

        public static readonly System.Int32 EOWNERDEAD = 58;

        public static readonly System.Int32 EPERM = 1;

        public static readonly System.Int32 EPFNOSUPPORT = 123;

        public static readonly System.Int32 EPIPE = 32;

        public static readonly System.Int32 EPROTO = 71;

        public static readonly System.Int32 EPROTONOSUPPORT = 120;

        public static readonly System.Int32 EPROTOTYPE = 98;

        public static readonly System.Int32 ERANGE = 34;

        public static readonly System.Int32 EREMCHG = 82;

        public static readonly System.Int32 EREMOTE = 66;

        public static readonly System.Int32 ERESTART = 91;

        public static readonly System.Int32 EROFS = 30;

        public static readonly System.Int32 ESHUTDOWN = 143;

        public static readonly System.Int32 ESOCKTNOSUPPORT = 121;

        public static readonly System.Int32 ESPIPE = 29;

        public static readonly System.Int32 ESRCH = 3;

        public static readonly System.Int32 ESRMNT = 69;

        public static readonly System.Int32 ESTALE = 151;

        public static readonly System.Int32 ESTRPIPE = 92;

        public static readonly System.Int32 ETIME = 62;

        public static readonly System.Int32 ETIMEDOUT = 145;

        public static readonly System.Int32 ETOOMANYREFS = 144;

        public static readonly System.Int32 ETXTBSY = 26;

        public static readonly System.Int32 EUNATCH = 42;

        public static readonly System.Int32 EUSERS = 94;

        public static readonly System.Int32 EWOULDBLOCK = 11;

        public static readonly System.Int32 EXDEV = 18;

        public static readonly System.Int32 EXFULL = 52;

        /// <summary>
        /// Process exit codes: 0 for success and 1 for failure.
        /// </summary>
        public static readonly System.Int32 EXIT_FAILURE = 1;

        public static readonly System.Int32 EXIT_SUCCESS = 0;

        /// <summary>
        /// FFmpeg API-compatibility switches. A value of 1 means the older interface they name is
        /// still compiled into this libavutil.
        /// </summary>
        public static readonly System.Int32 FF_API_AV_FIFO_PEEK = 1;

        public static readonly System.Int32 FF_API_FIND_OPT = 1;

        public static readonly System.Int32 FF_API_GET_BITS_PER_SAMPLE_FMT = 1;

        public static readonly System.Int32 FF_API_OLD_AVOPTIONS = 1;

        public static readonly System.Int32 FF_API_OLD_EVAL_NAMES = 1;

        /// <summary>
        /// Rate-control lambda constants. FF_LAMBDA_SCALE (128) is 1 &lt;&lt; FF_LAMBDA_SHIFT (7).
        /// FF_LAMBDA_MAX (32767) is 256 × 128 − 1.
        /// </summary>
        public static readonly System.Int32 FF_LAMBDA_MAX = 32767;

        public static readonly System.Int32 FF_LAMBDA_SCALE = 128;

        public static readonly System.Int32 FF_LAMBDA_SHIFT = 7;

        /// <summary>
        /// The factor for converting a quantizer to lambda. A QP of 10 gives 10 × 118 = 1180.
        /// </summary>
        public static readonly System.Int32 FF_QP2LAMBDA = 118;

        public static readonly System.Int32 FF_QUALITY_SCALE = 128;

        public static readonly System.Int32 FILENAME_MAX = 260;

        public static readonly System.Int32 FOPEN_MAX = 20;

        public static readonly System.Int32 INT_MAX = 2147483647;

        public static readonly System.Int32 INT_MIN = -2147483648;

        /// <summary>
        /// The libavutil version these values were taken from is 51.17.0. FFmpeg packs it as (major
        /// &lt;&lt; 16) | (minor &lt;&lt; 8) | micro, which here is 3342336 + 4352 + 0 = 3346688.
        /// </summary>
        public static readonly System.Int32 LIBAVUTIL_VERSION_MAJOR = 51;

        public static readonly System.Int32 LIBAVUTIL_VERSION_MICRO = 0;

        public static readonly System.Int32 LIBAVUTIL_VERSION_MINOR = 17;

        /// <summary>
        /// LONG_MAX and LONG_MIN equal INT_MAX and INT_MIN, so C long is 32 bits in these headers.
        /// A native long maps to Int32, not Int64.
        /// </summary>
        public static readonly System.Int32 LONG_MAX = 2147483647;

        public static readonly System.Int32 LONG_MIN = -2147483648;

        public static readonly System.Int32 MB_LEN_MAX = 5;

        /// <summary>
        /// An Int32 zero, not an IntPtr. To compare it with a pointer value you first need a
        /// conversion such as new IntPtr(NULL) or a check against IntPtr.Zero.
        /// </summary>
        public static readonly System.Int32 NULL = 0;

        public static readonly System.Int32 OVERFLOW = 3;
        
        public static readonly System.Int32 PLOSS = 6;

        public static readonly System.Int32 RAND_MAX = 32767;

        /// <summary>
        /// The maximum is all ones in an unsigned type, which reads as -1 when stored in Int32.
        /// Reinterpret it with unchecked((uint)RSIZE_MAX) to get 4294967295.
        /// </summary>
        public static readonly System.Int32 RSIZE_MAX = -1;

        public static readonly System.Int32 SCHAR_MAX = 127;

        public static readonly System.Int32 SCHAR_MIN = -128;

        /// <summary>
        /// Seek origins for fseek-style calls: 0 is from the start, 1 is from the current position
        /// and 2 is from the end.
        /// </summary>
        public static readonly System.Int32 SEEK_CUR = 1;

        public static readonly System.Int32 SEEK_END = 2;

        public static readonly System.Int32 SEEK_SET = 0;

        public static readonly System.Int32 SHRT_MAX = 32767;

        public static readonly System.Int32 SHRT_MIN = -32768;

        public static readonly System.Int32 SING = 2;

        /// <summary>
        /// SIZE_MAX is stored as -1 for the same reason as RSIZE_MAX. It is only the all-ones bit
        /// pattern of a 32-bit unsigned size, so it cannot express a 64-bit size_t maximum.
        /// </summary>
        public static readonly System.Int32 SIZE_MAX = -1;

        public static readonly System.Int32 SYS_OPEN = 20;

        public static readonly System.Int32 TLOSS = 5;

        public static readonly System.Int32 TMP_MAX = 32767;

        public static readonly System.Int32 UCHAR_MAX = 255;

        /// <summary>
        /// UINT_MAX is also the all-ones pattern shown as -1. Cast with unchecked((uint)UINT_MAX)
        /// to compare it with unsigned values.
        /// </summary>
        public static readonly System.Int32 UINT_MAX = -1;

        public static readonly System.Int32 UNDERFLOW = 4;

        public static readonly System.Int32 USHRT_MAX = 65535;

        /// <summary>
        /// Wide characters cover 0 to 65535, so wchar_t is an unsigned 16-bit type here. It matches
        /// C#'s char range.
        /// </summary>
        public static readonly System.Int32 WCHAR_MAX = 65535;

        public static readonly System.Int32 WCHAR_MIN = 0;

        /// <summary>
        /// Wide end-of-file has the same value as WCHAR_MAX, 65535.
        /// </summary>
        public static readonly System.Int32 WEOF = 65535;

        /// <summary>
        /// WINVER, _WIN32_WINNT and _MSC_VER hold the same number. They are target and compiler
        /// identifiers from the native headers, copied as plain integers.
        /// </summary>
        public static readonly System.Int32 WINVER = 2305;
    }
}
