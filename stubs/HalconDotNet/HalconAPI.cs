// Stand-in for HalconDotNet (MVTec HALCON .NET, device SDK, not served): the native callback types.
using System;
using System.Runtime.InteropServices;

namespace HalconDotNet
{
    public static class HalconAPI
    {
        /// <summary>
        /// Called by a frame grabber for a registered event (handle, its context, the user context).
        /// </summary>
        [UnmanagedFunctionPointer(CallingConvention.Cdecl)]
        public delegate int HFramegrabberCallback(IntPtr handle, IntPtr userContext, IntPtr context);
    }
}
