/*
 * Sets up the libavcodec binding once. The static constructor first initializes libavutil, then
 * calls Initialize. Under a lock, Initialize makes a first native call by reading the version for
 * a log line, marks the library initialized, and rejects builds whose license string lacks LGPL.
 * Any failure is logged and rethrown to the caller.
 */
using static FFmpeg.AutoGen.Bindings.DllImport.ffmpeg;
using MelraLin.Win32;
using MotionCatalyst.Logging;
using global::MelraLin.Video.FFmpeg;
using global::MelraLin.Video.FFmpeg.Interop;

namespace FFmpeg;

public static class libavcodec
{
    #region Constructors

    static libavcodec()
    {
        libavutil.Initialize();
        Initialize();
    }

    #endregion

    #region Properties and Indexers

    public static string License => avcodec_license();

    public static string Version
    {
        get
        {
            var versionInt = avcodec_version();
            // Each byte of the packed version is one component, so 0x003C1F64 yields 60, 31 and
            // 100, giving "60.31.100".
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
        using (_syncRoot.EnterScope())
        {
            if (!_initialized)
            {
                try
                {
                    try
                    {
                        // Reading Version is the first native call here, so a library that cannot
                        // load throws at this point and is rewrapped below.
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
