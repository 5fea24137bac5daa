/*
 * Exposes avutil's C functions to managed code through P/Invoke: memory allocation, logging,
 * rational and timestamp arithmetic, and float bit conversions, plus enums and structs that mirror
 * the native types these calls use. The static constructor runs Initialize before any member of
 * the class is first used. Initialize loads the native library and then reads its license string
 * through the License property, rejecting any build whose text lacks "LGPL". Every extern shares
 * one attribute pattern, so a new entry must copy it exactly or the native calls will not bind or
 * the stack will not balance.
 */
using System;
using System.Linq;
using System.Runtime.InteropServices;
using System.Security;
using TelnoRen.Services.Logging;
using TelnoRen.Utilities;

namespace TelnoRen.Video.FFmpeg.Interop.ffmpeg.avutil
{
    /*== AVUTIL Interop Begins Here =========================== */
    public static class libavutil
    {
        /// <summary>
        /// The bare file name that every DllImport below binds to, and the name Initialize appends
        /// to its "FFmpeg\\" folder path when loading.
        /// </summary>
        private const string AVUTIL_DLL_NAME = "avutil-51.dll";

        /// <summary>
        /// Becomes true once the native load succeeds. It is set before the license check runs, so
        /// a repeated Initialize call after a failed check returns true without loading or checking
        /// again.
        /// </summary>
        public static bool _initialized = false;

        #region Static Functions
        
        /// <summary>
        /// Cdecl matches the C calling convention, so the caller cleans the stack. ExactSpelling
        /// stops the marshaler from trying A or W suffixed names. SuppressUnmanagedCodeSecurity
        /// skips the per-call security stack walk. size_t parameters are UIntPtr so they follow the
        /// process pointer width.
        /// </summary>
        [DllImport(AVUTIL_DLL_NAME, CallingConvention = CallingConvention.Cdecl, CharSet = CharSet.Ansi, ExactSpelling = true, SetLastError = false)]
        [SuppressUnmanagedCodeSecurity()]
        public static extern IntPtr av_calloc(UIntPtr nmemb, UIntPtr size);
        
        /// <summary>
        /// The returned char pointer is owned natively. Read it with Marshal.PtrToStringAnsi rather
        /// than freeing it.
        /// </summary>
        [DllImport(AVUTIL_DLL_NAME, CallingConvention = CallingConvention.Cdecl, CharSet = CharSet.Ansi, ExactSpelling = true, SetLastError = false)]
        [SuppressUnmanagedCodeSecurity()]
        public static extern IntPtr av_default_item_name(IntPtr ctx);
        
        /// <summary>
        /// Both tab_ptr and nb_ptr are addresses of caller-held storage, the array pointer and its
        /// int count, which the native side updates in place.
        /// </summary>
        [DllImport(AVUTIL_DLL_NAME, CallingConvention = CallingConvention.Cdecl, CharSet = CharSet.Ansi, ExactSpelling = true, SetLastError = false)]
        [SuppressUnmanagedCodeSecurity()]
        public static extern void av_dynarray_add(IntPtr tab_ptr, IntPtr nb_ptr, IntPtr elem);
        
        [DllImport(AVUTIL_DLL_NAME, CallingConvention = CallingConvention.Cdecl, CharSet = CharSet.Ansi, ExactSpelling = true, SetLastError = false)]
        [SuppressUnmanagedCodeSecurity()]
        public static extern void av_free(IntPtr ptr);
        
        /// <summary>
        /// Unlike av_free, this takes the address of a pointer variable, so the native side can
        /// clear that variable after freeing the memory it points to.
        /// </summary>
        [DllImport(AVUTIL_DLL_NAME, CallingConvention = CallingConvention.Cdecl, CharSet = CharSet.Ansi, ExactSpelling = true, SetLastError = false)]
        [SuppressUnmanagedCodeSecurity()]
        public static extern void av_freep(IntPtr ptr);
        
        [DllImport(AVUTIL_DLL_NAME, CallingConvention = CallingConvention.Cdecl, CharSet = CharSet.Ansi, ExactSpelling = true, SetLastError = false)]
        [SuppressUnmanagedCodeSecurity()]
        public static extern IntPtr av_get_media_type_string(AVMediaType media_type);
        
        [DllImport(AVUTIL_DLL_NAME, CallingConvention = CallingConvention.Cdecl, CharSet = CharSet.Ansi, ExactSpelling = true, SetLastError = false)]
        [SuppressUnmanagedCodeSecurity()]
        public static extern byte av_get_picture_type_char(AVPictureType pict_type);
        
        /// <summary>
        /// The C function is variadic, and this signature fixes it to exactly one int after fmt. A
        /// format needing other arguments cannot be passed through this entry.
        /// </summary>
        [DllImport(AVUTIL_DLL_NAME, CallingConvention = CallingConvention.Cdecl, CharSet = CharSet.Ansi, ExactSpelling = true, SetLastError = false)]
        [SuppressUnmanagedCodeSecurity()]
        public static extern void av_log(IntPtr avcl, int level, IntPtr fmt, int parameter4);
        
        /// <summary>
        /// The vl argument is a native va_list passed as an opaque pointer, which is the shape a
        /// callback installed through av_log_set_callback receives.
        /// </summary>
        [DllImport(AVUTIL_DLL_NAME, CallingConvention = CallingConvention.Cdecl, CharSet = CharSet.Ansi, ExactSpelling = true, SetLastError = false)]
        [SuppressUnmanagedCodeSecurity()]
        public static extern void av_log_default_callback(IntPtr ptr, int level, IntPtr fmt, IntPtr vl);
        
        [DllImport(AVUTIL_DLL_NAME, CallingConvention = CallingConvention.Cdecl, CharSet = CharSet.Ansi, ExactSpelling = true, SetLastError = false)]
        [SuppressUnmanagedCodeSecurity()]
        public static extern int av_log_get_level();
        
        /// <summary>
        /// Takes a native function pointer. A managed delegate passed here must be kept alive by
        /// the caller for as long as native code may call it.
        /// </summary>
        [DllImport(AVUTIL_DLL_NAME, CallingConvention = CallingConvention.Cdecl, CharSet = CharSet.Ansi, ExactSpelling = true, SetLastError = false)]
        [SuppressUnmanagedCodeSecurity()]
        public static extern void av_log_set_callback(IntPtr parameter1);

        [DllImport(AVUTIL_DLL_NAME, CallingConvention = CallingConvention.Cdecl, CharSet = CharSet.Ansi, ExactSpelling = true, SetLastError = false)]
        [SuppressUnmanagedCodeSecurity()]
        public static extern void av_log_set_flags(int arg);
        
        [DllImport(AVUTIL_DLL_NAME, CallingConvention = CallingConvention.Cdecl, CharSet = CharSet.Ansi, ExactSpelling = true, SetLastError = false)]
        [SuppressUnmanagedCodeSecurity()]
        public static extern void av_log_set_level(int parameter1);
        
        [DllImport(AVUTIL_DLL_NAME, CallingConvention = CallingConvention.Cdecl, CharSet = CharSet.Ansi, ExactSpelling = true, SetLastError = false)]
        [SuppressUnmanagedCodeSecurity()]
        public static extern IntPtr av_malloc(UIntPtr size);
        
        [DllImport(AVUTIL_DLL_NAME, CallingConvention = CallingConvention.Cdecl, CharSet = CharSet.Ansi, ExactSpelling = true, SetLastError = false)]
        [SuppressUnmanagedCodeSecurity()]
        public static extern IntPtr av_mallocz(UIntPtr size);
        
        [DllImport(AVUTIL_DLL_NAME, CallingConvention = CallingConvention.Cdecl, CharSet = CharSet.Ansi, ExactSpelling = true, SetLastError = false)]
        [SuppressUnmanagedCodeSecurity()]
        public static extern IntPtr av_realloc(IntPtr ptr, UIntPtr size);
        
        [DllImport(AVUTIL_DLL_NAME, CallingConvention = CallingConvention.Cdecl, CharSet = CharSet.Ansi, ExactSpelling = true, SetLastError = false)]
        [SuppressUnmanagedCodeSecurity()]
        public static extern IntPtr av_strdup(IntPtr s);
        
        /// <summary>
        /// Same as av_log, but the variable arguments arrive already packed as a va_list pointer.
        /// </summary>
        [DllImport(AVUTIL_DLL_NAME, CallingConvention = CallingConvention.Cdecl, CharSet = CharSet.Ansi, ExactSpelling = true, SetLastError = false)]
        [SuppressUnmanagedCodeSecurity()]
        public static extern void av_vlog(IntPtr avcl, int level, IntPtr fmt, IntPtr parameter4);
        
        [DllImport(AVUTIL_DLL_NAME, CallingConvention = CallingConvention.Cdecl, CharSet = CharSet.Ansi, ExactSpelling = true, SetLastError = false)]
        [SuppressUnmanagedCodeSecurity()]
        public static extern IntPtr avutil_configuration();
        
        [DllImport(AVUTIL_DLL_NAME, CallingConvention = CallingConvention.Cdecl, CharSet = CharSet.Ansi, ExactSpelling = true, SetLastError = false)]
        [SuppressUnmanagedCodeSecurity()]
        public static extern IntPtr avutil_license();
        
        [DllImport(AVUTIL_DLL_NAME, CallingConvention = CallingConvention.Cdecl, CharSet = CharSet.Ansi, ExactSpelling = true, SetLastError = false)]
        [SuppressUnmanagedCodeSecurity()]
        public static extern int avutil_version();
        
        [DllImport(AVUTIL_DLL_NAME, CallingConvention = CallingConvention.Cdecl, CharSet = CharSet.Ansi, ExactSpelling = true, SetLastError = false)]
        [SuppressUnmanagedCodeSecurity()]
        public static extern long av_gcd(long a, long b);

        /// <summary>
        /// Computes a*b/c with wider intermediate precision so the product does not overflow 64
        /// bits first.
        /// </summary>
        [DllImport(AVUTIL_DLL_NAME, CallingConvention = CallingConvention.Cdecl, CharSet = CharSet.Ansi, ExactSpelling = true, SetLastError = false)]
        [SuppressUnmanagedCodeSecurity()]
        public static extern long av_rescale(long a, long b, long c);

        [DllImport(AVUTIL_DLL_NAME, CallingConvention = CallingConvention.Cdecl, CharSet = CharSet.Ansi, ExactSpelling = true, SetLastError = false)]
        [SuppressUnmanagedCodeSecurity()]
        public static extern long av_rescale_rnd(long a, long b, long c, AVRounding parameter4);
        
        /// <summary>
        /// Converts a timestamp between time bases. For example, a=90000 with bq={1,90000} and
        /// cq={1,1000} gives 1000, one second expressed in milliseconds.
        /// </summary>
        [DllImport(AVUTIL_DLL_NAME, CallingConvention = CallingConvention.Cdecl, CharSet = CharSet.Ansi, ExactSpelling = true, SetLastError = false)]
        [SuppressUnmanagedCodeSecurity()]
        public static extern long av_rescale_q(long a, AVRational bq, AVRational cq);

        /// <summary>
        /// Returns -1, 0 or 1 by comparing two timestamps that each sit in their own time base,
        /// without converting either one to floating point.
        /// </summary>
        [DllImport(AVUTIL_DLL_NAME, CallingConvention = CallingConvention.Cdecl, CharSet = CharSet.Ansi, ExactSpelling = true, SetLastError = false)]
        [SuppressUnmanagedCodeSecurity()]
        public static extern int av_compare_ts(long ts_a, AVRational tb_a, long ts_b, AVRational tb_b);
        
        [DllImport(AVUTIL_DLL_NAME, CallingConvention = CallingConvention.Cdecl, CharSet = CharSet.Ansi, ExactSpelling = true, SetLastError = false)]
        [SuppressUnmanagedCodeSecurity()]
        public static extern long av_compare_mod(ulong a, ulong b, ulong mod);
        
        /// <summary>
        /// dst_num and dst_den must point to writable int storage that receives the reduced
        /// fraction. max bounds both results.
        /// </summary>
        [DllImport(AVUTIL_DLL_NAME, CallingConvention = CallingConvention.Cdecl, CharSet = CharSet.Ansi, ExactSpelling = true, SetLastError = false)]
        [SuppressUnmanagedCodeSecurity()]
        public static extern int av_reduce(IntPtr dst_num, IntPtr dst_den, long num, long den, long max);
        
        /// <summary>
        /// AVRational crosses the boundary by value as two consecutive ints, so its field order
        /// must stay num then den.
        /// </summary>
        [DllImport(AVUTIL_DLL_NAME, CallingConvention = CallingConvention.Cdecl, CharSet = CharSet.Ansi, ExactSpelling = true, SetLastError = false)]
        [SuppressUnmanagedCodeSecurity()]
        public static extern AVRational av_mul_q(AVRational b, AVRational c);
        
        [DllImport(AVUTIL_DLL_NAME, CallingConvention = CallingConvention.Cdecl, CharSet = CharSet.Ansi, ExactSpelling = true, SetLastError = false)]
        [SuppressUnmanagedCodeSecurity()]
        public static extern AVRational av_div_q(AVRational b, AVRational c);
        
        [DllImport(AVUTIL_DLL_NAME, CallingConvention = CallingConvention.Cdecl, CharSet = CharSet.Ansi, ExactSpelling = true, SetLastError = false)]
        [SuppressUnmanagedCodeSecurity()]
        public static extern AVRational av_add_q(AVRational b, AVRational c);
        
        [DllImport(AVUTIL_DLL_NAME, CallingConvention = CallingConvention.Cdecl, CharSet = CharSet.Ansi, ExactSpelling = true, SetLastError = false)]
        [SuppressUnmanagedCodeSecurity()]
        public static extern AVRational av_sub_q(AVRational b, AVRational c);
        
        /// <summary>
        /// Approximates a double as a fraction whose numerator and denominator do not exceed max.
        /// </summary>
        [DllImport(AVUTIL_DLL_NAME, CallingConvention = CallingConvention.Cdecl, CharSet = CharSet.Ansi, ExactSpelling = true, SetLastError = false)]
        [SuppressUnmanagedCodeSecurity()]
        public static extern AVRational av_d2q(double d, int max);
        
        [DllImport(AVUTIL_DLL_NAME, CallingConvention = CallingConvention.Cdecl, CharSet = CharSet.Ansi, ExactSpelling = true, SetLastError = false)]
        [SuppressUnmanagedCodeSecurity()]
        public static extern int av_nearer_q(AVRational q, AVRational q1, AVRational q2);
        
        [DllImport(AVUTIL_DLL_NAME, CallingConvention = CallingConvention.Cdecl, CharSet = CharSet.Ansi, ExactSpelling = true, SetLastError = false)]
        [SuppressUnmanagedCodeSecurity()]
        public static extern int av_find_nearest_q_idx(AVRational q, IntPtr q_list);
        
        /// <summary>
        /// This and the next five entries reinterpret or rebuild IEEE bit patterns, such as a
        /// 64-bit integer holding a double's bits, rather than converting numeric values.
        /// </summary>
        [DllImport(AVUTIL_DLL_NAME, CallingConvention = CallingConvention.Cdecl, CharSet = CharSet.Ansi, ExactSpelling = true, SetLastError = false)]
        [SuppressUnmanagedCodeSecurity()]
        public static extern double av_int2dbl(long v);
        
        [DllImport(AVUTIL_DLL_NAME, CallingConvention = CallingConvention.Cdecl, CharSet = CharSet.Ansi, ExactSpelling = true, SetLastError = false)]
        [SuppressUnmanagedCodeSecurity()]
        public static extern float av_int2flt(int v);
        
        /// <summary>
        /// AVExtFloat is passed by value, so its managed layout must stay exactly 10 bytes: 2
        /// exponent bytes followed by 8 mantissa bytes.
        /// </summary>
        [DllImport(AVUTIL_DLL_NAME, CallingConvention = CallingConvention.Cdecl, CharSet = CharSet.Ansi, ExactSpelling = true, SetLastError = false)]
        [SuppressUnmanagedCodeSecurity()]
        public static extern double av_ext2dbl(libavutil.AVExtFloat ext);
        
        [DllImport(AVUTIL_DLL_NAME, CallingConvention = CallingConvention.Cdecl, CharSet = CharSet.Ansi, ExactSpelling = true, SetLastError = false)]
        [SuppressUnmanagedCodeSecurity()]
        public static extern long av_dbl2int(double d);
        
        [DllImport(AVUTIL_DLL_NAME, CallingConvention = CallingConvention.Cdecl, CharSet = CharSet.Ansi, ExactSpelling = true, SetLastError = false)]
        [SuppressUnmanagedCodeSecurity()]
        public static extern int av_flt2int(float d);
        
        [DllImport(AVUTIL_DLL_NAME, CallingConvention = CallingConvention.Cdecl, CharSet = CharSet.Ansi, ExactSpelling = true, SetLastError = false)]
        [SuppressUnmanagedCodeSecurity()]
        public static extern AVExtFloat av_dbl2ext(double d);

        #endregion

        #region Properties

        /// <summary>
        /// Each read copies the native license text into a new managed string. The native pointer
        /// is not freed here.
        /// </summary>
        public static String License
        {
            get
            {
                IntPtr ptr = avutil_license();
                return Marshal.PtrToStringAnsi(ptr);
            }
        }

        #endregion

        /// <summary>
        /// Runs once before the first use of any member, so calling any extern triggers the library
        /// load. If Initialize throws here, the runtime wraps the exception in a
        /// TypeInitializationException and the class stays unusable for the rest of the app domain.
        /// </summary>
        static libavutil()
        {
            Initialize();
        }

        /// <summary>
        /// Can also be called directly. After a successful run it returns true immediately. On any
        /// failure it logs and rethrows rather than returning false.
        /// </summary>
        public static bool Initialize()
        {
            if (!_initialized)
            {
                try
                {
                    // The inner handler wraps only load failures in their own message, so a
                    // license rejection is not reported as a load error.
                    try
                    {
                        // The relative path places the library under an FFmpeg subfolder, while
                        // the DllImport entries name only the bare file.
                        NativeLibLoader.LoadFromStandardPath("FFmpeg\\" + AVUTIL_DLL_NAME);
                        Log.Video.Info("libavutil.Initialize: Loaded native dlls");
                        _initialized = true;
                    }
                    catch (Exception ex)
                    {
                        throw new Exception("Failed to load native dlls", ex);
                    }

                    // The license check must come after the load, because reading License calls
                    // into the native library.
                    string license = libavutil.License;
                    // The test is a plain substring check on whatever text the library reports.
                    if (!license.Contains("LGPL"))
                    {
                        throw new Exception("Trying to use version that is not licensed under LGPL");
                    }
                }
                catch (Exception ex)
                {
                    // Logs both load and license failures. The bare throw then rethrows the same
                    // exception with its stack trace intact.
                    Log.Video.ErrorFormat("libavutil.Initialize: failed to initialize\n" + ex);
                    throw;
                }
            }

            return _initialized;
        }

        /// <summary>
        /// Divides as doubles, so a zero denominator gives infinity or NaN instead of throwing. For
        /// example, {1,25} gives 0.04.
        /// </summary>
        private static double av_q2d(AVRational a)
        {
            return ((double)(a.num) / (double)(a.den));
        }

        /// <summary>
        /// Uses two nested structs with fixed sizes in place of fixed byte arrays. Each struct
        /// declares one byte field, and its Size attribute pads it to the full width.
        /// </summary>
        public struct AVExtFloat
        {
            private e exponent;
            private g mantissa;
            /// <summary>
            /// Pads the struct to 2 bytes, the width of the exponent.
            /// </summary>
            [StructLayoutAttribute(System.Runtime.InteropServices.LayoutKind.Sequential, Size = 2)]
            [System.Runtime.CompilerServices.UnsafeValueTypeAttribute()]
            public struct e
            {
                public byte FixedElementField;
            }

            /// <summary>
            /// Pads the struct to 8 bytes, the width of the mantissa.
            /// </summary>
            [StructLayoutAttribute(System.Runtime.InteropServices.LayoutKind.Sequential, Size = 8)]
            [System.Runtime.CompilerServices.UnsafeValueTypeAttribute()]
            public struct g
            {
                public byte FixedElementField;
            }
        }

        /// <summary>
        /// The values must match the native numbering, because av_get_picture_type_char receives
        /// them as plain ints. NONE is 0, so a zeroed field reads as no picture type.
        /// </summary>
        public enum AVPictureType
        {
            AV_PICTURE_TYPE_NONE = 0,
            AV_PICTURE_TYPE_I = 1,
            AV_PICTURE_TYPE_P = 2,
            AV_PICTURE_TYPE_B = 3,
            AV_PICTURE_TYPE_S = 4,
            AV_PICTURE_TYPE_SI = 5,
            AV_PICTURE_TYPE_SP = 6,
            AV_PICTURE_TYPE_BI = 7
        }

        /// <summary>
        /// NONE is -1, so 0 is a real format, U8. NB is a count of formats rather than a format.
        /// </summary>
        public enum AVSampleFormat
        {
            AV_SAMPLE_FMT_NONE = -1,
            AV_SAMPLE_FMT_U8 = 0,
            AV_SAMPLE_FMT_S16 = 1,
            AV_SAMPLE_FMT_S32 = 2,
            AV_SAMPLE_FMT_FLT = 3,
            AV_SAMPLE_FMT_DBL = 4,
            AV_SAMPLE_FMT_NB = 5,
        }

        /// <summary>
        /// Values are positional and must match the loaded native build one for one. Inserting or
        /// reordering a member shifts every value after it.
        /// </summary>
        public enum PixelFormat
        {
            PIX_FMT_NONE = -1,
            PIX_FMT_YUV420P = 0,
            PIX_FMT_YUYV422 = 1,
            PIX_FMT_RGB24 = 2,
            PIX_FMT_BGR24 = 3,
            PIX_FMT_YUV422P = 4,
            PIX_FMT_YUV444P = 5,
            PIX_FMT_YUV410P = 6,
            PIX_FMT_YUV411P = 7,
            PIX_FMT_GRAY8 = 8,
            PIX_FMT_MONOWHITE = 9,
            PIX_FMT_MONOBLACK = 10,
            PIX_FMT_PAL8 = 11,
            PIX_FMT_YUVJ420P = 12,
            PIX_FMT_YUVJ422P = 13,
            PIX_FMT_YUVJ444P = 14,
            PIX_FMT_XVMC_MPEG2_MC = 15,
            PIX_FMT_XVMC_MPEG2_IDCT = 16,
            PIX_FMT_UYVY422 = 17,
            PIX_FMT_UYYVYY411 = 18,
            PIX_FMT_BGR8 = 19,
            PIX_FMT_BGR4 = 20,
            PIX_FMT_BGR4_BYTE = 21,
            PIX_FMT_RGB8 = 22,
            PIX_FMT_RGB4 = 23,
            PIX_FMT_RGB4_BYTE = 24,
            PIX_FMT_NV12 = 25,
            PIX_FMT_NV21 = 26,
            PIX_FMT_ARGB = 27,
            PIX_FMT_RGBA = 28,
            PIX_FMT_ABGR = 29,
            PIX_FMT_BGRA = 30,
            PIX_FMT_GRAY16BE = 31,
            PIX_FMT_GRAY16LE = 32,
            PIX_FMT_YUV440P = 33,
            PIX_FMT_YUVJ440P = 34,
            PIX_FMT_YUVA420P = 35,
            PIX_FMT_VDPAU_H264 = 36,
            PIX_FMT_VDPAU_MPEG1 = 37,
            PIX_FMT_VDPAU_MPEG2 = 38,
            PIX_FMT_VDPAU_WMV3 = 39,
            PIX_FMT_VDPAU_VC1 = 40,
            PIX_FMT_RGB48BE = 41,
            PIX_FMT_RGB48LE = 42,
            PIX_FMT_RGB565BE = 43,
            PIX_FMT_RGB565LE = 44,
            PIX_FMT_RGB555BE = 45,
            PIX_FMT_RGB555LE = 46,
            PIX_FMT_BGR565BE = 47,
            PIX_FMT_BGR565LE = 48,
            PIX_FMT_BGR555BE = 49,
            PIX_FMT_BGR555LE = 50,
            PIX_FMT_VAAPI_MOCO = 51,
            PIX_FMT_VAAPI_IDCT = 52,
            PIX_FMT_VAAPI_VLD = 53,
            PIX_FMT_YUV420P16LE = 54,
            PIX_FMT_YUV420P16BE = 55,
            PIX_FMT_YUV422P16LE = 56,
            PIX_FMT_YUV422P16BE = 57,
            PIX_FMT_YUV444P16LE = 58,
            PIX_FMT_YUV444P16BE = 59,
            PIX_FMT_VDPAU_MPEG4 = 60,
            PIX_FMT_DXVA2_VLD = 61,
            PIX_FMT_RGB444LE = 62,
            PIX_FMT_RGB444BE = 63,
            PIX_FMT_BGR444LE = 64,
            PIX_FMT_BGR444BE = 65,
            PIX_FMT_GRAY8A = 66,
            PIX_FMT_BGR48BE = 67,
            PIX_FMT_BGR48LE = 68,
            PIX_FMT_YUV420P9BE = 69,
            PIX_FMT_YUV420P9LE = 70,
            PIX_FMT_YUV420P10BE = 71,
            PIX_FMT_YUV420P10LE = 72,
            PIX_FMT_YUV422P10BE = 73,
            PIX_FMT_YUV422P10LE = 74,
            PIX_FMT_YUV444P9BE = 75,
            PIX_FMT_YUV444P9LE = 76,
            PIX_FMT_YUV444P10BE = 77,
            PIX_FMT_YUV444P10LE = 78,
            PIX_FMT_RGBA64BE = 79,
            PIX_FMT_RGBA64LE = 80,
            PIX_FMT_BGRA64BE = 81,
            PIX_FMT_BGRA64LE = 82,
            /* number of pixel formats, DO NOT USE THIS if you want to link with shared libav* because the number of formats might differ between versions*/
            PIX_FMT_NB = 83,
        }

        /// <summary>
        /// UNKNOWN is -1, and NB counts the five real types from VIDEO through ATTACHMENT.
        /// </summary>
        public enum AVMediaType
        {
            AVMEDIA_TYPE_UNKNOWN = -1,
            AVMEDIA_TYPE_VIDEO = 0,
            AVMEDIA_TYPE_AUDIO = 1,
            AVMEDIA_TYPE_DATA = 2,
            AVMEDIA_TYPE_SUBTITLE = 3,
            AVMEDIA_TYPE_ATTACHMENT = 4,
            AVMEDIA_TYPE_NB = 5,
        }

        /// <summary>
        /// The field order and the two 32-bit ints form the native layout that every by-value
        /// rational parameter and return value relies on.
        /// </summary>
        public struct AVRational
        {
            public int num;
            public int den;
        }
        /// <summary>
        /// No member has the value 4, so members cannot be assumed contiguous. Pass only the named
        /// values to av_rescale_rnd.
        /// </summary>
        public enum AVRounding
        {
            AV_ROUND_ZERO = 0,
            AV_ROUND_INF = 1,
            AV_ROUND_DOWN = 2,
            AV_ROUND_UP = 3,
            AV_ROUND_NEAR_INF = 5,	///< Round to nearest and halfway cases away from zero.
        }
    }
    /*== AVUTIL Interop Ends Here ============================= */
}
