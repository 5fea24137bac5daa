using System;
using System.Runtime.InteropServices;
namespace TelnoRen.Video.PointGrey.Interop
{
    /// <summary>
    /// Imports of the FlyCapture2 GUI C library (the camera settings dialog). PointGreyInitialize loads
    /// it from the PointGrey folder only where it is installed (CanUseGUIAPI); while it is not loaded,
    /// every call here throws DllNotFoundException.
    /// </summary>
    public static class FlyCapture2GUI_C
    {
        public const string DLL_NAME = "FlyCapture2GUI_C.dll";

        [DllImport(DLL_NAME, CallingConvention = CallingConvention.Cdecl)]
        public static extern fc2Error fc2CreateGUIContext(ref IntPtr pContext);

        [DllImport(DLL_NAME, CallingConvention = CallingConvention.Cdecl)]
        public static extern fc2Error fc2DestroyGUIContext(IntPtr context);

        /// <summary>
        /// Shows the camera selection and settings dialog modally; pOkSelected tells whether OK was pressed.
        /// </summary>
        [DllImport(DLL_NAME, CallingConvention = CallingConvention.Cdecl)]
        public static extern void fc2ShowModal(IntPtr context, [MarshalAs(UnmanagedType.Bool)] ref bool pOkSelected, ref fc2PGRGuid guidArray, ref uint size);
    }
}
