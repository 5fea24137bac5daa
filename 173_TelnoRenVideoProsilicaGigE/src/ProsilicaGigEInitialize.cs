using System;
using TelnoRen.Model.ProgramSettings.Program;
using TelnoRen.Services.Logging;
using TelnoRen.Utilities;
using TelnoRen.Video.Prosilica.GigE.Error;
using TelnoRen.Video.Prosilica.GigE.Interop;
using VideoException = MelraLin.Video.Common.VideoException;

namespace TelnoRen.Video.Prosilica.GigE
{
    /// <summary>
    /// Loads the native PvAPI driver and initializes it once per process, and only when the
    /// UseProsilicaGigECameras setting is on.
    /// </summary>
    public static class ProsilicaGigEInitialize
    {
        private static bool _initialized;
        private static bool _failed;

        /// <summary>
        /// The general settings whose UseProsilicaGigECameras switch gates loading; defaults until the program hands in the loaded ones.
        /// </summary>
        public static GeneralSettings GeneralSettings { get; set; } = new GeneralSettings();

        /// <summary>
        /// Returns true only after the DLL loaded and the driver initialized; errors are logged,
        /// never thrown. After a failed DLL load no later call tries again.
        /// </summary>
        public static bool Initialize()
        {
            if (GeneralSettings.UseProsilicaGigECameras && !_initialized && !_failed)
            {
                try
                {
                    try
                    {
                        NativeLibLoader.LoadFromStandardPath("Prosilica\\PvAPI.dll");
                        Log.Video.Info("ProsilicaGigEInitialize: Loaded native dlls");
                    }
                    catch (Exception ex)
                    {
                        _failed = true;
                        throw new VideoException("Failed to load native dlls", ex);
                    }

                    ProsilicaGigEError.ThrowExceptionForError(Pv.Initialize(), "ProsilicaGigEInitialize: Pv.Initialize failed");
                    _initialized = true;
                }
                catch (Exception ex)
                {
                    Log.Video.ErrorFormat("ProsilicaGigEInitialize.Initialize() failed: \n" + ex);
                }
            }
            return _initialized;
        }
    }
}
