/*
 * Sets up the libswresample binding. The static constructor initializes libavutil and then this
 * library. Initialize logs the version, which is its first native call, sets the initialized flag,
 * and requires an LGPL license string. Load errors are wrapped, and all errors are logged and
 * rethrown.
 */
using static FFmpeg.AutoGen.Bindings.DllImport.ffmpeg;
using MelraLin.Win32;
using MotionCatalyst.Logging;
using global::MelraLin.Video.FFmpeg;
using global::MelraLin.Video.FFmpeg.Interop;

namespace FFmpeg;

public static class libswresample
{
    #region Constructors

    static libswresample()
    {
        libavutil.Initialize();
        Initialize();
    }

    #endregion

    #region Properties and Indexers

    public static string License => swresample_license();

    public static string Version
    {
        get
        {
            var version_int = swresample_version();
            // A packed value of 0x00050364 decodes to "5.3.100".
            var major = (version_int & 0x00FF0000) >> 16;
            var minor = (version_int & 0x0000FF00) >> 8;
            var micro = (version_int & 0x000000FF);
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
                    // Keeps the original failure as the inner exception, so the cause of the load
                    // problem stays visible.
                    throw new NativeLibLoaderException("Failed to load native dlls", innerException);
                }

                FFmpegLicensingException.AssertLicenseSupported(License);
            }
            catch (Exception ex)
            {
                // Rethrowing with throw keeps the stack of either the loader or the licensing
                // exception.
                Log.Video.Error(ex, "Failed to initialize");
                throw;
            }
        }

        return _initialized;
    }

    #endregion

    #region Fields

    private static bool _initialized = false;

    #endregion
}
