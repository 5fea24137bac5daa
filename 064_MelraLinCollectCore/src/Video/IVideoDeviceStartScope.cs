using MelraLin.Video.Core;
using MelraLin.Utils.Types;
using TelnoRen.Utilities.Ref;
using MelraLin.Utils;

namespace MelraLin.Collect.Core.Video;

/// <summary>
/// Represents a video source "thread" that might be delivering frames, and usually has
/// a max duration of history that can be based on. IDisposable
/// is used to dispose the active scope. Current asynchronous implementations use
/// cancellation tokens, so updates will go directly to sinks after this method has
/// returned. 
/// </summary>
public interface IVideoDeviceStartScope : IBufferingDataIntervalDevice, IDisposable
{
    /// <summary>
    /// The original buffer pool request that was used to "open" the video device for this session.
    /// Useful for debugging and historical access to data.
    /// </summary>
    IVideoBufferPool BufferPool { get; }
    /// <summary>
    /// Result is reference counted, so release it; cancelling the source aborts the gathering.
    /// </summary>
    Task<Ref<IVideoFramesForInterval>> RequestVideoFramesForInterval(TimeInterval captureInterval, TimeSpan timeout, CancellationTokenSource cts, IProgress<TimeSpan>? gatherProgressDuration = null, IProgress<double>? gatherProgress = null);
}
