using System;

namespace MelraLin.Video.Core;

/// <summary>
/// So, why is this not an observable itself?  Because it may not actually require callbacks to be able to produce an IVideoFrame.
/// The flow for output video display sink is as follows:
/// Sink registers itself in collection accessed by buffer pool
/// IObservable from buffer pool is async
/// IDisposable from buffer pool is used to unregister the sink.
///
/// VideoFrame is "generic," takes normal .net object Ref<IVideoFrame>.
///
/// However, if the VideoFrameSink class also: (IObservable, IDisposable, IObserver, etc...) then it could be resampled: VideoFrameSink(VideoFrameSink).... etc.
///
/// VideoFrames want to implement the decimator, caching, resampling, etc functions, so that when a user requests:
///		VideoFrame(time)
/// the VideoFrame will return the processed image. -- somehow, the VideoFrame is also a VideoFrameSource...
///
/// However: things like video busses will want to "handle" any data types, and reference caching will need to be applied
///
/// So, "zipping" on an EventLoop service, clocked at say frequency of input data, could have a mailbox which reads the queue and then waits for next frame... in this example,
///
/// "Video Display" = {bus.rx.camera01} subscribe { Encode and push to frame viewer }
/// aka: 
///
/// VideoFrame(TimeInterval).subscribe == IObserver<AudioVideoData>
///		IObservable<AudioVideoData> also, if it may require <AudioVideoData>(TimeInterval) as well.
/// </summary>
public interface IVideoSink
{
    /// <summary>
    /// Presenter this sink updates.
    /// </summary>
    IVideoPresenter VideoPresenter { get; }

    /// <summary>
    /// Makes the minimal request required by the presenter to update itself, once, as soon as possible, across all threads.
    /// Could be mixed with a tick if video comes in slowlier then the refresh rate of the video.
    /// </summary>
    IDisposable RegisterUpdateRequest(Action requestUpdate);
}
