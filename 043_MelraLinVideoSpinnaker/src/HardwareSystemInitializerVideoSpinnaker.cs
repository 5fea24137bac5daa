/*
 * Checks whether the Spinnaker native libraries can be loaded and turns each failure path into a
 * readable Error message for the base initializer.
 */
using MelraLin.Collect.Core;
using MotionCatalyst.Logging;

namespace MelraLin.Video.Spinnaker
{
    public sealed class HardwareSystemInitializerVideoSpinnaker : HardwareSystemInitializerBase, IDisposable
    {
        protected override bool InitializeInternal()
        {
            try
            {
                // A false result is reported as the missing .cti file, while an exception is
                // reported as the native libraries failing to load.
                if (SpinnakerNativeLibLoader.Initialize())
                {
                    return true;
                }

                Error = "Spinnaker SDK not available: FLIR_GenTL_v140.cti is missing from this installation";
                return false;
            }
            catch (Exception)
            {
                Error = "Spinnaker SDK not available: its native libraries could not be loaded";
                Log.Video.Warn("Failed to load native dlls");
                return false;
            }
        }

        /// <summary>
        /// Only sets Error. It changes no result that InitializeInternal has already returned.
        /// </summary>
        internal void ReportSdkUnusable()
        {
            Error = "Spinnaker SDK not available: FLIR_GenTL_v140.cti could not be loaded";
        }

        public void Dispose() { }
    }
}
