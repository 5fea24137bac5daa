/*
 * Sets up the libavformat binding. The static constructor initializes libavutil and libavcodec,
 * then calls Initialize. Initialize reads and logs the version as its first native call, sets the
 * initialized flag, then checks that the license string contains LGPL. Any failure is logged and
 * rethrown.
 */
using static FFmpeg.AutoGen.Bindings.DllImport.ffmpeg;
using MelraLin.Win32;
using MotionCatalyst.Logging;
using global::MelraLin.Video.FFmpeg;
using global::MelraLin.Video.FFmpeg.Interop;

namespace FFmpeg;

public static class libavformat
{
    #region Constructors

    static libavformat()
    {
        libavutil.Initialize();
        libavcodec.Initialize();
        Initialize();
    }

    #endregion

    #region Properties and Indexers

    public static string License => avformat_license();

    public static string Version
    {
        get
        {
            var versionInt = avformat_version();
            // The mask-and-shift keeps bits 16 to 23, 8 to 15 and 0 to 7, so 0x003D0764 reads as
            // "61.7.100".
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
                    throw new NativeLibLoaderException("Failed to load native dlls", innerException);
                }

                // Runs after the flag is set and outside the inner try, so an
                // FFmpegLicensingException reaches the outer handler unwrapped.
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

    private static bool _initialized = false;

    #endregion
}
