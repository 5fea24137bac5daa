using MediaFoundation.Misc;

namespace TelnoRen.Video.DirectShow.VideoAllocators.EVRPresenter
{
    /// <summary>
    /// The field order and 4-byte field types mirror the native D3DDISPLAYMODE for marshalling. Do
    /// not reorder these fields or add new ones.
    /// </summary>
    [UnmanagedName("D3DDISPLAYMODE")]
    public struct D3DDISPLAYMODE
    {
        /// <summary> 
        /// Width 
        /// </summary> 
        public int Width;

        /// <summary> 
        /// Height 
        /// </summary> 
        public int Height;

        /// <summary> 
        /// RefreshRate 
        /// </summary> 
        public int RefreshRate;

        /// <summary> 
        /// See D3DFORMAT
        /// </summary> 
        public D3DFORMAT Format;
    }
}
