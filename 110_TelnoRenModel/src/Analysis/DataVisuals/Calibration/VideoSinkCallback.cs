/*
 * Adapts a plain callback to the video sink and presenter interfaces. Each new frame is passed
 * straight to the callback, and the object serves as its own presenter. Clear, dispose and update
 * registration do nothing; registration returns an empty disposable.
 */
using System.Reactive.Disposables;
using MelraLin.Video.Core;
using TelnoRen.Utilities.Ref;

namespace TelnoRen.Model.Analysis.DataVisuals.Calibration;

public sealed class VideoSinkCallback : IVideoSink, IVideoPresenter, IDisposable
{
    private readonly Action<Ref<IVideoFrame>> _callback;

    public VideoSinkCallback(Action<Ref<IVideoFrame>> callback)
    {
        ArgumentNullException.ThrowIfNull(callback);
        _callback = callback;
        VideoPresenter = this;
    }

    public IVideoPresenter VideoPresenter { get; }

    public void Dispose()
    {
    }

    public void NotifyClear()
    {
    }

    public void NotifyNewFrame(Ref<IVideoFrame> videoFrame, bool canDelayCopy)
    {
        _callback(videoFrame);
    }

    public IDisposable RegisterUpdateRequest(Action requestUpdate)
    {
        return Disposable.Empty;
    }
}
