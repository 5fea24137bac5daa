using MotionCatalyst.Logging;

namespace MelraLin.Video.Common;

/// <summary>Uses the time each frame was received as its time.
/// </summary>
/// <remarks>
/// You should dispose of this object after it is finished.
/// </remarks>
public sealed class SystemTimeWhenFrameReceivedTimestampStrategy<T> : ITimeStampingStrategy<T>
{
    public SystemTimeWhenFrameReceivedTimestampStrategy()
    {
        Log.Video.Info("No synchronization is used");
    }

    /// <summary>
    /// The camera timestamp is ignored and the given clockTime is passed through, including a
    /// default one.
    /// </summary>
    public TimeSpan GetFrameTime(T timeStamp, TimeSpan clockTime)
    {
        return clockTime;
    }

    public bool ImageEvent()
    {
        return true;
    }

    public void AfterStartCapture()
    {
    }
    
    public void BeforeStartCapture()
    {
    }

    bool _isDisposed;

    public void Dispose()
    {
        if (_isDisposed) return;
        try
        {
        }
        finally
        {
            _isDisposed = true;
        }
    }
}
