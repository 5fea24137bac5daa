/*
 * Sets up the libavfilter binding after every library it builds on. The static constructor
 * initializes libavutil, libswresample, libswscale, libavcodec and libavformat in that order, then
 * itself. Initialize logs the version as its first native call, marks the library ready, and
 * requires an LGPL license string. Any failure is logged and rethrown.
 */
using static FFmpeg.AutoGen.Bindings.DllImport.ffmpeg;
using MelraLin.Win32;
using MotionCatalyst.Logging;
using global::MelraLin.Video.FFmpeg;
using global::MelraLin.Video.FFmpeg.Interop;

namespace FFmpeg;

public static class libavfilter
{
    #region Constructors

    /// <summary>
    /// Calling each dependency's Initialize also triggers that class's static constructor, so their
    /// own prerequisites are brought up in turn before any avfilter call.
    /// </summary>
    static libavfilter()
    {
        libavutil.Initialize();
        libswresample.Initialize();
        libswscale.Initialize();
        libavcodec.Initialize();
        libavformat.Initialize();
        Initialize();
    }

    #endregion

    #region Properties and Indexers

    public static string License => avfilter_license();

    public static string Version
    {
        get
        {
            var versionInt = avfilter_version();
            // For example, 0x000A0164 splits into 10, 1 and 100, giving "10.1.100".
            var major = (versionInt & 0x00FF0000) >> 16;
            var minor = (versionInt & 0x0000FF00) >> 8;
            var micro = (versionInt & 0x000000FF);
            return $"{major}.{minor}.{micro}";
        }
    }

    #endregion

    #region Methods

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
                    // Only a failure of the version call is rewrapped as NativeLibLoaderException;
                    // the license check sits outside this inner try, so its exception keeps its
                    // own type.
                    throw new NativeLibLoaderException("Failed to load native dlls", innerException);
                }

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

    private const string AVFILTER_DLL_NAME = "avfilter-if-10.dll";
    private static bool _initialized = false;

    #endregion
}
