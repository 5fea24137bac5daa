using MelraLin.Video.Core;

namespace MelraLin.Video.Common;

public interface ITimeStampingStrategy<T> : IDisposable
{
    void BeforeStartCapture();
    void AfterStartCapture();
    /// <summary>
    /// Called once for each image received from the camera.
    /// </summary>
    bool ImageEvent();
    /// <summary>
    /// Maps the camera's raw time stamp, together with the clock time, to a frame time.
    /// </summary>
    TimeSpan GetFrameTime(T timeStamp, TimeSpan clockTime);
}

/// <summary>
/// Context services available while parsing a particular camera image.
/// </summary>
public interface ITimestampContext<in T>
{
    /// <summary>
    /// Parse the time-stamp associated with the current camera image
    /// </summary>
    /// <param name="cameraTimestamp">camera driver units of time</param>
    TimeSpan ParseCameraTime(T cameraTimestamp);
}
