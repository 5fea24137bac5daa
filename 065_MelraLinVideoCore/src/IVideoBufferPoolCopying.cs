namespace MelraLin.Video.Core;

/// <summary>
/// Pool that copies each incoming camera frame into a buffer of its own, so the camera's buffer
/// can be handed back at once.
/// </summary>
public interface IVideoBufferPoolCopying : IVideoBufferPool
{
}
