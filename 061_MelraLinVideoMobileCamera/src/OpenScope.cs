using MelraLin.Collect.Core.Video;
using MelraLin.Video.Core;
using MelraLin.Video.MobileCamera.Models;

namespace MelraLin.Video.MobileCamera;

/// <summary>
/// An opened mobile camera: the phone and its video source. Nothing is held open on this side (the phone
/// streams over its connection), so disposing does nothing.
/// </summary>
public sealed class OpenScope : ICameraOpenScope, IDisposable
{
    public OpenScope(MobileDevice device, VideoSourceMobileCamera videoSource)
    {
        Device = device ?? throw new ArgumentNullException(nameof(device));
        VideoSource = videoSource ?? throw new ArgumentNullException(nameof(videoSource));
    }

    public MobileDevice Device { get; }

    public VideoSourceMobileCamera VideoSource { get; }

    /// <summary>
    /// The format of the decoded frames is known only once frames arrive (the streamer reports it), so null.
    /// </summary>
    public ImagePixelFormatEnum? GetCurrentPixelFormat() => null;

    public void Dispose()
    {
    }
}
