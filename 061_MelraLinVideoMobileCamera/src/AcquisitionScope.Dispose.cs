using MelraLin.Collect.Core.Video;
using TelnoRen.Utilities.Ref;

namespace MelraLin.Video.MobileCamera;

/// <summary>
/// The scope is the start scope a mobile video device hands out (buffer pool, available interval, frame
/// gathering), and it is disposed when acquisition stops.
/// </summary>
public sealed partial class AcquisitionScope : IVideoDeviceStartScope, IDisposable
{
  /// <summary>
  /// Ends the scope: frames delivered afterwards are dropped, the cached gathered frames and this scope's
  /// reference on the buffer pool (handed over by the streamer at creation) are released, as are the clock and
  /// the gather lock. Repeated calls do nothing.
  /// </summary>
  public void Dispose()
  {
    Ref<IVideoFramesForInterval>? videoFrames;
    using (_syncRoot.EnterScope())
    {
      if (_isDisposed)
      {
        return;
      }

      _isDisposed = true;
      videoFrames = _videoFrames;
      _videoFrames = null;
    }

    videoFrames?.Dispose();
    _videoBufferPoolRef.Dispose();
    _clock.Dispose();
    // A gather still holding the semaphore finds it disposed and skips its release.
    _semaphore.Dispose();
  }
}
