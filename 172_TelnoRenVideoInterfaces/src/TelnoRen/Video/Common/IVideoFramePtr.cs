namespace TelnoRen.Video.Common
{
    /// <summary>
    /// The pointer and size are set separately; read at most ImageBufferSize bytes from
    /// ImageBuffer.
    /// </summary>
    public interface IVideoFramePtr : Interfaces.IVideoFrame
    {
        /// <summary>
        /// frame buffer size
        /// </summary>
        uint ImageBufferSize { get; set; }

        /// <summary>
        /// frame buffer pointer
        /// </summary>
        System.IntPtr ImageBuffer { get; set; }
    }
}
