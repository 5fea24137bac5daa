using MelraLin.Video.Core;

namespace MelraLin.Collect.Core.Video;

/// <summary>
/// Session-local capability on a video-source's completed-camera-access scope.
/// Never persists to VideoSourceAddress.
/// Hardware adapters that cannot report a live pixel format return null from GetCurrentPixelFormat.
/// </summary>
public interface ICameraOpenScope
{
    /// <summary>
    /// Null means the adapter cannot report the live format, not that none is set.
    /// </summary>
    ImagePixelFormatEnum? GetCurrentPixelFormat();
}
