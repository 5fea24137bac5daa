namespace TelnoRen.Video.Interfaces
{
    /// <summary>
    /// Each value maps to an IVideoElement sub-interface: RawBitmapPtr, D3D and Hwnd.
    /// </summary>
    public enum VideoRendererTypeEnum
    {
        RawBitmapPtr,
        D3DSurface,
        Hwnd,

        /// <summary>Frames go to an Enhanced Video Renderer (thumbnail grabbing).</summary>
        EVR,

        /// <summary>Frames go to a DirectX 9 surface endpoint (the DirectShow frame collector).</summary>
        DirectX9,

        /// <summary>Frames are collected into a ring buffer, not shown.</summary>
        VideoCollector
    }
}
