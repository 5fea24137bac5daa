// Stand-in for the Allied Vision PvAPI .NET binding (device SDK): its image routines live in the
// native PvAPI library, which is not present here, so they fail as the binding does without it.
using System;

namespace PvNET
{
    public static class Pv
    {
        /// <summary>
        /// Interpolates the Bayer frame at pFrame into the red, green and blue planes.
        /// </summary>
        public static void ColorInterpolate(IntPtr pFrame, IntPtr bufferRed, IntPtr bufferGreen, IntPtr bufferBlue, uint pixelPadding, uint linePadding)
        {
            throw new DllNotFoundException("PvAPI is not installed: the Prosilica GigE camera library is not available.");
        }
    }
}
