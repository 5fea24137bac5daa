namespace TelnoRen.Video.Interfaces
{
    /// <summary>
    /// Each value maps to an IVideoElement sub-interface: RawBitmapPtr, D3D and Hwnd.
    /// </summary>
    public enum VideoRendererTypeEnum
    {
        RawBitmapPtr,
        D3DSurface,
        Hwnd
    }
}
