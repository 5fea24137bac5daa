/*
 * Declares the COM interface, under a fixed IID, for setting deflicker parameters on a filter
 * object obtained by casting it.
 */
using System;
using System.Runtime.InteropServices;
using DirectShowLib;


namespace MelraLin.Video.DirectShow.Filters
{
    public static class DShowDeflicker
    {
        /// <summary>
        /// As an IUnknown-based interface, calls bind by vtable slot, so method order must match
        /// the object's layout.
        /// </summary>
        [ComImport,
        Guid("35ACA989-579F-4559-9FBB-DF911789AC2F"),
        InterfaceType(ComInterfaceType.InterfaceIsIUnknown)]
        public interface IDShowDeflickerConfig
        {
            /// <summary>
            /// PreserveSig returns each HRESULT as the int instead of throwing, so callers check
            /// it.
            /// </summary>
            [PreserveSig]
            int SetWindowSize(int windowSize);

            [PreserveSig]
            int SetSoftening(int windowSize);

            [PreserveSig]
            int SetSceneChangeThreshold(int windowSize);

            [PreserveSig]
            int SetShowSceneChange(int windowSize);
        }
    }
}
