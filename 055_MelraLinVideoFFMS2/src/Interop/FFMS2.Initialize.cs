/*
 * Loads the native FFMS2 library and its dependencies in a fixed order: libavutil first, then the
 * FFMS2 dependency folders are added to the DLL search path, then the FFMS2 DLL is loaded and its
 * version logged as a first call into it. A static flag records success, so later calls return at
 * once.
 */
using MelraLin.Video.FFmpeg.Interop;
using MelraLin.Win32;
using MelraLin.Win32.Interop.Win32;
using MotionCatalyst.Logging;

namespace MelraLin.Video.FFMS2.Interop;

public static unsafe partial class FFMS2
{
    static bool _initialized;
    static IDisposable? _ffms2Libs;
    /// <summary>
    /// Each platform-specific library directory under "dependencies" gets an FFMS2 subfolder
    /// appended; the query is rebuilt on every read.
    /// </summary>
    public static IEnumerable<DirectoryInfo> DependenciesPath =>
        NativeLibLoader.GetPlatformSpecificRelativeLibPaths("dependencies")
            .Select(v => new DirectoryInfo(Path.Combine(v.FullName, "FFMS2")));
    /// <summary>
    /// A normal return always yields true, because _initialized is set only after every step
    /// succeeds and any failure throws instead.
    /// </summary>
    public static bool Initialize()
    {
        if (!_initialized)
        {
            try
            {
                try
                {
                    libavutil.Initialize();
                    // This needs avutility.dll loaded. But it needs avutility.dll to come from the
                    // same location (if there are any other avutility.dlls, the provided one must be used)
                    _ffms2Libs = Kernel32.AddDllDirectoriesSafe(DependenciesPath);
                    NativeLibLoader.LoadFromStandardPath(@"FFMS2\" + FFMS2_DLL_NAME, "dependencies");
                    Log.Video.Info($"Initialized FFMS2, Version: {FFMS2.FFMS_GetVersion()}");
                    _initialized = true;
                }
                catch (Exception ex)
                {
                    // Wraps any loading error with the cause as its inner exception; the outer
                    // catch logs this wrapper and rethrows it unchanged.
                    throw new NativeLibLoaderException("Failed to load native dlls", ex);
                }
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
