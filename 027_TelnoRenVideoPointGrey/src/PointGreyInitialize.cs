/*
 * Loads the FlyCapture2 native libraries once per process and reports whether the camera API can
 * be used. Initialize does work only when the general settings enable these cameras: it loads the
 * core DLLs, then tries the GUI DLLs, then queries and logs the library version. Success is
 * remembered in _initialized, so later calls just return true. A core DLL load failure is
 * remembered in _failed, so later calls return false without trying again. Other code, such as the
 * connectivity service, calls Initialize before it touches any native function.
 */
using System;
using System.Text;
using TelnoRen.Model.ProgramSettings.Program;
using TelnoRen.Services.Logging;
using TelnoRen.Video.Common;
using TelnoRen.Video.PointGrey.Error;
using TelnoRen.Video.PointGrey.Interop;
using VideoException = MelraLin.Video.Common.VideoException;

namespace TelnoRen.Video.PointGrey
{
    public static class PointGreyInitialize
    {
        #region Private member variables

        /// <summary>
        /// Set only after the version query succeeds; once it is true, Initialize skips all
        /// loading.
        /// </summary>
        private static bool _initialized;
        /// <summary>
        /// Set only when a core DLL fails to load; any other failure leaves it false, so the next
        /// Initialize call tries again.
        /// </summary>
        private static bool _failed;

        /// <summary>
        /// The general settings whose UsePointGreyCameras2 switch gates loading; defaults until the program hands in the loaded ones.
        /// </summary>
        public static GeneralSettings GeneralSettings { get; set; } = new GeneralSettings();

        #endregion

        #region Public methods

        /// <summary>
        /// Returns false when the settings switch is off, even though nothing failed.
        /// </summary>
        public static bool Initialize()
        {
            if (GeneralSettings.UsePointGreyCameras2 && _initialized == false && _failed == false)
            {
                // Force load unamanged code loading process
                try
                {
                    // if this fails, then it will fail to load FlyCapture2_C which will fail to load FlyCapture2
                    try
                    {
                        Utilities.NativeLibLoader.LoadFromStandardPath("PointGrey\\libiomp5md.dll");
                        Utilities.NativeLibLoader.LoadFromStandardPath("PointGrey\\FlyCapture2.dll");
                        Utilities.NativeLibLoader.LoadFromStandardPath("PointGrey\\FlyCapture2_C.dll");
                        Log.Video.Info("PointGreyInitialize: Loaded native dlls");
                    }
                    catch (Exception ex)
                    {
                        _failed = true;
                        throw new VideoException("Failed to load native dlls", ex);
                    }

                    // Load the GUI dlls and remember whether the gui api can be used
                    try
                    {
                        Utilities.NativeLibLoader.LoadFromStandardPath("PointGrey\\libiomp5md.dll");
                        Utilities.NativeLibLoader.LoadFromStandardPath("PointGrey\\FlyCapture2Managed.dll");
                        Utilities.NativeLibLoader.LoadFromStandardPath("PointGrey\\FlyCap2CameraControl.dll");
                        Utilities.NativeLibLoader.LoadFromStandardPath("PointGrey\\FlyCapture2GUI.dll");
                        Utilities.NativeLibLoader.LoadFromStandardPath("PointGrey\\FlyCapture2GUI_C.dll");

                        CanUseGUIAPI = true;
                        Log.Video.Info("PointGreyInitialize: Loaded native GUI dlls");
                    }
                    catch (Exception ex)
                    {
                        CanUseGUIAPI = false;
                        // A GUI load failure only disables the gui api; initialization continues.
                        Log.Video.Info("PointGreyInitialize: Failed to load native GUI dlls: " + ex.Message);
                    }

                    fc2Version fcVersion = new fc2Version();
                    fc2Error ec = FlyCapture2_C.fc2GetLibraryVersion(ref fcVersion);
                    // The version query is the first real native call, so a failure here throws
                    // into the outer catch with _failed still false, and the next call retries.
                    PointGreyError.ThrowExceptionForError(ec);

                    StringBuilder sb = new StringBuilder();
                    sb.AppendFormat("PointGreyInitialize: FlyCapture2 library version: {0}.{1}.{2}.{3}", fcVersion.major, fcVersion.minor, fcVersion.type, fcVersion.build);
                    Log.Video.Info(sb.ToString());

                    // that worked, we are initialized...
                    _initialized = true;
                }
                catch (Exception ex)
                {
                    Log.Video.ErrorFormat("PointGreyInitialize.Initialize() failed: \n" + ex);
                }
            }

            return _initialized;
        }

        /// <summary>
        /// Holds the result of the GUI load step from the latest Initialize run that reached it;
        /// false until then.
        /// </summary>
        public static bool CanUseGUIAPI { get; private set; }

        #endregion
    }
}
