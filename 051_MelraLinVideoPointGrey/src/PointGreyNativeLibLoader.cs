/*
 * Loads the FlyCapture2 native libraries once per process and reports whether they are usable.
 * Initialize loads three required libraries and then three optional GUI libraries, whose failure
 * only clears CanUseGUIAPI. It then queries and logs the library version. Initialize never throws:
 * it logs any failure and returns false. A failure to load the required libraries sets a flag that
 * makes every later call return false without retrying. A failure in the version query leaves both
 * flags unset, so the next call tries again.
 */
using System;
using MelraLin.Utils.Rx;
using MelraLin.Video.PointGrey.Error;
using MelraLin.Video.PointGrey.Interop;
using MelraLin.Win32;
using MotionCatalyst.Logging;

namespace MelraLin.Video.PointGrey;

public static class PointGreyNativeLibLoader
{
    #region Fields

    /// <summary>
    /// Set only after the version query succeeds; once true, later calls return at once.
    /// </summary>
    private static bool _initialized;
    /// <summary>
    /// Set only when a required library fails to load, so loading is never retried after that.
    /// </summary>
    private static bool _failed;
    public static bool CanUseGUIAPI { get; private set; }

    #endregion Fields

    #region Methods

    public static unsafe bool Initialize()
    {
        if (!_initialized && !_failed)
        {
            try
            {
                try
                {
                    NativeLibLoader.LoadFromStandardPath(@"PointGrey\libiomp5md.dll", "dependencies");
                    NativeLibLoader.LoadFromStandardPath(@"PointGrey\FlyCapture2_v140.dll", "dependencies");
                    NativeLibLoader.LoadFromStandardPath(@"PointGrey\FlyCapture2_C_v140.dll", "dependencies");
                }
                catch (Exception ex)
                {
                    _failed = true;
                    // The outer catch logs this exception instead of letting it reach the caller,
                    // and Initialize returns false.
                    throw new Core.VideoException("Failed to load native dlls", ex);
                }

                try
                {
                    // These are optional. A failure here only disables the GUI API and
                    // initialisation continues.
                    NativeLibLoader.LoadFromStandardPath(@"PointGrey\FlyCap2CameraControl_v140.dll", "dependencies");
                    NativeLibLoader.LoadFromStandardPath(@"PointGrey\FlyCapture2GUI_v140.dll", "dependencies");
                    NativeLibLoader.LoadFromStandardPath(@"PointGrey\FlyCapture2GUI_C_v140.dll", "dependencies");
                    CanUseGUIAPI = true;
                }
                catch (Exception ex)
                {
                    CanUseGUIAPI = false;
                    Log.Video.Warn(ex, "Failed to load native GUI dlls");
                }


                fc2Version fc2Version = default;
                // A non-success error code throws here and is logged by the outer catch, so
                // _initialized stays false even though the libraries are loaded.
                PointGreyError.ThrowExceptionForError(FlyCapture2_C.fc2GetLibraryVersion(&fc2Version));
                Log.Video.Info($"FlyCapture2 library version: {fc2Version.major}.{fc2Version.minor}.{fc2Version.type}.{fc2Version.build}");
                _initialized = true;
            }
            catch (Exception ex)
            {
                Log.Video.Warn(ex, "Failed");
            }
        }

        return _initialized;
    }

    /// <summary>
    /// Starts as an empty string; Initialize never writes to it or to Warning.
    /// </summary>
    public static IObservablePropertyNotNull<string> Error { get; } = new ObservablePropertyNotNull<string>(string.Empty);

    public static IObservablePropertyNotNull<string> Warning { get; } = new ObservablePropertyNotNull<string>(string.Empty);

    #endregion Methods
}
