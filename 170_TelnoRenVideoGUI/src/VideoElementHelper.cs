using System;
using SharpDX.Direct3D9;
using TelnoRen.Model.ProgramSettings;
using TelnoRen.Services.Logging;
using TelnoRen.Video.Common;
using TelnoRen.Video.Interfaces;
using TelnoRen.Video.GUI.WPF;

namespace TelnoRen.Video.GUI
{
    /// <summary>
    /// When to use which type of video renderer:
    /// VideoElementWPF:
    ///		* If we're using our base Image class to render things and they need to be overlayed nicely
    ///			* Division screenshot with telestrations
    ///		* Export tool when making VERY large image outputs, too big for .Net's DIB size
    ///
    /// VideoElementHwndHost:
    ///		* Any time you want the highest performace and need D3D to do the image transformations (brightness, contrast, etc)
    ///			* Primary video viewer/players
    /// </summary>
    public static class VideoElementHelper
    {
        /// <summary>
        /// Shared by both branches of DecideVideoElementType, so only the first renderer choice in
        /// the process is logged.
        /// </summary>
        private static bool _hasLoggedVideoRendererChoice;
        private static bool _hasLoggedD3D9Capability;

        private static Type DecideVideoElementType(VideoRendererTypeEnum e)
        {
            if (e == VideoRendererTypeEnum.GDI_Unmanaged_HwndHost && CanUseD3D)
            {
                if (!_hasLoggedVideoRendererChoice)
                {
                    Log.Video.Info("Using D3DImage video renderer");
                    _hasLoggedVideoRendererChoice = true;
                }

                // The new way that works on Vista\Win7 with hardware acceleration
                return (typeof (VideoElementD3DImage));
            }

            if (!_hasLoggedVideoRendererChoice)
            {
                Log.Video.Info("Using InteropBitmap video renderer");
                _hasLoggedVideoRendererChoice = true;
            }

            return (typeof (VideoElementInteropBitmap));
        }

        private static bool? _canUseD3D;

        /// <summary>
        /// Probed once on first read and cached for the life of the process; later changes in
        /// device availability are not seen.
        /// </summary>
        public static bool CanUseD3D
        {
            get
            {
                if (_canUseD3D == null)
                    _canUseD3D = CheckCanUseD3D();

                return _canUseD3D.Value;
            }
        }

        private static bool CheckCanUseD3D()
        {
            try
            {
                // Creating and disposing a Direct3D object is the whole probe; any exception from
                // it means software rendering.
                using (new Direct3D())
                {
                }
                return true;
            }
            catch (Exception)
            {
                return false;
            }
        }
    }
}
