// Stand-in for WPFMediaKit (WPF media players over DirectShow): the custom EVR presenter of its native
// EVRPresenter library and the presenter settings. There is no Direct3D 9 presenting here, so no presenter can be
// created: CreateNew fails with D3DERR_NOTAVAILABLE and the callers take their error path.
using System;
using System.Runtime.InteropServices;
using MediaFoundation.EVR;
using WPFMediaKit.DirectShow.MediaPlayers;

namespace WPFMediaKit.MediaFoundation
{
    /// <summary>Settings of the custom presenter; returns HRESULTs.</summary>
    public interface IEVRPresenterSettings
    {
        int SetBufferCount(int bufferCount);
    }

    /// <summary>
    /// The custom EVR presenter: VideoPresenter is what the renderer is initialised with; the presenter reports its
    /// surfaces and frames as an ICustomAllocator.
    /// </summary>
    public class EvrPresenter : ICustomAllocator
    {
        private const int D3DERR_NOTAVAILABLE = unchecked((int)0x8876086A);

        private EvrPresenter()
        {
        }

        /// <summary>Creates a presenter; fails here, since Direct3D 9 presenting is not available.</summary>
        public static EvrPresenter CreateNew()
        {
            throw new COMException("The EVR presenter cannot be created: Direct3D 9 is not available.", D3DERR_NOTAVAILABLE);
        }

        public IMFVideoPresenter VideoPresenter { get; private set; }

        public event Action NewAllocatorFrame = delegate { };

        public event NewAllocatorSurfaceDelegate NewAllocatorSurface = delegate { };

        public void Dispose()
        {
            VideoPresenter = null;
        }
    }
}
