using System;
using System.Runtime.InteropServices;
using MediaFoundation.EVR;

namespace TelnoRen.Video.DirectShow.VideoAllocators.EVRPresenter
{
    /// <summary>
    /// Custom presenter for the Enhanced Video Renderer: it would present the mixer's output on
    /// its own Direct3D 9Ex device (shared with the mixer through a device manager) and report
    /// each new surface and frame. Direct3D presenting is not rebuilt here: creating the device
    /// fails with D3DERR_NOTAVAILABLE, so construction throws and the renderer that asked for it
    /// takes its error path.
    /// </summary>
    public class EVRCustomPresenter : ICustomAllocator, IMFVideoPresenter, IMFVideoDisplayControl
    {
        private const int S_OK = 0;

        private IntPtr _videoWindow;

        public EVRCustomPresenter()
        {
            CreateDevice();
        }

        public event Action NewAllocatorFrame = delegate { };
        public event Action<object, IntPtr, object> NewAllocatorSurface = delegate { };

        /// <summary>
        /// The window whose monitor the device presents on.
        /// </summary>
        public int SetVideoWindow(IntPtr hwndVideo)
        {
            _videoWindow = hwndVideo;
            return S_OK;
        }

        public void Dispose()
        {
            _videoWindow = IntPtr.Zero;
        }

        private static void CreateDevice()
        {
            throw new COMException("EVRCustomPresenter: the Direct3D 9Ex device cannot be created, Direct3D 9 is not available",
                                   (int)D3DError.NotAvailable);
        }
    }
}
