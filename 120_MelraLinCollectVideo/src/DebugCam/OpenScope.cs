/*
 * Open-camera handle for a simulated source: it keeps the source, always reports YUV420P as the
 * current pixel format, and releases nothing on disposal.
 */
using MelraLin.Collect.Core.Video;
using MelraLin.Video.Core;

namespace MelraLin.Collect.Video.DebugCam;
public sealed class OpenScope : ICameraOpenScope, IDisposable
{
    public OpenScope(VideoSourceDebugCam videoSource)
    {
        VideoSource = videoSource;
    }

    public void Dispose()
    {
    }

    public VideoSourceDebugCam VideoSource { get; }

    public ImagePixelFormatEnum? GetCurrentPixelFormat() => ImagePixelFormatEnum.YUV420P;
}
