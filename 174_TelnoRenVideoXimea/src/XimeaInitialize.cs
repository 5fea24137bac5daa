/*
 * Loads the native Ximea library at most once, and only when the general settings enable Ximea
 * cameras, then reports whether the camera API can be used. Two static flags make repeated calls
 * cheap: a success is remembered, and a failed library load is remembered so that the load is not
 * attempted again.
 */
using System;
using MelraLin.Video.Common;
using TelnoRen.Model.ProgramSettings.Program;
using TelnoRen.Services.Logging;
using TelnoRen.Video.Common;
using TelnoRen.Video.Ximea.Interop;
using TelnoRen.Utilities;

namespace TelnoRen.Video.Ximea
{
    public static class XimeaInitialize
    {
        private static bool _initialized = false;
        private static bool _failed;

        /// <summary>
        /// The general settings whose UseXimeaCameras switch gates loading; defaults until the program hands in the loaded ones.
        /// </summary>
        public static GeneralSettings GeneralSettings { get; set; } = new GeneralSettings();

        /// <summary>
        /// Returns true only after both the load and the device-count call have succeeded. A load
        /// failure sets _failed for good, but an exception after the load leaves both flags false,
        /// so the next call tries the whole sequence again.
        /// </summary>
        public static bool Initialize()
        {
            if (GeneralSettings.UseXimeaCameras)
            {
                if (!_initialized)
                {
                    if (!_failed)
                    {
                        try
                        {
                            try
                            {
                                NativeLibLoader.LoadFromStandardPath("Ximea\\m3api.dll");
                                Log.Video.Info("XimeaInitialize: Loaded native dlls");
                            }
                            catch (Exception ex)
                            {
                                _failed = true;
                                // The outer catch just below takes this wrapped exception and only
                                // logs it, so Initialize never throws to its caller.
                                throw new VideoException("Failed to load native dlls", ex);
                            }

                            uint numAvailableXimeaCameras;
                            // The count is not used here. If the call itself throws, the outer
                            // catch logs the exception and _initialized stays false.
                            xiApi.xiGetNumberDevices(out numAvailableXimeaCameras);            
                      
                            _initialized = true;                

                        }
                        catch (Exception ex)
                        {
                            Log.Video.ErrorFormat("XimeaInitialize.Initialize() failed: \n" + ex);
                        }
                    }
                }
            }
            return _initialized;
        }
    }
}
