using TelnoRen.Utilities.Ref;
using MelraLin.Video.Core;

namespace MelraLin.Video.Common;

/// <inheritdoc />
/// <summary>
/// Fan-out allows a frame to be handled by multiple independent observers
/// without each observer needing to know about the others.
///
/// A user indicates they have finished processing a frame by disposing the
/// result of reading from <see cref="IObservable{T}.Subscribe(IObserver{T})"/>
/// </summary>
public interface IVideoFrameDistributor : IDisposable
{
    IObservable<Ref<IVideoFrame>> CurrentFrame { get; }
    /// <summary>
    /// Each observer gets its own reference and must dispose it when it is done with the frame.
    /// </summary>
    void NotifyNewFrame(Ref<IVideoFrame> videoFrame);
}
