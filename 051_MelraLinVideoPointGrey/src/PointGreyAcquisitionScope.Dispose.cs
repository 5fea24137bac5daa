using System;
using Log = MotionCatalyst.Logging.Log;

namespace MelraLin.Video.PointGrey;

public sealed partial class PointGreyAcquisitionScope
{
    /// <summary>
    /// Stops the acquisition (callback or polling) first, so no frame arrives after the pool and
    /// clock are released. Only an explicit Dispose releases the managed parts; a failure is logged
    /// and the rest is still released.
    /// </summary>
    void Dispose(bool disposing)
    {
        if (_isDisposed)
            return;
        _isDisposed = true;

        if (!disposing)
            return;

        try
        {
            _acquisition?.Dispose();
        }
        catch (Exception e)
        {
            Log.Video.Warn(e, "Stopping the acquisition failed");
        }

        _clock.Dispose();
        _videoBufferPool.Dispose();
    }
}
