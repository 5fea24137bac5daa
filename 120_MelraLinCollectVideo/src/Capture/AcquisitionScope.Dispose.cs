using MelraLin.Collect.Core.Video;
using TelnoRen.Utilities.Ref;

namespace MelraLin.Collect.Video.Capture;

public sealed partial class AcquisitionScope
{
    /// <summary>
    /// Ends the scope: wakes the callers still queued for a gather (they throw), releases the
    /// cached frames and this scope's reference on the buffer pool. The streamer is not stopped
    /// here; its owner does that. Repeated calls do nothing.
    /// </summary>
    public void Dispose()
    {
        Ref<IVideoFramesForInterval>? videoFrames;
        using (var @lock = _syncRoot.EnterScope())
        {
            if (_isDisposed)
                return;
            _isDisposed = true;
            videoFrames = _videoFrames;
            _videoFrames = null;
        }

        _disposeCts.Cancel();
        videoFrames?.Dispose();
        _videoBufferPoolRef.Dispose();
        _semaphore.Dispose();
    }
}
