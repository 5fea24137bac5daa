// Stand-in for WPFMediaKit (WPF media players over DirectShow): the renderer kinds, the Enhanced Video Renderer
// filter and the custom allocator contract its presenters report surfaces and frames through. There is no
// DirectShow here: the renderer is a filter without pins that implements none of the EVR's interfaces, so setting
// it up fails at the first interface the callers query.
using System;
using DirectShowLib;

namespace WPFMediaKit.DirectShow.MediaPlayers
{
    /// <summary>The DirectShow video renderers a player can build.</summary>
    public enum VideoRendererType
    {
        VideoMixingRenderer9,
        EnhancedVideoRenderer
    }

    /// <summary>Reports a new Direct3D surface (IntPtr.Zero when the surface went away).</summary>
    public delegate void NewAllocatorSurfaceDelegate(object sender, IntPtr pSurface);

    /// <summary>
    /// A presenter/allocator that hands its Direct3D surfaces to a WPF element: NewAllocatorSurface when the surface
    /// changes, NewAllocatorFrame when a new frame is in it.
    /// </summary>
    public interface ICustomAllocator : IDisposable
    {
        event Action NewAllocatorFrame;

        event NewAllocatorSurfaceDelegate NewAllocatorSurface;
    }

    /// <summary>The Enhanced Video Renderer filter (CLSID_EnhancedVideoRenderer).</summary>
    public class EnhancedVideoRenderer : PinlessFilter
    {
        public EnhancedVideoRenderer()
            : base("Enhanced Video Renderer")
        {
        }
    }
}
