using System;
using MediaFoundation.Misc;

namespace TelnoRen.Video.DirectShow.VideoAllocators.EVRPresenter
{
    /// <summary>
    /// Sequential layout mirrors the native struct. Because hFocusWindow is an IntPtr, the struct
    /// size differs between 32-bit and 64-bit processes.
    /// </summary>
    [UnmanagedName("D3DDEVICE_CREATION_PARAMETERS")]
    public struct D3DDEVICE_CREATION_PARAMETERS
    {
        /// <summary> 
        /// Adapter Ordinal
        /// </summary> 
        public int AdapterOrdinal;

        /// <summary> 
        /// Device Type
        /// </summary> 
        public D3DDEVTYPE DeviceType;

        /// <summary> 
        /// hFocusWindow 
        /// </summary> 
        public IntPtr hFocusWindow;

        /// <summary> 
        /// Behavior Flags 
        /// </summary> 
        public D3DCREATE BehaviorFlags;
    }
}
