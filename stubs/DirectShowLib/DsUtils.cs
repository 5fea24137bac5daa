// Stand-in for DirectShowLib (COM interop for DirectShow): media type helpers.
using System;
using System.Runtime.InteropServices;

namespace DirectShowLib
{
    public static class DsUtils
    {
        /// <summary>
        /// Frees the format block and the held COM pointer of a media type and clears them.
        /// </summary>
        public static void FreeAMMediaType(AMMediaType mediaType)
        {
            if (mediaType == null) return;
            if (mediaType.formatSize != 0 && mediaType.formatPtr != IntPtr.Zero)
            {
                Marshal.FreeCoTaskMem(mediaType.formatPtr);
            }
            mediaType.formatSize = 0;
            mediaType.formatPtr = IntPtr.Zero;
            if (mediaType.unkPtr != IntPtr.Zero)
            {
                Marshal.Release(mediaType.unkPtr);
                mediaType.unkPtr = IntPtr.Zero;
            }
        }
    }
}
