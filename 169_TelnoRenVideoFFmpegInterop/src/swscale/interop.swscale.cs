/*
 * Declares P/Invoke bindings for the native libswscale image scaling and pixel format conversion
 * library, including flag and colorspace constants, extern entry points, and two structs that
 * mirror native layouts. The class has an explicit static constructor, so the runtime runs it
 * before the first use of any member, extern calls included. That constructor initializes
 * libavutil first, then loads this DLL by path, logs its version, and requires the native license
 * string to contain "LGPL". Native callers own every context, vector and filter they get back, and
 * must free each one through the matching free function.
 */
#region Using directives
using System;
using System.Security;
using System.Runtime.InteropServices;

using TelnoRen.Services.Logging;
using TelnoRen.Utilities;

using PixelFormat = TelnoRen.Video.FFmpeg.Interop.avutil.libavutil.PixelFormat;

#endregion

#pragma warning disable 1591 // remove warnings about "each element to be documented"

namespace TelnoRen.Video.FFmpeg.Interop.swscale
{
    /// <summary>
    /// Wrapper for the native libswscale library.
    /// </summary>
    public static partial class libswscale
    {
        #region Constants
        /// <summary>
        /// Dll name to LoadLibrary. From the distribution this should be 
        /// loadable from a path relative to current exe, such as ./FFmpeg/swscale-2.dll
        /// </summary>
        private const string SWSCALE_DLL_NAME = "swscale-2.dll";
        /// <summary>
        /// Scaling algorithm and option flags passed in the flags argument of sws_getContext and
        /// sws_getCachedContext. Each is a separate bit, so they can be OR-ed together, such as
        /// SWS_BICUBIC | SWS_ACCURATE_RND.
        /// </summary>
        public const int SWS_FAST_BILINEAR = 1;
        public const int SWS_BILINEAR = 2;
        public const int SWS_BICUBIC = 4;
        public const int SWS_X = 8;
        public const int SWS_POINT = 0x10;
        public const int SWS_AREA = 0x20;
        public const int SWS_BICUBLIN = 0x40;
        public const int SWS_GAUSS = 0x80;
        public const int SWS_SINC = 0x100;
        public const int SWS_LANCZOS = 0x200;
        public const int SWS_SPLINE = 0x400;
        /// <summary>
        /// The mask and shift work as a pair: (flags &amp; SWS_SRC_V_CHR_DROP_MASK) &gt;&gt;
        /// SWS_SRC_V_CHR_DROP_SHIFT yields a value from 0 to 3. For example, flags 0x20000 gives
        /// 0x20000 &gt;&gt; 16 = 2.
        /// </summary>
        public const int SWS_SRC_V_CHR_DROP_MASK = 0x30000;
        public const int SWS_SRC_V_CHR_DROP_SHIFT = 0x10;
        public const int SWS_PARAM_DEFAULT = 0x1e240;
        public const int SWS_PRINT_INFO = 0x1000;
        public const int SWS_FULL_CHR_H_INT = 0x2000;
        public const int SWS_FULL_CHR_H_INP = 0x4000;
        public const int SWS_DIRECT_BGR = 0x8000;
        public const int SWS_ACCURATE_RND = 0x40000;
        public const int SWS_BITEXACT = 0x80000;
        /// <summary>
        /// Declared as uint because 0x80000000 exceeds int.MaxValue and would not compile as an int
        /// constant. The other CPU flags fit in int, so OR-ing this one with them produces a uint.
        /// </summary>
        public const uint SWS_CPU_CAPS_MMX = 0x80000000;
        public const int SWS_CPU_CAPS_MMX2 = 0x20000000;
        public const int SWS_CPU_CAPS_3DNOW = 0x40000000;
        public const int SWS_CPU_CAPS_ALTIVEC = 0x10000000;
        public const int SWS_CPU_CAPS_BFIN = 0x01000000;
        public const int SWS_CPU_CAPS_SSE2 = 0x02000000;

        public const double SWS_MAX_REDUCE_CUTOFF = 0.002;

        /// <summary>
        /// Colorspace identifiers for sws_getCoefficients. ITU601, ITU624, SMPTE170M and DEFAULT
        /// share the value 5 and select the same table.
        /// </summary>
        public const int SWS_CS_ITU709 = 1;
        public const int SWS_CS_FCC = 4;
        public const int SWS_CS_ITU601 = 5;
        public const int SWS_CS_ITU624 = 5;
        public const int SWS_CS_SMPTE170M = 5;
        public const int SWS_CS_SMPTE240M = 7;
        public const int SWS_CS_DEFAULT = 5;
        #endregion

        #region swscale.dll wrapper methods
        /* GENERIC FUNCTIONS */

        [DllImport(
             SWSCALE_DLL_NAME,
             CallingConvention = CallingConvention.Cdecl,
             CharSet = CharSet.Ansi, ExactSpelling = true)]
        [SuppressUnmanagedCodeSecurity]
        public static extern uint swscale_version();

        /// <summary>
        /// Private because callers are meant to use the License property, which turns the returned
        /// native ANSI string into a managed string. All imports here use Cdecl to match the C
        /// exports and ExactSpelling so the runtime searches for no A/W suffixed names.
        /// SuppressUnmanagedCodeSecurity skips the per-call security stack walk.
        /// </summary>
        [DllImport(
             SWSCALE_DLL_NAME,
             CallingConvention = CallingConvention.Cdecl,
             CharSet = CharSet.Ansi, ExactSpelling = true)]
        [SuppressUnmanagedCodeSecurity]
        unsafe static extern sbyte* swscale_license();

        /// <summary>
        /// Returns a pointer to a native string that the caller does not own or free. It can be
        /// read with Marshal.PtrToStringAnsi, as License does.
        /// </summary>
        [DllImport(
             SWSCALE_DLL_NAME,
             CallingConvention = CallingConvention.Cdecl,
             CharSet = CharSet.Ansi, ExactSpelling = true)]
        [SuppressUnmanagedCodeSecurity]
        public static extern unsafe sbyte* swscale_configuration();

        /// <summary>
        /// Returns a pointer to a native coefficient table for one of the SWS_CS_* values. Wrapped
        /// in an IntPtr, it fits the inv_table and table parameters of sws_setColorspaceDetails.
        /// </summary>
        [DllImport(
             SWSCALE_DLL_NAME,
             CallingConvention = CallingConvention.Cdecl,
             CharSet = CharSet.Ansi, ExactSpelling = true)]
        [SuppressUnmanagedCodeSecurity]
        public static extern unsafe int* sws_getCoefficients(int colorspace);

        /// <summary>
        /// Returns nonzero when the pixel format can be used as a conversion source.
        /// sws_isSupportedOutput gives the same answer for the destination side.
        /// </summary>
        [DllImport(
             SWSCALE_DLL_NAME,
             CallingConvention = CallingConvention.Cdecl,
             CharSet = CharSet.Ansi, ExactSpelling = true)]
        [SuppressUnmanagedCodeSecurity]
        public static extern int sws_isSupportedInput(PixelFormat pix_fmt);

        [DllImport(
             SWSCALE_DLL_NAME,
             CallingConvention = CallingConvention.Cdecl,
             CharSet = CharSet.Ansi, ExactSpelling = true)]
        [SuppressUnmanagedCodeSecurity]
        public static extern int sws_isSupportedOutput(PixelFormat pix_fmt);

        /* CONTEXT MANAGEMENT */
        [DllImport(
             SWSCALE_DLL_NAME,
             CallingConvention = CallingConvention.Cdecl,
             CharSet = CharSet.Ansi, ExactSpelling = true)]
        [SuppressUnmanagedCodeSecurity]
        public static extern unsafe SwsContext* sws_alloc_context();
        
        /// <summary>
        /// Used after sws_alloc_context to finish setting up a context. The filter pointers may
        /// describe extra source or destination filtering. It returns a negative value on failure.
        /// </summary>
        [DllImport(
             SWSCALE_DLL_NAME,
             CallingConvention = CallingConvention.Cdecl,
             CharSet = CharSet.Ansi, ExactSpelling = true)]
        [SuppressUnmanagedCodeSecurity]
        public static extern unsafe int sws_init_context(SwsContext* sws_context, SwsFilter* srcFilter, SwsFilter* dstFilter);
        
        /// <summary>
        /// Releases a context obtained from sws_alloc_context, sws_getContext or
        /// sws_getCachedContext. The pointer must not be used afterwards.
        /// </summary>
        [DllImport(
             SWSCALE_DLL_NAME,
             CallingConvention = CallingConvention.Cdecl,
             CharSet = CharSet.Ansi, ExactSpelling = true)]
        [SuppressUnmanagedCodeSecurity]
        public static extern unsafe void sws_freeContext(SwsContext* swsContext);
        
        /// <summary>
        /// Filters and param are IntPtr here, so callers can pass IntPtr.Zero when they want
        /// defaults without building native structs.
        /// </summary>
        [DllImport(
             SWSCALE_DLL_NAME,
             CallingConvention = CallingConvention.Cdecl,
             CharSet = CharSet.Ansi, ExactSpelling = true)]
        [SuppressUnmanagedCodeSecurity]
        public static extern unsafe SwsContext* sws_getContext(int srcW, int srcH, PixelFormat srcFormat, int dstW, int dstH, PixelFormat dstFormat, int flags, IntPtr srcFilter, IntPtr dstFilter, IntPtr param);
        
        /// <summary>
        /// Managed-array overload: the marshaller passes each array as a pointer to its first
        /// element for the duration of the call. Each array holds one entry per plane. The return
        /// value is the height of the output slice.
        /// </summary>
        [DllImport(
             SWSCALE_DLL_NAME,
             CallingConvention = CallingConvention.Cdecl,
             CharSet = CharSet.Ansi, ExactSpelling = true)]
        [SuppressUnmanagedCodeSecurity]
        public static extern unsafe int sws_scale(SwsContext* context, IntPtr[] srcSlice, int[] srcStride, int srcSliceY, int srcSliceH, IntPtr[] dst, int[] dstStride);

        /// <summary>
        /// Pointer overload for callers that already hold pinned or native plane pointers and
        /// stride arrays. It avoids array marshalling on every frame.
        /// </summary>
        [DllImport(
             SWSCALE_DLL_NAME,
             CallingConvention = CallingConvention.Cdecl,
             CharSet = CharSet.Ansi, ExactSpelling = true)]
        [SuppressUnmanagedCodeSecurity]
        public static extern unsafe int sws_scale(SwsContext* context, byte** srcSlice, int* srcStride, int srcSliceY, int srcSliceH, byte** dst, int* dstStride);

        /// <summary>
        /// Same call, taking plane pointers through interophelpers.BytePtrArray4 structs instead of
        /// raw byte** arrays.
        /// </summary>
        [DllImport(
             SWSCALE_DLL_NAME,
             CallingConvention = CallingConvention.Cdecl,
             CharSet = CharSet.Ansi, ExactSpelling = true)]
        [SuppressUnmanagedCodeSecurity]
        public static extern unsafe int sws_scale(SwsContext* context, interophelpers.BytePtrArray4* srcSlice, 
            int* srcStride, int srcSliceY, int srcSliceH, interophelpers.BytePtrArray4* dst, int* dstStride);
        
        /* PIXEL FORMAT CONVERSION */
        [DllImport(
             SWSCALE_DLL_NAME,
             CallingConvention = CallingConvention.Cdecl,
             CharSet = CharSet.Ansi, ExactSpelling = true)]
        [SuppressUnmanagedCodeSecurity]
        public static extern unsafe int sws_getColorspaceDetails(SwsContext* c, int** inv_table, int* srcRange, int** table, int* dstRange, int* brightness, int* contrast, int* saturation);
        
        /// <summary>
        /// Tables are passed as IntPtr, so a value from sws_getCoefficients can be supplied
        /// directly. sws_getColorspaceDetails reads the current settings back through its pointer
        /// out-parameters.
        /// </summary>
        [DllImport(
             SWSCALE_DLL_NAME,
             CallingConvention = CallingConvention.Cdecl,
             CharSet = CharSet.Ansi, ExactSpelling = true)]
        [SuppressUnmanagedCodeSecurity]
        public static extern unsafe int sws_setColorspaceDetails(SwsContext* c, IntPtr inv_table, int srcRange, IntPtr table, int dstRange, int brightness, int contrast, int saturation);

        /* PIXEL OPERATIONS */
        [DllImport(
             SWSCALE_DLL_NAME,
             CallingConvention = CallingConvention.Cdecl,
             CharSet = CharSet.Ansi, ExactSpelling = true)]
        [SuppressUnmanagedCodeSecurity]
        public static extern unsafe SwsVector* sws_allocVec(int length);

        /// <summary>
        /// Each sws_*Vec function that returns an SwsVector* hands back a new native vector. The
        /// caller must release it with sws_freeVec.
        /// </summary>
        [DllImport(
             SWSCALE_DLL_NAME,
             CallingConvention = CallingConvention.Cdecl,
             CharSet = CharSet.Ansi, ExactSpelling = true)]
        [SuppressUnmanagedCodeSecurity]
        public static extern unsafe SwsVector* sws_getGaussianVec(double variance, double quality);

        [DllImport(
             SWSCALE_DLL_NAME,
             CallingConvention = CallingConvention.Cdecl,
             CharSet = CharSet.Ansi, ExactSpelling = true)]
        [SuppressUnmanagedCodeSecurity]
        public static extern unsafe SwsVector* sws_getConstVec(double c, int length);

        [DllImport(
             SWSCALE_DLL_NAME,
             CallingConvention = CallingConvention.Cdecl,
             CharSet = CharSet.Ansi, ExactSpelling = true)]
        [SuppressUnmanagedCodeSecurity]
        public static extern unsafe SwsVector* sws_getIdentityVec();

        /// <summary>
        /// This and the add, sub, conv, shift and normalize functions modify vector a in place and
        /// allocate nothing for the caller to free.
        /// </summary>
        [DllImport(
             SWSCALE_DLL_NAME,
             CallingConvention = CallingConvention.Cdecl,
             CharSet = CharSet.Ansi, ExactSpelling = true)]
        [SuppressUnmanagedCodeSecurity]
        public static extern unsafe void sws_scaleVec(SwsVector* a, double scalar);

        [DllImport(
             SWSCALE_DLL_NAME,
             CallingConvention = CallingConvention.Cdecl,
             CharSet = CharSet.Ansi, ExactSpelling = true)]
        [SuppressUnmanagedCodeSecurity]
        public static extern unsafe void sws_normalizeVec(SwsVector* a, double height);

        [DllImport(
             SWSCALE_DLL_NAME,
             CallingConvention = CallingConvention.Cdecl,
             CharSet = CharSet.Ansi, ExactSpelling = true)]
        [SuppressUnmanagedCodeSecurity]
        public static extern unsafe void sws_convVec(SwsVector* a, SwsVector* b);

        [DllImport(
             SWSCALE_DLL_NAME,
             CallingConvention = CallingConvention.Cdecl,
             CharSet = CharSet.Ansi, ExactSpelling = true)]
        [SuppressUnmanagedCodeSecurity]
        public static extern unsafe void sws_addVec(SwsVector* a, SwsVector* b);

        [DllImport(
             SWSCALE_DLL_NAME,
             CallingConvention = CallingConvention.Cdecl,
             CharSet = CharSet.Ansi, ExactSpelling = true)]
        [SuppressUnmanagedCodeSecurity]
        public static extern unsafe void sws_subVec(SwsVector* a, SwsVector* b);

        [DllImport(
             SWSCALE_DLL_NAME,
             CallingConvention = CallingConvention.Cdecl,
             CharSet = CharSet.Ansi, ExactSpelling = true)]
        [SuppressUnmanagedCodeSecurity]
        public static extern unsafe void sws_shiftVec(SwsVector* a, int shift);

        /// <summary>
        /// Returns a separate copy of a, which needs its own sws_freeVec call.
        /// </summary>
        [DllImport(
             SWSCALE_DLL_NAME,
             CallingConvention = CallingConvention.Cdecl,
             CharSet = CharSet.Ansi, ExactSpelling = true)]
        [SuppressUnmanagedCodeSecurity]
        public static extern unsafe SwsVector* sws_cloneVec(SwsVector* a);

        /// <summary>
        /// Writes the vector's coefficients to the libav log through log_ctx at the given log
        /// level.
        /// </summary>
        [DllImport(
             SWSCALE_DLL_NAME,
             CallingConvention = CallingConvention.Cdecl,
             CharSet = CharSet.Ansi, ExactSpelling = true)]
        [SuppressUnmanagedCodeSecurity]
        public static extern unsafe void sws_printVec2(SwsVector* a, avutil.libavutil.AVClass* log_ctx, int log_level);

        [DllImport(
             SWSCALE_DLL_NAME,
             CallingConvention = CallingConvention.Cdecl,
             CharSet = CharSet.Ansi, ExactSpelling = true)]
        [SuppressUnmanagedCodeSecurity]
        public static extern unsafe void sws_freeVec(SwsVector* a);

        /// <summary>
        /// Builds a filter from blur, sharpen and chroma shift amounts. The result is released with
        /// sws_freeFilter, which also frees the vectors it holds.
        /// </summary>
        [DllImport(
             SWSCALE_DLL_NAME,
             CallingConvention = CallingConvention.Cdecl,
             CharSet = CharSet.Ansi, ExactSpelling = true)]
        [SuppressUnmanagedCodeSecurity]
        public static extern unsafe SwsFilter* sws_getDefaultFilter(float lumaGBlur, float chromaGBlur, float lumaSharpen, float chromaSharpen, float chromaHShift, float chromaVShift, int verbose);

        [DllImport(
             SWSCALE_DLL_NAME,
             CallingConvention = CallingConvention.Cdecl,
             CharSet = CharSet.Ansi, ExactSpelling = true)]
        [SuppressUnmanagedCodeSecurity]
        public static extern unsafe void sws_freeFilter(SwsFilter* filter);

        /// <summary>
        /// Returns context unchanged when all its parameters match. Otherwise it frees context and
        /// returns a new one, so callers must always store the returned pointer in place of the old
        /// one. A null context makes it simply create one.
        /// </summary>
        [DllImport(
             SWSCALE_DLL_NAME,
             CallingConvention = CallingConvention.Cdecl,
             CharSet = CharSet.Ansi, ExactSpelling = true)]
        [SuppressUnmanagedCodeSecurity]
        public static extern unsafe SwsContext* sws_getCachedContext(SwsContext* context, int srcW, int srcH, PixelFormat srcFormat, int dstW, int dstH, PixelFormat dstFormat, int flags, SwsVector* srcFilter, SwsVector* dstFilter, double* param);

        /// <summary>
        /// dst must hold num_pixels * 3 bytes, so 100 pixels need 300 bytes. The 32-bit variant
        /// below needs num_pixels * 4, which is 400 for the same input.
        /// </summary>
        [DllImport(
             SWSCALE_DLL_NAME,
             CallingConvention = CallingConvention.Cdecl,
             CharSet = CharSet.Ansi, ExactSpelling = true)]
        [SuppressUnmanagedCodeSecurity]
        public static extern unsafe void sws_convertPalette8ToPacked24(byte* src, byte* dst, int num_pixels, byte* palette);

        [DllImport(
             SWSCALE_DLL_NAME,
             CallingConvention = CallingConvention.Cdecl,
             CharSet = CharSet.Ansi, ExactSpelling = true)]
        [SuppressUnmanagedCodeSecurity]
        public static extern unsafe void sws_convertPalette8ToPacked32(byte* src, byte* dst, int num_pixels, byte* palette);

        [DllImport(
             SWSCALE_DLL_NAME,
             CallingConvention = CallingConvention.Cdecl,
             CharSet = CharSet.Ansi, ExactSpelling = true)]
        [SuppressUnmanagedCodeSecurity]
        public static extern unsafe avutil.libavutil.AVClass* sws_get_class();
        #endregion

        /// <summary>
        /// Runs before the first access to any member of this class. An exception thrown here
        /// surfaces as TypeInitializationException, and the class stays unusable for the rest of
        /// the process.
        /// </summary>
        static libswscale()
        {
            // static initializer, make sure that FFmpeg is loaded
            avutil.libavutil.Initialize();
            // The static field initializer for _initialized has already run at this point, so the
            // flag is false and the load goes ahead.
            Initialize();
        }

        #region Class methods
        /// <summary>
        /// Marshals the native license string. It backs the LGPL check in Initialize.
        /// </summary>
        public static unsafe string License
        {
            get
            {
                // swscale_license is private, so this property is the only way the license string
                // reaches callers.
                string s = Marshal.PtrToStringAnsi(new IntPtr(swscale_license())); return s;
            }
        }

        public static string Version
        {
            get
            {
                // The native version packs major, minor and build into one integer, one byte each.
                // For example, 0x020B00 yields major 2, minor 11, build 0, formatted as "2.11.0".
                // Bits above bit 23 are ignored.
                uint val = swscale_version();
                uint major = ((val & 0x00ff0000) >> 16);
                uint minor = ((val & 0x0000ff00) >> 8);
                uint build = (val & 0x000000ff);

                return string.Format("{0}.{1}.{2}", major, minor, build);
            }
        }
        #endregion

        #region Initialize
        /// <summary>
        /// Loads the native swscale dll needed by this static class wrapper from the standard path,
        /// and checks that the loaded version is licensed under LGPL.
        /// </summary>
        public static bool Initialize()
        {
            // Guards against reloading, because the static constructor and outside callers can
            // both reach this method.
            if (!_initialized)
            {
                try
                {
                    // The inner try wraps any load or version-read failure in a single "Failed to
                    // load native dlls" exception. The outer catch then logs and rethrows it.
                    try
                    {
                        // The DllImport attributes name only the bare file, so the DLL is loaded
                        // here from a path relative to the standard location. This happens before
                        // any swscale function is called.
                        NativeLibLoader.LoadFromStandardPath(@"FFmpeg\swscale-2.dll");
                        // Version is the first call into the DLL, so it only runs after the load
                        // on the previous line has succeeded.
                        Log.Video.Info("swscale.Initialize: Loaded native dlls, version: " + Version);
                        // The flag is set once loading succeeds, before the license check below
                        // runs.
                        _initialized = true;
                    }
                    catch (Exception ex)
                    {
                        throw new Exception("Failed to load native dlls", ex);
                    }

                    string license = License;
                    // The native license text must contain "LGPL". Any other text stops
                    // initialization with an exception, which the outer catch logs and rethrows.
                    if (!license.Contains("LGPL"))
                    {
                        throw new Exception("Trying to use version that is not licensed under LGPL");
                    }
                }
                catch (Exception ex)
                {
                    Log.Video.ErrorFormat("swscale.Initialize: failed to initialize\n" + ex);
                    // A bare throw keeps the original stack trace. Failures inside the static
                    // constructor therefore reach the caller wrapped in
                    // TypeInitializationException with the full trace intact.
                    throw;
                }
            }

            return _initialized;
        }
        private static bool _initialized = false;
        #endregion

        // structs defined from swscale.h:
        public struct SwsVector
        {
            /// <summary>
            /// The fields are private, so managed code cannot read the coefficients and works only
            /// with SwsVector pointers returned by the native calls. The default sequential layout
            /// keeps the pointer-then-length order the native side expects.
            /// </summary>
            private unsafe double* coeff;
            private int length;
        }

        /// <summary>
        /// Holds four native vector pointers, lumH, lumV, chrH and chrV, in the order the native
        /// struct declares them. A filter from sws_getDefaultFilter can be passed to
        /// sws_init_context as srcFilter or dstFilter.
        /// </summary>
        public struct SwsFilter
        {
            public unsafe SwsVector* lumH;
            public unsafe SwsVector* lumV;
            public unsafe SwsVector* chrH;
            public unsafe SwsVector* chrV;
        }
    }
}

#pragma warning restore 1591
