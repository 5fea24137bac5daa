// Stand-in for DirectShowLib (COM interop for DirectShow): the Video Mixing Renderer 9, its filter
// configuration and its windowless control. There is no DirectShow here, so no renderer implements them.
using System;

namespace DirectShowLib
{
    [Flags]
    public enum VMR9Mode
    {
        Windowed = 0x1,
        Windowless = 0x2,
        Renderless = 0x4
    }

    public interface IVMRFilterConfig9
    {
        int SetNumberOfStreams(int dwMaxStreams);

        int SetRenderingMode(VMR9Mode Mode);
    }

    public interface IVMRWindowlessControl9
    {
        /// <summary>Reads the native video size and aspect ratio; returns an HRESULT.</summary>
        int GetNativeVideoSize(out int lpWidth, out int lpHeight, out int lpARWidth, out int lpARHeight);

        /// <summary>Sets the source and destination rectangles (null leaves one unchanged); returns an HRESULT.</summary>
        int SetVideoPosition(DsRect? lpSRCRect, DsRect? lpDSTRect);

        int SetVideoClippingWindow(IntPtr hwnd);

        int DisplayModeChanged();
    }

    public interface IVMRSurfaceAllocatorNotify9
    {
        /// <summary>Gives the VMR the allocator-presenter identified by dwUserID; returns an HRESULT.</summary>
        int AdviseSurfaceAllocator(IntPtr dwUserID, IVMRSurfaceAllocator9 lpIVRMSurfaceAllocator);
    }

    /// <summary>A custom allocator-presenter of the VMR-9 (renderless mode); it is told the VMR's notify interface.</summary>
    public interface IVMRSurfaceAllocator9
    {
        int AdviseNotify(IVMRSurfaceAllocatorNotify9 lpIVMRSurfAllocNotify);
    }
}
