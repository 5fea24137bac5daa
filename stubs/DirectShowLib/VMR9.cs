// Stand-in for DirectShowLib (COM interop for DirectShow): the Video Mixing Renderer 9 and its
// windowless control. There is no DirectShow here, so the renderer cannot be created.
using System;

namespace DirectShowLib
{
    public interface IVMRWindowlessControl9
    {
    }

    public interface IVMRFilterConfig9
    {
    }

    public interface IVMRSurfaceAllocatorNotify9
    {
    }
}
