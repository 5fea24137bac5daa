using System;
using System.Runtime.InteropServices;
using DirectShowLib;
using TelnoRen.Video.DirectShow.VideoAllocators.EVRPresenter;

namespace TelnoRen.Video.DirectShow.VideoAllocators.VMR
{
    /// <summary>
    /// Custom allocator-presenter for a renderless VMR-9: it would allocate the VMR's Direct3D
    /// surfaces on its own device and report each new surface and frame. Direct3D presenting is
    /// not rebuilt here: creating the device fails with D3DERR_NOTAVAILABLE, so construction
    /// throws and the renderer that asked for it takes its error path.
    /// </summary>
    public class Vmr9Allocator : ICustomAllocator, IVMRSurfaceAllocator9
    {
        private const int S_OK = 0;

        private readonly object _syncRoot = new object();
        private IVMRSurfaceAllocatorNotify9 _allocatorNotify;

        public Vmr9Allocator()
        {
            CreateDevice();
        }

        public event Action NewAllocatorFrame = delegate { };
        public event Action<object, IntPtr, object> NewAllocatorSurface = delegate { };

        /// <summary>
        /// Keeps the VMR's notify interface, through which surfaces are allocated.
        /// </summary>
        public int AdviseNotify(IVMRSurfaceAllocatorNotify9 lpIVMRSurfAllocNotify)
        {
            lock (_syncRoot)
            {
                _allocatorNotify = lpIVMRSurfAllocNotify;
            }
            return S_OK;
        }

        public void Dispose()
        {
            lock (_syncRoot)
            {
                _allocatorNotify = null;
            }
        }

        private static void CreateDevice()
        {
            throw new COMException("Vmr9Allocator: the Direct3D 9 device cannot be created, Direct3D 9 is not available",
                                   (int)D3DError.NotAvailable);
        }
    }
}
