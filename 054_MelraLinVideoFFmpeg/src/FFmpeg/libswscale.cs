/*
 * Sets up the libswscale binding after libavutil, following the same once-only version-log and
 * LGPL check pattern as the other wrappers. It also declares its own Cdecl DllImport entry points
 * for sws_setColorspaceDetails and sws_scale, bound to the library named in SWSCALE_DLL_NAME.
 * Callers pass raw native pointers to these methods.
 */
using FFmpeg.AutoGen.Bindings.DllImport;
using static FFmpeg.AutoGen.Bindings.DllImport.ffmpeg;
using MelraLin.Win32;
using MotionCatalyst.Logging;
using System.Runtime.InteropServices;
using global::MelraLin.Video.FFmpeg;
using global::MelraLin.Video.FFmpeg.Interop;

namespace FFmpeg;

public static unsafe class libswscale
{
    #region Constructors

    static libswscale()
    {
        libavutil.Initialize();
        Initialize();
    }

    #endregion

    #region Properties and Indexers

    public static string License => swscale_license();

    public static string Version
    {
        get
        {
            var version_int = swscale_version();
            // The top byte is masked off, and the remaining three bytes give major, minor and
            // micro; 0x00080364 gives "8.3.100".
            var major = (version_int & 0x00FF0000) >> 16;
            var minor = (version_int & 0x0000FF00) >> 8;
            var micro = (version_int & 0x000000FF);
            return $"{major}.{minor}.{micro}";
        }
    }

    #endregion

    #region Methods

    /// <summary>
    /// Every pointer goes straight to native code, so the context and both coefficient tables must
    /// stay valid for the call; the int result is returned unchecked.
    /// </summary>
    [DllImport(SWSCALE_DLL_NAME, CallingConvention = CallingConvention.Cdecl)]
    public static extern int sws_setColorspaceDetails(SwsContext* c, int* inv_table, int srcRange, int* table,
        int dstRange, int brightness, int contrast,
        int saturation);

    /// <summary>
    /// srcSlice and dst point to arrays of per-plane pointers with matching stride arrays, and only
    /// source rows srcSliceY through srcSliceY plus srcSliceH are converted.
    /// </summary>
    [DllImport(SWSCALE_DLL_NAME, CallingConvention = CallingConvention.Cdecl)]
    public static extern int sws_scale(SwsContext* c, byte** srcSlice, int* srcStride, int srcSliceY, int srcSliceH, byte** dst,
        int* dstStride);

    public static bool Initialize()
    {
        if (!_initialized)
        {
            try
            {
                try
                {
                    Log.Video.Info($"Initialized, version: {Version}");
                    _initialized = true;
                }
                catch (Exception innerException)
                {
                    throw new NativeLibLoaderException("Failed to load native dlls", innerException);
                }

                // Runs outside the inner try, so a license rejection propagates as
                // FFmpegLicensingException rather than as a loader error.
                FFmpegLicensingException.AssertLicenseSupported(License);
            }
            catch (Exception ex)
            {
                Log.Video.Error(ex, "Failed to initialize");
                throw;
            }
        }

        return _initialized;
    }

    #endregion

    #region Fields

    /// <summary>
    /// Shared by both DllImport attributes above; the runtime resolves this name when either method
    /// is first called.
    /// </summary>
    private const string SWSCALE_DLL_NAME = "swscale-if-8.dll";
    private static bool _initialized;

    #endregion
}
