/*
 * Sets up the libavdevice binding once. Unlike the other wrappers shown, its static constructor
 * initializes no other library first. A lock makes concurrent callers run the version log, flag
 * set and LGPL license check only once. Load failures become NativeLibLoaderException, and every
 * failure is logged and rethrown.
 */
using static FFmpeg.AutoGen.Bindings.DllImport.ffmpeg;
using MelraLin.Win32;
using MotionCatalyst.Logging;
using global::MelraLin.Video.FFmpeg;

namespace FFmpeg;

public static class libavdevice
{
    #region Constructors

    static libavdevice()
    {
        Initialize();
    }

    #endregion

    #region Properties and Indexers

    public static string License => avdevice_license();

    public static string Version
    {
        get
        {
            var versionInt = avdevice_version();
            // 0x003C0364 splits into 60, 3 and 100, giving "60.3.100".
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
        // The check of _initialized and its setting happen inside one lock scope, so the log line
        // and license check run once even under concurrent first use.
        using (_syncRoot.EnterScope())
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
    }

    #endregion

    #region Fields

    public static bool _initialized = false;
    private static readonly Lock _syncRoot = new();

    #endregion
}
