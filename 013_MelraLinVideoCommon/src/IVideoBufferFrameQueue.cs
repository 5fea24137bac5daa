using TelnoRen.Utilities.Ref;
using MelraLin.Utils.Types;
using MelraLin.Video.Core;

namespace MelraLin.Video.Common;
/// <summary>
/// collection of frames in arrival sequence, and supporting methods to assist with skipped frames and disposal
/// </summary>
/// <typeparam name="T"></typeparam>
/// <remarks>
/// caller is responsible for enumerating and disposing each T frame
/// </remarks>
public interface IVideoBufferFrameQueue<T> : IDisposable where T : class, IMediaFrame<ImageMediaType>, System.IDisposable
{
    /// <summary>
    /// A long count, so callers such as the pre-allocated pool compute frame differences as long.
    /// </summary>
    long Count { get; }
    void Clear();

    RefArray<T> CreateRefArray();
    RefArray<T> CreateRefArray(out int skippedFrames, out SkippedFramesSummary skippedSummary);
    /// <summary>
    /// Removes and disposes the given number of frames.
    /// </summary>
    void DequeueAndDisposeFrames(long numFrames);
    /// <summary>
    /// Removes and disposes frames covering the given span of time.
    /// </summary>
    void DequeueAndDisposeFrames(TimeSpan duration);
    /// <summary>
    /// Any result other than None means the frame was not accepted; the buffer pools then skip
    /// notifying their sinks.
    /// </summary>
    FrameHandlingResultEnum Enqueue(Ref<T> frame);

    TimeInterval CurrentTimeInterval { get; }
}
